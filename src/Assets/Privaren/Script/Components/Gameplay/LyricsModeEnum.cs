/// <summary>
/// Karaoke is 0, so default(LyricsModeEnum) is Karaoke, not the settings default Scrolling.
/// </summary>
public enum LyricsModeEnum
{
    Karaoke, // original lyrics karaoke
    Scrolling // Privaren-version of karaoke
}
