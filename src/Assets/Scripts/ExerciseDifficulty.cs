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
            private int featuresCount = 10;

            // epsilon=2, pseudoNoteDuration=1.15;
            private float epsilon = 2.0f;
            private float pseudoNoteDuration = 1.15f;


            public ExerciseDifficulty(int stringCount, float dummyValueOffset, float dummyValueScale)
            {
                this.stringCount = stringCount;
                noteSequences = new bool[9973];
                chordSequences = new bool[9973];
                modifiedNote = new sbyte[stringCount];

                for (int i = 0; i < weights.Length; i++)
                {
                    weights[i] = dummyValueScale * weights[i] + dummyValueOffset;
                }
            }

            // Utils.

            // converts a note to a number
            public int NoteChordChipToNumber(sbyte[] note)
            {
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
                int mn=99, ms=99;
                for (int i = 0; i < stringCount; i++) { if (midiValues[i]!=-1 && ms>midiValues[i]) ms=midiValues[i]; if (midiValues[i]>0) { numActive=numActive+1; if (mn>midiValues[i]) mn=midiValues[i]; } }
                if (mn==99) mn=-1;
                if (ms==99) ms=-1;
                for (int i = 0; i < stringCount; i++) { if (ms>0 && midiValues[i]!=-1) { modifiedNote[i]=(sbyte)(midiValues[i]-ms+1); } else modifiedNote[i]=midiValues[i]; }
                int nvalue = NoteChordChipToNumber(modifiedNote);

                activeStringCount = numActive;
                lowestNoteAccountingForActiveStringsOnly = (sbyte)mn;
                pseudoHash = nvalue;
            }

            // get action, do something, return difficulty
            public float ProcessExercise(ExerciseEvent[] song, int count)
            {
                float[,] features = new float[count, featuresCount];
                for (int i = 0; i < noteSequences.Length; i++) noteSequences[i] = false;
                for (int i = 0; i < chordSequences.Length; i++) chordSequences[i] = false;

                int previousX = 0;
                sbyte previousA = 0;
                sbyte previousLowestNote = 0;

                for (int sv = 0; sv < count; sv++)
                {
                    for (int qd = 0; qd < featuresCount; qd++) features[sv, qd] = 0.0f;

                    sbyte[] midiValues = song[sv].midiNoteValues;

                    features[sv, 0] = 1;

                    // the case of single note
                    if (song[sv].activeStringCount == 1)
                    {
                        int a = 0;
                        for (; midiValues[a] == -1 && a + 1 < stringCount; a++) { }
                        sbyte y = midiValues[a];

                        features[sv, 4] = y;
                        features[sv, 1] = Mathf.Min(a, 5 - a);

                        if (sv >= 2 && song[sv - 1].activeStringCount == 1 && song[sv - 2].activeStringCount == 1)
                        {
                            int IEn = NoteChordChipToNumber(midiValues);
                            int IEn1 = NoteChordChipToNumber(song[sv - 1].midiNoteValues);
                            int IEn2 = NoteChordChipToNumber(song[sv - 2].midiNoteValues);
                            int opn = (IEn + 2 * IEn1 + 3 * IEn2) % noteSequences.Length;
                            if (!noteSequences[opn])
                            {
                                noteSequences[opn] = true;
                                features[sv, 3] = 1;
                            }
                        }

                        if (sv == 0)
                        {
                            features[sv, 5] = y;
                            features[sv, 2] = Mathf.Min(a, 5 - a);
                        }
                        else
                        {
                            if (song[sv - 1].activeStringCount > 1)
                            {
                                if (y > 0) features[sv, 5] = Mathf.Abs(y - previousLowestNote);
                                features[sv, 2] = Mathf.Min(a, 5 - a);
                            }
                            else if (song[sv - 1].activeStringCount == 1)
                            {
                                if (y > 0) features[sv, 5] = Mathf.Abs(y - previousA);
                                features[sv, 2] = Mathf.Abs(a - previousX);
                            }
                        }

                        previousX = a;
                        if (y > 0) previousA = y;
                    }
                    // the case of stretch


                    else if (song[sv].activeStringCount >= 2)
                    {
                        features[sv, 6] = (float)song[sv].activeStringCount;

                        int hmax;
                        sbyte ln;
                        int IEot;
                        MakePseudoNote(midiValues, out hmax, out ln, out IEot);
                        if (ln == -1) ln = previousLowestNote;
                        else features[sv, 8] = ln;


                        IEot = IEot % chordSequences.Length;
                        if (song[sv].activeStringCount >= 3 && !chordSequences[IEot])
                        {
                            chordSequences[IEot] = true;
                            features[sv, 7] = 1;
                        }

                        if (sv == 0)
                        {
                            features[sv, 9] = ln;
                        }
                        else
                        {
                            if (song[sv - 1].activeStringCount >= 2)
                            {
                                features[sv, 9] = Mathf.Abs(ln - previousLowestNote);
                            }
                            else if (song[sv - 1].activeStringCount == 1)
                            {
                                features[sv, 9] = Mathf.Abs(ln - previousA);
                            }
                        }

                        previousLowestNote = ln;
                    }

                }


                float evaluationSum = 0;
                float meanValue = 0;

                for (int sv = 0; sv < count; sv++)
                {
                    float calculatedValue = 0f;
                    for (int j = 0; j < featuresCount; j++)
                    {
                        calculatedValue += features[sv, j] * weights[j];
                    }

                    float dt;
                    if (sv == 0) dt = epsilon;
                    else dt = song[sv].timeInFile - song[sv - 1].timeInFile;

                    dt = dt < epsilon ? dt : epsilon;
                    calculatedValue /= pseudoNoteDuration + dt;
                    calculatedValue *= Mathf.Log(count);


                    evaluationSum += calculatedValue;
                    meanValue += calculatedValue * calculatedValue;

                }

                float std = evaluationSum / (float)count / Mathf.Sqrt(meanValue / (float)count);
                float exfe = meanValue > 0 ? evaluationSum / (count * std) : 0f; // one event or none: Log(count) makes every value 0

                // As song gets longer, difficulty value goes up. To keep difficulty in a 0-15 range, we need to normalize.
                exfe = exfe <= maxDifficulty ? exfe : maxDifficulty;
                return exfe;
            }

        }
    }
}
