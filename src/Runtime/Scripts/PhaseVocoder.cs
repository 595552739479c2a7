// Based on "A Phase Vocoder implementation with Minimal Effort"

using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Drasaren;
using Drasaren.FFT;
using Drasaren.VectorToolsAPI;

/// <summary>
/// Each Process call analyses one frame, rewrites phases for the requested bins and overlap-adds
/// the resynthesised frame into Output.
/// </summary>
public class PhaseVocoder
{
    const float piF = (float)Math.PI;
    const float piTimesTwoF = (float)(2 * Math.PI);

    readonly int frameSize;
    readonly int hopSize;
    readonly int binCount;
    readonly float[] windowFunction;
    readonly float[] omega;
    readonly FFTHandle fft;
    OverlapAdd ola;
    readonly float[] currFFT;   // not re-entrant!
    readonly float[] prevFFT;
    readonly float[] workBuffer;
    readonly float[] fixedPhases;

    public PhaseVocoder(int frameSize, int hopSize, int outputBufferSize)
    {
        this.frameSize = frameSize;
        this.hopSize = hopSize;
        // Spectra hold binCount interleaved pairs in frameSize floats; after vpolar the even slot
        // is magnitude and the odd slot phase.
        binCount = frameSize / 2;
        windowFunction = new float[frameSize];
        omega = new float[binCount];
        fft = FFTHandle.Create(frameSize);

        // The window array is still empty here; ola keeps the same array, so the fill below also
        // sets its synthesis window.
        ola = new OverlapAdd(outputBufferSize, windowFunction, hopSize);

        currFFT = new float[frameSize];
        prevFFT = new float[frameSize];
        workBuffer = new float[frameSize];
        fixedPhases = new float[binCount];

        // initialise window
        // square root of a hann window, scaled for the hop size
        double sqrtW = Math.Sqrt((2.0 * hopSize) / frameSize);
        // The window is applied at analysis and again in ola, so the product is a Hann window
        // times 2*hop/frame; e.g. frame 1024, hop 256 gives 0.5, and Hann frames at that hop sum
        // to 2, giving unit gain.
        for (int i = 0; i < frameSize; ++i)
        {
            windowFunction[i] = (float)(sqrtW * Math.Sqrt(0.5 - 0.5 * Math.Cos(2 * Math.PI * i / (frameSize - 1))));
        }

        // precompute omegas
        for (int i = 0; i < binCount; ++i)
        {
            // Expected phase advance of bin i over one hop; e.g. hop 256, frame 1024, bin 1 gives
            // pi/2.
            omega[i] = (float)(2 * Math.PI * hopSize * i / frameSize);
        }
    }

    public int FrameSize
    {
        get { return frameSize; }
    }

    public int HopSize
    {
        get { return hopSize; }
    }

    public IReadableBuffer Output
    {
        get { return ola; }
    }

    public void Process(ArraySlice data, int hops)
    {
        Process(data, hops, 0, binCount);
    }

    public void Process(ArraySlice data, int hops, int firstBin, int lastBin)
    {
        int binsToProcess = lastBin - firstBin;
        // read
        if (hops >= 0)
        {
            // Negative hops skip reading and reuse the last frame; phases keep advancing by the
            // old difference, so that frame is repeated.
            ReadNewData(data, firstBin, binsToProcess);
        }

        // process
        WriteNewDataToBuffer(workBuffer, hops, firstBin, lastBin);
        VectorAPI.vrect(workBuffer, firstBin, binsToProcess);
        fft.Inverse(workBuffer);
        fftShift(workBuffer);

        // write
        // window and overlap-add are done in ola
        ola.Write(workBuffer);
    }

    public void Reset()
    {
        ola.Clear();
        Array.Clear(currFFT, 0, currFFT.Length);
        // prevFFT needs no clearing: the next read copies the zeroed currFFT into it.
        Array.Clear(fixedPhases, 0, fixedPhases.Length);
    }

    void ReadNewData(ArraySlice data, int firstBin, int totalBins)
    {
        // copy old bins
        Array.Copy(currFFT, 2 * firstBin, prevFFT, 2 * firstBin, 2 * totalBins);
        // copy new data
        Array.Copy(data.Data, data.Offset, currFFT, 0, frameSize);

        // apply window
        VectorAPI.vmul(currFFT, windowFunction, currFFT, frameSize);
        // Swapping halves centres the window at index zero before the transform; the same swap
        // after the inverse transform undoes it.
        fftShift(currFFT);

        // compute fft
        fft.Forward(currFFT);

        // compute magnitude/phase
        VectorAPI.vpolar(currFFT, firstBin, totalBins);
    }

    /// <summary>
    /// Swaps halves in place; this assumes an even length.
    /// </summary>
    void fftShift(float[] data)
    {
        int shift = data.Length / 2;
        for (int i = 0; i < shift; ++i)
        {
            float tmp = data[i];
            data[i] = data[i + shift];
            data[i + shift] = tmp;
        }
    }

    void WriteNewDataToBuffer(float[] buffer, int hops, int firstBin, int lastBin)
    {
        // set up multiplication factors
        float factorF = hops > 0 ? hops + 1 : 1; // time stretch by one instead of zero
        // E.g. hops 2 gives factorF 3: the measured change spans three expected hops and is
        // divided back to one.
        float factorI = 1f / factorF;

        // an odd multiple of pi that keeps the remainder's operand positive
        const float phaseOffset = 3144.7341f;

        int i = firstBin;
        int cartesianRealIndex = firstBin * 2;
        int cartesianImagIndex = cartesianRealIndex + 1;
        while (i < lastBin)
        {
            float instaPhaseChange;
            if (hops > 0)
            {
                // compute phase change due to stretch
                float phaseChange = factorF * omega[i];
                // compute remaining phase deviation
                float phaseDeviation = currFFT[cartesianImagIndex] - prevFFT[cartesianImagIndex] - phaseChange;
                // compute expected phase change for one hop length, adjusted for stretching
                instaPhaseChange = (phaseChange + (phaseDeviation + phaseOffset) % piTimesTwoF - piF) * factorI;
            }
            else
            {
                instaPhaseChange = currFFT[cartesianImagIndex] - prevFFT[cartesianImagIndex];
            }

            // new phase
            float newPhase = fixedPhases[i] + instaPhaseChange;
            // set new phase, mapping to [-pi, pi]
            fixedPhases[i] = (newPhase + piF) % piTimesTwoF - piF;

            // write output. New magnitude, adjusted phase
            buffer[cartesianRealIndex] = currFFT[cartesianRealIndex];
            buffer[cartesianImagIndex] = fixedPhases[i];

            // advance indices
            ++i;
            cartesianRealIndex += 2;
            cartesianImagIndex += 2;
        }

        // Bins outside firstBin to lastBin are zeroed so they add nothing to the output frame.
        Array.Clear(buffer, 0, 2 * firstBin);
        Array.Clear(buffer, 2 * lastBin, frameSize - 2 * lastBin);
    }
}
