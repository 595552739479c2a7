/// <summary>
/// A Phase Vocoder-based algorithm to expand or shrink time without affecting pitch.
/// </summary>
public class TimeStretcher : FixedFrameSizeProcessor
{
    private readonly PhaseVocoder pv;
    private int firstBin;
    private int lastBin;
    private double requestedOutputSamples;
    private int framesSkipped;
    
    public TimeStretcher(int frameSize, int hopSize, int outputBufferSize) : base(frameSize)
    {
        pv = new PhaseVocoder(frameSize, hopSize, outputBufferSize);
        Reset();
    }

    public IReadableBuffer Output
    {
        get { return pv.Output; }
    }

    public void Reset()
    {
        firstBin = 0;
        lastBin = frameSize / 2;
        requestedOutputSamples = 0;
        framesSkipped = 0;
        pv.Reset();
    }
    
    public void RequestOutputSamples(double samples)
    {
        requestedOutputSamples += samples;
    }

    /// <summary>
    /// Requests output samples so that the time stretch ratio is given by <paramref name="stretchRatio" />
    /// </summary>
    public void RequestOutputSamplesFromStretchRatio(double stretchRatio)
    {
        RequestOutputSamples(stretchRatio * pv.HopSize);
    }

    /// <summary>
    /// Sets the bins that show enough activity to run the time stretch.
    /// If the signal doesn't have enough energy in the higher bins the stretched output may have aliasing artifacts.
    /// </summary>
    public void SetFrequencyRange(int firstBinToProcess, int lastBinToProcess)
    {
        firstBin = firstBinToProcess;
        lastBin = lastBinToProcess;
    }

    protected override void ProcessFrame(ArraySlice data)
    {
        // Send out as many frames as needed
        while (true)
        {
            double valueToZero = requestedOutputSamples / pv.HopSize;
            if (valueToZero >= 1)
            {
                pv.Process(data, framesSkipped, firstBin, lastBin);
                requestedOutputSamples -= pv.HopSize;
                framesSkipped = -1;
            }
            else
            {
                ++framesSkipped;
                break;
            }
        }
    }
}
