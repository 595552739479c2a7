using UnityEngine;

public class UniWebViewHelper {
	/// <summary>
	/// Determines whether iOS is running on retina.
	/// </summary>
	/// <returns><c>true</c> if running on retina; otherwise, <c>false</c>.</returns>
	[System.Obsolete("RunningOnRetinaIOS() is deprecated in ver1.7.0. Use ScreenHeight() and ScreenWidth() and set inset based on that instead.",true)]
	public static bool RunningOnRetinaIOS() {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return iPhone.generation != iPhoneGeneration.iPad1Gen
				&& iPhone.generation != iPhoneGeneration.iPad2Gen
					&& iPhone.generation != iPhoneGeneration.iPadMini1Gen
						&& iPhone.generation != iPhoneGeneration.iPhone
							&& iPhone.generation != iPhoneGeneration.iPhone3G
								&& iPhone.generation != iPhoneGeneration.iPhone3GS
									&& iPhone.generation != iPhoneGeneration.iPodTouch1Gen
										&& iPhone.generation != iPhoneGeneration.iPodTouch2Gen
											&& iPhone.generation != iPhoneGeneration.iPodTouch3Gen;
		} else {
			return false;		
		}
	}

	/// <summary>
	/// Gets the screen height.
	/// </summary>
	/// <value>The height of the screen.</value>
	public static int screenHeight {
		get {
			return UniWebViewPlugin.ScreenHeight();
		}
	}

	/// <summary>
	/// Gets the width of the screen.
	/// </summary>
	/// <value>The width of the screen.</value>
	public static int screenWidth {
		get {
			return UniWebViewPlugin.ScreenWidth();
		}
	}
}
