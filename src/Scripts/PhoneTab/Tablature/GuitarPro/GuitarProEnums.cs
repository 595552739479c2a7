/// <summary>
/// Guitar Pro default enums
/// </summary>
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    public enum Duration
    {
        Whole = -2,
        Half = -1,
        Quarter = 0,
        Eighth = 1,
        Sixteenth = 2,
        ThirtySecond = 3,
        SixtyFourth = 4,
        HundredTwentyEighth = 5,
        Unknown = 6
    }

    /// <summary>
    /// The different fingering options
    /// VALUES MUST ALWAYS BE THE SAME (enum value = fingering value from guitar pro stream)
    /// </summary>
    public enum Fingering
    {
        Unknown = -2,	// = 0xfe from the gpX file format
        NoFinger = -1,	// = 0xff from the gpX file format
        Thumb = 0,
        Index = 1,
        MiddleFinger = 2,
        RingFinger = 3,
        LittleFinger = 4
    }

    public enum GraceNoteTransition
    {
        None,
        Slide,
        Bend,
        Hammer
    }

    public enum Harmonic
    {
        None = 0,
        Natural = 1,
        Artificial = 2,
        Tapped = 3,
        Pitch = 4,
        Semi = 5,
        Artificial5 = 15,
        Artificial7 = 17,
        Artificial12 = 22
    }

    public enum PickStroke
    {
        None = 0,
        Upward = 1,
        Downward = 2
    }

    public enum TonalityType
    {
        Perfect = 0,
        Diminished = 1,
        Augmented = 2
    }

    /// <summary>
    /// Vibrato values as recorded by Guitar Pro.
    /// </summary>
    public enum Vibrato
    {
        None = 0,
        Fast = 1,
        Average = 2,
        Slow = 3
    }
}
