using System.Linq;
using Drasaren.WelEvaluator;
using Xunit;

// J22: bend evaluation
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
}
