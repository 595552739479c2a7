using System;
using Drasaren.DSPUtilities;
using UnityEngine;

/// <summary>
/// Keeps the pitch of its AudioSource when the source plays slower or faster (AudioSource.pitch = speed):
/// the source's output is shifted back by 1 / speed through the PitchShifter.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class PitchShiftFilter : MonoBehaviour
{
    private const float maxPitchShiftFactor = 2f;

    private PitchShifter shifter;
    private int sampleRate;
    private float pitchFactor = 1f;
    private float[] left = new float[0], right = new float[0];

    /// <summary>How far the shifted sound lags the source.</summary>
    public double DelayInSeconds { get; private set; }

    void Awake()
    {
        sampleRate = AudioSettings.outputSampleRate;
        shifter = new PitchShifter(sampleRate, maxPitchShiftFactor);
    }

    public void SetPlaybackSpeed(float speed)
    {
        // Speed 0.5 gives pitchFactor 2, the maxPitchShiftFactor the shifter was built with; speed
        // 2 gives 0.5.
        pitchFactor = 1f / speed;
    }

    public void Reset()
    {
        shifter.Reset();
    }

    public void ManualUpdate()
    {
        // Factors within 0.005 of 1 count as unshifted and report no lag. Otherwise the lag is
        // latency samples over the rate, e.g. 2048 at 48000 Hz is about 0.043 s.
        DelayInSeconds = Mathf.Abs(pitchFactor - 1f) > 0.005f ? shifter.latency / (double)sampleRate : 0.0;
    }

    void OnAudioFilterRead(float[] data, int channels)
    {
        int n = data.Length / channels;
        // Buffers are reallocated only when the frame count changes.
        if (left.Length != n)
        {
            left = new float[n];
            right = new float[n];
        }
        for (int i = 0; i < n; i++)
        {
            left[i] = data[i * channels];
            // Math.Min makes mono input read channel 0 for both sides.
            right[i] = data[i * channels + Math.Min(1, channels - 1)];
        }
        shifter.SliceSignalAndAddLatency(left, right, 0, n);
        shifter.Stretch(pitchFactor);
        Array.Clear(left, 0, n);
        Array.Clear(right, 0, n);
        shifter.Process(left, right, 0);
        for (int i = 0; i < n; i++)
        {
            data[i * channels] = left[i];
            if (channels > 1) data[i * channels + 1] = right[i];
        }
    }
}
