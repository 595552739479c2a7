/*
 * Reads an exercise's [song] header and [eventN] sections into a track of events sorted by tick.
 * It then gives every event a start in seconds, and chord and text events a duration.
 * TicksToSeconds walks the track's tempo changes in order, so loadExisting and merge sort the
 * track before any conversion, and getBeatTimes relies on the same order. merge adds another
 * loaded song's events, shifted in ticks and seconds. getBeatTimes turns the tempo and beat
 * changes into beat times and bar starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// An exercise as the editor writes it in .ini form: [song] (beatLength ticks a beat, startTime and endTime in
// seconds, the open strings' MIDI notes) and one [eventN] section per track event, times in ticks.
// Loading gives each event its time and duration in seconds from the tempo changes (120 BPM until the first).
public class EditorSong
{
    /// <summary>
    /// Prototypes tried in this order on each section; the first tryParse that returns an event
    /// wins, so a section two kinds would accept becomes the earlier kind.
    /// </summary>
    private static readonly TrackEvent[] eventKinds =
    {
        new ChordEvent(), new ArpeggioEvent(), new TempoChangeEvent(), new BeatChangeEvent(), new MetaEvent(), new TextEvent()
    };

    public float beatLength = 192;
    public float startTime;
    public float endTime;
    public sbyte[] openStringMidiNotes = { 40, 45, 50, 55, 59, 64 };

    private readonly List<TrackEvent> track = new List<TrackEvent>();

    public IList<TrackEvent> Track()
    {
        return track;
    }

    public bool loadExisting(IniHandler ini)
    {
        IniHandler.Section song = ini.getSection("song");
        if (song == null)
        {
            Debug.LogError("Exercise has no [song] section");
            return false;
        }
        try
        {
            beatLength = ValueParser.ParseInt(song["beatLength"]);
            startTime = float.Parse(song["startTime"], System.Globalization.CultureInfo.InvariantCulture);
            endTime = float.Parse(song["endTime"], System.Globalization.CultureInfo.InvariantCulture);
            string[] notes = song["tuning"].Split(',');
            openStringMidiNotes = new sbyte[notes.Length];
            for (int i = 0; i < notes.Length; i++)
            {
                openStringMidiNotes[i] = ValueParser.ParseSbyte(notes[i]);
            }
            // The old track is dropped only once the header has parsed; a header failure returns
            // false with the earlier events kept.
            track.Clear();
            foreach (IniHandler.Section section in ini.sections)
            {
                if (!section.name.StartsWith("event"))
                {
                    continue;
                }
                TrackEvent parsed = null;
                for (int k = 0; k < eventKinds.Length && parsed == null; k++)
                {
                    parsed = eventKinds[k].tryParse(section);
                }
                if (parsed == null)
                {
                    throw new FormatException("unknown event type in [" + section.name + "]");
                }
                track.Add(parsed);
            }
        }
        catch (FormatException e)
        {
            Debug.LogError("Exercise not loaded: " + e.Message);
            return false;
        }
        // Sorted by tick before converting, because TicksToSeconds stops at the first tempo change
        // at or past its tick, which is right only when the changes come in order.
        track.Sort((a, b) => a.time.CompareTo(b.time));
        foreach (TrackEvent e in track)
        {
            e.ftime = TicksToSeconds(e.time);
            // Duration is end seconds minus start seconds, so a tempo change inside the event
            // stretches or shortens it.
            if (e is ChordEvent)
            {
                ((ChordEvent)e).fduration = TicksToSeconds(e.time + ((ChordEvent)e).duration) - e.ftime;
            }
            else if (e is TextEvent)
            {
                ((TextEvent)e).fduration = TicksToSeconds(e.time + ((TextEvent)e).duration) - e.ftime;
            }
        }
        return true;
    }

    // Adds copies of the other song's events, tickOffset later; its tuning, beat and times are taken.
    public void merge(EditorSong other, int tickOffset)
    {
        foreach (TrackEvent e in other.track)
        {
            TrackEvent copy = e.Copy();
            copy.time += tickOffset;
            // other.TicksToSeconds includes other's startTime, so that is taken off, leaving only
            // the offset's length in seconds under other's tempo map.
            copy.ftime += other.TicksToSeconds(tickOffset) - other.startTime;
            track.Add(copy);
        }
        track.Sort((a, b) => a.time.CompareTo(b.time));
        beatLength = other.beatLength;
        openStringMidiNotes = (sbyte[])other.openStringMidiNotes.Clone();
        // Equal counts mean this track was empty before the merge, so other's start is taken as it
        // is rather than the minimum with this song's own start.
        startTime = track.Count == other.track.Count ? other.startTime : Mathf.Min(startTime, other.startTime);
        endTime = Mathf.Max(endTime, other.endTime);
    }

    // Seconds from the song's start for a tick, through the tempo changes.
    public float TicksToSeconds(int tick)
    {
        float seconds = startTime;
        int at = 0;
        float bpm = 120f;
        foreach (TrackEvent e in track)
        {
            TempoChangeEvent tempo = e as TempoChangeEvent;
            if (tempo == null)
            {
                continue;
            }
            if (tempo.time >= tick)
            {
                break;
            }
            seconds += (tempo.time - at) / beatLength * 60f / bpm;
            at = tempo.time;
            bpm = tempo.tempo;
        }
        // With beatLength 192 and a change to 60 BPM at tick 192, tick 384 gives startTime +
        // 192/192·60/120 = 0.5 s, then 192/192·60/60 = 1 s, so startTime + 1.5 s.
        return seconds + (tick - at) / beatLength * 60f / bpm;
    }

    // Every beat in seconds up to a bar past the last event, and the beats that start a bar.
    public void getBeatTimes(out float[] beatTimes, out int[] barStartIndices)
    {
        List<float> beats = new List<float>();
        List<int> bars = new List<int>();
        int last = 0;
        foreach (TrackEvent e in track)
        {
            ChordEvent chord = e as ChordEvent;
            last = Math.Max(last, e.time + (chord != null ? chord.duration : 0));
        }
        int nomin = 4, denomin = 4, beatInBar = 0, eventIndex = 0;
        // Runs past the last event's end until beatInBar wraps to 0, so the last bar is complete:
        // 4/4, beatLength 192 and an end at tick 700 give beats at 0, 192, 384 and 576, and stop
        // at 768.
        for (int tick = 0; tick <= last || beatInBar != 0; beatInBar = (beatInBar + 1) % nomin)
        {
            for (; eventIndex < track.Count && track[eventIndex].time <= tick; eventIndex++)
            {
                BeatChangeEvent change = track[eventIndex] as BeatChangeEvent;
                if (change != null)
                {
                    nomin = change.beatNomin;
                    denomin = change.beatDenomin;
                    beatInBar = 0;
                }
            }
            if (beatInBar == 0)
            {
                bars.Add(beats.Count);
            }
            beats.Add(TicksToSeconds(tick));
            // A beat is a 1/denomin note with beatLength ticks a quarter, so 6/8 steps 192·4/8 =
            // 96 ticks.
            tick += (int)(beatLength * 4 / denomin);
        }
        beatTimes = beats.ToArray();
        barStartIndices = bars.ToArray();
    }
}
