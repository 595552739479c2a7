/// <summary>
/// A contiguous part of an array: Count items from Offset on.
/// </summary>
public struct ArraySlice
{
    public readonly float[] Data;
    public readonly int Offset;
    public readonly int Count;

    public ArraySlice(float[] data, int offset, int count)
    {
        Data = data;
        Offset = offset;
        Count = count;
    }
}
