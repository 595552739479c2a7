using System.Collections.Generic;
using Xunit;
using static ChordLibrary;

// Chord theory and scale calls
public class ChordTheoryTests
{
	[Fact]
	public void NotesGiveChordNameAndType()
	{
		var prototypes = CreateDefaultChordNotesPrototypes();
		// MIDI notes 48, 52 and 55 are C, E and G; the root pitch class is the note modulo 12, so
		// 48 % 12 = 0.
		var cMajor = ResolveChordFromMidiNotes(new List<int> { 48, 52, 55 }, prototypes);
		Assert.Equal(ChordType.Major, cMajor.Type);
		Assert.Equal(0, cMajor.RootPitchClass);
		// 57 % 12 = 9, so A is the root over C (60) and E (64).
		var aMinor = ResolveChordFromMidiNotes(new List<int> { 57, 60, 64 }, prototypes);
		Assert.Equal(ChordType.Minor, aMinor.Type);
		Assert.Equal(9, aMinor.RootPitchClass);
		// a single note is no chord
		Assert.Equal(ChordType.None, ResolveChordFromMidiNotes(new List<int> { 60 }, prototypes).Type);
	}

	[Fact]
	public void SeventhSharpNineHasTheMinorSeventh()
	{
		// E7#9, the "Hendrix chord": E G# B D G
		var chord = ResolveChordFromMidiNotes(new List<int> { 40, 44, 47, 50, 55 }, CreateDefaultChordNotesPrototypes());
		// E is the lowest note, and 40 % 12 = 4.
		Assert.Equal(ChordType.SeventhSharp9, chord.Type);
		Assert.Equal(4, chord.RootPitchClass);
	}

	[Fact]
	public void FretsGiveTheTransposedChord()
	{
		var known = CreateDefaultGuitarChordPrototypes();
		// the A shape two frets up is B major (frets from the high string)
		var b = FindFretboardChordForFrets(new[] { 2, 4, 4, 4, 2, -1 }, known);
		Assert.Equal(ChordType.Major, b.Type);
		Assert.Equal(11, b.RootPitchClass);
		// the G shape may not move
		Assert.Null(FindFretboardChordForFrets(new[] { 5, 2, 2, 2, 4, 5 }, known));
	}

	[Fact]
	public void ChordNameGivesPitchClass()
	{
		// Lower case is taken, and a suffix such as "m" does not change the pitch class.
		Assert.Equal(7, GetPitchClassForChordName("g"));
		Assert.Equal(11, GetPitchClassForChordName("Bm"));
		// An empty name gives -1 rather than a pitch class.
		Assert.Equal(-1, GetPitchClassForChordName(""));
	}

	[Fact]
	public void ScaleModes()
	{
		// the sixth mode of the major scale (offset 2 to the right) is the natural minor
		Assert.Equal(Scales.MinorScalePcs, Scales.CreateScaleModePermutation(Scales.MajorScalePcs, 2));
		// Converting to intervals and back must give the same scale.
		Assert.Equal(Scales.MajorScalePcs, Scales.IntervalsToPitchClasses(Scales.PitchClassesToIntervals(Scales.MajorScalePcs)));
	}
}
