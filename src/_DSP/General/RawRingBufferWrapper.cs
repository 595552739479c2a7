/// <summary>
/// Used by <see cref="PitchShifter"/> to store an array.
/// </summary>
public class RawRingBufferWrapper : RingBuffer
{
    public RawRingBufferWrapper() {}

    /// <summary>
    /// Adopts the caller's array as storage by reference; equal read and write indices mean an
    /// empty buffer.
    /// </summary>
    public void SetData(float[] data, int readIndex, int writeIndex)
    {
        this.data = data;
        capacity = data.Length;
        this.readIndex = readIndex;
        this.writeIndex = writeIndex;
        samplesReady = writeIndex - readIndex;
        // Wraps a negative gap, e.g. capacity 10, read 7, write 3 gives -4 + 10 = 6.
        if (samplesReady < 0)
            samplesReady += capacity;
    }

    public int ReadIndex
    {
        get { return readIndex; }
    }
    
    public int WriteIndex
    {
        get { return writeIndex; }
    }
}
