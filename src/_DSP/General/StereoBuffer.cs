/*
 * Keeps left, right and a mono sum in three ring buffers of equal capacity that are written and
 * consumed together, so all three stay the same length. Each read path advances or discards the
 * other channels by the count it took, and capacities are reported from the mono buffer.
 * PitchShifter writes stereo input here, reads the mono sum through the mono reader, and moves
 * everything at once with ReadTo.
 */
using System;
using VA = Drasaren.VectorToolsAPI.VectorAPI;

/// <summary>
/// A buffer that can hold either two streams of data or provide a stereo sum.
/// Can be read via one of <see cref="GetMonoReader"/>, <see cref="ReadMono"/>, <see cref="ReadStereo"/>, <see cref="ReadTo"/>.
/// </summary>
public class StereoBuffer
{
    private readonly RingBuffer leftBuffer, rightBuffer, monoBuffer;
    private readonly ArraySlice[] writeRegions = new ArraySlice[3];
    private static readonly BufferExtensions.ArrayToArrayOperation StereoSumDelegate = StereoSum;

    public StereoBuffer(int capacity)
    {
        leftBuffer = new RingBuffer(capacity);
        rightBuffer = new RingBuffer(capacity);
        monoBuffer = new RingBuffer(capacity);
    }

    // Methods
    public void Clear()
    {
        leftBuffer.Clear();
        rightBuffer.Clear();
        monoBuffer.Clear();
    }
    
    public int ReadCapacity
    {
        get { return monoBuffer.ReadCapacity; }
    }
    
    public int WriteCapacity
    {
        get { return monoBuffer.WriteCapacity; }
    }

    /// <summary>
    /// Writes stereo data and stores the average of both channels as the mono sum.
    /// </summary>
    public int Write(IReReadableBuffer left, IReReadableBuffer right)
    {
        // The left samples are copied and then read again into the mono buffer. The right copy is
        // capped at the left count so both channels match.
        var monoRead = left.Copy(leftBuffer);
        var monoRead2 = right.Copy(rightBuffer, monoRead);
        monoRead2 = left.Read(monoBuffer, monoRead);
        // Rolls the mono write back over those left samples so that the right channel's StereoSum
        // lands on the same region, leaving (left + right) / 2 there.
        monoBuffer.RewindWrite(monoRead);
        monoRead2 = right.PerformReadingArrayOperation(monoBuffer, StereoSumDelegate, monoRead);
        return monoRead;
    }

    /// <summary>
    /// Writes mono data into both channels and the mono sum.
    /// </summary>
    public int Write(IReadableBuffer source)
    {
        var sourceAvailable = source.ReadCapacity;
        var numSamplesAvailable = monoBuffer.WriteCapacity;
        var numSamplesToWrite = Math.Min(sourceAvailable, numSamplesAvailable);
        var mono2 = numSamplesToWrite;
        // Loops because a ring buffer region can stop at the wrap point, so one request may need
        // two passes.
        while (mono2 > 0) {
            var sourceRegion = source.GetReadRegion(mono2);
            writeRegions[0] = monoBuffer.GetWriteRegion(mono2);
            writeRegions[1] = leftBuffer.GetWriteRegion(mono2);
            writeRegions[2] = rightBuffer.GetWriteRegion(mono2);
            var maxCopyLength = Math.Min(sourceRegion.Count, writeRegions[0].Count);
            for (int c = 0; c < writeRegions.Length; ++c) {
                ArraySlice wr = writeRegions[c];
                Array.Copy(sourceRegion.Data, sourceRegion.Offset, wr.Data, wr.Offset, maxCopyLength);
            }
            source.CommitRead(maxCopyLength);
            monoBuffer.CommitWrite(maxCopyLength);
            leftBuffer.CommitWrite(maxCopyLength);
            rightBuffer.CommitWrite(maxCopyLength);
            mono2 -= maxCopyLength;
        }
        return numSamplesToWrite;
    }

    public IReadableBuffer GetMonoReader()
    {
        return new MonoReader(this);
    }

    public int ReadMono(IWritableBuffer buffer)
    {
        // Left and right drop as many samples as the mono sum gave out, which keeps all three
        // aligned.
        var monoRead = buffer.Write(monoBuffer);
        leftBuffer.Discard(monoRead);
        rightBuffer.Discard(monoRead);
        return monoRead;
    }
    
    public int ReadStereo(IWritableBuffer left, IWritableBuffer right)
    {
        int written = left.Write(leftBuffer);
        right.Write(rightBuffer);
        // The mono sum is trimmed by the left count only, on the basis that right took the same
        // amount.
        monoBuffer.Discard(written);
        return written;
    }
    
    public int ReadTo(StereoBuffer other)
    {
        int read = leftBuffer.Read(other.leftBuffer);
        rightBuffer.Read(other.rightBuffer);
        monoBuffer.Read(other.monoBuffer);
        return read;
    }

    // Static Methods
    
    private static void StereoSum(float[] input, int inputIndex, float[] output, int outputIndex, int numElementsToProcess)
    {
        VA.VectorAdd(input, inputIndex, output, outputIndex, numElementsToProcess);
        // Halves the sum so the mono channel holds the average of both channels.
        for (int i = outputIndex; i < outputIndex + numElementsToProcess; i++) output[i] *= 0.5f;
    }
    
    private struct MonoReader : IReadableBuffer
    {
        private readonly StereoBuffer parent;

        public MonoReader(StereoBuffer parent)
        {
            this.parent = parent;
        }

        public ArraySlice GetReadRegion(int count)
        {
            return parent.monoBuffer.GetReadRegion(count);
        }

        public void CommitRead(int count)
        {
            // Advances all three buffers, so reading the mono sum also consumes the stereo
            // samples.
            parent.monoBuffer.CommitRead(count);
            parent.leftBuffer.CommitRead(count);
            parent.rightBuffer.CommitRead(count);
        }

        public int ReadCapacity
        {
            get { return parent.monoBuffer.ReadCapacity; }
        }
    }
}
