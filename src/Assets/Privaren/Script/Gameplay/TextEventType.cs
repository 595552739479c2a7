
/// <summary>
/// Text event kinds; notUsed is -1, so partChange, lyrics and instruction are 0, 1 and 2.
/// </summary>
public enum TextEventType { notUsed = -1, partChange, lyrics, instruction }
