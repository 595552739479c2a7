/*
 * Beam position of a note: Single is 0, then Begin, Continue and End are 1 to 3.
 */
using System;

namespace PhoneGuitarTab.Tablature
{
    public enum BeamType
    {
        Single = 0,
        Begin,
        Continue,
        End,
    }
}
