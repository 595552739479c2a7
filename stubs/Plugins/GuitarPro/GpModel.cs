// Stand-in for the "PhoneGuitarTab" Guitar Pro reader the app links: the song model its callers read.
// Compiled into the app's assembly, beside the reader's enums that ship in src/Scripts/PhoneTab.
using System.Collections.Generic;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
    public enum BendType { None = 0, Bend = 1, BendRelease = 2, BendReleaseBend = 3, Prebend = 4, PrebendRelease = 5 }

    public enum Slide { None = 0, ShiftSlide = 1, LegatoSlide = 2, OutDownward = 3, OutUpward = 4, IntoFromBelow = -1, IntoFromAbove = -2 }

    public class GpFile
    {
        public string Version;
        public Header Header = new Header();
        public Body Body = new Body();
    }

    public class Header
    {
        public string Title, Subtitle, Artist, Album, Copyright, Tab, Instructions;
        public Lyrics Lyrics = new Lyrics();
        public AdditionalInfo AdditionalInfo = new AdditionalInfo();
    }

    public class Lyrics
    {
        // 1-based track number; line i starts at bar MeasureNumbers[i]
        public int TrackNumber;
        public string[] Lines = new string[5];
        public int[] MeasureNumbers = new int[5];
    }

    public class AdditionalInfo
    {
        public int Tempo = 120;
        public MidiChannel[] MidiChannels = new MidiChannel[64];
    }

    public class MidiChannel
    {
        public int Instrument;
        public byte Volume, Balance, Chorus, Reverb, Phaser, Tremolo;
    }

    public class Body
    {
        public Track[] Tracks = new Track[0];
        public Measure[] Measures = new Measure[0];
        // Measure m of track t is at index m * Tracks.Length + t.
        public MeasureTrackPair[] MeasureTrackPairs = new MeasureTrackPair[0];
    }

    public class Track
    {
        public string Name;
        public bool IsDrumsTrack;
        public int StringNumber;
        // MIDI note of each string, the lowest first
        public int[] StringTuning = new int[7];
        public int Channel;
        public int FretCount;
        public int Capo;
    }

    public class Marker
    {
        public string Name;
    }

    public class Measure
    {
        public byte NumeratorSignature = 4;
        public byte DenominatorSignature = 4;
        public bool IsRepeatOpen;
        // times the section before this closing bar is played again (0 = no closing repeat)
        public int RepeatClose;
        // bit n set = played on pass n + 1 of the enclosing repeat (0 = not an alternate ending)
        public int AlternateEnding;
        public Marker PresenceMarker;
    }

    public class MeasureTrackPair
    {
        public List<Beat> Beats = new List<Beat>();
    }

    public class Beat
    {
        public Duration Duration = Duration.Quarter;
        public bool IsDotted;
        // notes in the time of this many (3 = triplet); 0 or 1 = plain
        public int Tuplet;
        public bool RestBit;
        public bool EmptyBit;
        public Note[] Notes = new Note[0];
        public ChordDiagram ChordDiagram;
        public string Text;
        public MixTableChange MixTableChange;
    }

    public class MixTableChange
    {
        // -1 = unchanged
        public int Tempo = -1;
    }

    public class ChordDiagram
    {
        public string Name;
        public int FirstFret;
        // fret of each string, the highest first; -1 = not played
        public int[] Frets = new int[7];
    }

    public class Note
    {
        // 0 = the lowest string
        public int StringIndex;
        public int FretNumber;
        public bool IsTieNote;
        public bool IsDeadNote;
        public Fingering FingeringLeftHand = Fingering.NoFinger;
        public EffectsOnNote Effects = new EffectsOnNote();
    }

    public class EffectsOnNote
    {
        public bool HammerOnPullOff;
        public Slide Slide;
        public Bend Bend;
    }

    public class Bend
    {
        public BendType Type;
        // the bend's height: 100 = a whole tone
        public int Value;
    }
}
