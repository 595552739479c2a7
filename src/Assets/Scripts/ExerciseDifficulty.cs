/*
 * Estimates a difficulty score for an exercise. ProcessExercise builds one feature row per event:
 * a bias term, fret and string position, movement since the previous note or chord, and whether a
 * three-note run or chord shape is new in this exercise. It multiplies each row by the weights,
 * which the constructor scales and offsets once. It divides by a term based on the time gap to the
 * previous event, then combines all events into one value capped at maxDifficulty. MakePseudoNote
 * and NoteChordChipToNumber turn per-string arrays into integer keys for two boolean tables that
 * remember shapes already seen. The tables are cleared at the start of each ProcessExercise call,
 * and modifiedNote is a buffer reused by every MakePseudoNote call on the instance.
 */
using UnityEngine;
namespace Drasaren
{
    namespace WelEvaluator
    {

        public class ExerciseDifficulty
        {

            private float[] weights = { -56.5971f,  -56.981f,  -57.0837f,  -56.6909f,
  -56.9912f,  -56.9413f,  -56.9743f,  -56.1637f,  -57.0151f,  -56.8449f};

            private bool[] noteSequences = null;
            private bool[] chordSequences = null;
            private int stringCount;
            public float maxDifficulty = 15f;
            private int featuresCount = (int)songFeatureId.totalFeatureCount;

            // epsilon=2, pseudoNoteDuration=1.15;
            private float epsilon = 2.0f;
            private float pseudoNoteDuration = 1.15f;


            public ExerciseDifficulty(int stringCount, float weightOffset, float weightScale)
            {
                this.stringCount = stringCount;
                // Both tables are indexed by a key taken modulo their length, so different shapes
                // can land on the same slot, and the second one then does not count as new.
                noteSequences = new bool[9973];
                chordSequences = new bool[9973];
                // Sized by the string count given here, so MakePseudoNote must receive arrays with
                // at least that many entries.
                modifiedNote = new sbyte[stringCount];

                for (int i = 0; i < weights.Length; i++)
                {
                    // Applied once per instance to its own copy of the initial values. For
                    // example, scale 2 and offset 1 turn -56.5971 into -112.1942.
                    weights[i] = weightScale * weights[i] + weightOffset;
                }
            }

            // Utils.

            // converts a note to a number
            public int NoteChordChipToNumber(sbyte[] note)
            {
                // Reads the array as base-24 digits, first entry lowest, and adds 1 to each entry
                // so an unplayed string (-1) becomes digit 0. For example, {-1, 3} gives 1*0 +
                // 24*4 = 96. Keys stay distinct per position only while entries are between -1 and
                // 22.
                int nvalue = 0;
                int shift = 1;

                for (int i = 0; i < note.Length; i++)
                {
                    nvalue += shift * (1 + note[i]);
                    shift *= 24;
                }

                return nvalue;
            }

            private sbyte[] modifiedNote;
            public void MakePseudoNote(sbyte[] midiValues, out int activeStringCount, out sbyte lowestNoteAccountingForActiveStringsOnly, out int pseudoHash)
            {
                //Calculate chord slide factor.
                int numActive = 0;
                int lowestFretted=99, lowestPlayed=99;
                // Single pass over the strings. lowestPlayed is the minimum over entries that are
                // not -1, open strings (0) included. Only entries above 0 count toward numActive
                // and lowestFretted. The value 99 marks "none found".
                for (int i = 0; i < stringCount; i++) { if (midiValues[i]!=-1 && lowestPlayed>midiValues[i]) lowestPlayed=midiValues[i]; if (midiValues[i]>0) { numActive=numActive+1; if (lowestFretted>midiValues[i]) lowestFretted=midiValues[i]; } }
                if (lowestFretted==99) lowestFretted=-1;
                if (lowestPlayed==99) lowestPlayed=-1;
                // Shifts played strings so the lowest played one becomes 1, which gives the same
                // shape the same key anywhere on the neck. For example, {-1,5,7,7} and
                // {-1,8,10,10} both become {-1,1,3,3}. When the lowest played value is 0 or there
                // is none, the entries are copied unchanged.
                for (int i = 0; i < stringCount; i++) { if (lowestPlayed>0 && midiValues[i]!=-1) { modifiedNote[i]=(sbyte)(midiValues[i]-lowestPlayed+1); } else modifiedNote[i]=midiValues[i]; }
                int nvalue = NoteChordChipToNumber(modifiedNote);

                // These outputs count only fretted strings. The lowest note is -1 when no string
                // is fretted.
                activeStringCount = numActive;
                lowestNoteAccountingForActiveStringsOnly = (sbyte)lowestFretted;
                pseudoHash = nvalue;
            }

            // get action, do something, return difficulty
            public float ProcessExercise(ExerciseEvent[] song, int count)
            {
                // count must not exceed song.Length, because rows are read from song by index.
                float[,] features = new float[count, featuresCount];
                // Clearing both tables makes "is new" mean new within this exercise only.
                for (int i = 0; i < noteSequences.Length; i++) noteSequences[i] = false;
                for (int i = 0; i < chordSequences.Length; i++) chordSequences[i] = false;

                // These values carry over between events. previousNote and previousLowestNote keep
                // their last values through events of the other kind, so a chord following single
                // notes is compared to the last fretted single note.
                int previousString = 0;
                sbyte previousNote = 0;
                sbyte previousLowestNote = 0;

                for (int eventIndex = 0; eventIndex < count; eventIndex++)
                {
                    for (int feature = 0; feature < featuresCount; feature++) features[eventIndex, feature] = 0.0f;

                    sbyte[] midiValues = song[eventIndex].midiNoteValues;

                    // The constant 1 lets the matching weight act as a fixed per-event amount.
                    // Events with no active strings get only this feature.
                    features[eventIndex, (int)songFeatureId.biasTerm] = 1;

                    // the case of single note
                    if (song[eventIndex].activeStringCount == 1)
                    {
                        int stringIndex = 0;
                        // Stops at the first string that is not -1, or at the last string if every
                        // entry is -1.
                        for (; midiValues[stringIndex] == -1 && stringIndex + 1 < stringCount; stringIndex++) { }
                        sbyte note = midiValues[stringIndex];

                        features[eventIndex, (int)songFeatureId.noteDIByFret] = note;
                        // Distance from the nearer of index 0 and index 5. For example, indexes 1
                        // and 4 both give 1, and 2 and 3 give 2.
                        features[eventIndex, (int)songFeatureId.noteDIByString] = Mathf.Min(stringIndex, 5 - stringIndex);

                        // Needs the two events before this one to also be single notes, so only
                        // runs of three notes are tracked.
                        if (eventIndex >= 2 && song[eventIndex - 1].activeStringCount == 1 && song[eventIndex - 2].activeStringCount == 1)
                        {
                            int current = NoteChordChipToNumber(midiValues);
                            int previous = NoteChordChipToNumber(song[eventIndex - 1].midiNoteValues);
                            int beforePrevious = NoteChordChipToNumber(song[eventIndex - 2].midiNoteValues);
                            // Weights the three keys differently so the order of the notes changes
                            // the key.
                            int sequence = (current + 2 * previous + 3 * beforePrevious) % noteSequences.Length;
                            if (!noteSequences[sequence])
                            {
                                noteSequences[sequence] = true;
                                features[eventIndex, (int)songFeatureId.noteSequenceIsNew] = 1;
                            }
                        }

                        // The first event has no predecessor, so the raw position stands in for
                        // the difference.
                        if (eventIndex == 0)
                        {
                            features[eventIndex, (int)songFeatureId.noteDIByFretDiff] = note;
                            features[eventIndex, (int)songFeatureId.noteDIByStringDiff] = Mathf.Min(stringIndex, 5 - stringIndex);
                        }
                        else
                        {
                            // After a chord, the fret jump is measured from the chord's lowest
                            // fretted note. A chord has no single string, so the string feature
                            // falls back to edge distance. Open notes (0) leave the fret
                            // difference at 0.
                            if (song[eventIndex - 1].activeStringCount > 1)
                            {
                                if (note > 0) features[eventIndex, (int)songFeatureId.noteDIByFretDiff] = Mathf.Abs(note - previousLowestNote);
                                features[eventIndex, (int)songFeatureId.noteDIByStringDiff] = Mathf.Min(stringIndex, 5 - stringIndex);
                            }
                            else if (song[eventIndex - 1].activeStringCount == 1)
                            {
                                if (note > 0) features[eventIndex, (int)songFeatureId.noteDIByFretDiff] = Mathf.Abs(note - previousNote);
                                features[eventIndex, (int)songFeatureId.noteDIByStringDiff] = Mathf.Abs(stringIndex - previousString);
                            }
                        }

                        previousString = stringIndex;
                        // Open notes leave previousNote unchanged, so later jumps are measured
                        // from the last fretted note.
                        if (note > 0) previousNote = note;
                    }
                    // the case of stretch


                    else if (song[eventIndex].activeStringCount >= 2)
                    {
                        features[eventIndex, (int)songFeatureId.chordActiveStringCount] = song[eventIndex].activeStringCount;

                        int activeStrings;
                        sbyte lowestNote;
                        int chordNumber;
                        // Uses only the lowest fretted note and the shape key; the counted strings
                        // come from the event itself.
                        MakePseudoNote(midiValues, out activeStrings, out lowestNote, out chordNumber);
                        // A chord with no fretted string carries the previous lowest note forward
                        // instead of -1.
                        if (lowestNote == -1) lowestNote = previousLowestNote;
                        else features[eventIndex, (int)songFeatureId.chordDIByFret] = lowestNote;


                        chordNumber = chordNumber % chordSequences.Length;
                        // Only chords with three or more active strings can count as a new shape.
                        if (song[eventIndex].activeStringCount >= 3 && !chordSequences[chordNumber])
                        {
                            chordSequences[chordNumber] = true;
                            features[eventIndex, (int)songFeatureId.chordIsNew] = 1;
                        }

                        if (eventIndex == 0)
                        {
                            features[eventIndex, (int)songFeatureId.chordDIByFretDiff] = lowestNote;
                        }
                        else
                        {
                            if (song[eventIndex - 1].activeStringCount >= 2)
                            {
                                features[eventIndex, (int)songFeatureId.chordDIByFretDiff] = Mathf.Abs(lowestNote - previousLowestNote);
                            }
                            else if (song[eventIndex - 1].activeStringCount == 1)
                            {
                                features[eventIndex, (int)songFeatureId.chordDIByFretDiff] = Mathf.Abs(lowestNote - previousNote);
                            }
                        }

                        // Set for every chord, including one that reused the previous value.
                        previousLowestNote = lowestNote;
                    }

                }


                float evaluationSum = 0;
                float squareSum = 0;

                for (int eventIndex = 0; eventIndex < count; eventIndex++)
                {
                    float calculatedValue = 0f;
                    for (int j = 0; j < featuresCount; j++)
                    {
                        // Dot product of the row with the weights. Row entries beyond the weights
                        // array would index past its end.
                        calculatedValue += features[eventIndex, j] * weights[j];
                    }

                    float dt;
                    // The gap is capped at epsilon (2 s), and the first event uses epsilon. A gap
                    // of 0.25 s divides by 1.15 + 0.25 = 1.4, while any gap of 2 s or more divides
                    // by 3.15, so events packed closely score higher.
                    if (eventIndex == 0) dt = epsilon;
                    else dt = song[eventIndex].timeInFile - song[eventIndex - 1].timeInFile;

                    dt = dt < epsilon ? dt : epsilon;
                    calculatedValue /= pseudoNoteDuration + dt;
                    // Longer exercises scale every value up by ln(count). With count 1, ln(1) = 0
                    // zeroes every value.
                    calculatedValue *= Mathf.Log(count);


                    evaluationSum += calculatedValue;
                    squareSum += calculatedValue * calculatedValue;

                }

                // Ratio of the mean per-event value to its root-mean-square.
                float meanOverRms = evaluationSum / count / Mathf.Sqrt(squareSum / count);
                // Dividing the sum by count times mean/rms leaves the root-mean-square. For
                // example, values 3 and 4 give mean 3.5, rms sqrt(12.5) ≈ 3.536, ratio ≈ 0.99, and
                // 7 / (2 * 0.99) ≈ 3.536.
                float difficulty = squareSum > 0 ? evaluationSum / (count * meanOverRms) : 0f; // one event or none: Log(count) makes every value 0

                // As song gets longer, difficulty value goes up. To keep difficulty in a 0-15 range, we need to normalize.
                difficulty = difficulty <= maxDifficulty ? difficulty : maxDifficulty;
                // Capped at maxDifficulty, which is 15 by default and public, so callers can
                // change it.
                return difficulty;
            }

        }
    }
}
