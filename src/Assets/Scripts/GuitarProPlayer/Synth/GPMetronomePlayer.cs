using UnityEngine;

/// <summary>
/// Clicks the song's quarter-note beats (a bar of count-in before the first) through its sample player: the
/// accent on each bar's first beat. The beats come from the GuitarProFilePlayer's time grid; the clicks are
/// scheduled as a track's notes are.
/// </summary>
public class GPMetronomePlayer : GuitarProTrackSynthesizer
{
    private const float accentNote = 76f, clickNote = 77f, clickSeconds = 0.1f;

    protected override void Awake()
    {
        base.Awake();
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
            AddClick(grid.MeasureStartTimes[0] - (firstBeats - b) * firstBeatLength, b == 0);
        }
        for (int m = 0; m < grid.RolledOutMeasureIds.Length; m++)
        {
            var measure = player.GuitarProFile.Body.Measures[grid.RolledOutMeasureIds[m]];
            float beats = GuitarProFileTool.GetMeasureLengthIn4thNoteBeats(measure.NumeratorSignature, measure.DenominatorSignature);
            for (int b = 0; b < beats; b++)
            {
                AddClick(grid.GetAudioTimeForGuitarProTime(m, b), b == 0);
            }
        }
    }

    private void AddClick(float time, bool barStart)
    {
        notes.Add(new TimedNote { time = time, duration = clickSeconds, midi = barStart ? accentNote : clickNote });
    }

    public override void SetCurrentPlaybackPositionSeconds(double timeSeconds)
    {
        if (notes.Count == 0)
        {
            FindBeats();
        }
        base.SetCurrentPlaybackPositionSeconds(timeSeconds);
    }
}
