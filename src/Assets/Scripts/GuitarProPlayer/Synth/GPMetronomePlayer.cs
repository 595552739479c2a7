using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clicks the song's quarter-note beats (a bar of count-in before the first) through its sample player: the
/// accent on each bar's first beat. The beats come from the GuitarProFilePlayer's time grid.
/// </summary>
public class GPMetronomePlayer : MonoBehaviour, INotesTrackSynthesizer
{
    private const double scheduleAheadSeconds = 0.2;
    private const float accentNote = 76f, clickNote = 77f;

    private readonly List<float> beatTimes = new List<float>();
    private readonly List<bool> barStarts = new List<bool>();
    private int nextBeat;
    private double lastPosition = double.MinValue;
    private bool doPlay = true;

    public AudioSampleMidiPlayer MidiPlayer { get; private set; }

    void Awake()
    {
        MidiPlayer = gameObject.AddComponent<AudioSampleMidiPlayer>();
        MidiPlayer.SetMaxPolyphony(4);
    }

    private void FindBeats()
    {
        GuitarProFilePlayer player = FindObjectOfType<GuitarProFilePlayer>();
        GuitarProTimeGrid grid = player != null ? player.GpTimeGrid : null;
        if (grid == null || grid.MeasureStartTimes == null || grid.MeasureStartTimes.Length == 0)
        {
            return;
        }
        var first = player.GuitarProFile.Body.Measures[grid.RolledOutMeasureIds[0]];
        float firstBeats = GuitarProFileTool.GetMeasureLengthIn4thNoteBeats(first.NumeratorSignature, first.DenominatorSignature);
        float firstBeatLength = grid.GetAudioTimeForGuitarProTime(0, 1f) - grid.MeasureStartTimes[0];
        for (int b = 0; b < firstBeats; b++)
        {
            beatTimes.Add(grid.MeasureStartTimes[0] - (firstBeats - b) * firstBeatLength);
            barStarts.Add(b == 0);
        }
        for (int m = 0; m < grid.RolledOutMeasureIds.Length; m++)
        {
            var measure = player.GuitarProFile.Body.Measures[grid.RolledOutMeasureIds[m]];
            float beats = GuitarProFileTool.GetMeasureLengthIn4thNoteBeats(measure.NumeratorSignature, measure.DenominatorSignature);
            for (int b = 0; b < beats; b++)
            {
                beatTimes.Add(grid.GetAudioTimeForGuitarProTime(m, b));
                barStarts.Add(b == 0);
            }
        }
    }

    public float GetTrackVolume() { return MidiPlayer.trackVolume; }
    public void SetTrackVolume(float volume) { MidiPlayer.trackVolume = volume; }
    public bool GetDoPlay() { return doPlay; }
    public void SetDoPlay(bool play) { doPlay = play; }

    public void SetCurrentPlaybackPositionSeconds(double timeSeconds)
    {
        if (beatTimes.Count == 0)
        {
            FindBeats();
        }
        if (timeSeconds < lastPosition)
        {
            nextBeat = beatTimes.FindIndex(t => t >= timeSeconds);
            if (nextBeat < 0) nextBeat = beatTimes.Count;
        }
        lastPosition = timeSeconds;
        for (; nextBeat < beatTimes.Count && beatTimes[nextBeat] < timeSeconds + scheduleAheadSeconds; nextBeat++)
        {
            if (doPlay && beatTimes[nextBeat] >= timeSeconds)
            {
                MidiPlayer.PlayMidiNote(barStarts[nextBeat] ? accentNote : clickNote, (float)(beatTimes[nextBeat] - timeSeconds), 0.1f, 1f);
            }
        }
    }
}
