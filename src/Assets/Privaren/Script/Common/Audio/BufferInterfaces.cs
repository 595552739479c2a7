// A set of abstractions to facilitate usage of C-style algorithms that works on general "data buffers".
// Interfaces to work with buffers.
// A buffer is just a stream of objects (ie. an Array of some class).
// The actual type of each item in the stream does not matter.
// We do not need separate read and write buffers,
// because CommitRead and CommitWrite work independent fromm each other.

// Can read items from the start of the buffer.
// Can only read the number of items that have been committed previously by writing.
public interface IReadableBuffer
{
    int ReadCapacity { get; }
    ArraySlice GetReadRegion( int count );
    void CommitRead( int count );
}

public interface IReReadableBuffer : IReadableBuffer
{
    void RewindRead( int count );
}

// Can write items to the end of the buffer.
// Can only commit writes up to the buffer capacity.
public interface IWritableBuffer
{
    int WriteCapacity { get; }
    ArraySlice GetWriteRegion( int count );
    void CommitWrite( int count );
}

public interface IReWritableBuffer : IWritableBuffer
{
    void RewindWrite( int count );
}

// Processes the items of a data slice with the given parameters.
public interface IProcessor<TParameters>
{
    int Process( ArraySlice data, TParameters parameters );
}
