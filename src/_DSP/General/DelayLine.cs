/// <summary>
/// Holds a circular buffer that is read at a fractional delay behind writeIndex using linear
/// interpolation. SetMaxDelayLineLength must run first. No method here stores samples, so callers
/// fill delayLineData and step writeIndex with AdvanceWritePosition.
/// </summary>
public class DelayLine
{
    public float[] delayLineData;
    public int delayLineMaxLen;
    public int intDelay;
    public float w1;
    public float w2;
    public int writeIndex;

    public DelayLine() {}

    public void SetMaxDelayLineLength(int maxLength)
    {
        delayLineData = new float[maxLength];
        delayLineMaxLen = maxLength;
        ResetDelayLineData();
    }
    
    public void ResetDelayLineData()
    {
        for (int i = 0; i != delayLineMaxLen; i++)
        {
            delayLineData[i] = 0;
        }
    }

    public void SetDelay(float fractionalDelaySamples)
    {
        intDelay = (int) fractionalDelaySamples;
        // Splits the delay; for example, 3.25 gives intDelay 3, w2 0.25 and w1 0.75. The integer
        // part must stay below delayLineMaxLen for the read wrap to work.
        w2 = fractionalDelaySamples - intDelay;
        w1 = 1 - w2;
    }

    public void AdvanceWritePosition()
    {
        ++writeIndex;
        if (writeIndex >= delayLineMaxLen)
        {
            writeIndex = 0;
        }
    }
    
    public int GetReadPosition()
    {
        var readIndex = writeIndex - intDelay;
        if (readIndex < 0)
        {
            readIndex = delayLineMaxLen + readIndex;
        }
        return readIndex;
    }
    
    public float GetCurrentSample()
    {
        var index1 = GetReadPosition();
        var index2 = index1 - 1;
        if (index2 < 0)
        {
            index2 = delayLineMaxLen - 1;
        }
        return w1 * delayLineData[index1] + w2 * delayLineData[index2];
    }
}
