/*
 * Owns the per-track synthesizers for background playback, registered as a singleton. Tracks are
 * child GameObjects created from a Guitar Pro file or as a metronome and kept in one list.
 * ExerciseTrackId and MetronomeTrackId are indices into that list, or -1 for none. Play toggling
 * skips those two tracks, while position changes and volume normalisation apply to every track.
 */
using UnityEngine;
using System.Collections.Generic;
using PhoneGuitarTab.Tablature.GuitarPro;

public class BackgroundTrackSynthesizer : SingletonBehaviour<BackgroundTrackSynthesizer>
{
    public List<INotesTrackSynthesizer> TrackSynthesizers { get; private set; }

    public int ExerciseTrackId { get; set; }
    public int MetronomeTrackId { get; set; }

    public InstrumentSampleCollection[] sampleCollections;

    void Start()
    {
        ExerciseTrackId = -1;
        MetronomeTrackId = -1;

        TrackSynthesizers = new List<INotesTrackSynthesizer>();

        RegisterSingleton();
    }

    void OnDestroy()
    {
        UnregisterSingleton();
    }

    public INotesTrackSynthesizer GetExerciseTrackSynthesizer()
    {
        if (ExerciseTrackId >= 0)
            return TrackSynthesizers[ExerciseTrackId];
        else
            return null;
    }

    public INotesTrackSynthesizer GetMetronomeTrackSynthesizer()
    {
        if (MetronomeTrackId >= 0)
            return TrackSynthesizers[MetronomeTrackId];
        else
            return null;
    }
        
    public void PlaybackBackgroundTracks(bool doPlay)
    {
        for (int i = 0; i < TrackSynthesizers.Count; ++i)
        {
            // The metronome and exercise tracks are switched on and off separately, so they are
            // skipped here.
            if (i == MetronomeTrackId || i == ExerciseTrackId)
                continue;
            TrackSynthesizers[i].SetDoPlay(doPlay);
        }
    }

    public InstrumentSampleCollection GetSampleCollectionForMidiInstrument(int midiInstrument)
    {
        // Returns the first collection, or null when the array is empty.
        return sampleCollections.Length > 0 ? sampleCollections[0] : null;
    }

    public InstrumentSampleCollection GetDrumSampleCollection()
    {
        // The drum collection is expected in the second slot and is null with fewer than two
        // entries.
        return sampleCollections.Length > 1 ? sampleCollections[1] : null;
    }

	public void SetPlaybackPositionInSeconds(double timeSeconds)
	{
        for (int i = TrackSynthesizers.Count, trackId = 0; trackId < i; ++trackId)
        {
            // Every track is moved, including the metronome and the exercise track, so they stay
            // in time.
            TrackSynthesizers[trackId].SetCurrentPlaybackPositionSeconds(timeSeconds);
        }
	}

    public GuitarProTrackSynthesizer InstantiateGPTrackSynthesizer(GpFile gpFile, int trackId, GuitarProTimeGrid gpTimeGrid, InstrumentSampleCollection samples, int maxPolyphony)
    {
        // The child GameObject is named after the sample collection.
        GameObject go = new GameObject(samples.name);
        go.transform.parent = transform;

        GuitarProTrackSynthesizer trackSynth = go.AddComponent<GuitarProTrackSynthesizer>();
        trackSynth.MidiPlayer.InstrumentSamples = samples;
        // The samples and voice pool are set up before the file and track are assigned.
        trackSynth.MidiPlayer.SetMaxPolyphony(maxPolyphony);
        trackSynth.SetGuitarProFileAndTrack(gpFile, trackId, gpTimeGrid);

        // This does not set ExerciseTrackId; a caller making this the exercise track must use its
        // index, Count - 1 right after this call.
        TrackSynthesizers.Add(trackSynth);
        return trackSynth;
    }

    public GPMetronomePlayer AddMetronomePlayer()
    {
        GameObject go = new GameObject("Metronome player");
        go.transform.parent = transform;

        GPMetronomePlayer metronome = go.AddComponent<GPMetronomePlayer>();
        metronome.MidiPlayer.InstrumentSamples = GetDrumSampleCollection();
        // The metronome starts silent and records its index as MetronomeTrackId.
        metronome.SetDoPlay(false);

        TrackSynthesizers.Add(metronome);
        MetronomeTrackId = TrackSynthesizers.Count - 1;

        return metronome;
    }
    
    public void DestroyTrackPlayers()
    {
        // The ids are reset first so they never point into the list after it is cleared.
        ExerciseTrackId = -1;
        MetronomeTrackId = -1;

        for (int i = 0; i < TrackSynthesizers.Count; ++i)
        {
            Component comp = TrackSynthesizers[i] as Component;
            // Destroys each track's whole GameObject, removing its audio sources too.
            Destroy(comp.gameObject);
        }
        TrackSynthesizers.Clear();
    }

    public void NormalizeTrackVolumes()
    {
        // Starting at 0.1 keeps the gain to at most 10x: volumes of 0.5 and 0.25 become 1.0 and
        // 0.5, and a lone 0.05 becomes 0.5.
        float maxValue = 0.1f;
        for (int i = 0; i < TrackSynthesizers.Count; ++i)
        {
            float v = TrackSynthesizers[i].GetTrackVolume();
            if (v > maxValue)
                maxValue = v;
        }

        float scalingFactor = 1.0f / maxValue;

        for (int i = 0; i < TrackSynthesizers.Count; ++i)
        {
            float v = TrackSynthesizers[i].GetTrackVolume();
            TrackSynthesizers[i].SetTrackVolume(v * scalingFactor);
        }
    }

}
