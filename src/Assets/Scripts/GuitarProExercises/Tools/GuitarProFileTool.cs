using System.Collections.Generic;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

// Reads timing, tempo and tuning out of a Guitar Pro file.
public static class GuitarProFileTool
{
    // The measures in the order they are played: repeats unrolled, each alternate ending on its pass.
    public static int[] RolloutMeasureIndicesForMeasures(Measure[] measures)
    {
        List<int> order = new List<int>();
        int start = 0, pass = 1;
        bool repeatDone = false;
        for (int i = 0; i < measures.Length;)
        {
            Measure measure = measures[i];
            if (measure.IsRepeatOpen && i != start || repeatDone && measure.AlternateEnding == 0)
            {
                start = i;
                pass = 1;
                repeatDone = false;
            }
            bool played = measure.AlternateEnding == 0 || (measure.AlternateEnding & (1 << (pass - 1))) != 0;
            if (played)
            {
                order.Add(i);
                if (measure.RepeatClose > 0 && pass <= measure.RepeatClose)
                {
                    pass++;
                    i = start;
                    continue;
                }
                repeatDone |= measure.RepeatClose > 0;
            }
            i++;
        }
        return order.ToArray();
    }

    public static float GetMeasureLengthIn4thNoteBeats(int numerator, int denominator)
    {
        return numerator * 4f / denominator;
    }

    // The BPM a beat's mix table sets, or -1.
    public static int GetTempoEventFromBeat(Beat beat)
    {
        return beat.MixTableChange != null ? beat.MixTableChange.Tempo : -1;
    }

    // A beat's length in quarter notes, with its dot and tuplet (a triplet takes two thirds).
    public static float BeatDurationTo4thNotes(Beat beat)
    {
        float length = Mathf.Pow(2f, -(int)beat.Duration);
        if (beat.IsDotted)
        {
            length *= 1.5f;
        }
        if (beat.Tuplet > 1)
        {
            int inTimeOf = Mathf.ClosestPowerOfTwo(beat.Tuplet);
            if (inTimeOf >= beat.Tuplet)
            {
                inTimeOf /= 2;
            }
            length *= inTimeOf / (float)beat.Tuplet;
        }
        return length;
    }

    public static float ConvertBPMToSecondsPerBeat(float tempo)
    {
        return 60f / tempo;
    }

    // The tempos (BPM) that the beats of a measure set, in any track, in order.
    public static void GetGuitarProTempoEventsInMeasure(int gpMeasure, Body body, List<float> bpmsOut)
    {
        bpmsOut.Clear();
        int trackCount = body.Tracks.Length;
        for (int t = 0; t < trackCount; t++)
        {
            foreach (Beat beat in body.MeasureTrackPairs[gpMeasure * trackCount + t].Beats)
            {
                int bpm = GetTempoEventFromBeat(beat);
                if (bpm > 0)
                {
                    bpmsOut.Add(bpm);
                }
            }
        }
    }

    // MIDI note of each of six strings, the lowest first; -1 where the track has no such string.
    public static sbyte[] GetTuningNotes(Track track)
    {
        sbyte[] notes = new sbyte[6];
        for (int i = 0; i < notes.Length; i++)
        {
            notes[i] = (sbyte)(i < track.StringNumber ? track.StringTuning[i] : -1);
        }
        return notes;
    }

    public static string GetChordNameFromDiagram(ChordDiagram diagram)
    {
        return diagram != null ? diagram.Name : null;
    }
}
