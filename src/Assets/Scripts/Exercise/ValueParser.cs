using System;
using System.Globalization;

// Numbers of the exercise .ini files, written and read culture-independently; a malformed value throws FormatException.
public static class ValueParser
{
    public static string IntToString(int value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    public static int ParseInt(string text)
    {
        if (text == null)
        {
            throw new FormatException("missing value");
        }
        return int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    public static sbyte ParseSbyte(string text)
    {
        return checked((sbyte)ParseInt(text));
    }
}
