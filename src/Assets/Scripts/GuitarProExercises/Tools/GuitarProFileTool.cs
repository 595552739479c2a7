using System.Collections.Generic;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

// Reads timing, tempo, tuning and beats out of a Guitar Pro file, and fills in its fingers and chord names.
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

    // Every beat of a track, measure after measure as written.
    public static List<Beat> GetAllBeatsFromTrack(GpFile gpFile, int trackId)
    {
        List<Beat> beats = new List<Beat>();
        int trackCount = gpFile.Body.Tracks.Length;
        for (int m = 0; m < gpFile.Body.Measures.Length; m++)
        {
            beats.AddRange(gpFile.Body.MeasureTrackPairs[m * trackCount + trackId].Beats);
        }
        return beats;
    }

    // Gives the fretted notes that have no left-hand finger one: a finger per fret from the beat's lowest
    // fretted note, which takes the index finger.
    public static void ProcessFingers(List<Beat> beats)
    {
        foreach (Beat beat in beats)
        {
            int lowestFret = int.MaxValue;
            foreach (Note note in beat.Notes)
            {
                if (note.FretNumber > 0)
                {
                    lowestFret = Mathf.Min(lowestFret, note.FretNumber);
                }
            }
            foreach (Note note in beat.Notes)
            {
                if (note.FretNumber > 0 && (note.FingeringLeftHand == Fingering.NoFinger || note.FingeringLeftHand == Fingering.Unknown))
                {
                    note.FingeringLeftHand = (Fingering)Mathf.Clamp(note.FretNumber - lowestFret + 1, 1, 4);
                }
            }
        }
    }

    // Names the chords of the file that have no diagram: a beat of two or more notes that make a known chord
    // gets a diagram with the chord's name and frets.
    public static void DetectChordsAndAddDiagrams(GpFile gpFile)
    {
        for (int t = 0; t < gpFile.Body.Tracks.Length; t++)
        {
            Track track = gpFile.Body.Tracks[t];
            sbyte[] tuning = GetTuningNotes(track);
            foreach (Beat beat in GetAllBeatsFromTrack(gpFile, t))
            {
                if (beat.ChordDiagram != null || beat.Notes.Length < 2)
                {
                    continue;
                }
                sbyte[] frets = { -1, -1, -1, -1, -1, -1 };
                foreach (Note note in beat.Notes)
                {
                    if (note.StringIndex < frets.Length && !note.IsDeadNote)
                    {
                        frets[note.StringIndex] = (sbyte)note.FretNumber;
                    }
                }
                string name;
                int hash;
                Drasaren.WelEvaluator.ChordType diagramIndex, chordStack;
                int[] differences = null;
                Drasaren.WelEvaluator.SymbolicChordProcessing.GetChordNameAndHashFromStringArray(frets, tuning, out name, out hash, out diagramIndex, out chordStack, ref differences);
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                ChordDiagram diagram = new ChordDiagram();
                diagram.Name = name;
                for (int i = 0; i < track.StringNumber && i < diagram.Frets.Length; i++)
                {
                    int stringIndex = track.StringNumber - 1 - i;
                    diagram.Frets[i] = stringIndex < frets.Length ? frets[stringIndex] : -1;
                }
                beat.ChordDiagram = diagram;
            }
        }
    }

    public static string GetChordNameFromDiagram(ChordDiagram diagram)
    {
        return diagram != null ? diagram.Name : null;
    }
}
