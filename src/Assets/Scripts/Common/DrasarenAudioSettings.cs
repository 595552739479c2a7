/*
 * Thin static wrappers that pass Unity's DSP buffer size and output sample rate straight through
 * from AudioSettings.
 */
using LanleTor;
using UnityEngine;

public static class DrasarenAudioSettings
{
    public static void GetDSPBufferSize(out int DSPBufferLength, out int DSPNumBuffers)
    {
        AudioSettings.GetDSPBufferSize(out DSPBufferLength, out DSPNumBuffers);
    }

    public static int GetOutputSampleRate()
    {
        return AudioSettings.outputSampleRate;
    }
}
