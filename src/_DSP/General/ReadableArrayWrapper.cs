using System;

/// <summary>
/// An array read as a buffer: count items from offset on (clamped to the array's end).
/// </summary>
public class ReadableArrayWrapper : IReadableBuffer
{
    private readonly float[] data;
    private int readIndex;
    private readonly int end;

    public ReadableArrayWrapper(float[] data, int offset, int count)
    {
        this.data = data;
        readIndex = offset;
        end = offset + Math.Min(count, data.Length - offset);
    }

    public int ReadCapacity
    {
        get { return end - readIndex; }
    }

    public ArraySlice GetReadRegion(int count)
    {
        return new ArraySlice(data, readIndex, Math.Min(count, ReadCapacity));
    }

    public void CommitRead(int count)
    {
        readIndex += count;
    }
}
