using System;
using System.Collections.Generic;

/// <summary>
/// Several writers add their streams into one ring; what all of them have written can be read, and read regions
/// are cleared for the next sums.
/// </summary>
public class AsyncMixdownBuffer : RingBuffer, IReadableBuffer
{
    private readonly List<Writer> writers = new List<Writer>();

    public AsyncMixdownBuffer(int capacity) : base(capacity) {}

    public IProcessor GetWriter()
    {
        Writer writer = new Writer(this);
        writers.Add(writer);
        return writer;
    }

    // The sum is ready up to the slowest writer.
    private void UpdateReady()
    {
        int ready = int.MaxValue;
        foreach (Writer w in writers)
        {
            ready = Math.Min(ready, w.written);
        }
        if (ready > 0)
        {
            foreach (Writer w in writers)
            {
                w.written -= ready;
            }
            CommitWrite(ready);
        }
    }

    public new void CommitRead(int count)
    {
        for (int left = count; left > 0;)
        {
            ArraySlice region = GetReadRegion(left);
            Array.Clear(region.Data, region.Offset, region.Count);
            base.CommitRead(region.Count);
            left -= region.Count;
        }
    }

    private class Writer : IProcessor
    {
        private readonly AsyncMixdownBuffer parent;
        public int written; // ahead of the committed sum

        public Writer(AsyncMixdownBuffer parent)
        {
            this.parent = parent;
        }

        public int Process(IReadableBuffer input)
        {
            int total = Math.Min(input.ReadCapacity, parent.WriteCapacity - written);
            for (int done = 0; done < total;)
            {
                ArraySlice from = input.GetReadRegion(total - done);
                int at = (parent.writeIndex + written) % parent.capacity;
                int n = Math.Min(from.Count, parent.capacity - at);
                for (int i = 0; i < n; i++)
                {
                    parent.data[at + i] += from.Data[from.Offset + i];
                }
                input.CommitRead(n);
                written += n;
                done += n;
            }
            parent.UpdateReady();
            return total;
        }
    }
}
