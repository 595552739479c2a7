namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>
    /// Chord types as defined by Guitar Pro. Includes the unknown type 14 "Fifth"
    /// </summary>
    public enum ChordType
    {
        /// <summary>
        /// Values are explicit from 0 to 14; keep them fixed, since they mirror Guitar Pro's codes.
        /// </summary>
        Major = 0,
        Seven = 1,
        SevenMajor = 2,
        Six = 3,
        Minor = 4,
        MinorSeven = 5,
        MinorSevenMajor = 6,
        MinorSix = 7,
        Sus2 = 8,
        Sus4 = 9,
        SevenSus2 = 10,
        SevenSus4 = 11,
        Diminished = 12,
        Augmented = 13,
        Fifth = 14
    }
}
