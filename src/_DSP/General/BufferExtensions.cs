using System;

/// <summary>
/// Moves items between buffers region by region, across their wrap-arounds.
/// </summary>
public static class BufferExtensions
{
    public delegate void ArrayOperation(float[] buffer, int offset, int count);
    public delegate void ArrayToArrayOperation(float[] input, int inputIndex, float[] output, int outputIndex, int count);

    private static readonly ArrayToArrayOperation CopyOperation = (input, inputIndex, output, outputIndex, count) => Array.Copy(input, inputIndex, output, outputIndex, count);

    /// <summary>
    /// Applies the operation on matching regions of the source and the destination, up to count items, and commits
    /// both sides; returns the items moved.
    /// </summary>
    public static int PerformReadingArrayOperation(this IReadableBuffer source, IWritableBuffer destination, ArrayToArrayOperation operation, int count)
    {
        int total = Math.Min(count, Math.Min(source.ReadCapacity, destination.WriteCapacity));
        int left = total;
        while (left > 0)
        {
            ArraySlice from = source.GetReadRegion(left);
            ArraySlice to = destination.GetWriteRegion(left);
            int n = Math.Min(from.Count, to.Count);
            operation(from.Data, from.Offset, to.Data, to.Offset, n);
            source.CommitRead(n);
            destination.CommitWrite(n);
            left -= n;
        }
        return total;
    }

    public static int Read(this IReadableBuffer source, IWritableBuffer destination, int count = int.MaxValue)
    {
        return source.PerformReadingArrayOperation(destination, CopyOperation, count);
    }

    public static int Write(this IWritableBuffer destination, IReadableBuffer source)
    {
        return source.Read(destination);
    }

    /// <summary>Copies without consuming: the source can be read again.</summary>
    public static int Copy(this IReReadableBuffer source, IWritableBuffer destination, int count = int.MaxValue)
    {
        int copied = source.Read(destination, count);
        source.RewindRead(copied);
        return copied;
    }

    public static void Discard(this IReadableBuffer source, int count)
    {
        source.CommitRead(Math.Min(count, source.ReadCapacity));
    }

    /// <summary>Writes count/2 mono items, each the mean of a left and right pair.</summary>
    public static int WriteMonoFromInterleavedStereo(this IWritableBuffer destination, float[] source, int offset, int count)
    {
        int total = Math.Min(count / 2, destination.WriteCapacity);
        for (int written = 0; written < total;)
        {
            ArraySlice to = destination.GetWriteRegion(total - written);
            for (int i = 0; i < to.Count; i++, written++)
            {
                to.Data[to.Offset + i] = 0.5f * (source[offset + 2 * written] + source[offset + 2 * written + 1]);
            }
            destination.CommitWrite(to.Count);
        }
        return total;
    }

    /// <summary>Applies the operation to the regions being read, then commits the read.</summary>
    public static void CommitReadWithExtraOperation(this IReadableBuffer source, ArrayOperation operation, int count)
    {
        for (int left = Math.Min(count, source.ReadCapacity); left > 0;)
        {
            ArraySlice region = source.GetReadRegion(left);
            operation(region.Data, region.Offset, region.Count);
            source.CommitRead(region.Count);
            left -= region.Count;
        }
    }

    /// <summary>Hands the source's read regions to the processor and commits what it took.</summary>
    public static int Process<T>(this IProcessor<T> processor, T parameters, IReadableBuffer source)
    {
        int total = 0;
        while (source.ReadCapacity > 0)
        {
            ArraySlice region = source.GetReadRegion(source.ReadCapacity);
            int taken = processor.Process(region, parameters);
            source.CommitRead(taken);
            total += taken;
            if (taken < region.Count)
            {
                break;
            }
        }
        return total;
    }
}
