using UnityEngine;

namespace Drasaren.WelEvaluator
{
    // The tuner's pitch tracker: takes the microphone's audio, finds the string that is heard (or checks the one
    // chosen by hand) and keeps how far off it is, in semitones, for the needle and the history graph.
    public class Tuner
    {
        public enum Convention { English, French, German, NeoLatin, Russian, Korean, KoreanRomanji, Japanese, JapaneseRomanji, AMERICAN }

        // Natural note names C D E F G A B in each convention (German B is H).
        private static readonly string[][] naturals =
        {
            new[] { "C", "D", "E", "F", "G", "A", "B" },
            new[] { "Do", "Ré", "Mi", "Fa", "Sol", "La", "Si" },
            new[] { "C", "D", "E", "F", "G", "A", "H" },
            new[] { "Do", "Re", "Mi", "Fa", "Sol", "La", "Si" },
            new[] { "До", "Ре", "Ми", "Фа", "Соль", "Ля", "Си" },
            new[] { "다", "라", "마", "바", "사", "가", "나" },
            new[] { "Da", "Ra", "Ma", "Ba", "Sa", "Ga", "Na" },
            new[] { "ハ", "ニ", "ホ", "ヘ", "ト", "イ", "ロ" },
            new[] { "Ha", "Ni", "Ho", "He", "To", "I", "Ro" },
            new[] { "C", "D", "E", "F", "G", "A", "B" },
        };
        /// <summary>
        /// Each pitch class's index into a naturals row: an accidental maps to the natural below
        /// it, so pitch class 1 is C# when sharp and Db when flat.
        /// </summary>
        private static readonly int[] naturalOfPitchClass = { 0, 0, 1, 1, 2, 3, 3, 4, 4, 5, 5, 6 };
        private static readonly bool[] isNatural = { true, false, true, false, true, true, false, true, false, true, false, true };

        // Seconds a note must stay in tune to count as tuned.
        private const float holdSeconds = 0.5f;
        /// <summary>
        /// Marks a history slot with no note; it lies far outside any real deviation.
        /// </summary>
        private const float noNote = -9999f;

        public static string getNote(int midi, Convention convention, bool sharp)
        {
            // The double modulo keeps negative MIDI numbers in 0..11: -1 gives 11.
            int pitchClass = ((midi % 12) + 12) % 12;
            string[] names = naturals[(int)convention];
            if (isNatural[pitchClass]) return names[naturalOfPitchClass[pitchClass]];
            if (sharp) return names[naturalOfPitchClass[pitchClass]] + "#";
            // In German, the flat of pitch class 10 is named "B", not the "Hb" the next line would
            // build from the row's "H".
            if (convention == Convention.German && pitchClass == 10) return "B";
            return names[naturalOfPitchClass[pitchClass] + 1] + "b";
        }

        // The octave digit of a MIDI note: 40 (E2) gives 2.
        public static int getOctave(int midi) { return Mathf.FloorToInt(midi / 12f) - 1; }

        public WelEvaluator welEvaluator { get; set; }

        public float[] noteDeviationHistory = new float[64];
        public int historyIndex;

        private float[] stringHz = new float[0];
        private string[] stringNames = new string[0];
        private int[] stringOctaves = new int[0];
        private int chosenString = -1;
        private int heardString = -1;
        private int wrongString = -1;
        private bool looksLikeNote;
        private bool confident;
        private float deviation;
        private float progress;

        public Tuner()
        {
            for (int i = 0; i < noteDeviationHistory.Length; i++) noteDeviationHistory[i] = noNote;
        }

        // Hz of a MIDI note with A4 at 440.
        public float calculateGroupFrequency(int midi) { return WelEvaluator.MidiToHz(midi); }

        /// <summary>
        /// The arrays are kept as given, not copied, and are read by the same string index, so all
        /// three need the same length.
        /// </summary>
        public void setMultConditions(float[] hz, string[] names, int[] octaves)
        {
            stringHz = hz;
            stringNames = names;
            stringOctaves = octaves;
            ResetDetection();
        }

        public string getStringNote(int stringIndex) { return stringNames[stringIndex]; }
        public int getSemitone(int stringIndex) { return stringOctaves[stringIndex]; }

        public int GetStringMidiNote(int stringIndex)
        {
            // Rounds to the nearest semitone with GUIChooser.calibrateHz as A4 (MIDI 69): 82.41 Hz
            // against 440 gives 40.
            return Mathf.RoundToInt(69f + 12f * Mathf.Log(stringHz[stringIndex] / GUIChooser.calibrateHz, 2f));
        }

        public float GetMidiNoteValue(int midi) { return midi; }

        // -1 listens for any string; otherwise only the given one is the target.
        public void setActiveString(int stringIndex)
        {
            chosenString = stringIndex;
            ResetDetection();
        }

        /// <summary>
        /// heardString is not cleared by ResetDetection, so with no chosen string this keeps the
        /// last string heard.
        /// </summary>
        public int ExtractStringIndex() { return chosenString >= 0 ? chosenString : heardString; }
        public int ExtractStringIndexWrong() { return wrongString; }
        public bool IsSomethingLooksLikeANote() { return looksLikeNote; }
        public bool IsConfidenceHighEnough() { return confident; }
        public float GetTuningProgress() { return progress; }
        public float GetCentsDeviation() { return deviation * 100f; }

        public void ResetDetection()
        {
            progress = 0f;
            wrongString = -1;
            looksLikeNote = false;
            confident = false;
        }

        public void ProcessAudio(float[] samples, int count, int channels, double time)
        {
            if (welEvaluator == null || !welEvaluator.AddAudio(samples, count, channels)) return;
            // The part of holdSeconds this block covers: 2048 stereo samples (1024 frames) at
            // 48000 Hz give about 0.043, so about 23 in-tune blocks fill the progress.
            float step = count / (float)channels / welEvaluator.sampleRate / holdSeconds;
            looksLikeNote = welEvaluator.pitchHz > 0f && welEvaluator.periodicity > 0.5f;
            confident = welEvaluator.periodicity > 0.8f;
            int nearest = -1;
            float nearestDeviation = 0f;
            for (int i = 0; looksLikeNote && i < stringHz.Length; i++)
            {
                // Semitones from the string: 116.5 Hz against 110 Hz is about +1.
                float d = 12f * Mathf.Log(welEvaluator.pitchHz / stringHz[i], 2f);
                if (nearest < 0 || Mathf.Abs(d) < Mathf.Abs(nearestDeviation))
                {
                    nearest = i;
                    nearestDeviation = d;
                }
            }
            int target = chosenString >= 0 ? chosenString : nearest;
            float targetDeviation = target >= 0 && looksLikeNote ? 12f * Mathf.Log(welEvaluator.pitchHz / stringHz[target], 2f) : 0f;
            // A wrong string is reported only when one is chosen, another is nearer to the pitch,
            // and the pitch is more than spotDistExtra from the chosen one.
            wrongString = chosenString >= 0 && nearest >= 0 && nearest != chosenString && Mathf.Abs(targetDeviation) > welEvaluator.spotDistExtra ? nearest : -1;
            // With no chosen string, a pitch farther than spotDistExtra from every string counts
            // as no note. The graph gets a gap and the progress drains.
            if (target < 0 || !looksLikeNote || (chosenString < 0 && Mathf.Abs(targetDeviation) > welEvaluator.spotDistExtra))
            {
                PushHistory(noNote);
                progress = Mathf.Max(0f, progress - step);
                return;
            }
            // Changing strings restarts the hold.
            if (target != heardString) progress = 0f;
            heardString = target;
            deviation = targetDeviation;
            PushHistory(deviation);
            bool inTune = confident && Mathf.Abs(deviation) <= welEvaluator.spotDist;
            // Out of tune drains twice as fast as in tune fills.
            progress = Mathf.Clamp01(progress + (inTune ? step : -2f * step));
        }

        private void PushHistory(float value)
        {
            noteDeviationHistory[historyIndex] = value;
            // After this, historyIndex points at the oldest entry, the next one to be overwritten.
            historyIndex = (historyIndex + 1) % noteDeviationHistory.Length;
        }
    }
}
