using System.Linq;
using Drasaren.WelEvaluator;
using Xunit;

// J22: bend evaluation and the evaluation windows
public class BendTests
{
	const int Bins = 100, Base = 40, PerSemitone = 4, Frames = 200;

	// A note on the fourth string (its fret's MIDI value 7) at 0.5 s that should be bent up a whole tone, heard in
	// 10 ms frames of pitch salience (four bins a semitone): it starts on its fret and, after 0.1 s, rises by the
	// semitones played, a bin a frame, and stays there.
	static Expression Evaluate(float semitonesPlayed)
	{
		var frames = new FrameData[Frames];
		for (int f = 0; f < Frames; f++)
		{
			float t = f * 0.01f;
			var frame = new FrameData(1, 6, 1, 1, 1, 1) { time = t, salience = Enumerable.Repeat(0.01f, Bins).ToArray(), windowSalienceMax = 1f, salienceSum = 1f, yinSalience = 1f, pitchFuzziness = 1f, pitchFuzzinessNorm = 1f };
			if (t >= 0.5f && t < 1.3f)
			{
				int rise = UnityEngine.Mathf.RoundToInt(semitonesPlayed * PerSemitone);
				frame.salience[Base + UnityEngine.Mathf.Clamp(f - 60, 0, rise)] = 1f;
			}
			frames[f] = frame;
		}
		var bend2 = new Expression(ExpressionType.bend, 0.5f) { semitones = 2f };
		var e = new ExerciseEvent(6) { timeInFile = 0.5f, displayDuration = 0.8f };
		e.expressionsForPadding = new Expression[6];
		e.expressionsForPadding[3] = bend2;
		e.midiNoteValues[3] = 7;
		var evaluator = new BendEvaluator(5, 0.01f, 0.5f, BendEvaluationMode.performingExercise);
		evaluator.resetEvaluatorState();
		evaluator.EvaluateBend(new[] { e }, 1, 0, 3, Frames - 1, 0, true, 0.1f, 0.2f, EvaluationMode.global, frames, null, Base, PerSemitone, 1f, 0f, 1f, new sbyte[6]);
		return bend2;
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
