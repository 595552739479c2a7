/*
 * Shifts the pitch of a stereo stream by resampling its mono sum and then time-stretching the
 * result with one or more phase-vocoder stretchers, whose outputs are mixed into one shared
 * buffer. Callers push input through SliceSignalAndAddLatency, advance the processing with
 * Stretch, and pull results with Process. All three work on buffers owned by this class. On each
 * call, Stretch chooses between the shifted path and a bypass that moves the buffered input
 * straight to the output. It resets the stretchers once when shifting stops. Every buffer size is
 * fixed at construction from the sample rate and the largest pitch factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Drasaren.DSPUtilities
{
    public class PitchShifter
    {
        // -------------------------------------
        // Constants
        // -------------------------------------

        private static readonly TimeStretcherSpec[] spectralStretcherSpecs = new[]
        {
            new TimeStretcherSpec(46, 8, 0, 350),
            new TimeStretcherSpec(23, 4, 350),
        };

        /// <summary>
        /// One stretcher covers the whole band from 0 up to half the sample rate, since no upper
        /// limit is given. At 48000 Hz the 23 gives a 1024-sample frame with a hop of 1024 / 4 =
        /// 256.
        /// </summary>
        private static readonly TimeStretcherSpec[] granularStretcherSpecs = new[]
        {
            new TimeStretcherSpec(23, 4, 0),
        };

        // -------------------------------------
        // Member Variables
        // -------------------------------------

        private readonly float sampleRate;

        public readonly int maxFrameSize;
        /// <summary>
        /// Added to the frame-based part of maxFrameSize, so every buffer sized from it has room
        /// for these samples beyond one scaled frame.
        /// </summary>
        public readonly int latency = 16384;

        private bool initialized;

        private readonly TimeStretcherSpec[] timeStretcherSpecs;

        private readonly RawRingBufferWrapper inputLeftBuffer = new RawRingBufferWrapper();
        private readonly RawRingBufferWrapper inputRightBuffer = new RawRingBufferWrapper();

        /// <summary>
        /// Holds the incoming stereo input plus its mono sum. The bypass path reads all of it,
        /// while the shifted path reads only the mono sum through timeDomainMonoBuffer.
        /// </summary>
        private readonly StereoBuffer timeDomainBuffer;
        private readonly IReadableBuffer timeDomainMonoBuffer;

        /// <summary>
        /// Receives the resampler's output. Each stretcher takes its own reader on it, so every
        /// stretcher sees the same resampled samples.
        /// </summary>
        private readonly SharedReaderBuffer timeStretcherInputBuffer;
        private readonly Resampler resampler;

        /// <summary>
        /// Collects what the stretchers write through their writers; Stretch moves its contents
        /// into outputBuffer.
        /// </summary>
        private readonly AsyncMixdownBuffer timeStretchedDataBuffer;
        private readonly StereoBuffer outputBuffer;
        private readonly List<ParallelTimeStretcher> stretchers;

        /// <summary>
        /// True while the previous Stretch call took the shifting path. It lets the bypass reset
        /// the stretchers only on the first call after shifting stops.
        /// </summary>
        private bool shiftingBuffersCurrently;

        // -------------------------------------
        // Constructor
        // -------------------------------------

        public PitchShifter(float sampleRate, float maxPitchShiftFactor)
        {
            this.sampleRate = sampleRate;
            timeStretcherSpecs = initialized ? spectralStretcherSpecs : granularStretcherSpecs;
            // Frames are sized for the spec with the largest MinCyclesFrequencyMS, so the buffers
            // fit the biggest stretcher frame.
            var largestFrequencyMS = timeStretcherSpecs.Max(s => s.MinCyclesFrequencyMS);
            var baseFrameSize = ClosestPowerOfTwo((int)sampleRate, largestFrequencyMS);
            // Worked example at 48000 Hz with the granular specs and a factor of 2: baseFrameSize
            // is 1024, so maxFrameSize = ceil(2048 + 16384) = 18432 and the buffers below hold
            // 36864 samples.
            maxFrameSize = Mathf.CeilToInt(baseFrameSize * maxPitchShiftFactor + latency);
            var stretcherOutputBufferSize = Mathf.RoundToInt(2 * maxFrameSize);
            timeDomainBuffer = new StereoBuffer(stretcherOutputBufferSize);
            timeDomainMonoBuffer = timeDomainBuffer.GetMonoReader();
            var stretcherInputBufferSize = stretcherOutputBufferSize;
            timeStretcherInputBuffer = new SharedReaderBuffer(stretcherInputBufferSize);
            resampler = new Resampler(timeStretcherInputBuffer);
            var asyncBufferSize = stretcherOutputBufferSize;
            outputBuffer = new StereoBuffer(asyncBufferSize);
            timeStretchedDataBuffer = new AsyncMixdownBuffer(asyncBufferSize);
            stretchers =
                timeStretcherSpecs.Select(s => StretcherForSpec(s, stretcherInputBufferSize)).ToList();
            // Must run after the stretchers list is built, because it reads each stretcher's
            // FrameSize.
            AllocateStretchers();
        }

        private ParallelTimeStretcher StretcherForSpec(TimeStretcherSpec stretcherSpec, int stretcherInputBufferSize)
        {
            // Each stretcher gets its own power-of-two frame and a hop of frameSize /
            // FrameRateMultiplier, for example 1024 / 4 = 256.
            var frameSize = ClosestPowerOfTwo((int)sampleRate, stretcherSpec.MinCyclesFrequencyMS);
            return new ParallelTimeStretcher(
                frameSize,
                frameSize / stretcherSpec.FrameRateMultiplier,
                stretcherInputBufferSize,
                timeStretcherInputBuffer.GetReader(),
                timeStretchedDataBuffer.GetWriter()
            );
        }

        // -------------------------------------
        // METHODS
        // -------------------------------------

        public void Reset()
        {
            timeDomainBuffer.Clear();
            outputBuffer.Clear();
            resampler.Reset();
            foreach (var stretcher in stretchers)
            {
                stretcher.Reset();
            }
            // Re-applies the frequency ranges, since a stretcher's Reset puts its bin range back
            // to 0 through frameSize / 2.
            AllocateStretchers();
        }

        private void AllocateStretchers()
        {
            for (var i = 0; i < timeStretcherSpecs.Length; i++)
            {
                var spec = timeStretcherSpecs[i];
                var stretcher = stretchers[i];
                // A null upper limit means the band runs to half the sample rate, which maps to
                // bin FrameSize / 2.
                var highFreqBin = spec.HighestCyclesFrequencyMS ?? (sampleRate / 2d);
                Func<double, int> frequencyToBin =
                    frequency => (int)(frequency / sampleRate * stretcher.FrameSize);
                stretcher.SetFrequencyRange(frequencyToBin(spec.LowestCyclesFrequencyMS), frequencyToBin(highFreqBin));
            }
        }

        public int SliceSignalAndAddLatency(float[] inputLeft, float[] inputRight, int index, int length)
        {
            // Points the reusable wrappers at the caller's arrays. Write then copies both channels
            // and their mono sum into timeDomainBuffer.
            inputLeftBuffer.SetData(inputLeft, index, length);
            inputRightBuffer.SetData(inputRight, index, length);
            timeDomainBuffer.Write(inputLeftBuffer, inputRightBuffer);
            // Returns the left wrapper's read position after Write has taken samples from it.
            return inputLeftBuffer.ReadIndex;
        }

        public int Process(float[] outputLeft, float[] outputRight, int writeIndex)
        {
            inputLeftBuffer.SetData(outputLeft, writeIndex, writeIndex);
            inputRightBuffer.SetData(outputRight, writeIndex, writeIndex);
            // Reads left and right from outputBuffer and discards the same count from its mono
            // sum.
            outputBuffer.ReadStereo(inputLeftBuffer, inputRightBuffer);
            return inputLeftBuffer.WriteIndex;
        }

        public void Stretch(float pitchFactor)
        {
            // Factors within 0.005 of 1, such as 0.996 or 1.004, count as no shift and take the
            // bypass.
            var isOutOfDefaultPitchFactor = Mathf.Abs(pitchFactor - 1) > 0.005f;
            if (isOutOfDefaultPitchFactor)
            {
                shiftingBuffersCurrently = true;
                // Only the mono sum is resampled. The mono reader's CommitRead advances the left
                // and right channels too, so the stereo input is consumed on this path.
                var outputSamples = resampler.Process(pitchFactor, timeDomainMonoBuffer);
                for (var index = 0; index < stretchers.Count; index++)
                {
                    // Every stretcher is told the same count because they all read the one shared
                    // resampled stream.
                    stretchers[index].NotifyInputSamplesReceived(outputSamples);
                    stretchers[index].Process(pitchFactor);
                }
                outputBuffer.Write(timeStretchedDataBuffer);
            }
            else
            {
                // Resets only once when moving from shifting back to bypass, so old frames do not
                // carry into a later shift.
                if (shiftingBuffersCurrently)
                {
                    for (var index = 0; index < stretchers.Count; index++)
                    {
                        stretchers[index].Reset();
                    }
                    shiftingBuffersCurrently = false;
                }
                // Bypass: moves left, right and the mono sum unchanged into outputBuffer.
                timeDomainBuffer.ReadTo(outputBuffer);
            }
        }

        /// <summary>
        /// Gets the closest power of two to a number of bins equivalent to <paramref name="targetTimeMilliseconds"/>
        /// milliseconds at a sample rate of <paramref name="samplesPerSecond"/>.
        /// </summary>
        private static int ClosestPowerOfTwo(int samplesPerSecond, double targetTimeMilliseconds)
        {
            // Distance in milliseconds between a candidate size and the target. For example, 1024
            // samples at 48000 Hz is 21.33 ms, which is 1.67 ms away from 23.
            Func<int, double> passToDesiredTimeDifference =
                powerOfTwoPower => Math.Abs(targetTimeMilliseconds - powerOfTwoPower / (double)samplesPerSecond * 1000);
            var smallerPower = 1;
            var biggerPower = 2;
            // Doubles both candidates while the larger one is closer. At 48000 Hz and 23 ms, 512
            // (12.33 ms off) gives way to 1024 (1.67 off); then 2048 (19.67 off) is farther, so
            // 1024 is returned. The smallest possible result is 2.
            do
            {
                smallerPower *= 2;
                biggerPower *= 2;
            }
            while (passToDesiredTimeDifference(biggerPower) < passToDesiredTimeDifference(smallerPower));
            return smallerPower;
        }

        // -------------------------------------
        // InnerClasses
        // -------------------------------------

        private class TimeStretcherSpec
        {
            public readonly double MinCyclesFrequencyMS;
            public readonly int FrameRateMultiplier;
            public readonly double LowestCyclesFrequencyMS;
            /// <summary>
            /// Null means no upper limit, in which case AllocateStretchers uses half the sample
            /// rate.
            /// </summary>
            public readonly double? HighestCyclesFrequencyMS;

            public TimeStretcherSpec(double minCyclesFrequencyMS, int frameMultiplier,
                double lowestCyclesFrequencyMS, double? highestCyclesFrequencyMS = null)
            {
                MinCyclesFrequencyMS = minCyclesFrequencyMS;
                FrameRateMultiplier = frameMultiplier;
                LowestCyclesFrequencyMS = lowestCyclesFrequencyMS;
                HighestCyclesFrequencyMS = highestCyclesFrequencyMS;
            }
        }

        /// <summary>
        /// Drives one TimeStretcher from its own reader on the shared resampled buffer. It hands
        /// each frame's output to the mixdown writer and keeps a running count of samples it has
        /// been sent but has not yet produced.
        /// </summary>
        private class ParallelTimeStretcher
        {
            public readonly int FrameSize;
            public readonly int HopSize;
            private readonly IReReadableBuffer inputBuffer;
            private readonly TimeStretcher stretcher;
            private readonly IProcessor output;
            /// <summary>
            /// Input samples reported through NotifyInputSamplesReceived minus the output samples
            /// the writer accepted; Process uses it to set the stretch ratio.
            /// </summary>
            private int samplesMissingInStretcher;

            public ParallelTimeStretcher(int frameSize, int hopSize, int inputBufferSize,
                IReReadableBuffer inputBuffer, IProcessor output)
            {
                FrameSize = frameSize;
                HopSize = hopSize;
                this.inputBuffer = inputBuffer;
                this.output = output;
                stretcher = new TimeStretcher(frameSize, hopSize, inputBufferSize);
            }

            public void NotifyInputSamplesReceived(int samples)
            {
                samplesMissingInStretcher += samples;
            }

            public void Reset()
            {
                stretcher.Reset();
            }

            public void SetFrequencyRange(int firstBin, int lastBin)
            {
                stretcher.SetFrequencyRange(firstBin, lastBin);
            }

            public void Process(float pitchFactor)
            {
                var inputBufferLength = inputBuffer.ReadCapacity;
                // Nothing happens until a full frame is available, while the reported samples keep
                // accumulating.
                if (inputBufferLength < FrameSize)
                {
                    return;
                }
                // Though this doesn't enforce exactly equal hop sizes, because the window rate decision has to be discrete,
                // in practice it will work out because the window hop sizes are already designed for seamless crossfading.
                const double smoothingFactor = .8; // Set to eg .75 to smooth other processing, 1 for no smoothing.
                // Ratio of owed samples to the input that whole frames will consume. For example,
                // 512 owed with 2500 buffered and 1024-sample frames gives 512 / 2048 = 0.25.
                var inputSamplingFactor = samplesMissingInStretcher / (double)(inputBufferLength -
                                                                               inputBufferLength % FrameSize);
                // Blends that ratio with the pitch factor: with 0.25 and a factor of 1.5, this
                // gives 0.8 * 0.25 + 0.2 * 1.5 = 0.5.
                var requestedOutputSampling = smoothingFactor * inputSamplingFactor + (1 - smoothingFactor) * pitchFactor;
                while (inputBuffer.ReadCapacity >= FrameSize)
                {
                    stretcher.RequestOutputSamplesFromStretchRatio(requestedOutputSampling);
                    stretcher.Process(inputBuffer, FrameSize);
                    // Steps back so the next frame starts HopSize later and overlaps the previous
                    // one; with 1024 and 256 this rewinds 768.
                    inputBuffer.RewindRead(FrameSize - HopSize);
                    var processed = output.Process(stretcher.Output);
                    // Subtracts what the writer accepted, which lowers the ratio computed on the
                    // next call.
                    samplesMissingInStretcher -= processed;
                }
            }
        }
    }
}
