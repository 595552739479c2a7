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
