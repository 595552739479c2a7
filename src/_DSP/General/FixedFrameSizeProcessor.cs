using System;

/// <summary>
/// Processes a buffer in frames of a fixed size, each contiguous even where the buffer wraps around.
/// </summary>
public abstract class FixedFrameSizeProcessor
{
    protected readonly int frameSize;
    private readonly float[] frame;

    protected FixedFrameSizeProcessor(int frameSize)
    {
        this.frameSize = frameSize;
        frame = new float[frameSize];
    }

    protected abstract void ProcessFrame(ArraySlice data);

    /// <summary>Takes one frame of the count items offered (none if fewer than a frame are there).</summary>
    public void Process(IReadableBuffer input, int count)
    {
        if (Math.Min(count, input.ReadCapacity) < frameSize)
        {
            return;
        }
        for (int taken = 0; taken < frameSize;)
        {
            ArraySlice region = input.GetReadRegion(frameSize - taken);
            Array.Copy(region.Data, region.Offset, frame, taken, region.Count);
            input.CommitRead(region.Count);
            taken += region.Count;
        }
        ProcessFrame(new ArraySlice(frame, 0, frameSize));
    }
}
