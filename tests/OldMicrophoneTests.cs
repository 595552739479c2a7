/*
 * Feeds a 5 s, 220 Hz tone file to the older microphone feeder through the UNITY_MICROPHONE
 * variable, records it with the recorder and compares the clip with the tone. It then checks that
 * a sink removed and re-added under one tag still receives audio, that the recording plays back,
 * and that the kicker restarts a stopped feeder.
 */
using System;
using System.IO;
using System.Linq;
using Drasaren.MicrophoneOld;
using UnityEngine;
using Xunit;

// The older microphone path records 4 s and plays it back
public class OldMicrophoneTests
{
	[Fact]
	public void RecorderHoldsTheMicrophoneSamplesAndPlaysThemBack()
	{
		TestEngine.Fresh();
		var wav = Path.Combine(Application.persistentDataPath, "mic.wav");
		// Each sample is rounded to a whole 16-bit step before scaling, so the values survive the
		// WAV round trip unchanged and the recording can be compared for exact equality.
		var tone = Enumerable.Range(0, 24000 * 5).Select(i => (float)Math.Round(Math.Sin(i * 2 * Math.PI * 220 / 24000) * 8000) / 32768f).ToArray();
		Wav.Write(wav, tone, 24000, 1);
		Environment.SetEnvironmentVariable("UNITY_MICROPHONE", wav);
		try
		{
			var micObject = new GameObject("Mic");
			var feeder = micObject.AddComponent<MicSignalFeederOld>();
			micObject.AddComponent<MicrophoneRecordingKickerOld>().mic = feeder;
			var recorder = new GameObject("Recorder").AddComponent<MicSignalRecorderOld>();
			recorder.MicSignalFeeder = feeder;
			Engine.Step();
			Assert.True(feeder.StartRecording());
			recorder.StartRecording();
			// Running a little past 4 s lets the recorder fill its 4 s clip and stop.
			Engine.Run(4.2f);
			Assert.False(recorder.IsRecording());
			var clip = recorder.GetComponent<AudioSource>().clip;
			var recorded = new float[clip.samples];
			clip.GetData(recorded, 0);
			Assert.Equal(24000 * 4, recorded.Length);
			Assert.Equal(tone.Take(recorded.Length), recorded);

			// a sink taken off and put back under its tag before the next frame goes on hearing
			int heard = 0;
			MicSignalFeederOld.AudioSignalSink sink = (samples, count, channels, at) => heard++;
			feeder.AddAudioSignalSink(sink, "test");
			feeder.RemoveAudioSignalSink("test");
			feeder.AddAudioSignalSink(sink, "test");
			Engine.Run(0.2f);
			Assert.True(heard > 0);

			recorder.PlayRecordedClip();
			Engine.Step();
			Assert.True(recorder.IsRecordedClipPlaying());

			// the kicker restarts a microphone that stopped
			feeder.StopRecording();
			Engine.Run(1.2f);
			Assert.True(feeder.IsRecording());
			TestEngine.Assert.NoErrors();
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}
}
