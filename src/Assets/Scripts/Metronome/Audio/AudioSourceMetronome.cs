using System;
using UnityEngine;

// Schedules the metronome's clicks on the audio clock a little ahead of each beat, the accent on the bar's
// first beat, and tells its listeners which beat will sound and in how many seconds.
[RequireComponent(typeof(AudioBeatTimer))]
public class AudioSourceMetronome : MonoBehaviour
{
    private const double scheduleAheadSeconds = 0.1;

    public AudioSource accentSource;
    public AudioSource clickSource;
    public int timeSignatureDenominator = 4;

    public event Action<int, double> OnNextBeatWillPlay;

    private AudioBeatTimer timer;
    private double lastScheduledBeat;

    // The bar is the beat clock's loop.
    public int timeSignatureNumerator
    {
        get { return (int)Timer.LoopLengthInBeats; }
        set { Timer.LoopLengthInBeats = value; }
    }

    public double tempoBPM
    {
        get { return Timer.BeatsPerMinute; }
        set { Timer.BeatsPerMinute = value; }
    }

    private AudioBeatTimer Timer
    {
        get { return timer != null ? timer : (timer = GetComponent<AudioBeatTimer>()); }
    }

    public void ResetBeats()
    {
        lastScheduledBeat = Math.Floor(Timer.GetBeat());
    }

    void Update()
    {
        if (!Timer.doPlay)
        {
            return;
        }
        double beat = Timer.GetBeat();
        double nextBeat = Math.Floor(beat) + 1;
        double secondsAhead = (nextBeat - beat) * 60.0 / tempoBPM;
        if (nextBeat <= lastScheduledBeat || secondsAhead > scheduleAheadSeconds)
        {
            return;
        }
        lastScheduledBeat = nextBeat;
        int beatInBar = (int)(nextBeat % timeSignatureNumerator);
        (beatInBar == 0 ? accentSource : clickSource).PlayScheduled(AudioSettings.dspTime + secondsAhead);
        if (OnNextBeatWillPlay != null)
        {
            OnNextBeatWillPlay(beatInBar, secondsAhead);
        }
    }
}
