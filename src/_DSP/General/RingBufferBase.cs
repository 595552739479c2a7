/*
 * Provide a fixed-size circular float buffer that is written and read in two steps: request a
 * contiguous slice, fill or consume it, then commit the count. Committing advances the index and
 * updates the unread count that ReadCapacity and WriteCapacity derive from. Slices stop at the
 * array end, so a wrapped transfer takes two request/commit rounds, and Rewind moves an index back
 * while restoring the count.
 */
using System;

public abstract class RingBufferBase
{
    protected int capacity;
    protected float[] data;

    protected RingBufferBase(int size)
    {
        capacity = size;
        data = new float[size];
    }

    protected RingBufferBase() {}

    protected void Advance(ref int index, int amount)
    {
        // Adding capacity keeps a negative step in range, e.g. capacity 8, index 1, amount -3
        // gives 6; a step must not exceed one capacity.
        index = (index + amount + capacity) % capacity;
    }
}

public class RingBuffer : RingBufferBase, IReadableBuffer, IReReadableBuffer, IWritableBuffer, IReWritableBuffer
{
    protected int readIndex;
    protected int writeIndex;
    protected int samplesReady;

    public RingBuffer(int size) : base(size) {}

    protected RingBuffer() : base() {}

    public int Capacity
    {
        get { return capacity; }
    }
    
    public int ReadCapacity
    {
        get { return samplesReady; }
    }
    
    public int WriteCapacity
    {
        get { return capacity - samplesReady; }
    }

    public void Clear()
    {
        Array.Clear(data, 0, capacity);
        readIndex = 0;
        writeIndex = 0;
        samplesReady = 0;
    }

    public int WriteMonoFromInterleavedStereo(float[] source, int offset, int count, bool allowOverWritingUnreadData)
    {
        var numSamplesToWrite = count / 2;
        if (allowOverWritingUnreadData && numSamplesToWrite > WriteCapacity)
            this.Discard(numSamplesToWrite - WriteCapacity);
        return this.WriteMonoFromInterleavedStereo(source, offset, count);
    }

    public ArraySlice GetWriteRegion(int count)
    {
        // Length is cut at the array end only, e.g. capacity 8, writeIndex 6, count 5 gives 2.
        var length = Math.Min(count, capacity - writeIndex);
        return new ArraySlice(data, writeIndex, length);
    }

    public void CommitWrite(int count)
    {
        Advance(ref writeIndex, count);
        samplesReady += count;
    }

    public void RewindWrite(int count)
    {
        Advance(ref writeIndex, -count);
        samplesReady -= count;
    }

    public ArraySlice GetReadRegion(int count)
    {
        var length = Math.Min(count, capacity - readIndex);
        return new ArraySlice(data, readIndex, length);
    }

    public void CommitRead(int count)
    {
        Advance(ref readIndex, count);
        samplesReady -= count;
    }

    public void RewindRead(int count)
    {
        Advance(ref readIndex, -count);
        samplesReady += count;
    }
}
