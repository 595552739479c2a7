/*
 * Sums windowed frames into a ring buffer by overlap-add and exposes the result as a readable
 * buffer. Each Write windows the frame in place, adds it into the ring, then rewinds the write
 * position so only hop samples count as written. Later frames add onto the rewound tail, and
 * committed reads clear their samples back to zero.
 */
using Drasaren;
using Drasaren.FFT;
using Drasaren.VectorToolsAPI;

public class OverlapAdd : IReadableBuffer
{
    readonly RingBuffer buffer;
    readonly float[] window;
    readonly int windowSize;
    readonly int hop;

    public OverlapAdd(int bufferSize, float[] windowFunction, int? hopSize = null)
    {
        buffer = new RingBuffer(bufferSize);
        window = windowFunction;
        windowSize = windowFunction.Length;
        // With no hop given it defaults to half the window, so a 1024-sample window advances by
        // 512.
        hop = hopSize ?? windowFunction.Length / 2;
    }

    public void Clear()
    {
        buffer.Clear();
    }

    static readonly BufferExtensions.ArrayOperation ClearOpDelegate = ClearOp;
    static readonly BufferExtensions.ArrayToArrayOperation WriteOpDelegate = WriteOp;

    public int Write(float[] source)
    {
        // window it
        VectorAPI.vmul(source, window, source, windowSize);
        // overlap add
        int written = BufferExtensions.PerformReadingArrayOperation(new ReadableArrayWrapper(source, 0, int.MaxValue), buffer, WriteOpDelegate, windowSize);
        int committed = System.Math.Min(written, hop);
        // For example, with 1024 written and a hop of 256, 768 samples are rewound and the next
        // frame adds onto them.
        buffer.RewindWrite(written - committed);

        return committed;
    }

    public ArraySlice GetReadRegion(int count)
    {
        return buffer.GetReadRegion(count);
    }

    public void CommitRead(int count)
    {
        buffer.CommitReadWithExtraOperation(ClearOpDelegate, count);
    }

    public int ReadCapacity
    {
        get { return buffer.ReadCapacity; }
    }
    
    static void ClearOp(float[] buffer, int offset, int count)
    {
        System.Array.Clear(buffer, offset, count);
    }

    static void WriteOp(float[] source, int sourceOffset, float[] destination, int destinationOffset, int count)
    {
        VectorAPI.VectorAdd(source, sourceOffset, destination, destinationOffset, count);
    }
}
