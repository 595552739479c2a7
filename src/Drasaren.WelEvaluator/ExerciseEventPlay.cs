using Drasaren.WelEvaluator;

namespace Drasaren
{
    namespace WelEvaluator
    {
        // What the play-along keeps of an event: what to play, when, and how it was played.
        public partial class ExerciseEvent
        {
            public float startTime;
            public float duration;
            public sbyte[] frets;
            public ActionType[] actions;
            public sbyte[] fingers;
            public string shortName;
            public string longName;

            public bool evaluated;
            // 0-100: how much of the event was heard
            public float score;
            // song time of the heard onset (0 = none heard)
            public float detectedOnsetTime;
            // semitones the heard note was below the expected one (single notes)
            public int detectedPitchOffset;
            // the evaluation's analysis of the event, for display
            public float[] pfGetData_ = new float[0];

            // what the bend evaluator found, per string: onset time, bend probability (0-100), salience at the onset
            public float[] bendOnsetTimes = new float[6];
            public float[] bendProbabilities = new float[6];
            public float[] salienceRatiosAtOnset = new float[6];
            public float pitchFuzzinessFactor;
            public float salienceRatioAtWindowMax;
            // 0 = bend found, 1 = no onset, 2 = onset but no bend
            public sbyte bendDetectionState;

            public void reset()
            {
                evaluated = false;
                score = 0f;
                detectedOnsetTime = 0f;
                detectedPitchOffset = 0;
                resetEvaluationDataToZero();
            }
        }
    }
}
