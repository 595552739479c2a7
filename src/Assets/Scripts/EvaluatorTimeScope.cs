/*
 * Works out, for the current frame, which exercise events fall in an "affected" index range and
 * which in a "ready to evaluate" index range, then hands those event indices out one per call
 * through a cursor. UpdateEventsAffectedAndEventsReadyToEvaluate must run first: it sets both
 * ranges, the event count and the wait-for-note list that the iteration methods read. The
 * moveIterationIndex_* methods then step a cursor: advanceAlways walks one of the two ranges and
 * waitForNote walks the supplied list. Reset and the rewind method put the cursors back to -1 so
 * the same ranges can be walked again. Only advanceAlways fills the ranges; in other modes they
 * stay empty.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Linq;


namespace Drasaren
{
    namespace WelEvaluator
    {
        internal class EvaluatorTimeScope
        {
            public const float singleNotePaddingTime = 0.08f;
            public const float bendPaddingTime = 2f;
            public const float defaultPaddingTime = 1f;
            public const float chordPaddingTime = 0.2f;
            public const float noActiveStringPaddingTime = 0.2f;

            /// <summary>
            /// Inclusive bounds read by isAffected and isReadyToEval; a start of -1 with an end of
            /// -2 matches no id, since no id is both at least -1 and at most -2.
            /// </summary>
            private int eventIndexStartAffected = -1;
            private int eventIndexEndAffected = -2; // so that at beginning, affected events are empty
            private int eventIndexStartReadyToEvaluate = -1;
            private int eventIndexEndReadyToEvaluate = -2;
            
            /// <summary>
            /// Event indices visited in order in waitForNote mode; the array is the caller's,
            /// stored by reference on each update.
            /// </summary>
            private int[] eventWaitingForNoteList;
            /// <summary>
            /// Upper limit for indices returned in waitForNote mode; -1 until the first update.
            /// </summary>
            private int eventNumberTotal = -1;

            /// <summary>
            /// Cursors where -1 means "not started"; iterationEval is shared by both range walks,
            /// so walking one range after the other without a Reset continues from where the first
            /// stopped.
            /// </summary>
            private int iterationWaitingForNote = -1;
            private int iterationEval = -1;


            public EvaluatorTimeScope()
            {
            }

            /// <summary>
            /// Clears only the cursors; the ranges from the last update are kept.
            /// </summary>
            public void Reset()
            {
                iterationWaitingForNote = -1;
                iterationEval = -1;
            }

            public int moveIterationIndex_Affected(EvaluationMode evaluationMode)
            {
                return moveIterationIndex(eventIndexStartAffected, eventIndexEndAffected, evaluationMode);
            }

            public int moveIterationIndex_ReadyToEval(EvaluationMode evaluationMode)
            {
                return moveIterationIndex(eventIndexStartReadyToEvaluate, eventIndexEndReadyToEvaluate, evaluationMode);
            }

            /// <summary>
            /// In advanceAlways the cursor jumps to scopeStart on the first call and then steps by
            /// one; with start 3 and end 5, calls return 3, 4, 5, then -1. An empty range (-1, -2)
            /// returns -1 at once. Once past the end the cursor stays put, so every later call
            /// returns -1 until Reset.
            /// </summary>
            private int moveIterationIndex(int scopeStart, int scopeEnd, EvaluationMode evaluationMode)
            {
                if (evaluationMode == EvaluationMode.advanceAlways)
                {
                    // Moves first, returns -1 if out of range

                    if (iterationEval == -1 && scopeStart >= 0)
                    {
                        iterationEval = scopeStart;
                    }
                    else if (iterationEval < scopeEnd)
                    {
                        iterationEval++;
                    }
                    else
                    {
                        return -1;
                    }

                    return iterationEval;
                }
                else if (evaluationMode == EvaluationMode.waitForNote)
                {
                    // The first call selects entry 0 and each later call the next entry; after the
                    // last entry, -1 is returned.
                    if (iterationWaitingForNote == -1 && eventWaitingForNoteList != null && eventWaitingForNoteList.Length > 0)
                    {
                        iterationWaitingForNote = 0;
                    }
                    else if (iterationWaitingForNote < (eventWaitingForNoteList.Length - 1))
                    {
                        iterationWaitingForNote++;
                    }
                    else
                    {
                        return -1;
                    }

                    // An entry at or beyond eventNumberTotal yields -1, but the cursor has still
                    // advanced, so the next call can return a later valid entry.
                    if (eventWaitingForNoteList[iterationWaitingForNote] < eventNumberTotal)
                    {
                        return eventWaitingForNoteList[iterationWaitingForNote];
                    }

                    return -1;

                   
                }
                else
                {
                    // Any other mode yields no index.
                    Debug.LogError("Unknown evaluation mode.");
                    return -1;
                }
            }

            public bool isReadyToEval(int eventId)
            {
                return eventId >= eventIndexStartReadyToEvaluate && eventId <= eventIndexEndReadyToEvaluate;
            }

            public bool isAffected(int eventId)
            {
                return eventId >= eventIndexStartAffected && eventId <= eventIndexEndAffected;
            }

            /// <summary>
            /// Recomputes both ranges from scratch on every call; outside advanceAlways only the
            /// count and the list are stored and the ranges stay empty.
            /// </summary>
            public void UpdateEventsAffectedAndEventsReadyToEvaluate(
                float missTimeTolerance, 
                ExerciseEvent[] eventList, int eventCount, 
                FrameData[] frameDataList, int frameCurrent, float currentStretchStart, 
                int frameInSongCurrentNoteWaitingFor,
                float bufferFramesInStretch,
                float bufferTimeForStretchEvaluation,
                EvaluationMode evaluationMode,
                int[] eventWaitingForNoteList,
                int progressEvalWindowSize
                )
            {
                // Reset
                eventIndexStartAffected = -1;
                eventIndexEndAffected = -2;
                eventIndexStartReadyToEvaluate = -1;
                eventIndexEndReadyToEvaluate = -2;

                eventNumberTotal = eventCount;
                this.eventWaitingForNoteList = eventWaitingForNoteList;

                if (evaluationMode == EvaluationMode.advanceAlways)
                {

                    // Lookahead time: the share of the stretch's buffer frames already covered,
                    // scaled to the stretch's buffer time; 30 of 60 frames with a buffer time of 2
                    // gives 1.0.
                    float frameDeltaUsedForProgression = ((float)frameInSongCurrentNoteWaitingFor / bufferFramesInStretch) * bufferTimeForStretchEvaluation;

                    for (int i = 0; i < eventNumberTotal; i++)
                    {
                        // event needs to be evaluated if it's within missTimeTolerance before current frame
                        float evaluationWindowStartTime = eventList[i].timeInFile - missTimeTolerance;
                        // The window is symmetric around the event time; padding added below
                        // extends only its end.
                        float evaluationWindowEndTime = eventList[i].timeInFile + missTimeTolerance;

                        // pad the evaluation window end time if the event is bend (depends on the number of active strings)
                        float evalWindowPaddingTime = getEvalWindowPaddingTime(eventList[i], missTimeTolerance);

                        // standard calcuation. Can be used either for first note in song of after a miss
                        if (!eventList[i].ignore && frameDataList[frameCurrent].time > evaluationWindowStartTime && currentStretchStart <= eventList[i].timeInFile && frameDataList[frameCurrent].time < evaluationWindowEndTime + evalWindowPaddingTime)
                        {
                            // A non-ignored event counts as affected while the current time lies
                            // inside its padded window, provided the event does not start before
                            // the current stretch.
                            if (eventIndexStartAffected < 0)
                            {
                                eventIndexStartAffected = i;
                            }

                            eventIndexEndAffected = i;

                            // Ready once the current time plus the lookahead reaches the padded
                            // window end; timeInFile 10, tolerance 0.1 and padding 0.08 give an
                            // end of 10.18, so a current time of 9.5 with a lookahead of 1.0
                            // (10.5) makes it ready.
                            if (frameDataList[frameCurrent].time + frameDeltaUsedForProgression >= evaluationWindowEndTime + evalWindowPaddingTime)
                            {
                                if (eventIndexStartReadyToEvaluate < 0)
                                {
                                    eventIndexStartReadyToEvaluate = i;
                                }

                                eventIndexEndReadyToEvaluate = i;
                            }
                        }
                        // After a miss, we've already surpassed currentTime - evalWindow since bufferTimeForStretch > evalWindow
                        else if (!eventList[i].ignore && currentStretchStart > eventList[i].timeInFile)
                        {
                            // Events before the stretch start leave both ranges untouched.
                            continue;
                        }
                        else if (!eventList[i].ignore && frameDataList[frameCurrent].time > eventList[i].timeInFile)
                        {
                            // A non-ignored event reaches this branch only when the current time
                            // has passed its padded window end, so it becomes affected and ready
                            // at the same moment.
                            if (eventIndexStartAffected < 0)
                            {
                                eventIndexStartAffected = i;
                            }
                            eventIndexEndAffected = i;

                            if (eventIndexStartReadyToEvaluate < 0)
                            {
                                eventIndexStartReadyToEvaluate = i;
                            }
                            eventIndexEndReadyToEvaluate = i;
                        }
                        else if (frameDataList[frameCurrent].time < eventList[i].timeInFile)
                        {
                            // Scanning stops at the first event later than the current frame, so
                            // no later event is examined; ignored events that are already behind
                            // the current time are passed over without stopping.
                            break;
                        }
                    }

                    // Limits the affected range to the last halfEvalWindowSize events; a window
                    // size of 10 gives 5, so start 12 and end 20 becomes 16 to 20. An empty range
                    // (-1, -2) is left unchanged.
                    int halfEvalWindowSize = progressEvalWindowSize / 2;
                    eventIndexStartAffected = eventIndexStartAffected < eventIndexEndAffected - (halfEvalWindowSize) + 1 ? eventIndexEndAffected - (halfEvalWindowSize) + 1 : eventIndexStartAffected;
                    // Raises the ready start to the clamped affected start, so that a non-empty
                    // ready range does not begin before the affected one.
                    eventIndexStartReadyToEvaluate = eventIndexStartReadyToEvaluate < eventIndexStartAffected && eventIndexEndReadyToEvaluate >= 0 ? eventIndexStartAffected : eventIndexStartReadyToEvaluate;
                }
            }

            /// <summary>
            /// Adds extra time after an event's window end. With no non-null, non-ignored padding
            /// expression, the value comes from activeStringCount: 1 gives 0.08, 0 or more than one
            /// gives 0.2, and a negative count is logged and gives 0.
            /// </summary>
            private float getEvalWindowPaddingTime(ExerciseEvent expressionToEvaluate, float missTimeTolerance)
            {
                bool anyExpressionActive = false;
                Expression[] expressionsForPadding = expressionToEvaluate.expressionsForPadding;

                if (expressionsForPadding != null)
                {
                    for (int expressionsForPaddingIt = 0; expressionsForPaddingIt < expressionsForPadding.Length; expressionsForPaddingIt++)
                    {
                        if (expressionsForPadding[expressionsForPaddingIt] != null && !expressionsForPadding[expressionsForPaddingIt].ignore)
                        {
                            anyExpressionActive = true;
                            break;
                        }
                    }
                }

                if (!anyExpressionActive)
                {
                    int barCount = expressionToEvaluate.activeStringCount;
                    if (barCount == 1)
                    {
                        return 80.0f / 1000.0f; // simple pluck
                    }
                    else if (barCount > 1)
                    {
                        return 200.0f / 1000.0f; // normal chord
                    }
                    else if (barCount == 0)
                    {
                        return 200.0f / 1000.0f;
                    }
                    else
                    {
                        Debug.LogError("Illegal activeStringCount " + barCount);
                        return 0.0f;
                    }
                }
                else
                {
                    // Here the largest padding is taken over every non-null expression, including
                    // ignored ones; a bend contributes 2.0, and any other expression is logged and
                    // contributes nothing.
                    float paddingTimeMax = 0.0f;

                    for (int expressionsForPaddingIt = 0; expressionsForPaddingIt < expressionsForPadding.Length; expressionsForPaddingIt++)
                    {
                        if (expressionsForPadding[expressionsForPaddingIt] != null)
                        {
                            if (expressionsForPadding[expressionsForPaddingIt].isBend())
                            {
                                paddingTimeMax = Mathf.Max(paddingTimeMax, 2.0f);
                            }
                            else
                            {
                                Debug.LogError("Eval window size for non-bend expressions needs to be defined here.");
                            }
                        }
                    }

                    // Capped at the event's displayDuration plus the tolerance; a bend with a
                    // duration of 0.5 and a tolerance of 0.1 gives min(2, 0.6) = 0.6.
                    return Mathf.Min(paddingTimeMax, expressionToEvaluate.displayDuration + missTimeTolerance);
                }

            }

            // Rewind moving events through time range
            public void rewindIterationForAffectedEventsAndReadyToEvaluateEvents()
            {
                // Only the cursors rewind, so the next walk starts again at the beginning of the
                // ranges from the last update.
                Reset();
            }
        }
    }
}
