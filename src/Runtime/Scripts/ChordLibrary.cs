/*
 * Names chord qualities and recognises chords in two ways, with pitch classes 0 to 11 counted from
 * C. Recognition from MIDI notes turns both the played notes and each interval prototype into a
 * 12-bit pitch-class mask, then tries all 12 roots for an exact mask match. Fretboard work goes
 * both ways. GetChordsFromPrototypes copies and transposes stored guitar or ukulele shapes to a
 * requested root, and FindFretboardChordForFrets finds a stored shape that the played frets equal
 * or shift evenly up the neck. MapToPitchClass is the shared wrap into 0..11, and every
 * transposition works on a copy so the prototype lists stay unchanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Library of chords by name and their notes
/// </summary>
public class ChordLibrary {

    /// <summary>
    /// None (-1) is what ResolveChordFromMidiNotes returns when nothing matches, so it must stay
    /// outside the range of the real types.
    /// </summary>
    public enum ChordType {
        None = -1,

        //basic major, minor chords
        Major,
        Minor,
        Fifth,
        Seventh,
        MajorSeventh,
        MinorSeventh,
        SeventhSharp9,
        Sus4,
		Add9,
        Sus2,
        SeventhSus4,
		Seventh9,

        // slash bass chords
        MajorFirstInversion,
        MinorFirstInversion,
    };

    // https://en.wikipedia.org/wiki/Music_psychology#Examples_of_chord_notation
    public enum ChordPcs
    {
        /// <summary>
        /// Semitone sizes of intervals above a root. GetPitchClassForChordName also reuses them as
        /// the pitch classes of the natural notes relative to C, for example D = M2 = 2 and B = M7
        /// = 11.
        /// </summary>
        R = 0,
        m2 = 1,
        M2 = 2,
        m3 = 3,
        M3 = 4,
        P4 = 5,
        d5 = 6,
        P5 = 7,
        m6 = 8,
        M6 = 9,
        m7 = 10,
        M7 = 11
    };

    // here we consider the higher fret as positive
    public class FretboardChord
    {
        /// <summary>
        /// Frets is always null inside a constructor, so a new array is allocated every time and
        /// the caller's array is copied in, never shared. Any negative entry counts as an unplayed
        /// string when the fret range is computed.
        /// </summary>
        public FretboardChord( ChordType type, int rootPitchClass, int[] frets, bool transposable = true )
        {
            Type = type;
            RootPitchClass = rootPitchClass;
            Transposable = transposable;

            int length = frets.Length;
            if( Frets == null || length != Frets.Length )
            {
                Frets = new int[ length ];
            }
            Array.Copy( frets, Frets, length );
            UpdateMinAndMaxFrets();
        }

        /// <summary>
        /// Depends on the main constructor copying the fret array. Because of that,
        /// GetChordsFromPrototypes and FindFretboardChordForFrets can transpose the copy without
        /// moving the stored prototype.
        /// </summary>
        public FretboardChord( FretboardChord chordToCopy ) 
            : this( chordToCopy.Type, chordToCopy.RootPitchClass, chordToCopy.Frets, chordToCopy.Transposable )
        {

        }

        public ChordType Type { get; private set; }
        public int RootPitchClass { get; private set; }
        public int[] Frets { get; private set; }
        public int MinimumFret { get; private set; }
        public int MaximumFret { get; private set; }
        public bool Transposable { get; private set; }

        /// <summary>
        /// Moves every played fret and the root by the same amount, for example the A shape
        /// {0,2,2,2,0,-1} with root 9 moved by 3 becomes {3,5,5,5,3,-1} with root 12, wrapped to 0.
        /// Only roots of 12 or more are wrapped; the callers in this class pass offsets of zero or
        /// more.
        /// </summary>
        public void TransposeBySemitones( int semitones )
        {
            int length = Frets.Length;
            for( int i = 0; i < length; ++i )
            {
                if( Frets[ i ] < 0 )
                {
                    // unplayed string, don't touch
                    continue;
                }
                Frets[ i ] += semitones;
            }
            UpdateMinAndMaxFrets();
            RootPitchClass += semitones;
            if( RootPitchClass >= 12 )
            {
                RootPitchClass = RootPitchClass % 12;
            }
        }

        /// <summary>
        /// MaximumFret starts at 0 and MinimumFret at 128, and negative frets are skipped. A shape
        /// with every string muted therefore keeps 128 and 0. Open strings count as fret 0, so any
        /// shape with an open string has MinimumFret 0.
        /// </summary>
        void UpdateMinAndMaxFrets()
        {
            int length = Frets.Length;
            MaximumFret = 0;
            MinimumFret = 128;
            for( int i = 0; i < length; ++i )
            {
                int fret = Frets[ i ];
                if( fret < 0 )
                {
                    continue;
                }
                if( fret < MinimumFret )
                {
                    MinimumFret = fret;
                }
                if( fret > MaximumFret )
                {
                    MaximumFret = fret;
                }
            }
        }

        /// <summary>
        /// For the two inversion types the bass is a third above the root; for every other type it
        /// is the root itself.
        /// </summary>
        public int GetBassNotePitchClass()
        {
            return ChordLibrary.GetBassNotePitchClassForChordType( RootPitchClass, Type );
        }
    }

    /// <summary>
    /// Unlike FretboardChord, the root is passed through MapToPitchClass both here and on
    /// transposition, so it always stays within 0..11, even for negative input.
    /// </summary>
    public class TypedChord
    {
        public TypedChord( ChordType type, int rootPitchClass )
        {
            Type = type;
            RootPitchClass = MapToPitchClass( rootPitchClass );
        }

        public ChordType Type { get; private set; }
        public int RootPitchClass { get; private set; }

        public void TransposeBySemitones( int semitones )
        {
            RootPitchClass = MapToPitchClass( RootPitchClass + semitones );
        }
    }

    /// <summary>
    /// The mask is built once with root offset 0, so bit k is set exactly when interval k is
    /// present. For example Major {0,4,7} gives 1 + 16 + 128 = 145.
    /// </summary>
    public class ChordNotesPrototype
	{
		public ChordNotesPrototype( ChordType type, params int[] semitoneIntervalsFromRoot )
		{
            Type = type;
			SemitoneIntervalsFromRoot = semitoneIntervalsFromRoot;
			PrototypePitchClassBits = GetPitchClassBits( SemitoneIntervalsFromRoot, 0 );
		}

        public ChordType Type { get; private set; }
		public int[] SemitoneIntervalsFromRoot { get; private set; }
		public int PrototypePitchClassBits { get; private set; }

        public override string ToString()
        {
            return "ChordNotesPrototype: type = " + Type + ", pitch class bits " + PitchClassBitsToString( PrototypePitchClassBits );
        }
    }

    /// <summary>
    /// Orders shapes by their lowest played fret, so chords nearer the nut sort first. Neither
    /// argument may be null.
    /// </summary>
    public class MinimumFretComparer : IComparer<FretboardChord>
    {
        public int Compare( FretboardChord x, FretboardChord y )
        {
            return x.MinimumFret.CompareTo( y.MinimumFret );
        }
    }

    /// <summary>
    /// Returns only the quality suffix to append after a root letter. Major, None and both
    /// inversion types all fall to an empty string.
    /// </summary>
    public static string ChordTypeToString(ChordType type) {
        switch( type )
        {
            case ChordType.Major: return "";
            case ChordType.Minor: return "m";
            case ChordType.Fifth: return "5";
            case ChordType.Seventh: return "7";
            case ChordType.MajorSeventh: return "maj7";
            case ChordType.MinorSeventh: return "m7";
            case ChordType.SeventhSharp9: return "7#9";
            case ChordType.Sus4: return "sus4";
            case ChordType.Add9: return "add9";
            case ChordType.Sus2: return "sus2";
            case ChordType.SeventhSus4: return "7sus4";
            case ChordType.Seventh9: return "9";
            default: return "";
        }
    }

    // in this function we collapse the pitch class set down to within one octave
    // we also transpose the pitch classes by the root pitch class offset
    // the function returns one bit per pitch class that is present
    public static int GetPitchClassBits(IList<int> chordPcs, int rootOffset)
	{
        // Octave doublings set the same bit, so the mask only says which pitch classes occur, not
        // how often. For example MIDI notes {60,64,67} with offset 0 give pitch classes 0,4,7 and
        // mask 145; with offset -7 they give 5,9,0 and mask 545.
        int result = 0;
		int length = chordPcs.Count;
        for( int i = 0; i != length; ++i )
        {
            int pitchClass = MapToPitchClass( chordPcs[ i ] + rootOffset );
            // MapToPitchClass already returns 0..11, so the & 31 never changes the shift amount
            // here.
            result |= ( 1 << ( pitchClass & 31 ) );
        }
        return result;
    }


	/// <summary>
	/// Builds a fresh list on every call. Only these nine types can be recognised from MIDI notes
	/// with it. SeventhSharp9 lists m3 for its sharp ninth because both collapse to pitch class 3.
	/// </summary>
	public static List<ChordNotesPrototype> CreateDefaultChordNotesPrototypes()
	{
		List<ChordNotesPrototype> result = new List<ChordNotesPrototype>();
		result.Add( new ChordNotesPrototype( ChordType.Major, (int)ChordPcs.R, (int)ChordPcs.M3, (int)ChordPcs.P5 ) ); // C, E, G
		result.Add( new ChordNotesPrototype( ChordType.Minor, (int)ChordPcs.R, (int)ChordPcs.m3, (int)ChordPcs.P5 ) ); // C, Eb, G
		result.Add( new ChordNotesPrototype( ChordType.Fifth, (int)ChordPcs.R, (int)ChordPcs.P5 ) ); // C, G
		result.Add( new ChordNotesPrototype( ChordType.Seventh, (int)ChordPcs.R, (int)ChordPcs.M3, (int)ChordPcs.P5, (int)ChordPcs.m7 ) ); // C, E, G, Bb
		result.Add( new ChordNotesPrototype( ChordType.MajorSeventh, (int)ChordPcs.R, (int)ChordPcs.M3, (int)ChordPcs.P5, (int)ChordPcs.M7 ) ); // C, E, G, B
		result.Add( new ChordNotesPrototype( ChordType.MinorSeventh, (int)ChordPcs.R, (int)ChordPcs.m3, (int)ChordPcs.P5, (int)ChordPcs.m7 ) ); // C, Eb, G, Bb
		result.Add( new ChordNotesPrototype( ChordType.SeventhSharp9, (int)ChordPcs.R, (int)ChordPcs.M3, (int)ChordPcs.P5, (int)ChordPcs.m7, (int)ChordPcs.m3 ) );
		result.Add( new ChordNotesPrototype( ChordType.Sus2, (int)ChordPcs.R, (int)ChordPcs.M2, (int)ChordPcs.P5 ) );
		result.Add( new ChordNotesPrototype( ChordType.Sus4, (int)ChordPcs.R, (int)ChordPcs.P4, (int)ChordPcs.P5 ) );
		return result;
	}

	/// <summary>
	/// Needs an exact mask match: one extra or missing pitch class means no chord, so C-E-G-Bb is
	/// only a Seventh and never a Major.
	/// </summary>
	public static TypedChord ResolveChordFromMidiNotes(IList<int> midiNotes, List<ChordNotesPrototype> knownPrototypes)
	{
		int midiNotesLength = midiNotes.Count;
		// A single note, or none, would match nothing useful, so recognition needs at least two
		// notes.
		if(midiNotesLength < 2)
		{
			// absolutely no chord recognition if less then 2 notes
			return new TypedChord( ChordType.None, 0 );
		}
		int prototypesLength = knownPrototypes.Count;
		List<TypedChord> possibleChords = new List<TypedChord>();
		// The lowest sounding note is used later as the preferred root, which decides between
		// chords that share the same notes.
		int lowestMidiNote = midiNotes[ 0 ];
		for( int i = 1; i < midiNotesLength; ++i )
		{
			if( midiNotes[ i ] < lowestMidiNote )
			{
				lowestMidiNote = midiNotes[ i ];
			}
		}
		var inputRootPitchClass = MapToPitchClass( lowestMidiNote );
        // Subtracting the offset moves that candidate root to bit 0, so a matching mask means the
        // notes are the prototype's intervals above that root. For E-G-C (64,67,72), offset 0
        // gives {0,4,7} = 145 and matches Major with root 0.
        for( int offset = 0; offset != 12; ++offset ) // for all rotations
        {
            var pcBits = GetPitchClassBits( midiNotes, -offset );
            for( int i = 0; i != prototypesLength; ++i ) // for all chord prototypes
            {
                var prototype = knownPrototypes[ i ];
                if( knownPrototypes[ i ].PrototypePitchClassBits == pcBits ) // found one match
                {
                    // The candidate root is the offset itself, already within 0..11.
                    var match = new TypedChord( prototype.Type, offset );
                    possibleChords.Add( match );
                }
            }
        }
		if( possibleChords.Count == 0 )
		{
			return new TypedChord( ChordType.None, 0 );
		}
		// When several roots match, the one equal to the lowest note wins. For example C-D-G
		// matches both Sus2 on C (offset 0) and Sus4 on G (offset 7). C-D-G with G lowest returns
		// G sus4. If none equals it, the first match is returned, which has the smallest offset
		// and the earliest prototype in list order.
		for( int i = possibleChords.Count, n = 0; n < i; ++n )
		{
			if( possibleChords[ n ].RootPitchClass == inputRootPitchClass )
			{
				return possibleChords[ n ];
			}
		}
		return possibleChords[ 0 ];
	}

    /// <summary>
    /// Binary digits followed by the decimal value, for example 145 gives "10010001(145)".
    /// </summary>
    public static string PitchClassBitsToString( int pcBits )
	{
		return Convert.ToString( pcBits, 2 ) + "(" + pcBits + ")";
	}

	/// <summary>
	/// Returns 0..11 for any int, for example -1 becomes 119 and then 11. A very negative input
	/// loops many times before it turns positive.
	/// </summary>
	public static int MapToPitchClass( int value )
	{
        // map to positive number
        while( value < 0 )
        {
            // add ten octaves at a time, which keeps the pitch class the same
            value += 120;
        }
		return value % 12;
	}

    /// <summary>
    /// Major first inversion puts the major third (4 semitones) in the bass and minor first
    /// inversion puts the minor third (3). For example root 0 as MajorFirstInversion gives bass 4.
    /// The root is expected to be 0..11.
    /// </summary>
    public static int GetBassNotePitchClassForChordType( int rootPitchClass, ChordType type )
    {
        // return the root for anything that's not considered an inversion
        if( type == ChordType.MajorFirstInversion )
        {
            return ( rootPitchClass + 4 ) % 12;
        }
        else if( type == ChordType.MinorFirstInversion )
        {
            return ( rootPitchClass + 3 ) % 12;
        }
        return rootPitchClass;
    }

    /// <summary>
    /// Keeps shapes of the requested type, moves each up to the requested root, drops those whose
    /// lowest played fret is above highestMinimumFret, and sorts the rest by lowest fret. For
    /// example a request for D (2) turns the C shape (root 0) into {2,3,2,4,5,-1} and the A shape
    /// (root 9) into {5,7,7,7,5,-1}.
    /// </summary>
    public static List<FretboardChord> GetChordsFromPrototypes( List<FretboardChord> chordPrototypes, ChordType type, int rootPitchClass, int highestMinimumFret = 10 )
    {
        int length = chordPrototypes.Count;
        List<FretboardChord> result = new List<FretboardChord>();

        // add an octave so that the semitone offset below never becomes negative
        rootPitchClass += 12;

        for( int i = 0; i < length; ++i )
        {
            var chordPrototype = chordPrototypes[ i ];
            if( chordPrototype.Type != type )
            {
                continue;
            }
            var semitoneOffset = rootPitchClass - chordPrototype.RootPitchClass;
            // With a root in 0..11 the offset ends up in 0..11, so shapes only ever move up the
            // neck, never below their stored frets.
            semitoneOffset %= 12;
            // A non-transposable shape survives only when the requested root is its own root.
            if( semitoneOffset != 0 && !chordPrototype.Transposable )
            {
                continue;
            }
            FretboardChord newChord = new FretboardChord( chordPrototype );
            newChord.TransposeBySemitones( semitoneOffset );
            if( newChord.MinimumFret <= highestMinimumFret )
            {
                result.Add( newChord );
            }
        }

        // List.Sort is not stable, so shapes with equal MinimumFret may come out in any order.
        result.Sort( new MinimumFretComparer() );
        return result;
    }

    /// <summary>
    /// Get the semitone distance between two fretboard chord fret sets, must be all equal
    /// </summary>
    /// <returns>zero if the chords are identical, or the distance in semitones has to be positive, or a not found value</returns>
    /// <param name="frets">Set of frets, must match prototype size, -1 means mute value</param>
    /// <param name="prototypeFrets">Set of frets to compare against, must match frets size, -1 means mute value</param>
    /// <param name="notFoundReturnValue">Some negative value that indicates that no solution was found</param>
    public static int GetJointSemitoneDistanceBetweenFrets(IList<int> frets, IList<int> prototypeFrets, int notFoundReturnValue = -100, int smallestAllowedSemitoneDifference = 0, int biggestAllowedSemitoneDifference = 12)
    {
        // Shapes for different string counts can never match.
        if( frets.Count != prototypeFrets.Count)
        {
            return notFoundReturnValue;
        }

        // The sentinel also means "no played string seen yet". This works only while the allowed
        // range excludes notFoundReturnValue, which holds for the defaults -100 and 0..12. If both
        // inputs mute every string, the sentinel is returned.
        int semitonesDifference = notFoundReturnValue;
        for( int i = 0, n = frets.Count; i < n; ++i )
        {
            // Muting must agree string by string. Only exactly -1 counts as muted here; other
            // negative values are compared as ordinary frets.
            bool thisStringIsMuted = prototypeFrets[ i ] == -1;
            bool isStringMuted = frets[ i ] == -1;
            if( thisStringIsMuted != isStringMuted )
            {
                return notFoundReturnValue;
            }
            if( isStringMuted )
            {
                continue;
            }
            // For example frets {3,5,5,5,3,-1} against {0,2,2,2,0,-1} give 3 on every played
            // string, so 3 is returned. Against the C shape {0,1,0,2,3,-1} the 3 and 4 differ, so
            // no match.
            int distance = frets[ i ] - prototypeFrets[ i ];
            if( distance < smallestAllowedSemitoneDifference || biggestAllowedSemitoneDifference < distance )
            {
                return notFoundReturnValue;
            }
            if( semitonesDifference == notFoundReturnValue )
            {
                semitonesDifference = distance;
            }
            else
            {
                if( semitonesDifference != distance )
                {
                    return notFoundReturnValue;
                }
            }
        }
        return semitonesDifference;
    }

    /// <summary>
    /// Scans the list in order and returns the first shape that matches, so list order decides
    /// ties. An exact match is accepted for any shape, and an upward shift only for transposable
    /// shapes. The result is a transposed copy whose root gives the chord actually played; null
    /// when nothing fits.
    /// </summary>
    public static FretboardChord FindFretboardChordForFrets( IList<int> frets, List<FretboardChord> knownFretboardChords )
    {
        int listLength = knownFretboardChords.Count;
        int notFoundValue = -100;
        for( int j = 0; j < listLength; ++j )
        {
            FretboardChord knownFretboardChord = knownFretboardChords[ j ];
            // With the default 0..12 range a negative offset other than the sentinel cannot occur,
            // so a shift of zero or more is the only kind that can succeed.
            int semitoneOffset = GetJointSemitoneDistanceBetweenFrets( frets, knownFretboardChord.Frets, notFoundValue );
            if( semitoneOffset == 0 || ( knownFretboardChord.Transposable && semitoneOffset > 0 ) )
            {
                FretboardChord newChord = new FretboardChord( knownFretboardChord );
                newChord.TransposeBySemitones( semitoneOffset );
                return newChord;
            }
        }
        return null;
    }

    /// <summary>
    /// Six frets per shape. As the C shape shows, index 0 is the high E string and index 5 the low
    /// E, with -1 muting a string. Entry order matters for FindFretboardChordForFrets, because the
    /// first matching shape wins.
    /// </summary>
    public static List<FretboardChord> CreateDefaultGuitarChordPrototypes()
    {
        List<FretboardChord> list = new List<FretboardChord>();
            // 0-2 first chord
		list.Add( new FretboardChord( ChordType.Major, 0, new int[] { 0, 1, 0, 2, 3, -1 }, true ) ); // C
		list.Add( new FretboardChord( ChordType.Major, 9, new int[] { 0, 2, 2, 2, 0, -1 }, true ) ); // A
		list.Add( new FretboardChord( ChordType.Major, 4, new int[] { 0, 0, 1, 2, 2, 0 }, true ) ); // E
		list.Add( new FretboardChord( ChordType.Major, 4, new int[] { -1, 0, 1, 2, 2, -1 }, true ) ); // E
		list.Add( new FretboardChord( ChordType.Major, 4, new int[] { 0, 0, 1, 2, -1, -1 }, true ) ); // E
		list.Add( new FretboardChord( ChordType.Major, 4, new int[] { -1, -1, 1, 2, 2, 0 }, true ) ); // E
        list.Add( new FretboardChord( ChordType.Major, 2, new int[] { 2, 3, 2, 0, -1, -1 }, true ) ); // D
		// The one guitar shape marked non-transposable: GetChordsFromPrototypes offers it only for
		// G, and FindFretboardChordForFrets accepts it only for these exact frets.
		list.Add( new FretboardChord( ChordType.Major, 7, new int[] { 3, 0, 0, 0, 2, 3 }, false ) ); // G
            // end first chord
		list.Add( new FretboardChord( ChordType.Minor, 9, new int[] { 0, 1, 2, 2, 0, -1 }, true ) ); // Am
		list.Add( new FretboardChord( ChordType.Minor, 4, new int[] { 0, 0, 0, 2, 2, 0 }, true ) ); // Em
		list.Add( new FretboardChord( ChordType.Minor, 2, new int[] { 1, 3, 2, 0, -1, -1 }, true ) ); // Dm
            // fifths
		list.Add( new FretboardChord( ChordType.Fifth, 9, new int[] { -1, -1, 2, 2, 0, -1 }, true ) ); // A5
		list.Add( new FretboardChord( ChordType.Fifth, 9, new int[] { -1, -1, -1, 2, 0, -1 }, true ) ); // A5
		list.Add( new FretboardChord( ChordType.Fifth, 4, new int[] { -1, -1, -1, 2, 2, 0 }, true ) ); // E5
		list.Add( new FretboardChord( ChordType.Fifth, 4, new int[] { -1, -1, -1, -1, 2, 0 }, true ) ); // E5
		list.Add( new FretboardChord( ChordType.Fifth, 2, new int[] { -1, 3, 2, 0, -1, -1 }, true ) ); // D5
		list.Add( new FretboardChord( ChordType.Fifth, 2, new int[] { -1, -1, 2, 0, -1, -1 }, true ) ); // D5
            // end fifths
		list.Add( new FretboardChord( ChordType.Seventh, 11, new int[] { -1, 0, 2, 1, 2, -1 }, true ) ); // B7
		list.Add( new FretboardChord( ChordType.Seventh, 9, new int[] { 0, 2, 0, 2, 0, -1 }, true ) ); // A7
		list.Add( new FretboardChord( ChordType.Seventh, 4, new int[] { 0, 0, 1, 0, 2, 0 }, true ) ); // E7
		list.Add( new FretboardChord( ChordType.Seventh, 2, new int[] { 2, 1, 2, 0, -1, -1 }, true ) ); // d7
            // Maj7
		list.Add( new FretboardChord( ChordType.MajorSeventh, 0, new int[] { 0, 0, 0, 2, 3, -1 }, true ) ); // Cmaj7
		list.Add( new FretboardChord( ChordType.MajorSeventh, 9, new int[] { 0, 2, 1, 2, 0, -1 }, true ) ); // Amaj7
		list.Add( new FretboardChord( ChordType.MajorSeventh, 4, new int[] { -1, 0, 1, 1, -1, 0 }, true ) ); // Emaj7
		list.Add( new FretboardChord( ChordType.MajorSeventh, 2, new int[] { 2, 2, 2, 0, -1, -1 }, true ) ); // dmaj7
		list.Add( new FretboardChord( ChordType.MajorSeventh, 5, new int[] { 0, 1, 2, 3, -1, -1 }, true ) ); // Fmaj7
            // m7
		list.Add( new FretboardChord( ChordType.MinorSeventh, 9, new int[] { 0, 1, 0, 2, 0, -1 }, true ) ); // Am7
		list.Add( new FretboardChord( ChordType.MinorSeventh, 4, new int[] { 0, 0, 0, 0, 2, 0 }, true ) ); // Em7
		list.Add( new FretboardChord( ChordType.MinorSeventh, 2, new int[] { 1, 1, 2, 0, -1, -1 }, true ) ); // dm7

            // sus4
		list.Add( new FretboardChord( ChordType.Sus4, 9, new int[] { 0, 3, 2, 2, 0, -1 }, true ) ); // Asus4
		list.Add( new FretboardChord( ChordType.Sus4, 4, new int[] { 0, 0, 2, 2, 2, 0 }, true ) ); // Esus4
		list.Add( new FretboardChord( ChordType.Sus4, 2, new int[] { 3, 3, 2, 0, -1, -1 }, true ) ); // Dsus4
            // add9
		list.Add( new FretboardChord( ChordType.Add9, 0, new int[] { 0, 3, 0, 2, 3, -1 }, true ) ); // Cadd9
		list.Add( new FretboardChord( ChordType.Add9, 4, new int[] { 2, 0, 1, 2, -1, -1 }, true ) ); // Eadd9
            // sus2
		list.Add( new FretboardChord( ChordType.Sus2, 9, new int[] { 0, 0, 2, 2, 0, -1 }, true ) ); // Asus2
		list.Add( new FretboardChord( ChordType.Sus2, 2, new int[] { 0, 3, 2, 0, -1, -1 }, true ) ); // Dsus2
            // sus7
		list.Add( new FretboardChord( ChordType.SeventhSus4, 9, new int[] { 0, 3, 0, 2, 0, -1 }, true ) ); // Asus7
		list.Add( new FretboardChord( ChordType.SeventhSus4, 4, new int[] { 0, 0, 2, 0, 2, 0 }, true ) ); // Esus7
		list.Add( new FretboardChord( ChordType.SeventhSus4, 2, new int[] { 3, 1, 2, 0, -1, -1 }, true ) ); // Dsus7

        // first inversions
            // C
        list.Add( new FretboardChord( ChordType.MajorFirstInversion, 0, new int[] { 0, 1, 0, -1, -1, 0 }, true ) ); // C/E
        list.Add( new FretboardChord( ChordType.MajorFirstInversion, 0, new int[] { 0, 1, 0, 2, -1, -1 }, true ) ); // C/E
            // G
        list.Add( new FretboardChord( ChordType.MajorFirstInversion, 7, new int[] { -1, 3, 0, 0, 2, -1 }, true ) ); // G/B

		// Roots 10 and 3 are the pitch classes of Bb and Eb.
		list.Add( new FretboardChord( ChordType.SeventhSharp9, 10, new int[] { -1, 2, 1, 0, 1, -1 }, true ) ); // Bb7#9
		list.Add( new FretboardChord( ChordType.SeventhSharp9, 3, new int[] { 2, 2, 0, 1, -1, -1 }, true ) ); // Eb7#9

        return list;
    }

    /// <summary>
    /// Four frets per shape. The C shape {3,0,0,0} puts the A string at index 0 and the G string at
    /// index 3. The four-string C, D and F shapes are fixed, and each has a transposable twin with
    /// index 3 muted.
    /// </summary>
    public static List<FretboardChord> CreateDefaultSopranoUkuleleChordPrototypes() {
        List<FretboardChord> list = new List<FretboardChord>();
        list.Add( new FretboardChord( ChordType.Major, 0, new int[] { 3, 0, 0, 0 }, false ) ); // C
		list.Add( new FretboardChord( ChordType.Major, 0, new int[] { 3, 0, 0, -1 }, true ) ); // C
		list.Add( new FretboardChord( ChordType.Major, 2, new int[] { 0, 2, 2, 2 }, false ) ); // D
		list.Add( new FretboardChord( ChordType.Major, 2, new int[] { 0, 2, 2, -1 }, true ) ); // D
		list.Add( new FretboardChord( ChordType.Major, 5, new int[] { 0, 1, 0, 2 }, false ) ); // F
		list.Add( new FretboardChord( ChordType.Major, 5, new int[] { 0, 1, 0, -1 }, true ) ); // F
		list.Add( new FretboardChord( ChordType.Major, 9, new int[] { 0, 0, 1, 2 }, true ) ); // A
		list.Add( new FretboardChord( ChordType.Minor, 9, new int[] { 0, 0, 0, -1 }, true ) ); // Am
		list.Add( new FretboardChord( ChordType.Minor, 2, new int[] { 0, 1, 2, -1 }, true ) ); // Dm
		list.Add( new FretboardChord( ChordType.Minor, 6, new int[] { 0, 2, 1, -1 }, true ) ); // F#m
		list.Add( new FretboardChord( ChordType.Fifth, 4, new int[] { 2, 0, -1, -1 }, true ) ); // E5
		list.Add( new FretboardChord( ChordType.Fifth, 0, new int[] { -1, 3, 0, -1 }, true ) ); // C5
		list.Add( new FretboardChord( ChordType.Fifth, 0, new int[] { -1, -1, 0, 0 }, true ) ); // C5
		list.Add( new FretboardChord( ChordType.Fifth, 5, new int[] { -1, 1, 0, -1 }, true ) ); // F5
        return list;
    }

    /// <summary>
    /// Only the first letter, in either case, and an optional second character are read, so "Am7"
    /// gives 9. Null, an empty name or an unknown letter gives -1.
    /// </summary>
    public static int GetPitchClassForChordName( string chordName )
    {
        // Works for A-G major chords!
        int note = 0;
        char character = 'C';
        if( !String.IsNullOrEmpty( chordName ) )
        { 
            character = Char.ToUpper( chordName[ 0 ] );
        }
        else
        {
            return -1;
        }
        switch( character )
        {
        case 'C':
            note = (int) ChordPcs.R;
            break;
        case 'D':
            note = (int) ChordPcs.M2;
            break;
        case 'E':
            note = (int) ChordPcs.M3;
            break;
        case 'F':
            note = (int) ChordPcs.P4;
            break;
        case 'G':
            note = (int) ChordPcs.P5;
            break;
        case 'A':
            note = (int) ChordPcs.M6;
            break;
        case 'B':
            note = (int) ChordPcs.M7;
            break;
        default:
            // could not resolve chord pitch class
            note = -1;
            break;
        }
        if( note == -1 )
        {
            // return early if note could not be determined
            return -1;
        }

        // Only '#' and lowercase 'b' count as accidentals, so "Bb" gives 10 while "BB" stays 11.
        int accidental = 0;
        if( chordName.Length > 1 )
        {
            // we have a major scale accidental
            char accidentalChar = chordName[1];
            switch( accidentalChar )
            {
            case '#':
                accidental = 1;
                break;
            case 'b':
                accidental = -1;
                break;
            default:
                accidental = 0;
                break;
            }
        }
        // The result wraps into 0..11, so "Cb" becomes 11 and "B#" becomes 0.
        int result = note + accidental;
        if( result < 0 )
        {
            result += 12;
        }
        else if( result >= 12 )
        {
            result -= 12;
        }
        return result;
    }
}
