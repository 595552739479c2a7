using System;
using System.Linq;
using Drasaren.WelEvaluator;
using PhoneGuitarTab.Tablature.GuitarPro;
using Xunit;

// Bend evaluation and the evaluation windows
public class BendTests
{
	// The evaluator's frames: a frame every WelEvaluator.frameSeconds, its salience in WelEvaluator.binsPerSemitone bins a semitone.
	const int Bins = 100, Base = 40, PerSemitone = WelEvaluator.binsPerSemitone;
	static readonly int Frames = (int)(2f / WelEvaluator.frameSeconds);

	// A note on the fourth string (its fret's MIDI value 7) at 0.5 s that should be bent up by the semitones expected,
	// heard in frames of pitch salience: it starts on its fret and, after 0.1 s, rises by the semitones played in the
	// seconds given, and stays there. copied: the bend is a copy of the song's bend, as a template is copied into a song.
	static Expression Evaluate(float semitonesPlayed, float riseSeconds = 0.08f, float semitonesExpected = 2f, bool copied = false)
	{
		var frames = new FrameData[Frames];
		for (int f = 0; f < Frames; f++)
		{
			float t = f * WelEvaluator.frameSeconds;
			var frame = new FrameData(1, 6, 1, 1, 1, 1) { time = t, salience = Enumerable.Repeat(0.01f, Bins).ToArray(), windowSalienceMax = 1f, salienceSum = 1f, yinSalience = 1f, pitchFuzziness = 1f, pitchFuzzinessNorm = 1f };
			if (t >= 0.5f && t < 1.3f)
			{
				float risen = UnityEngine.Mathf.Clamp01((t - 0.6f) / riseSeconds);
				frame.salience[Base + UnityEngine.Mathf.RoundToInt(semitonesPlayed * PerSemitone * risen)] = 1f;
			}
			frames[f] = frame;
		}
		var bend = new Expression(ExpressionType.bend, 0.5f) { semitones = semitonesExpected };
		if (copied) bend = new Expression(bend);
		var e = new ExerciseEvent(6) { timeInFile = 0.5f, displayDuration = 0.8f };
		e.expressionsForPadding = new Expression[6];
		e.expressionsForPadding[3] = bend;
		e.midiNoteValues[3] = 7;
		var evaluator = new BendEvaluator(5, WelEvaluator.frameSeconds, 0.5f, BendEvaluationMode.performingExercise);
		evaluator.resetEvaluatorState();
		evaluator.EvaluateBend(new[] { e }, 1, 0, 3, Frames - 1, 0, true, 0.1f, 0.2f, EvaluationMode.global, frames, null, Base, PerSemitone, 1f, 0f, 1f, new sbyte[6]);
		return bend;
	}

	[Fact]
	public void AWholeToneBendIsFoundAndAFlatNoteIsNot()
	{
		var bent = Evaluate(2f);
		Assert.True(bent.evaluated);
		Assert.Equal(100f, bent.detectionScore);
		Assert.Equal(9f, bent.bendPosition);
		var flat = Evaluate(0f);
		Assert.True(flat.evaluated);
		Assert.Equal(0f, flat.detectionScore);
		Assert.Equal(7f, flat.bendPosition);
		Assert.Equal(100f, Evaluate(2f, copied: true).detectionScore);
	}

	[Fact]
	public void ABendAtAPlayersPaceIsFound()
	{
		Assert.Equal(100f, Evaluate(2f, 0.2f).detectionScore);
		Assert.Equal(100f, Evaluate(1f, 0.15f, 1f).detectionScore);
		// half the bend is not the bend
		Assert.Equal(0f, Evaluate(1f, 0.15f).detectionScore);
	}

	// A guitar-like note from the second the song says on: its fret's pitch, bent by the semitones given from 0.1 s on
	// over 0.2 s, for 0.93 s.
	static void Play(float[] samples, int rate, double at, int midi, double bentBy)
	{
		double phase = 0;
		for (int i = 0; i < (int)(0.93 * rate); i++)
		{
			double t = (double)i / rate, risen = Math.Clamp((t - 0.1) / 0.2, 0, 1);
			phase += 2 * Math.PI * 440 * Math.Pow(2, (midi + bentBy * risen - 69) / 12.0) / rate;
			samples[(int)(at * rate) + i] += (float)(0.3 * Math.Exp(-2 * t) * Enumerable.Range(1, 4).Sum(h => Math.Sin(h * phase) / h));
		}
	}

	[Fact]
	public void InPlayABentNoteIsRightAndTheSameNoteHeldFlatIsWrong()
	{
		// a Guitar Pro song at 120 BPM: a bar's rest, then D4 on the G string bent a whole tone (a half note) and E4
		var song = new GpTestFile();
		var rest = (-2, false, 0, 0, new (int, int, bool, int)[0]);
		var bar = new GpTestFile.Bar();
		bar.Beats.Add((-1, false, 0, 0, new[] { (3, 7, false, 100) }));
		bar.Beats.Add((-1, false, 0, 0, new[] { (3, 9, false, 0) }));
		song.Bars.Add(new GpTestFile.Bar { Numerator = 4, Denominator = 4, Beats = { rest } });
		song.Bars.Add(bar);
		song.Bars.Add(new GpTestFile.Bar { Beats = { rest } });
		var file = GpFactory.CreateFile(song.Build());
		var grid = new GuitarProTimeGrid();
		grid.CreateTimeGridFromGuitarProFile(file);
		TestEngine.Fresh();
		ShellTests.StartApp();
		var evaluator = new WelEvaluator(24000f);
		new GuitarProExerciseLoader().LoadGuitarProTrackToEvaluator(evaluator, file, grid, 0, 0, 2);
		// played bent, then again from the start (as the song restarts) held flat
		foreach (bool bent in new[] { true, false })
		{
			evaluator.reset();
			var microphone = new float[24000 * 5];
			Play(microphone, 24000, 2.0, 62, bent ? 2 : 0);
			Play(microphone, 24000, 3.0, 64, 0);
			for (int chunk = 0; chunk < 240; chunk++)
			{
				evaluator.updateWithLatestMicAudio(microphone.Skip(chunk * 480).Take(480).ToArray(), 480, (chunk + 1) * 882, EvaluationMode.performingExercise, null, 44100);
				// the events are decided in their order: E4 waits for the bend before it
				Assert.True(evaluator.chordInfos[0].evaluated || !evaluator.chordInfos[1].evaluated);
			}
			Assert.Equal(ExpressionType.bend, evaluator.chordInfos[0].expressionsForPadding[3].expressionType);
			Assert.Equal(new[] { bent, true }, evaluator.chordInfos.Take(2).Select(e => e.evaluated && e.score > 70f));
		}
		TestEngine.Assert.NoErrors();

		// a seven-string track: a bend on the string the events leave out does not stop the track loading
		var seven = new GpTestFile { Strings = 7 };
		seven.Bars.Add(new GpTestFile.Bar { Numerator = 4, Denominator = 4, Beats = { (-2, false, 0, 0, new[] { (6, 7, false, 100), (5, 5, false, 0) }) } });
		file = GpFactory.CreateFile(seven.Build());
		grid = new GuitarProTimeGrid();
		grid.CreateTimeGridFromGuitarProFile(file);
		evaluator = new WelEvaluator(24000f);
		new GuitarProExerciseLoader().LoadGuitarProTrackToEvaluator(evaluator, file, grid, 0, 0, 0);
		Assert.Equal(5, evaluator.chordInfos[0].frets[5]);
	}

	[Fact]
	public void AnEventIsAffectedWithinItsWindowAndReadyOnceTheWindowHasPassed()
	{
		// single notes at 1 s and 1.5 s, a chord at 2 s; 0.1 s either side, padded 80 ms for a note, 200 ms for a chord
		var events = new[] { 1f, 1.5f, 2f }.Select((t, i) => new ExerciseEvent(6) { timeInFile = t, activeStringCount = i < 2 ? 1 : 3 }).ToArray();
		var frames = new FrameData[1];
		var scope = new EvaluatorTimeScope();
		System.Func<float, int[]> affectedAt = time =>
		{
			frames[0].time = time;
			scope.UpdateEventsAffectedAndEventsReadyToEvaluate(0.1f, events, 3, frames, 0, 0f, 0, 1f, 0f, EvaluationMode.advanceAlways, null, 6);
			return Enumerable.Range(0, 3).Where(scope.isAffected).ToArray();
		};
		Assert.Empty(affectedAt(0.85f));
		Assert.Equal(new[] { 0 }, affectedAt(1.05f));
		Assert.False(scope.isReadyToEval(0));
		Assert.Equal(new[] { 0 }, affectedAt(1.2f));
		Assert.True(scope.isReadyToEval(0));
		Assert.Equal(new[] { 0, 1 }, affectedAt(1.45f));
		Assert.Equal(new[] { 0, 1, 2 }, affectedAt(2.25f));
		Assert.True(scope.isReadyToEval(1));
		Assert.False(scope.isReadyToEval(2));

		// the events affected are walked through once, then -1
		Assert.Equal(new[] { 0, 1, 2, -1 }, Enumerable.Range(0, 4).Select(_ => scope.moveIterationIndex_Affected(EvaluationMode.advanceAlways)));
	}
}
