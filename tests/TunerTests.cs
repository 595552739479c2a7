/*
 * Tests the tuner by writing a synthetic tone to a WAV file and handing it to the app as the
 * microphone. Each test then reads what the tuner shows: the note letter, the cents, the needle,
 * which strings are marked tuned, and the switch between pegs and auto mode. StartTuner sets the
 * recording and some PlayerPrefs before the app starts, and the optional setUp adds more. A test
 * that starts the tuner clears the microphone variable in finally, so later tests do not hear its
 * tone. Note names and octaves come from Tuner's static functions alone.
 */
using System;
using System.IO;
using System.Linq;
using Drasaren.WelEvaluator;
using UnityEngine;
using Xunit;

// Tune by microphone; pick a string by hand, auto mode, reference tone
public class TunerTests
{
	internal static TunerGUI StartTuner(float hz, float seconds = 4f, Action setUp = null)
	{
		var folder = TestEngine.Fresh();
		var wav = Path.Combine(folder, "string.wav");
		// A tone at hz with amplitude 0.3, plus its second harmonic at 0.15; hz of 0 gives
		// silence. For example, 110 Hz is A2, MIDI 45.
		var tone = Enumerable.Range(0, (int)(44100 * seconds)).Select(i => hz == 0 ? 0f : (float)(0.3 * Math.Sin(i * 2 * Math.PI * hz / 44100) + 0.15 * Math.Sin(i * 4 * Math.PI * hz / 44100))).ToArray();
		Wav.Write(wav, tone, 44100, 1);
		Environment.SetEnvironmentVariable("UNITY_MICROPHONE", wav);
		PlayerPrefs.SetInt("sessionCount", 5);
		PlayerPrefs.SetInt("TutorialInstrument", 1);
		// Runs after the defaults and before the app starts, so a test can override any
		// PlayerPrefs the app reads at start.
		setUp?.Invoke();
		ShellTests.StartApp();
		return GUIChooser.Instance.root;
	}

	[Fact]
	public void A110HzStringIsFoundInTuneAndMarkedTuned()
	{
		try
		{
			var tuner = StartTuner(110f);
			Engine.Run(1.5f);
			Assert.Equal("A", tuner.letterDisplay.text);
			Assert.True(tuner.letterDisplay.gameObject.activeSelf);
			Assert.InRange(tuner.tunerHistory.tunerObject.GetCentsDeviation(), -2f, 2f);
			// 110 Hz is the A string, index 1 of the guitar's six.
			Assert.True(tuner.tunerHistory.stringsTuned[1]);
			Assert.True(tuner.tunerHistory.audioSource.isPlaying);
			TestEngine.Assert.NoErrors();
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	// the last string of the guitar tuned: the first "tuned" prompt comes again two sessions on, a later one never
	[Fact]
	public void EveryStringTunedPromptsAgainOnlyAfterTheFirstPrompt()
	{
		try
		{
			foreach (int previous in new[] { -5, 1 })
			{
				var tuner = StartTuner(110f, 4f, () => { PlayerPrefs.SetInt("Rated", 1); PlayerPrefs.SetInt("TunedPreviousTime", previous); });
				// Every string except A is marked tuned, so hearing A completes the guitar.
				for (int i = 0; i < 6; i++) tuner.tunerHistory.stringsTuned[i] = i != 1;
				Engine.Run(1.5f);
				// A stored -5 is replaced by the current session count. A stored 1 is replaced by
				// 20000.
				Assert.Equal(previous == -5 ? tuner.sessionCount : 20000, PlayerPrefs.GetInt("TunedPreviousTime"));
			}
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	[Fact]
	public void A112HzStringIs31CentsSharpAndNotTuned()
	{
		try
		{
			var tuner = StartTuner(112f);
			Engine.Run(1.5f);
			Assert.Equal("A", tuner.letterDisplay.text);
			// 1200·log2(112/110) ≈ 31.2 cents, inside the 29 to 33 range.
			Assert.InRange(tuner.tunerHistory.tunerObject.GetCentsDeviation(), 29f, 33f);
			Assert.Equal("+4", tuner.needleCents.text);
			Assert.False(tuner.tunerHistory.stringsTuned.Any(t => t));
			TestEngine.Assert.NoErrors();
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	[Fact]
	public void SilenceShowsNoNote()
	{
		try
		{
			var tuner = StartTuner(0f);
			Engine.Run(1.5f);
			Assert.False(tuner.tunerHistory.tunerObject.IsSomethingLooksLikeANote());
			// With nothing that looks like a note, the string index is -1 and the level bar stays
			// at 0.
			Assert.Equal(-1, tuner.tunerHistory.tunerObject.ExtractStringIndex());
			Assert.Equal(0f, tuner.barLeft.value);
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	[Fact]
	public void APegTakesTheTargetAndPlaysItsNoteTheAutoButtonDetectsAgain()
	{
		try
		{
			var tuner = StartTuner(110f);
			Engine.Run(0.5f);
			UICamera.Click(ShellTests.At("Tuner/UI/Instrument/Guitar(Clone)/Buttons/0"));
			Engine.Step();
			Assert.False(tuner.autoMode);
			// Tapping peg 0 leaves auto mode and fixes the target on the low E string.
			Assert.Equal(0, tuner.tunerHistory.tunerObject.ExtractStringIndex());
			var playing = GameObject.Find("Synthesizer").GetComponentsInChildren<AudioSource>().Single(s => s.isPlaying);
			Assert.Equal("E2", playing.clip.name);
			// The reference tone is the E2 clip at its own pitch, unchanged.
			Assert.Equal(1f, playing.pitch);

			// the A string heard against the low E target is the wrong string
			Engine.Run(1.5f);
			// The 110 Hz tone stays on, so against target 0 the tuner reports string 1 as the
			// wrong string and leaves 0 untuned.
			Assert.Equal(1, tuner.tunerHistory.tunerObject.ExtractStringIndexWrong());
			Assert.False(tuner.tunerHistory.stringsTuned[0]);

			UICamera.Click(ShellTests.At("Tuner/UI/Auto"));
			Engine.Run(1f);
			Assert.True(tuner.autoMode);
			// Back in auto, detection again finds the A string from the tone.
			Assert.Equal(1, tuner.tunerHistory.tunerObject.ExtractStringIndex());
			// the first use of auto explains it once
			Assert.Equal("Tap a peg to tune one string, or Auto to detect it", ShellTests.At("Warnings/Warning(Clone)/Text").GetComponent<UILabel>().text);
			UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));
			TestEngine.Assert.NoErrors();
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	[Fact]
	public void NoteNamesFollowTheConvention()
	{
		Assert.Equal("A#", Tuner.getNote(46, Tuner.Convention.English, true));
		Assert.Equal("Bb", Tuner.getNote(46, Tuner.Convention.English, false));
		// Both conventions write 46 as a flat, but the German one calls it B, where English calls
		// it Bb.
		Assert.Equal("B", Tuner.getNote(46, Tuner.Convention.German, false));
		Assert.Equal("H", Tuner.getNote(47, Tuner.Convention.German, true));
		Assert.Equal("Sol", Tuner.getNote(43, Tuner.Convention.NeoLatin, true));
		// Octaves turn over at C, as in MIDI 60 = C4. So 40 (E2) is in octave 2 and 35 (B1) in
		// octave 1.
		Assert.Equal(2, Tuner.getOctave(40));
		Assert.Equal(1, Tuner.getOctave(35));
	}
}
