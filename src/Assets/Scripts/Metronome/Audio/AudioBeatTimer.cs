using UnityEngine;

// The metronome's beat clock on the audio clock (AudioSettings.dspTime): the beat position grows with the tempo
// while doPlay is set; the position within the bar is the beat modulo LoopLengthInBeats.
public class AudioBeatTimer : MonoBehaviour
{
    public bool doPlay;
    public double LoopLengthInBeats = 4;

    private double beatsPerMinute = 120;
    private double startBeat;
    private double startDSPTime;

    public double BeatsPerMinute
    {
        get { return beatsPerMinute; }
        set
        {
            startBeat = GetBeat();
            startDSPTime = AudioSettings.dspTime;
            beatsPerMinute = value;
        }
    }

    public void SetCurrentBeat(double beat)
    {
        startBeat = beat;
        startDSPTime = AudioSettings.dspTime;
    }

    public void ResetDSPTimer()
    {
        startDSPTime = AudioSettings.dspTime;
    }

    // Beats since the start, not wrapped.
    public double GetBeat()
    {
        return doPlay ? startBeat + (AudioSettings.dspTime - startDSPTime) * beatsPerMinute / 60.0 : startBeat;
    }
}
