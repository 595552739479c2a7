// Stand-ins for the native plugins of the iOS build and UniWebView's plugin: the calls are recorded
// (Calls) or ignored; nothing native runs here.
using System.Collections.Generic;
using UnityEngine;

public static class NativeCalls
{
	/// <summary>The native calls the app made, one line each.</summary>
	public static readonly List<string> Calls = new List<string>();
}

public static class iOS7Microphone
{
	public static void iOS7CheckMicrophone(string title, string message, string button) { NativeCalls.Calls.Add("iOS7CheckMicrophone " + title); }
}

public static class iosAudio
{
	public static void RerouteAudioToSpeaker() { NativeCalls.Calls.Add("RerouteAudioToSpeaker"); }
}

public static class iOSWarningWindow
{
	public static void ShowWarningWindow(string title, string text, string button) { NativeCalls.Calls.Add("ShowWarningWindow " + title + ": " + text); }
}

/// <summary>The iOS audio session's latencies; zero here (no native session).</summary>
public class iosAudioManager : MonoBehaviour
{
	public double IOBufferDuration;
	public double InputLatency;
	public double PlatformRoundTripLatency;
}

public static class UniWebViewPlugin
{
	/// <summary>The videos the web view was asked to play.</summary>
	public static readonly List<string> PlayedVideos = new List<string>();

	/// <summary>Nothing is shown here: the video ends at once, and its close is reported in the next frame.</summary>
	public static void PlayVideo(string url, System.Action closed)
	{
		PlayedVideos.Add(url);
		Engine.FrameStart += Close;
		void Close() { Engine.FrameStart -= Close; closed(); }
	}

	public static int ScreenWidth() { return Screen.width; }
	public static int ScreenHeight() { return Screen.height; }
}
