using UnityEngine;

namespace Drasaren
{
    namespace WelEvaluator
    {
        // Each note in the exercise corresponds to an instance of an ExerciseEvent
        public partial class ExerciseEvent
        {
            // Identitfiers for debugging
            public string expressionIdAsInSource;
            public string timeStampAsInSource;

            // Timings in seconds
            public float timeInFile; // from wel file
            public float displayDuration; // from wel file


            // Fields for state
            public sbyte[] midiNoteValues; // concerning midiValue of notes that will be shown on fretboard
            public sbyte[] midiNotesEvalCorrectedForActive;
            public ActionType[] actionType;

            // Expression type for note(s) in exercise that are bent, prebent, nut slides, stretches etc.
            public Expression[] expressionsForPadding;

            public bool ignore;


            public float[] bendsAmounts; // target (perfect) values at each bend expression
            public float[] gateValues;

            public sbyte gateOpenCount;


            // Data for evaluating bends

            public float[] gateAreas; // value indicating how big area under a gate is. Is in (MIDI steps/ time unit)
            public float[] gateRadiusSums; // value indicating the range for which a gate is open, aggregated over time buffer (adding time deltas for successive frames)
            public float gateArea; // aggregated gate area over all bends in a chord expression
            public float gateRadiusFromLastDeactivation; // distance in degrees the gates have opened since lastly getting closed (targeted for that gate value)


            public float passFailValue; // current aggregation of gate position AND additional factors and constraints.

            public float prebendReleaseEntryTime; // used for combining prebends with releases

            public float evaluationTimestamp;


            public string midiValueSum;
            /// <summary>
            /// Excludes muted strums and percussive events even when their value is not -1.
            /// </summary>
            public int activeStringCount;
            /// <summary>
            /// -1 for no active string, pitch class for a single note, and a chord hash otherwise.
            /// </summary>
            public int hash;

            /// <summary>
            /// 0 for rests and single notes; otherwise a table index, or a negative value from the
            /// fallback rules.
            /// </summary>
            public int previousIndexToHash;


            /// <summary>
            /// Per-string arrays are sized to stringCount. expressionsForPadding stays null until
            /// it is assigned elsewhere.
            /// </summary>
            public ExerciseEvent(int stringCount)
            {
                // Identitfiers for debugging
                expressionIdAsInSource = string.Empty;
                timeStampAsInSource = string.Empty;


                // Timings in seconds
                timeInFile = 0.0f; // from wel file
                displayDuration = 0.0f; // from wel file


                // Fields for state
                midiNoteValues = new sbyte[stringCount]; // concerning midiValue of notes that will be shown on fretboard
                midiNotesEvalCorrectedForActive = new sbyte[stringCount];
                actionType = new ActionType[stringCount];

                // Expression type for note(s) in exercise that are bent, prebent, nut slides, stretches etc.
                expressionsForPadding = null;

                ignore = false;


                bendsAmounts = new float[stringCount];
                gateValues = new float[stringCount];

                gateOpenCount = 0;


                gateAreas = new float[stringCount];
                gateRadiusSums = new float[stringCount];
                gateArea = 0.0f;
                gateRadiusFromLastDeactivation = 0.0f;


                passFailValue = 0.0f;

                prebendReleaseEntryTime = 0.0f;

                evaluationTimestamp = 0.0f;

                midiValueSum = string.Empty;
                activeStringCount = 0;
                previousIndexToHash = 0;
                hash = -1;


            }


            public static sbyte midiValueEmpty = -127;

            // Resets ExerciseEvent so the Expression can be played again
            public void resetEvaluationDataToZero()
            {
                // Clears only playing state; notes, timings, label and hash are kept.
                ignore = false;

                passFailValue = 0.0f;


                prebendReleaseEntryTime = 0.0f;

                gateOpenCount = 0;

                gateArea = 0.0f;
                gateRadiusFromLastDeactivation = 0.0f;


                // gate indexed fields. Note that in real time mode, attack times for bends are filled in when attack happens.
                for (int j = 0; j < gateValues.Length; j++)
                {
                    gateValues[j] = 0.0f;
                    gateAreas[j] = 0.0f;
                    bendsAmounts[j] = 0.0f;
                    gateRadiusSums[j] = 0.0f;
                }

                if (expressionsForPadding != null)
                {
                    // When set, expressionsForPadding must be at least as long as gateValues.
                    for (int j = 0; j < gateValues.Length; j++)
                    {
                        if (expressionsForPadding[j] != null) expressionsForPadding[j].resetEvaluationData();
                    }
                }


            }

            // Update chord chip label and active string count

            // Example: "xxxx4x" means midiValues  = {x, x, x, x, 4, x}
            public void updateChordChipAndActiveStringCount(sbyte[] tabFileFirstNoteValues, sbyte[] tabFileSecondNoteValues)
            {
                midiValueSum = string.Empty;
                activeStringCount = 0;
                string listOfWhiteInFlatChord = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                string listOfAlfabetInFlatChord = "abcdefghijklmnopqrstuvwxyz";

                // Walks from the last string to the first, so string 0 becomes the rightmost
                // character of the label.
                for (int i = midiNoteValues.Length - 1; i >= 0; i--)
                {
                    // Per-string offset between the two tab lines; the label shows the fret plus
                    // this offset.
                    sbyte buf = (sbyte)(tabFileFirstNoteValues[i] - tabFileSecondNoteValues[i]);


                    if (midiNoteValues[i] != -1 && actionType[i] != ActionType.mutedStrum && actionType[i] != ActionType.percussiveEvent)
                    {
                        activeStringCount++;
                    }

                    if (midiNoteValues[i] == -1)
                    {
                        midiValueSum += "x";
                    }
                    else if (midiNoteValues[i] + buf >= 0 && midiNoteValues[i] + buf <= 9)
                    {
                        // Values 0..9 are appended as one decimal digit.
                        midiValueSum += (int)(midiNoteValues[i] + buf);
                    }
                    else if (midiNoteValues[i] + buf >= 10 && midiNoteValues[i] + buf <= 35)
                    {
                        // Values 10..35 map to 'A'..'Z'; e.g. 12 gives 'C'.
                        midiValueSum += listOfWhiteInFlatChord[midiNoteValues[i] + buf - 10];
                    }
                    else if (midiNoteValues[i] + buf <= -1 && midiNoteValues[i] + buf >= -26)
                    {
                       // Values -1..-26 map to 'a'..'z'; e.g. -3 gives 'c'.
                       midiValueSum += listOfAlfabetInFlatChord[-(midiNoteValues[i] + buf + 1)];
                    }
                    else
                    {
                        // Values outside -26..35 are shown as '?'.
                        midiValueSum += "?";
                    }
                }


                if (activeStringCount == 0)
                {
                    hash = -1;
                }
                else if (activeStringCount == 1)
                {
                    // C# remainder keeps the sign, so a -1 from GetSingleNoteMIDIValue stays -1.
                    hash = GetSingleNoteMIDIValue(tabFileFirstNoteValues) % 12;
                }
                else
                {
                    string name;
                    ChordType diagramIndex, chordStack;
                    int[] chordDifferences = null;
                    SymbolicChordProcessing.GetChordNameAndHashFromStringArray(midiNoteValues, tabFileFirstNoteValues, out name, out hash, out diagramIndex, out chordStack, ref chordDifferences);
                }
            }

            // Update parameter sets such as tolerance and ode params.
            public void updateEvaluatorParameterSetIndex(sbyte[] firstMidiValues, sbyte[] secondMidiValues)
            {
                // Must run first: the branches below read activeStringCount and midiValueSum set
                // by this call.
                updateChordChipAndActiveStringCount(firstMidiValues, secondMidiValues);

                if (activeStringCount == 0)
                {
                    previousIndexToHash = 0;
                }
                else if (activeStringCount == 1)
                {
                    // Single notes can be WAIT that require EvaluatorParameterSet
                    previousIndexToHash = 0;
                }
                else if (activeStringCount > 1)
                {
                    // A negative result means the label is not in the table.
                    previousIndexToHash = EvaluatorParameters.GetParameterSetIndexAtHash(midiValueSum);

                    if (previousIndexToHash < 0) // Lookup table for specific chord not found
                    {
                        int sensibilityIndex = EvaluatorParameters.GetParameterIndexForNotSoCommonChord(midiNoteValues, firstMidiValues, secondMidiValues);

                        if (sensibilityIndex >= 0) // chord lookup not found, but new rules apply.
                        {
                            // Stored negated, marking a rule-based set rather than a table hit.
                            previousIndexToHash = -sensibilityIndex;
                        }
                        else // Fallback so event can be evaluated. Mind you, any chord that lands here really needs a unique EvaluatorParameterSet
                        {
                            // Example: an unmatched four-string chord gets -4.
                            previousIndexToHash = -activeStringCount;
                        }
                    }
                }
            }


            // Utils

            // Gets MIDI value of active midiValue (i.e. non -1) in tabline (set of first or second notes)
            // If tabline contains (one or more) -1s or active string count != 1, error.
            public sbyte GetSingleNoteMIDIValue(sbyte[] tabLine)
            {
                int stringCount = tabLine.Length;

                // Both lines must cover the same strings; otherwise -1 is returned.
                if (stringCount != midiNoteValues.Length)
                {
                    Debug.LogWarning("getSingleNoteMIDIValue: stringCount mismatch.");
                    return -1;
                }

                // Only warns. With several non-muted strings, the last one wins.
                if (activeStringCount != 1)
                    Debug.LogWarning("getSingleNoteMIDIValue called for non-single-note.");

                sbyte midiValue = -1;

                for (int i = 0; i < stringCount; i++)
                {
                    // Base value of the string plus its fret, e.g. 40 + 3 = 43.
                    if (midiNoteValues[i] != -1) midiValue = (sbyte)(tabLine[i] + midiNoteValues[i]);
                }

                return midiValue;
            }

            // Gets active string id for single-note at ExerciseEvent
            public int GetSingleNoteActiveStringId()
            {
                if (activeStringCount != 1)
                {
                    Debug.LogWarning("getSingleNoteActiveStringId called for non-single-note.");
                    return -1;
                }

                int stringCount = midiNoteValues.Length;
                int tabLineIndex = -1;

                // Returns the first non-muted string.
                for (int i = 0; i < stringCount; i++)
                {
                    if (midiNoteValues[i] != -1)
                    {
                        tabLineIndex = i;
                        break;
                    }
                }

                return tabLineIndex;
            }
        }
    }
}
