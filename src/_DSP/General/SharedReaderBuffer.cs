/*
 * Let one writer feed several readers from a single array. Each reader keeps its own read index
 * and unread count, and CommitWrite adds the written count to every reader. Writable space is the
 * capacity minus the largest unread count, so the slowest reader limits the writer. That maximum
 * is cached in _samplesReserved and cleared whenever a write or read is committed.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// This buffer begets many readers. Useful for sending data to many processors without copying.
/// </summary>
public class SharedReaderBuffer : RingBufferBase, IWritableBuffer
{
    private int writeIndex;
    private int? _samplesReserved;
    private readonly List<Reader> readers = new List<Reader>(); 

    public SharedReaderBuffer(int capacity) : base(capacity) {}

    private int SamplesReserved
    {
        get
        {
            // Recomputed lazily; with no readers the reserve is 0 and the whole capacity is
            // writable.
            if (!_samplesReserved.HasValue)
            {
                var maxSamplesHeld = 0;
                for (var i = 0; i < readers.Count; i++)
                {
                    if (readers[i].ReadCapacity > maxSamplesHeld)
                        maxSamplesHeld = readers[i].ReadCapacity;
                }
                _samplesReserved = maxSamplesHeld;
            }
            return _samplesReserved.Value;
        }
    }

    public IReReadableBuffer GetReader()
    {
        var reader = new Reader(this);
        readers.Add(reader);
        return reader;
    }
    
    public ArraySlice GetWriteRegion(int count)
    {
        var length = Math.Min(count, capacity - writeIndex);
        return new ArraySlice(data, writeIndex, length);
    }

    public void CommitWrite(int count)
    {
        Advance(ref writeIndex, count);
        for (var i = 0; i < readers.Count; i++)
        {
            readers[i].ReadCapacity += count;
        }
        _samplesReserved = null;
    }

    public int WriteCapacity
    {
        get { return capacity - SamplesReserved; }
    }

    private class Reader : IReadableBuffer, IReReadableBuffer
    {
        SharedReaderBuffer parent;
        private int readIndex;
        
        public Reader(SharedReaderBuffer parent)
        {
            this.parent = parent;
            // Starts at the current write position with nothing unread, so a reader sees only
            // samples committed after it was created.
            readIndex = parent.writeIndex;
        }

        public ArraySlice GetReadRegion(int count)
        {
            // Cut at the array end, so a wrapped read takes two request/commit rounds.
            var length = Math.Min(count, parent.capacity - readIndex);
            return new ArraySlice(parent.data, readIndex, length);
        }

        public void CommitRead(int count)
        {
            parent.Advance(ref readIndex, count);
            ReadCapacity -= count;
            parent._samplesReserved = null;
        }

        public int ReadCapacity
        {
            get;
            set;
        }

        public void RewindRead(int count)
        {
            ReadCapacity += count;
            parent.Advance(ref readIndex, -count);
        }
    }
}
