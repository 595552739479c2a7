/*
 * Note lengths with Quarter at 0, where each step up halves the length, from Whole -2 to
 * HundredTwentyEighth 5, plus Unknown 6.
 */
using System;

namespace PhoneGuitarTab.Tablature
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
}
