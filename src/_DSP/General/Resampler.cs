using System;

// -----------------------------
// General DSP Processors
// -----------------------------

public class Resampler : IProcessor<float>
{
    private readonly IWritableBuffer buffer;
    private float indexResidue;
    private float residualValue;

    public Resampler(IWritableBuffer outputBuffer)
    {
        buffer = outputBuffer;
    }
    
    /// <summary>
    /// Resets internal variables
    /// </summary>
    public void Reset()
    {
        indexResidue = 0;
        residualValue = 0;
    }
    
    /// <summary>
    /// Reads <paramref name="data"/> into the output buffer, stepping through it by <paramref name="samplingInterval"/>.
    /// </summary>
    /// <example>
    /// If <paramref name="data"/> has an element count of 4 and the sampling interval is 1, the function will write all four elements of <paramref name="data"/> to the output buffer in sequence.
    /// If the sampling interval is 2, the values 0,2 will be written.
    /// If the sampling interval is 0.5, 0,0.5,1,1.5,2,2.5,3 will be written.
    /// </example>
    /// <param name="data">The data to read from</param>
    /// <param name="samplingInterval">A factor to apply to the data as it is written to the output buffer,
    /// by skipping samples or duplicating them (interpolation by linear spline).
    /// Must be higher or equal to 0.</param>
    public int Process(ArraySlice data, float samplingInterval)
    {
        if (data.Count == 0) return 0;
        // Output is bounded by the buffer's free space. If it fills mid-block, the returned count
        // is less than data.Count and the caller keeps the rest.
        var outputBufferRegion = buffer.GetWriteRegion(buffer.WriteCapacity);
        var outputIndex = outputBufferRegion.Offset;
        var outputBufferEnd = outputBufferRegion.Offset + outputBufferRegion.Count;
        var inputIndex = data.Offset;
        var inputBufferEnd = data.Offset + data.Count;
        while (inputIndex < inputBufferEnd && outputIndex < outputBufferEnd)
        {
            // At the start of a slice, residualValue still holds the last sample of the previous
            // call, so interpolation is continuous across blocks.
            if (inputIndex - 1 >= data.Offset)
                residualValue = data.Data[inputIndex - 1];
            // An indexResidue of 0 or below means the output position lies between the previous
            // and current input sample. Its negation is the weight of the previous sample.
            for (; indexResidue <= 0 && outputIndex < outputBufferEnd; ++outputIndex)
            {
                var nextValue = data.Data[inputIndex];
                var nextWeight = -indexResidue;
                outputBufferRegion.Data[outputIndex] = nextWeight * residualValue + (1 - nextWeight) * nextValue;
                indexResidue += samplingInterval;
            }
            // Example: a residue of 1.5 advances the input by 2 and leaves -0.5, so the next
            // output weights the previous and current samples 0.5 each.
            var incrementalInputIndexes = (int) Math.Ceiling(indexResidue);
            indexResidue -= incrementalInputIndexes;
            inputIndex += incrementalInputIndexes;
        }
        // Input stepped past the end is carried in indexResidue, so the next call skips that many
        // samples at its start.
        var samplesOverflow = inputIndex - data.Offset - data.Count;
        if (samplesOverflow > 0)
            indexResidue += samplesOverflow;
        if (inputIndex > data.Offset)
            residualValue = data.Data[Math.Min(inputIndex, inputBufferEnd) - 1];
        buffer.CommitWrite(outputIndex - outputBufferRegion.Offset);
        return Math.Min(inputIndex - data.Offset, data.Count);
    }
}
