/*
 * Names the chord a fingering sounds. Each played string's note is its open MIDI note plus its
 * fret, taken in string order. ChordLibrary resolves these notes against default prototypes, which
 * are built once and kept. The library's chord type is then mapped to the evaluator's ChordType.
 * The result also gives a name, a hash and the intervals between neighbouring notes.
 */
using System.Collections.Generic;

namespace Drasaren.WelEvaluator
{
    // Names the chord that a fingering sounds: the frets on their open strings' notes, resolved through ChordLibrary.
    public static class SymbolicChordProcessing
    {
        /// <summary>
        /// Indexed by the root pitch class, 0 to 11.
        /// </summary>
        private static readonly string[] pitchClassNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        private static List<ChordLibrary.ChordNotesPrototype> prototypes;

        // frets per string (-1 = not played) on the open strings' MIDI notes; hash = root pitch class * 100 + type.
        public static void GetChordNameAndHashFromStringArray(sbyte[] frets, sbyte[] openStringMidiNotes, out string name, out int hash,
            out ChordType diagramIndex, out ChordType chordStack, ref int[] chordDifferences)
        {
            if (prototypes == null)
            {
                prototypes = ChordLibrary.CreateDefaultChordNotesPrototypes();
            }
            List<int> notes = new List<int>();
            // With open notes {40,45,50,55,59,64} and frets {-1,3,2,0,1,0}, the notes are
            // 48,52,55,60,64. frets must not be longer than openStringMidiNotes.
            for (int i = 0; i < frets.Length; i++)
            {
                if (frets[i] >= 0)
                {
                    notes.Add(openStringMidiNotes[i] + frets[i]);
                }
            }
            ChordLibrary.TypedChord chord = ChordLibrary.ResolveChordFromMidiNotes(notes, prototypes);
            // Both outputs always get the same value.
            chordStack = diagramIndex = ToEvaluatorType(chord.Type, notes.Count);
            name = chord.Type == ChordLibrary.ChordType.None ? string.Empty : pitchClassNames[chord.RootPitchClass] + ChordLibrary.ChordTypeToString(chord.Type);
            // No chord gives an empty name and hash -1. Root 9 gives 900 plus the type's enum
            // value.
            hash = chord.Type == ChordLibrary.ChordType.None ? -1 : chord.RootPitchClass * 100 + (int)chord.Type;
            // With zero or one note the array is empty. The differences above give {4,3,5,4}; they
            // can be negative where a later string sounds lower.
            chordDifferences = new int[notes.Count > 0 ? notes.Count - 1 : 0];
            for (int i = 1; i < notes.Count; i++)
            {
                chordDifferences[i - 1] = notes[i] - notes[i - 1];
            }
        }

        private static ChordType ToEvaluatorType(ChordLibrary.ChordType type, int noteCount)
        {
            switch (type)
            {
                case ChordLibrary.ChordType.Major: return ChordType.major;
                case ChordLibrary.ChordType.Minor: return ChordType.minor;
                case ChordLibrary.ChordType.Fifth: return ChordType.power;
                case ChordLibrary.ChordType.Seventh: return ChordType.seventh;
                case ChordLibrary.ChordType.MajorSeventh: return ChordType.majSeventh;
                case ChordLibrary.ChordType.Sus4: return ChordType.susFour;
                case ChordLibrary.ChordType.Add9: return ChordType.addTwo;
                // An unresolved chord is classed by note count: one note is singleNote, two notes
                // is interval, and none or three or more is unknown.
                case ChordLibrary.ChordType.None: return noteCount == 1 ? ChordType.singleNote : noteCount == 2 ? ChordType.interval : ChordType.unknown;
                default: return ChordType.unknown;
            }
        }
    }
}
