/*
 * Builds small exercise definitions as INI text, loads them through ExerciseAPI, and drives note
 * evaluation from synthesized microphone audio. That audio comes either from a WAV file named in
 * UNITY_MICROPHONE or is fed straight to a WelEvaluator in 20 ms chunks. Head supplies a 120 BPM
 * song with 192 ticks per beat, Note appends single-string events, Pluck renders notes, Start
 * resets and loads a song, and RunInRealTime paces frames to the wall clock. Other facts cover the
 * playback track, the time-to-position mapper, the fretboard heat map and the difficulty estimate.
 */
using System;
using System.IO;
using System.Linq;
using LanleTor;
using UnityEngine;
using Xunit;

// A song's notes evaluated from the microphone; the song clock; the fretboard heat map
public class PlayAlongTests
{
	/// <summary>
	/// At 192 ticks per beat and 120 BPM a tick lasts 0.5 / 192 s; the tuning lists the open
	/// strings as MIDI numbers, low E (40) first.
	/// </summary>
	const string Head = "[format]\nversionMajor=2\n[song]\nbeatLength=192\nstartTime=0\nendTime=4\ntuning=40,45,50,55,59,64\n[event0]\ntype=3\ntime=0\ntempo=120\n";

	// A note on one string (0 = low E) at a beat (half a second at 120 BPM).
	static string Note(int n, int beat, int stringIndex, int fret)
	{
		// Only the chosen string gets a value and the rest get -1, so string 0 at fret 3 gives
		// 3,-1,-1,-1,-1,-1.
		string frets = string.Join(",", Enumerable.Range(0, 6).Select(s => s == stringIndex ? fret : -1));
		string downStroke = string.Join(",", Enumerable.Range(0, 6).Select(s => s == stringIndex ? 2 : -1));
		// The event's time is in ticks, so beat 2 lands at tick 384, one second in, and lasts one
		// beat.
		return "[event" + n + "]\ntype=1\ntime=" + beat * 192 + "\nduration=192\nLH=" + frets + "\nRH=" + downStroke + "\nF=" + frets + "\n";
	}

	// Adds a plucked note (half a second) to the samples at the given second.
	internal static void Pluck(float[] samples, int rate, int midi, double at)
	{
		// The note spans rate / 2 samples from its start index and decays as it goes; MIDI 69
		// gives 440 Hz and MIDI 45 gives 110 Hz.
		int from = (int)(at * rate);
		for (int i = 0; i < rate / 2; i++)
			samples[from + i] += (float)(0.5 * Math.Exp(-3.0 * i / rate) * Math.Sin(2 * Math.PI * 440 * Math.Pow(2, (midi - 69) / 12.0) * i / rate));
	}

	static ExerciseSong Start(string ini)
	{
		ExerciseAPI.uninitializeMicAudioProcessing(); // the last test's objects are gone with its engine
		ExerciseAPI.initializeMicAudioProcessing();
		Engine.Step();
		ExerciseSong song = ExerciseAPI.getSong();
		// Clearing the clip leaves the song without a backing track until a caller sets one, as
		// the song clock fact does.
		ExerciseAPI.getExerciseAudioTrack().SetAudioSourceClip(null);
		Assert.True(song.loadExerciseDefinition(ini));
		song.applyExerciseDefinition();
		return song;
	}

	// The song clock follows the system clock, as on a device: frames are run at their real pace.
	static DateTime paceStart;
	/// <summary>
	/// pacedFrames is shared by every call, so facts that pace frames reset it to 0 after
	/// TestEngine.Fresh, which re-anchors paceStart at the next frame.
	/// </summary>
	internal static int pacedFrames;
	internal static void RunInRealTime(float seconds)
	{
		for (int i = 0; i < Mathf.RoundToInt(seconds / Engine.FrameDelta); i++)
		{
			if (pacedFrames++ == 0) paceStart = DateTime.Now;
			Engine.Step();
			// Frame n is due n · FrameDelta after the anchor; a frame that is already late skips
			// the sleep, so the pace catches up instead of drifting.
			TimeSpan wait = paceStart.AddSeconds(pacedFrames * Engine.FrameDelta) - DateTime.Now;
			if (wait > TimeSpan.Zero) System.Threading.Thread.Sleep(wait);
		}
	}

	[Fact]
	public void NotesPlayedRightAreEvaluatedCorrectWithTheirOnsetsAndAWrongNoteIsNot()
	{
		TestEngine.Fresh();
		pacedFrames = 0;
		// G2, A2, B2, C3 expected at 1, 1.5, 2 and 2.5 s; the third is played as E3
		int[] played = { 43, 45, 52, 48 };
		var samples = new float[44100 * 5];
		// Each pluck lands 0.1 s after its note's start, inside the ±0.15 s onset window checked
		// below.
		for (int k = 0; k < played.Length; k++) Pluck(samples, 44100, played[k], 1.1 + 0.5 * k);
		string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
		Wav.Write(wav, samples, 44100, 1);
		Environment.SetEnvironmentVariable("UNITY_MICROPHONE", wav);
		try
		{
			// Beats 2 to 5 start at 1, 1.5, 2 and 2.5 s; low E fret 3 is 43, open A is 45, A fret
			// 2 is 47 and A fret 3 is 48, so only the third, played as 52, mismatches.
			ExerciseSong song = Start(Head + Note(1, 2, 0, 3) + Note(2, 3, 1, 0) + Note(3, 4, 1, 2) + Note(4, 5, 1, 3));
			song.StartCoroutine(song.startExercise());
			RunInRealTime(3.3f);
			Assert.Equal(4, song.getNumberOfTrackEvents());
			Assert.Equal(new[] { true, true, false, true }, Enumerable.Range(0, 4).Select(i => song.isExerciseEventCorrect(i)));
			Assert.All(Enumerable.Range(0, 4), i => Assert.True(song.isExerciseEventEvaluated(i)));
			foreach (int i in new[] { 0, 1, 3 })
				Assert.InRange(song.getExerciseEventDetectedOnsetTime(i) - song.getExerciseEventStartTime(i), -0.15f, 0.15f);
			TestEngine.Assert.NoErrors();
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	[Fact]
	public void TheSongsOwnOutputThatTheMicrophoneHearsIsNotTakenForThePlayer()
	{
		foreach (bool playerPlays in new[] { false, true })
		{
			// A2 expected at 1 s; the speakers play it too, and the microphone hears them (and the player 30 ms later)
			var evaluator = new Drasaren.WelEvaluator.WelEvaluator(24000f);
			var none = Drasaren.WelEvaluator.ActionType.none;
			evaluator.addChord(1f, 0.5f, new sbyte[] { -1, 0, -1, -1, -1, -1 }, new[] { none, Drasaren.WelEvaluator.ActionType.down, none, none, none, none }, new sbyte[6], "", "", null, false);
			float[] speakers = new float[44100 * 2], microphone = new float[24000 * 2];
			Pluck(speakers, 44100, 45, 1.0);
			Pluck(microphone, 24000, 45, 1.0);
			if (playerPlays) Pluck(microphone, 24000, 45, 1.03);
			for (int chunk = 0; chunk < 100; chunk++)
			{
				// Both streams are cut into 20 ms chunks, 882 samples at 44100 Hz and 480 at 24000
				// Hz, and the last argument counts the reference samples sent so far.
				evaluator.updateWithLatestRefAudio(speakers.Skip(chunk * 882).Take(882).ToArray(), 882, 44100, (chunk + 1) * 882);
				evaluator.updateWithLatestMicAudio(microphone.Skip(chunk * 480).Take(480).ToArray(), 480, (chunk + 1) * 882, Drasaren.WelEvaluator.EvaluationMode.performingExercise, null, 44100);
			}
			Assert.True(evaluator.chordInfos[0].evaluated);
			// Without the delayed pluck the microphone holds only the speakers' note, which must
			// score 70 or less; with it, the player's note must score above 70.
			Assert.Equal(playerPlays, evaluator.chordInfos[0].score > 70f);
		}
	}

	[Fact]
	public void NotesPlayedOverStringsThatStillSoundAreHeard()
	{
		// the open strings up and down, a note every half second from 1 s, each left ringing for 1.5 s; the sixth is
		// played 0.1 s early, the ninth a fourth too high
		int[] strings = { 0, 1, 2, 3, 4, 5, 4, 3, 2, 1, 0, 1 };
		sbyte[] open = { 40, 45, 50, 55, 59, 64 };
		var evaluator = new Drasaren.WelEvaluator.WelEvaluator(24000f);
		var microphone = new float[24000 * 9];
		for (int k = 0; k < strings.Length; k++)
		{
			var frets = Enumerable.Range(0, 6).Select(s => (sbyte)(s == strings[k] ? 0 : -1)).ToArray();
			var actions = frets.Select(f => f < 0 ? Drasaren.WelEvaluator.ActionType.none : Drasaren.WelEvaluator.ActionType.down).ToArray();
			evaluator.addChord(1f + 0.5f * k, 0.5f, frets, actions, new sbyte[6], "", "", null, false);
			// Index 8 is raised 5 semitones, so its pitch no longer matches the open string
			// expected.
			double hz = 440 * Math.Pow(2, (open[strings[k]] + (k == 8 ? 5 : 0) - 69) / 12.0);
			// Index 5 starts 0.1 s early, at 3.4 s instead of 3.5 s, which the onset range checked
			// below brackets.
			int from = (int)((1.0 + 0.5 * k - (k == 5 ? 0.1 : 0)) * 24000);
			for (int i = 0; i < 36000; i++) microphone[from + i] += (float)(0.4 * Math.Exp(-2.0 * i / 24000) * Math.Sin(2 * Math.PI * hz * i / 24000));
		}
		// 450 chunks of 480 samples cover all 216000 samples of the 9 s buffer, enough for the
		// last note, starting at 6.5 s, to ring out.
		for (int chunk = 0; chunk < 450; chunk++)
		{
			evaluator.updateWithLatestMicAudio(microphone.Skip(chunk * 480).Take(480).ToArray(), 480, (chunk + 1) * 882, Drasaren.WelEvaluator.EvaluationMode.performingExercise, null, 44100);
		}
		Assert.Equal(Enumerable.Range(0, 12).Select(k => k != 8), evaluator.chordInfos.Take(12).Select(e => e.evaluated && e.score > 70f));
		Assert.InRange(evaluator.chordInfos[5].detectedOnsetTime, 3.35f, 3.45f);
	}

	[Fact]
	public void TheSongClockPlaysPausesSeeksLoopsOnMeasuresAndPlaysSlowerAtTheSamePitch()
	{
		TestEngine.Fresh();
		pacedFrames = 0;
		var capture = new GameObject("Listener").AddComponent<DspTests.Capture>();
		capture.gameObject.AddComponent<AudioListener>();
		string ini = Head.Replace("endTime=4", "endTime=16");
		for (int n = 1; n <= 8; n++) ini += Note(n, (n - 1) * 4, 0, 3);
		ExerciseSong song = Start(ini);
		ExerciseAudioTrack track = ExerciseAPI.getExerciseAudioTrack();
		var clip = AudioClip.Create("A4", 44100 * 20, 1, 44100, false);
		clip.SetData(Enumerable.Range(0, 44100 * 20).Select(i => (float)(0.5 * Math.Sin(2 * Math.PI * 440 * i / 44100))).ToArray(), 0);
		track.SetAudioSourceClip(clip);
		song.StartCoroutine(song.startExercise());
		RunInRealTime(1f);
		Assert.Equal(ExerciseAudioTrack.PlaybackStatus.Playing, track.GetPlaybackStatus());
		Assert.InRange(track.CurrentSongPositionSec(), 0.9f, 1.05f);

		track.PausePlayback();
		RunInRealTime(0.1f);
		float pausedAt = track.CurrentSongPositionSec();
		RunInRealTime(0.5f);
		Assert.Equal(pausedAt, track.CurrentSongPositionSec(), 2);
		track.SetSongPositionSec(5f);
		track.PlayBackAudioTrack();
		RunInRealTime(0.5f);
		Assert.InRange(track.CurrentSongPositionSec(), 5.4f, 5.55f);

		// a loop from 2.3 to 6.6 s snaps to the measures (2 s each), and playing past its end goes back 2 s before its start
		track.SetStartPositionSec(2.3f);
		track.SetEndPositionSec(6.6f);
		Assert.Equal(2f, track.GetStartPositionSec());
		Assert.Equal(6f, track.GetEndPositionSec());
		track.Loop = true;
		track.SetSongPositionSec(5.8f);
		RunInRealTime(0.5f);
		// From 5.8 s, 0.5 s of play passes the 6 s end by 0.3 s, and the jump back to 2 s before
		// the 2 s start lands at 0 s, leaving the clock near 0.3 s.
		Assert.InRange(track.CurrentSongPositionSec(), 0.2f, 0.4f);
		track.Loop = false;

		track.SetPlaybackSpeed(0.5f);
		RunInRealTime(0.5f);
		float before = track.CurrentSongPositionSec();
		capture.left.Clear();
		RunInRealTime(1f);
		// At half speed, one real second advances the song by about half a second.
		Assert.InRange(track.CurrentSongPositionSec() - before, 0.45f, 0.55f);
		// Only the second half of the captured audio is measured, and a result near 440 Hz shows
		// that half-speed playback kept the clip's pitch.
		Assert.InRange(DspTests.Frequency(capture.left.Skip(capture.left.Count / 2).ToList(), 44100), 430, 450);
		TestEngine.Assert.NoErrors();
	}

	[Fact]
	public void WithNotesFasterThanTheHighwaysTopSpeedTimeZeroStaysAtPositionZero()
	{
		TestEngine.Fresh();
		string ini = Head;
		// Each note shrinks to 48 ticks, a quarter beat or 0.125 s.
		for (int n = 1; n <= 8; n++) ini += Note(n, n, 0, 3).Replace("duration=192", "duration=48");
		ExerciseSong song = Start(ini);
		var mapper = new GameObject("Mapper").AddComponent<PlaybackTimeTo3DPositionMapper>();
		mapper.CreateMappingFromExerciseSong(song);
		Assert.Equal(0f, mapper.GetPositionForPlaybackTime(0f), 2);
		mapper.CreateMappingFromExerciseSongPerNote(song);
		Assert.Equal(0f, mapper.GetPositionForPlaybackTime(0f), 2);
		TestEngine.Assert.NoErrors();
	}

	[Fact]
	public void TheHeatMapCountsTheFretsPlayedOnEachString()
	{
		TestEngine.Fresh();
		// The chord event's LH fingers strings 1 to 5, while its F leaves strings 0, 3 and 5 at
		// -1.
		ExerciseSong song = Start(Head + Note(1, 0, 0, 3) + Note(2, 1, 0, 3) + Note(3, 2, 1, 2)
			+ "[event4]\ntype=1\ntime=576\nduration=192\nLH=-1,3,2,0,1,0\nRH=2,2,2,2,2,2\nF=-1,3,2,-1,1,-1\nshortName=C\n");
		var statistics = new GameObject("Statistics").AddComponent<ExerciseEventStatistics>();
		Engine.Step();
		statistics.UpdateFretboardHeatMap();
		Assert.Equal(2, statistics.eventFretsHeatMap[0][3]);
		Assert.Equal(1, statistics.eventFretsHeatMap[1][2]);
		Assert.Equal(1, statistics.eventFretsHeatMap[1][3]);
		// String 5 at fret 0 appears only in the chord's LH, its F being -1 there, so this
		// expected count comes from LH.
		Assert.Equal(1, statistics.eventFretsHeatMap[5][0]);
		TestEngine.Assert.NoErrors();
	}

	// The exercise difficulty, which loading an exercise logs: slow notes on open strings are easier than fast changing chords
	[Fact]
	public void FastChangingChordsAreHarderThanSlowOpenStringsWithinZeroToFifteen()
	{
		TestEngine.Fresh();
		string easy = Head, hard = Head;
		for (int i = 0; i < 4; i++) easy += Note(i + 1, 2 * i, i, 0);
		string[] shapes = { "-1,3,2,0,1,0", "3,2,0,0,0,3", "-1,0,2,2,2,0", "0,2,2,1,0,0" };
		for (int i = 0; i < 16; i++)
			hard += "[event" + (i + 1) + "]\ntype=1\ntime=" + i * 96 + "\nduration=96\nLH=" + shapes[i % 4] + "\nRH=2,2,2,2,2,2\nF=-1,-1,-1,-1,-1,-1\n";
		float easyEstimate = Start(easy).getExerciseDifficultyEstimate();
		float hardEstimate = Start(hard).getExerciseDifficultyEstimate();
		Assert.InRange(easyEstimate, 0f, hardEstimate - 1f);
		Assert.InRange(hardEstimate, easyEstimate, 15f);
		// A single open-string note must rate exactly 0.
		Assert.Equal(0f, Start(Head + Note(1, 0, 0, 0)).getExerciseDifficultyEstimate());
	}
}
