/*
 * Rescales and repositions a GUI element once at Start against a reference screen size, then
 * removes the component after 100 frames. Resize picks a reference of 1024x768 when deviceType is
 * true or 640x960 otherwise, turns the real screen to match, and stores width and height ratios
 * that the later steps share. Those ratios drive, in order, the scale chosen by type and
 * relatively, a proportional move of the position, an optional snap to a screen edge offset by
 * pixels, and an optional aspect stretch.
 */
using UnityEngine;

public class ResizeGUI : MonoBehaviour
{
	public ResizeGUI.Type type;

	public ResizeGUI.Relatively relatively;

	public bool moveActive;

	public ResizeGUI.From moveFrom;

	public float pixels;

	public bool scaleFullActive;

	public bool scaleX;

	public bool scaleY;

	/// <summary>
	/// Reference size chosen in Resize; the current size holds the real screen, swapped where
	/// needed so its long side lines up with the reference's long side.
	/// </summary>
	private float defaultScreenWidth;

	private float defaultScreenHeight;

	private float currentScreenWidth;

	private float currentScreenHeight;

	/// <summary>
	/// Real-to-reference ratios; for example a 2048x1536 screen against 1024x768 gives 2 and 2.
	/// </summary>
	private float deltaScreenWidth;

	private float deltaScreenHeight;

	private Vector3 currentScale;

	private Vector3 currentPosition;

	private float percentX;

	private float percentY;

	[SerializeField]
	public bool deviceType = true;

	private const float defaultPhoneX = 640f;

	private const float defaultPhoneY = 960f;

	private const float defaultTabletX = 1024f;

	private const float defaultTabletY = 768f;

	private int times;

	private Transform mTransform;

	private void Awake()
	{
		mTransform = transform;
	}

	private void Start()
	{
		Resize();
	}

	private void Update()
	{
		// Counts frames and removes the component at 100; resizing itself only happens once, in
		// Start.
		times++;
		if (times == 100)
		{
			UnityEngine.Object.Destroy(this);
		}
	}

	private void Resize()
	{
		// Extra factor applied after the ratios in the Square and Normal cases: 2 for the 1024x768
		// reference, 1.6 for 640x960.
		float scale = 2f;
		if (deviceType)
		{
			scale = 2f;
			defaultScreenWidth = 1024f;
			defaultScreenHeight = 768f;
			// The longer real side becomes the width here, so a portrait screen still compares
			// against the landscape reference; the other branch does the opposite.
			if (UnityEngine.Screen.width > UnityEngine.Screen.height)
			{
				currentScreenWidth = UnityEngine.Screen.width;
				currentScreenHeight = UnityEngine.Screen.height;
			}
			else
			{
				currentScreenWidth = UnityEngine.Screen.height;
				currentScreenHeight = UnityEngine.Screen.width;
			}
		}
		else
		{
			scale = 1.6f;
			defaultScreenWidth = 640f;
			defaultScreenHeight = 960f;
			if (UnityEngine.Screen.width > UnityEngine.Screen.height)
			{
				currentScreenWidth = UnityEngine.Screen.height;
				currentScreenHeight = UnityEngine.Screen.width;
			}
			else
			{
				currentScreenWidth = UnityEngine.Screen.width;
				currentScreenHeight = UnityEngine.Screen.height;
			}
		}
		deltaScreenWidth = currentScreenWidth / defaultScreenWidth;
		deltaScreenHeight = currentScreenHeight / defaultScreenHeight;
		if (type != Type.No)
		{
			currentScale = mTransform.localScale;
			// Position is read from the parent but written to this transform further down.
			currentPosition = mTransform.parent.localPosition;
			switch (type)
			{
			case Type.FullScreen:
				// Stretches x by real aspect over reference aspect: 2048x1536 against 1024x768
				// gives 2048 / (1024 * 2) = 1, so x becomes x + 2.
				mTransform.localScale = new Vector3(mTransform.localScale.x * ((float)UnityEngine.Screen.width / (defaultScreenWidth * ((float)UnityEngine.Screen.height / defaultScreenHeight))) + 2f, mTransform.localScale.y + 2f, 1f);
				break;
			case Type.Square:
				// Square with Both or No reruns Resize as Normal; that call also does the move and
				// stretch steps, and the return keeps them from running twice.
				if (relatively == Relatively.Both || relatively == Relatively.No)
				{
					type = Type.Normal;
					Resize();
					return;
				}
				else
				{
					if (relatively == Relatively.X)
					{
						// One ratio for both axes keeps the element's aspect.
						mTransform.localScale = new Vector3(currentScale.x * deltaScreenWidth, currentScale.y * deltaScreenWidth, 1f);
					}
					else
					{
						mTransform.localScale = new Vector3(currentScale.x * deltaScreenHeight, currentScale.y * deltaScreenHeight, 1f);
					}
					mTransform.localScale *= scale;
				}
				break;
			case Type.Normal:
				switch (relatively)
				{
				case Relatively.Both:
					// With ratios 2 and 2 and factor 2, scale (1,1,1) becomes (2,2,1) and then
					// (4,4,2), since the multiply also reaches z.
					mTransform.localScale = new Vector3(currentScale.x * deltaScreenWidth, currentScale.y * deltaScreenHeight, 1f);
					mTransform.localScale *= scale;
					break;
				case Relatively.X:
					mTransform.localScale = new Vector3(currentScale.x * deltaScreenWidth, currentScale.y * deltaScreenWidth, currentScale.x * deltaScreenWidth);
					mTransform.localScale *= scale;
					break;
				case Relatively.Y:
					mTransform.localScale = new Vector3(currentScale.x * deltaScreenHeight, currentScale.y * deltaScreenHeight, currentScale.x * deltaScreenHeight);
					mTransform.localScale *= scale;
					break;
				case Relatively.No:
					break;
				}
				break;
			}
			// Keeps the position's share of the reference: x' = currentScreenWidth * x /
			// defaultScreenWidth, so x 100 on a 2048-wide screen against 1024 becomes 200; x 0
			// gives an infinite percent and x' 0.
			percentX = defaultScreenWidth / currentPosition.x;
			percentY = defaultScreenHeight / currentPosition.y;
			mTransform.localPosition = new Vector3(currentScreenWidth / percentX, currentScreenHeight / percentY, mTransform.localPosition.z);
		}
		if (moveActive)
		{
			Transform transform = mTransform.parent;
			float scaleX = transform.localScale.x;
			float scaleY = transform.localScale.y;
			// Divides the parent's scale by each higher ancestor's scale up to and including the
			// one named Anchor; the hierarchy must contain one, or the walk reaches a null parent.
			while (transform.name != "Anchor")
			{
				transform = transform.parent;
				scaleX /= transform.localScale.x;
				scaleY /= transform.localScale.y;
			}
			switch (moveFrom)
			{
			case From.Up:
				// Places the element pixels, scaled by the height ratio, below the top edge:
				// height 1536, scaleY 1, pixels 50 and ratio 2 give 768 - 100 = 668.
				mTransform.localPosition = new Vector3(mTransform.localPosition.x, (float)UnityEngine.Screen.height * 0.5f / scaleY - pixels * deltaScreenHeight / scaleY, mTransform.localPosition.z);
				break;
			case From.Bottom:
				mTransform.localPosition = new Vector3(mTransform.localPosition.x, (float)UnityEngine.Screen.height * -0.5f / scaleY + pixels * deltaScreenHeight / scaleY, mTransform.localPosition.z);
				break;
			case From.Right:
				mTransform.localPosition = new Vector3((float)UnityEngine.Screen.width * 0.5f / scaleX - pixels * deltaScreenWidth / scaleX, mTransform.localPosition.y, mTransform.localPosition.z);
				break;
			case From.Left:
				mTransform.localPosition = new Vector3((float)UnityEngine.Screen.width * -0.5f / scaleX + pixels * deltaScreenWidth / scaleX, mTransform.localPosition.y, mTransform.localPosition.z);
				break;
			}
		}
		if (scaleFullActive)
		{
			// Same aspect stretch as FullScreen, with x also divided by the parent's x scale.
			mTransform.localScale = new Vector3(mTransform.localScale.x * ((float)UnityEngine.Screen.width / (defaultScreenWidth * ((float)UnityEngine.Screen.height / defaultScreenHeight))) / base.transform.parent.localScale.x + 2f, mTransform.localScale.y + 2f, 1f);
		}
	}

	/// <summary>
	/// Scaling rule used by Resize; No skips both the scaling and the proportional position step.
	/// </summary>
	public enum Type
	{
		No,
		Normal,
		Square,
		FullScreen
	}

	/// <summary>
	/// Ratio that drives the scale: X the width ratio, Y the height ratio, Both each on its own
	/// axis, No none.
	/// </summary>
	public enum Relatively
	{
		No,
		X,
		Y,
		Both
	}

	/// <summary>
	/// Screen edge from which the moveActive step measures pixels.
	/// </summary>
	public enum From
	{
		Up,
		Bottom,
		Right,
		Left
	}

	public enum Scale
	{
		X,
		Y
	}
}
