/*
 * Plays MIDI notes from sampled instruments on a fixed pool of AudioSource voices on this object.
 * SetMaxPolyphony builds the pool and has to run before PlayMidiNote can return a voice. Each note
 * takes a free voice or steals the started one closest to ending, and schedules it with
 * PlayDelayed. Each voice's end time in real time is stored, and with LimitSampleDurations on,
 * Update fades out voices past that time. Notes can use one instrument pan or a per-note drum pan
 * map.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioSampleMidiPlayer : MonoBehaviour , IMidiNotePlayer
{
    public float instrumentPan = 0;
    public float trackVolume = 1.0f;

    /// <summary>
    /// Null unless a drum map has been set, in which case mapped notes override instrumentPan.
    /// </summary>
    private Dictionary<int, float> pansForMidiNotes; // If instrument has drum track, use UseDrumTrackPanningMap.

    private float[] playbackDurations;
    private float[] playbackEndTimes;
    private AudioSource[] audioSources;
    /// <summary>
    /// Marks voices whose delayed start has not begun yet; they are treated as busy and are never
    /// stolen.
    /// </summary>
    private bool[] playScheduledButNotStarted;

    public bool LimitSampleDurations { get; set; }
    public InstrumentSampleCollection InstrumentSamples { get; set; }

    /// <summary>
    /// Pans by General MIDI drum note number, on AudioSource's scale of -1 (left) to 1 (right):
    /// hi-hats right, ride left, toms spread from left (41) to right (50).
    /// </summary>
    public void UseDrumTrackPanningMap()
    {
        pansForMidiNotes = new Dictionary<int, float>();

        float hitHatOpen = 0.4f;
        float cymRide = -0.4f;

        pansForMidiNotes[42] = hitHatOpen; // Closed hat, edge
        pansForMidiNotes[44] = hitHatOpen; // Closed hat, foot
        pansForMidiNotes[46] = hitHatOpen; // Closed hat, bell
        pansForMidiNotes[49] = 0.1f; // Crash 1, edge
        pansForMidiNotes[51] = cymRide; // Ride cym, bell
        pansForMidiNotes[52] = -0.5f; // Chinease, bell
        pansForMidiNotes[53] = cymRide; // Ride cym, edge
        pansForMidiNotes[57] = -0.1f; // Crash 2, edge
        pansForMidiNotes[41] = -0.5f; // Floor tom 2
        pansForMidiNotes[43] = -0.3f; //Floor tom 1
        pansForMidiNotes[45] = -0.1f; // Low tom
        pansForMidiNotes[47] = 0.1f; // Low mid tom
        pansForMidiNotes[48] = 0.3f; // Hi mid tom
        pansForMidiNotes[50] = 0.5f; // Hi tom
    }

    public void SetMaxPolyphony(int maxPolyphony)
    {
        // Rebuilding the pool removes the old AudioSource components before creating new ones.
        if (audioSources != null)
        {
            for (int i = 0; i < audioSources.Length; ++i)
                GameObject.Destroy(audioSources[i]);
        }

        audioSources = new AudioSource[maxPolyphony];
        playbackDurations = new float[maxPolyphony];
        playbackEndTimes = new float[maxPolyphony];
        playScheduledButNotStarted = new bool[maxPolyphony];

        for (int soundId = 0; soundId != maxPolyphony; ++soundId)
        {
            audioSources[soundId] = gameObject.AddComponent<AudioSource>();
            audioSources[soundId].playOnAwake = false;
            playbackDurations[soundId] = 10.0f;
            playbackEndTimes[soundId] = 0.0f;
            playScheduledButNotStarted[soundId] = false;
        }
    }
    
    public AudioSource GetAudioSourceById(int id)
    {
        if (audioSources == null)
            return null;

        return audioSources[id];
    }

    void Update()
    {
        if (audioSources == null)
            return;

        int numSounds = audioSources.Length;
        for (int soundId = 0; soundId < numSounds; ++soundId)
        {
            // Once a voice has actually started, its pending flag is cleared so it can be reused
            // or stolen.
            if (audioSources[soundId].isPlaying)
                playScheduledButNotStarted[soundId] = false;
        }

        if (LimitSampleDurations)
        {
            float realTimeSeconds = GetPlaybackSyncRealTime();
            for (int soundId = 0; soundId < numSounds; ++soundId)
            {
                if (audioSources[soundId].isPlaying && realTimeSeconds >= playbackEndTimes[soundId])
                {
                    // Past its end time, a voice's volume halves every frame until it drops below
                    // 0.05; from 1.0 that takes five frames.
                    audioSources[soundId].volume *= 0.5f;

                    if (audioSources[soundId].volume < 0.05f)
                    {
                        audioSources[soundId].Stop();
                        // Clearing the clip makes this voice the first choice of
                        // GetFreeAudioSourceIndex.
                        audioSources[soundId].clip = null;
                    }
                }
            }
        }
    }

    private float GetPlaybackSyncRealTime()
    {
        return Time.realtimeSinceStartup;
    }

    public int PlayMidiNote(float midiNote, float timeToEvent, float duration, float eventGain)
    {
        if (audioSources == null)
            return -1;

        // Non-positive note numbers are rejected before any voice is taken.
        if(midiNote <= 0)
            return -1;

        int soundId = GetFreeAudioSourceIndex();
        if (soundId == -1)
            return -1;
        
        AudioSource audioSource = audioSources[soundId];
        audioSource.Stop();

        float pitchAdjust = 0.0f;
        // The sample collection returns the nearest sample and the pitch ratio needed to reach the
        // note, which becomes the playback pitch.
        InstrumentSoundSample soundSample = InstrumentSamples.GetSoundSampleForMidiNote((int)midiNote, out pitchAdjust);
        audioSource.clip = soundSample.audioClips[0];
        audioSource.pitch = pitchAdjust;
                        
        if (!LimitSampleDurations)
            duration = audioSource.clip.length / pitchAdjust;
        
        // The end time counts from now, plus the start delay, plus the duration.
        playbackEndTimes[soundId] = GetPlaybackSyncRealTime() + timeToEvent + duration;
        
        audioSource.volume = soundSample.volume * eventGain * InstrumentSamples.SampleCollectionVolume * trackVolume;

        float sourcePan = instrumentPan;
        // The note is rounded to the nearest integer to look it up in the pan map, so 41.6 maps to
        // 42.
        int itemId = (int)(midiNote + 0.5f);
        if (pansForMidiNotes != null && pansForMidiNotes.ContainsKey(itemId))
            sourcePan = pansForMidiNotes[itemId];
        audioSource.pan = sourcePan;
        
        playScheduledButNotStarted[soundId] = true;
        // Returns the voice index so callers can reach the source through GetAudioSourceById.
        audioSource.PlayDelayed(timeToEvent);

        return soundId;
    }
    
    private int GetFreeAudioSourceIndex()
    {
        int numSounds = audioSources.Length;
        // First check if there is sound that has never been played.
        for (int soundId = 0; soundId < numSounds; ++soundId)
        {
            if (audioSources[soundId].clip == null)
                return soundId;
        }
        
        // If all sounds have been played, individually check to see if idle sound is available.
        for (int soundId = 0; soundId < numSounds; ++soundId)
        {
            if(!audioSources[soundId].isPlaying && !playScheduledButNotStarted[soundId])
                return soundId;
        }
        
        // If all sounds are active, kick out the one that is closest to ending.
        float minTimeLeftSeconds = 100.0f;
        int minTimeLeftIndex = -1;

        float realTimeSeconds = GetPlaybackSyncRealTime();

        for (int soundId = 0; soundId < numSounds; ++soundId)
        {
            if (playScheduledButNotStarted[soundId])
                continue;

            // If the sound has started playback, the sound end time is known.
            float timeLeft = playbackEndTimes[soundId] - realTimeSeconds;
            if (timeLeft < minTimeLeftSeconds)
            {
                minTimeLeftSeconds = timeLeft;
                minTimeLeftIndex = soundId;
            }
        }
        
        return minTimeLeftIndex;
    }
}
