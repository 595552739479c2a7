/*
 * Keeps a MicSignalFeeder recording while the app is in the foreground and stops it on pause.
 * Update counts frames while recording is wanted, and past 60 frames it calls StartRecording only
 * if the feeder is stopped and reports more than 60 frames without data.
 */
using Drasaren.Microphone;
using UnityEngine;

public class MicrophoneRecordingKicker : MonoBehaviour
{
	public MicSignalFeeder mic;

	int framesToKickRecording;

	bool shouldBeRecording = true;

	void Update()
	{
		if (shouldBeRecording)
		{
			++framesToKickRecording;
		}
		else
		{
			framesToKickRecording = 0;
		}
		if (framesToKickRecording > 60 && shouldBeRecording && mic != null)
		{
			if (!mic.IsRecording() && mic.numFramesRecordingButNoData > 60)
			{
				bool microphoneSuccessfullyStartedRecording = mic.StartRecording();
				Debug.Log("MicrophoneRecordingKicker, microphoneSuccessfullyStartedRecording = " + microphoneSuccessfullyStartedRecording);
			}
			// Reset after every check, so a check runs once per 61 frames.
			framesToKickRecording = 0;
		}
	}

	void OnApplicationPause(bool applicationPaused)
	{
		HandleApplicationFocusAndPause(!applicationPaused);
	}

	void HandleApplicationFocusAndPause(bool aShouldBeRecording)
	{
		shouldBeRecording = aShouldBeRecording;
		Debug.Log("MicrophoneRecordingKicker status changed, should be recording = " + aShouldBeRecording);
		// Restarts the count so the first check after resuming waits a full 61 frames.
		framesToKickRecording = 0;
		if (!shouldBeRecording && mic != null)
		{
			Debug.Log("MicrophoneRecordingKicker stopping recording");
			mic.StopRecording();
		}
	}
}
