namespace Drasaren
{
    namespace WelEvaluator
    {
        // Expression used by ExerciseEvent

        // An Expression is an evaluation criteria that is associated with an ExerciseEvent
        public class Expression
        {
            public ExpressionType expressionType;
            public float semitones; // how far the bend goes

            // The bend evaluator's result: run over this expression, found (100) or not (0), and where the bend went.
            public bool evaluated;
            public float detectionScore;
            public float bendPosition;
            public float displayDuration;
            public float timeBeginEval;


            // For fine grained algorithms to evaluate bends
            public bool ignore;
            public sbyte state;

            public sbyte state2;
            public float msAtTest;


            public Expression(ExpressionType expressionType = ExpressionType.none, float displayDuration = 0f)
            {
                this.expressionType = expressionType;

                this.displayDuration = displayDuration;
                // -1 marks "evaluation not started"; msAtTest uses the same convention.
                timeBeginEval = -1f;

                ignore = false;
                state = 0;
                state2 = 0;
                msAtTest = -1f;

            }

            /// <summary>
            /// Copies setup and state, but not evaluated, detectionScore or bendPosition. Those
            /// start at false and 0.
            /// </summary>
            public Expression(Expression original) // used for copying song level exlpression template into current song
            {
                expressionType = original.expressionType;
                semitones = original.semitones;
                displayDuration = original.displayDuration;
                timeBeginEval = original.timeBeginEval;

                ignore = original.ignore;
                state = original.state;
                state2 = original.state2;
                msAtTest = original.msAtTest;

            }



            // Resets Expression so the Exercise can be played again
            public void resetEvaluationData()
            {
                // Keeps semitones, detectionScore, bendPosition and msAtTest.
                timeBeginEval = -1f;

                ignore = false;
                evaluated = false;
                state = 0;
                state2 = 0;
            }

            /// <summary>
            /// Any new bend ExpressionType has to be added here, or it is treated as a non-bend.
            /// </summary>
            public bool isBend()
            {
                switch (expressionType)
                {
                    case ExpressionType.bend:
                    case ExpressionType.bendHold:
                    case ExpressionType.bendRelease:
                    case ExpressionType.bendHoldRelease:
                    case ExpressionType.preBendRelease:
                    case ExpressionType.preBendHoldRelease:
                    case ExpressionType.bendReleaseBendRelease:
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
