/*
 * Holds one frame of evaluation state: the time, per-string pitch and bend values, per-evaluation
 * rates, expression mappings, bar values and pass/fail bookkeeping. The constructor sizes each
 * array from its arguments and zeroes the scalars. Because this is a struct that holds array
 * references, copying a FrameData shares its arrays instead of duplicating them.
 */
using UnityEngine;

namespace Drasaren
{
    namespace WelEvaluator
    {
        // FrameData is a struct used to represent the evaluation state at a given time
        public struct FrameData
        {
            /// <summary>
            /// The constructor sets this to -1, before any song time.
            /// </summary>
            public float time; // current time in song
            public float[] pitchDelta;
            public float[] velocity;
            public float[] wavelengthRateOfChange;
            public float[] bendsAmounts;

            public float pitchDeltaVelocity;
            public float waveShapeRateOfChange;
            public int comboCount;
            public float bentStringFrets;
            public float[] exerciseNumberMappings;
            /// <summary>
            /// One row per expression overall, each row the same length as exerciseNumberMappings.
            /// </summary>
            public float[][] expressionNumberMappings;
            public float[] exerciseBarValues;
            public string[] actionId;

            public float barTargetByNoteHitLengthMin;
            public float barTargetByNoteHitAndReleaseLengthMin;
            public float[] stretchLengthEval;

            public float firstFrameOfCalculatedPassFail;
            public float firstFrameOfBufferForPassFail;

            // The frame's pitch salience per bin, and what the bend evaluator weighs at a note's start.
            public float[] salience;
            public float windowSalienceMax, salienceSum, yinSalience, pitchFuzziness, pitchFuzzinessNorm;

            /// <summary>
            /// Only this constructor allocates the arrays; a default FrameData has them null.
            /// </summary>
            public FrameData(int expressionCount, int stringCount, int numberMapping0, int totalExpressions, int exerciseEvaluationsCount, int exerciseExpectationsMapping)
            {
                time = -1.0f;
                pitchDelta = new float[stringCount];
                velocity = new float[exerciseEvaluationsCount];
                wavelengthRateOfChange = new float[exerciseEvaluationsCount];
                bendsAmounts = new float[stringCount];
                pitchDeltaVelocity = 0.0f;
                waveShapeRateOfChange = 0.0f;
                comboCount = 0;
                bentStringFrets = 0.0f;
                // A flat array of expressionCount × numberMapping0 entries. For example, 3 and 4
                // give 12.
                exerciseNumberMappings = new float[expressionCount * numberMapping0];

                expressionNumberMappings = new float[totalExpressions][];
                for (int i = 0; i < totalExpressions; i++)
                {
                    expressionNumberMappings[i] = new float[expressionCount * numberMapping0];
                }

                // exerciseBarValues and actionId have one entry per numberMapping0.
                exerciseBarValues = new float[numberMapping0];
                actionId = new string[numberMapping0];

                barTargetByNoteHitLengthMin = 0.0f;
                barTargetByNoteHitAndReleaseLengthMin = 0.0f;
                // The only array sized by exerciseExpectationsMapping.
                stretchLengthEval = new float[exerciseExpectationsMapping];

                firstFrameOfCalculatedPassFail = 0.0f;
                firstFrameOfBufferForPassFail = 0.0f;
            }
        }


    }
}
