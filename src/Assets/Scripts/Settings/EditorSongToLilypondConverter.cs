/*
 * Turns an editor song into LilyPond notation text. The entry point copies the song's open-string
 * MIDI notes and builds a table of note lengths in ticks, both kept in static fields that the
 * helpers read, so it must run before them. It computes measure starts from beat changes and
 * guesses a major key from duration-weighted pitch classes. It then walks the track: gaps become
 * rests, chord events become pitches split at measure starts into known lengths joined by ties,
 * and beat changes become time signatures. A static flag tracks an open triplet group across
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

// Exports editor song files to Lilypond source

public class EditorSongToLilypondConverter
{
    /// <summary>
    /// One writable note length: its size in ticks, its base value, whether it is dotted, and a
    /// tuplet marker where -1 means none and 3 means a triplet.
    /// </summary>
    public struct Duration
    {
        public int ticks;
        public Boolean dotted;
        public int tuplet;
        public NoteDuration noteDuration;

        public Duration(int aTicks, NoteDuration dur, Boolean dot = false, int aTuple = -1)
        {
            ticks = aTicks;
            dotted = dot;
            tuplet = aTuple;
            noteDuration = dur;
        }

        /// <summary>
        /// A dotted Quarter gives "4.". The tuplet wrapper is added only when asked, because the
        /// writer below opens and closes triplet braces itself.
        /// </summary>
        public string GetDurationAsString(bool insertTuple = false)
        {
            string str = NoteDurationToString(noteDuration);
            if (dotted)
                str += ".";
            if (insertTuple && tuplet == 3)
                str = "\\tuplet 3/2 {" + str + "}";
            return str;
        }

    };
    public enum NoteDuration : sbyte
    {
        Whole = -2,
        Half = -1,
        Quarter = 0,
        Eighth = 1,
        Sixteenth = 2,
        ThirtySecond = 3,
        SixtyFourth = 4,
        HundredTwentyEighth = 5,
        Unknown = 6
    }

    /// <summary>
    /// Both fields are reset at the start of each conversion, so knownDurations matches that song's
    /// tick resolution.
    /// </summary>
    static sbyte[] openStringMidiNotes;
    static List<Duration> knownDurations;

    public static string ConvertEditorSongToLilypondSource(EditorSong es)
    {
        openStringMidiNotes = new sbyte[es.openStringMidiNotes.Length];
        System.Array.Copy(es.openStringMidiNotes, openStringMidiNotes, es.openStringMidiNotes.Length);

        Type chordType = typeof(ChordEvent);
        Type beatChangeType = typeof(BeatChangeEvent);

        List<int> measureStarts = GetMeasureStartTicks(es);
        // The last measure start lies past the final chord, so the loop drops any event after it.
        int maxLen = measureStarts[measureStarts.Count - 1];

        IList<TrackEvent> track = es.Track();
        int numEvents = track.Count;

        // Starting at the first event's time means no rest is written before it.
        int runningTick = track[0].time;
        int ticksPerBeat = (int)es.beatLength;

        CreateListOfKnownDurations(ticksPerBeat);

        StringBuilder sb = new StringBuilder();
        sb.Append("{\n");

        float[] pcDist = GetPitchClassDistribution(es, true);
        int majorKey = FindBestCorrelatingMajorKeyPitchClass(pcDist);
        sb.Append(GetMajorKeyForPitchClass(majorKey));

        for (var i = 0; i < numEvents; i++)
        {
            TrackEvent e = track[i];
            int time = e.time;
            if (time > maxLen)
            {
                break;
            }

            // A gap since the end of the previous written note is filled with untied rests, split
            // at measure starts.
            if (time > runningTick)
            {
                // fill in with rest
                var durations = GetDividedDurationTicksWithForcedBreakPoints(runningTick, time, ticksPerBeat, measureStarts);
                WriteNotationWithDurations("r", durations, sb, false, runningTick, measureStarts);
                runningTick = time;
            }

            Type t = e.GetType();
            if (t == beatChangeType)
            {
                sb.Append(GetTimeSignatureString(e as BeatChangeEvent));
            }
            else if (t == chordType)
            {
                ChordEvent ce = e as ChordEvent;
                var pitchString = GetChordEventPitches(ce);

                var divisions = GetDividedDurationTicksWithForcedBreakPoints(
                    ce.time, ce.time + ce.duration,
                    ticksPerBeat,
                    measureStarts);
                WriteNotationWithDurations(pitchString, divisions, sb, true, runningTick, measureStarts);
                // This advances by the duration instead of jumping to the event time, so an event
                // that starts before the previous one ends produces no rest.
                runningTick += ce.duration;
            }
        }

        // Closes a triplet group left open by the last note and resets the static flag, so the
        // next conversion starts clean.
        if (lastSetTuplet > 0)
            sb.Append("}");
        lastSetTuplet = -1;
        sb.Append("\n}\n");
        sb.Append("\\version \"2.18.2\"\n");
        return sb.ToString();
    }

    /// <summary>
    /// Holds -1 while no triplet brace is open and 3 while one is; it carries over between calls
    /// within a conversion.
    /// </summary>
    static int lastSetTuplet = -1;

    /// <summary>
    /// Writes one piece per duration; a chord split into a half plus an eighth becomes "c2 ~c8 ",
    /// with the tie only when useTies is set. runningTick is a local copy used only to place line
    /// breaks at measure starts.
    /// </summary>
    public static void WriteNotationWithDurations(string notationString,
                                                         List<Duration> tickDurations,
                                                         StringBuilder sb,
                                                         bool useTies, int runningTick,
                                                         List<int> measureStarts)
    {
        var numDurations = tickDurations.Count;
        for (var i = 0; i < numDurations; i++)
        {
            if (useTies && i > 0)
                sb.Append('~');

            bool isMeasureStart = measureStarts.Contains(runningTick);
            if (isMeasureStart)
            {
                sb.Append('\n');
            }

            runningTick += tickDurations[i].ticks;

            var thisTuplet = tickDurations[i].tuplet;
            // Consecutive triplet pieces share one brace, which closes at the first non-triplet
            // piece.
            if (thisTuplet == 3 && lastSetTuplet == -1)
            {
                sb.Append("\\tuplet 3/2 {");
                lastSetTuplet = thisTuplet;
            }
            else if (thisTuplet == -1 && lastSetTuplet > 0)
            {
                sb.Append("}");
                lastSetTuplet = thisTuplet;
            }

            sb.Append(notationString);
            sb.Append(tickDurations[i].GetDurationAsString());
            sb.Append(' ');
        }
    }

    /// <summary>
    /// Matches the exact runtime type, so subclasses of T are not collected.
    /// </summary>
    public static List<T> GetTrackEventsOfType<T>(EditorSong es) where T : TrackEvent
    {
        List<T> ces = new List<T>();
        Type t = typeof(T);
        IList<TrackEvent> track = es.Track();

        foreach (TrackEvent e in track)
        {
            if (e.GetType() == t)
                ces.Add(e as T);
        }

        return ces;
    }

    /// <summary>
    /// Steps one measure at a time from tick 0 in 4/4 until eight beats past the last chord, so the
    /// song needs at least one chord event. A beat change applies only once a measure start reaches
    /// its time.
    /// </summary>
    public static List<int> GetMeasureStartTicks(EditorSong es)
    {
        List<int> ts = new List<int>();

        int time = 0;
        int ticksPerBeat = (int)es.beatLength;
        int currentBeatChangeIndex = 0;

        var beatChanges = GetTrackEventsOfType<BeatChangeEvent>(es);
        var chords = GetTrackEventsOfType<ChordEvent>(es);
        int trackLength = chords[chords.Count - 1].time + ticksPerBeat * 8;

        int num = 4;
        int den = 4;
        int beatLength = num * ticksPerBeat;

        while (time < trackLength)
        {
            for (;
                currentBeatChangeIndex < beatChanges.Count &&
                time >= beatChanges[currentBeatChangeIndex].time;
                currentBeatChangeIndex++)
            {
                num = beatChanges[currentBeatChangeIndex].beatNomin;
                den = beatChanges[currentBeatChangeIndex].beatDenomin;
                beatLength = num * ticksPerBeat;
                // Measure length counts quarter beats: with 480 ticks per beat, 6/8 gives 6*480/2
                // = 1440 and 2/2 gives 2*480*2 = 1920.
                if (den == 2) beatLength *= 2;
                if (den == 8) beatLength /= 2;
                if (den == 16) beatLength /= 4;
            }

            ts.Add(time);
            time += beatLength;
        }

        return ts;
    }

    public static string NoteDurationToString(NoteDuration noteDuration)
    {
        switch (noteDuration)
        {
            case NoteDuration.Whole:
                return "1";
            case NoteDuration.Half:
                return "2";
            case NoteDuration.Quarter:
                return "4";
            case NoteDuration.Eighth:
                return "8";
            case NoteDuration.Sixteenth:
                return "16";
            case NoteDuration.ThirtySecond:
                return "32";
            case NoteDuration.SixtyFourth:
                return "64";
            case NoteDuration.HundredTwentyEighth:
                return "128";
        }

        return null;
    }

    /// <summary>
    /// Builds plain, dotted and triplet lengths sorted longest first for the greedy search. With
    /// 480 ticks the order is 1920, 1440, 960, 720, 480, 360, 320, 240, 180, 160, 120, 90, 80, 60,
    /// 40. Lengths come out exact only when ticksPerBeat is a multiple of 48; otherwise integer
    /// division truncates them.
    /// </summary>
    static void CreateListOfKnownDurations(int ticksPerBeat)
    {
        knownDurations = new List<Duration>();

        var ticksPerHalf = ticksPerBeat * 2;
        var ticksPerEighth = ticksPerBeat / 2;
        var ticksPer16th = ticksPerBeat / 4;
        var ticksPer32nd = ticksPerBeat / 8;

        knownDurations.Add(new Duration(ticksPerBeat * 4, NoteDuration.Whole));
        knownDurations.Add(new Duration(ticksPerHalf * 3 / 2, NoteDuration.Half, true));
        knownDurations.Add(new Duration(ticksPerHalf, NoteDuration.Half));
        knownDurations.Add(new Duration(ticksPerBeat * 3 / 2, NoteDuration.Quarter, true));
        knownDurations.Add(new Duration(ticksPerBeat, NoteDuration.Quarter));
        knownDurations.Add(new Duration(ticksPerBeat * 2 / 3, NoteDuration.Quarter, false, 3));
        knownDurations.Add(new Duration(ticksPerEighth * 3 / 2, NoteDuration.Eighth, true));
        knownDurations.Add(new Duration(ticksPerEighth, NoteDuration.Eighth));
        knownDurations.Add(new Duration(ticksPerEighth * 2 / 3, NoteDuration.Eighth, false, 3));
        knownDurations.Add(new Duration(ticksPer16th * 3 / 2, NoteDuration.Sixteenth, true));
        knownDurations.Add(new Duration(ticksPer16th, NoteDuration.Sixteenth));
        knownDurations.Add(new Duration(ticksPer16th * 2 / 3, NoteDuration.Sixteenth, false, 3));
        knownDurations.Add(new Duration(ticksPer32nd * 3 / 2, NoteDuration.ThirtySecond, true));
        knownDurations.Add(new Duration(ticksPer32nd, NoteDuration.ThirtySecond));
        knownDurations.Add(new Duration(ticksPer32nd * 2 / 3, NoteDuration.ThirtySecond, false, 3));

        knownDurations.Sort(delegate (Duration x, Duration y)
        {
            return y.ticks.CompareTo(x.ticks);
        }
        );
    }

    public static string GetTimeSignatureString(BeatChangeEvent bce)
    {
        return "\n\\time " + bce.beatNomin + "/" + bce.beatDenomin + "\n";
    }

    /// <summary>
    /// Picks the longest known length that fits. Below the shortest entry it still returns the
    /// shortest, so the caller's loop always advances.
    /// </summary>
    public static Duration FindBiggestDuration(int ticks)
    {
        for (int i = 0; i < knownDurations.Count; i++)
        {
            if (knownDurations[i].ticks <= ticks)
            {
                return knownDurations[i];
            }
        }

        return knownDurations[knownDurations.Count - 1];
    }

    /// <summary>
    /// Returns the first value above startSearch, which is the next one because measure starts are
    /// ascending, or -1 if none is left.
    /// </summary>
    static int FindTheNextPointInArray(List<int> array, int startSearch)
    {
        for (int i = 0; i < array.Count; i++)
        {
            if (array[i] > startSearch)
            {
                return array[i];
            }
        }

        return -1;
    }

    /// <summary>
    /// Fills greedily without crossing a forced point. With measures every 1920 ticks, 1200 to 2400
    /// gives a dotted quarter of 720 up to the bar line, then a quarter of 480.
    /// </summary>
    public static List<Duration> GetDividedDurationTicksWithForcedBreakPoints(
        int startTick, int endTick, int ticksPerBeat, List<int> forcedDivisionTicks)
    {
        List<Duration> divisions = new List<Duration>();
        int runningTick = startTick;
        while (runningTick < endTick)
        {
            int nextBreakPoint = endTick;

            int nextPoint = FindTheNextPointInArray(forcedDivisionTicks, runningTick);
            // Requiring a value above zero ignores the -1 not-found result.
            if (nextPoint > 0 && nextPoint < nextBreakPoint)
                nextBreakPoint = nextPoint;

            int ticksToFill = nextBreakPoint - runningTick;

            Duration biggest = FindBiggestDuration(ticksToFill);
            divisions.Add(biggest);
            runningTick += biggest.ticks;
        }

        return divisions;
    }

    /// <summary>
    /// Skips strings with a negative fret. Two or more sounding strings are wrapped in angle
    /// brackets, one gives a bare pitch, and none gives an empty string.
    /// </summary>
    public static string GetChordEventPitches(ChordEvent ce)
    {
        StringBuilder sb = new StringBuilder();
        int numStrings = ce.frets.Length;

        int[] stringIndices =
            Enumerable.Range(0, numStrings).Where(i => ce.frets[i] >= 0).ToArray();

        bool isChord = stringIndices.Length > 1;
        if (isChord)
            sb.Append('<');
        for (int i = 0; i < stringIndices.Length; i++)
        {
            if (i > 0)
                sb.Append(' ');

            int s = stringIndices[i];

            // Fret 2 on an open note of 45 gives MIDI 47.
            int pitch = ce.frets[s] + openStringMidiNotes[s];
            sb.Append(MidiNoteToPitchString(pitch));
        }


        if (isChord)
            sb.Append('>');

        return sb.ToString();
    }

    /// <summary>
    /// MIDI 47 gives pitch class 11 ("b") and octave 47/12-1 = 2, which needs no marks, so the
    /// result is "b".
    /// </summary>
    public static string MidiNoteToPitchString(int midiNote, bool useSharps = true)
    {
        int octave = GetMidiNoteOctave(midiNote);
        int pc = MidiNoteToPitchClass(midiNote);

        return pitchClassNames[pc] + GetOctaveString(octave);
    }

    /// <summary>
    /// Octave 1 gives one comma, octave 0 gives two, and octave 3 gives one apostrophe.
    /// </summary>
    public static string GetOctaveString(int octave)
    {
        octave -= 2; // lilypond standartizes C2
        if (octave < 0)
        {
            return new string(',', -octave);
        }
        else if (octave > 0)
        {
            return new string('\'', octave);
        }

        return string.Empty;
    }

    static string[] pitchClassNames_Sharps =
    {
        "c", "cis", "d", "dis", "e", "f", "fis", "g", "gis", "a", "ais", "b"
    };
    static string[] pitchClassNames_Common =
    {
        "c", "cis", "d", "es", "e", "f", "fis", "g", "as", "a", "bes", "b"
    };

    static string[] pitchClassNames = pitchClassNames_Sharps;

    public static int MidiNoteToPitchClass(int midiNote)
    {
        return midiNote % 12;
    }

    public static int GetMidiNoteOctave(int midiNote)
    {
        int octave = midiNote / 12 - 1;
        return octave;
    }

    /// <summary>
    /// Adds each sounding string's chord duration, or a count of one, to its pitch class; it reads
    /// openStringMidiNotes, so that must be set first.
    /// </summary>
    public static float[] GetPitchClassDistribution(EditorSong es, bool weightDurations)
    {
        var chords = GetTrackEventsOfType<ChordEvent>(es);
        float[] pitchClasses = new float[12];

        for (int i = 0; i < chords.Count; i++)
        {
            ChordEvent ce = chords[i];
            int len = ce.frets.Length;
            for (int s = 0; s != len; s++)
            {
                if (ce.frets[s] < 0)
                    continue;

                int pitch = ce.frets[s] + openStringMidiNotes[s];

                int pc = MidiNoteToPitchClass(pitch);

                if (weightDurations)
                    pitchClasses[pc] += ce.duration;
                else
                    pitchClasses[pc]++;
            }
        }

        return pitchClasses;
    }

    /// <summary>
    /// Scores each of the 12 tonics by a dot product with the rotated profile. Ties keep the lower
    /// pitch class, and an all-zero distribution scores 0 everywhere, which beats the -1 start, so
    /// it yields 0.
    /// </summary>
    public static int FindBestCorrelatingMajorKeyPitchClass(float[] pcDistribution)
    {
        // somewhat empirical vales for how 'common' a pitch class is to appear in a Major key
        float[] commonMajorKeyProportion =
        {
            6.35f, 2.23f, 3.48f, 2.33f, 4.38f, 4.09f, 2.52f, 5.19f,
            2.39f, 3.66f, 2.29f, 2.88f
        };

        float[] correlations = new float[12];
        int bestKey = 0;
        float bestCorrelation = -1f;

        for (int i = 0; i < 12; i++)
        {
            float correlation = 0f;
            for (int j = 0; j < 12; j++)
            {
                // For candidate i, weight j scores pitch class (i + j) % 12; with i = 7, the first
                // weight scores class 7 and the fifth weight scores class 11.
                correlation += commonMajorKeyProportion[j] * pcDistribution[(j + i) % 12];
            }

            correlations[i] = correlation;
            if (correlation > bestCorrelation)
            {
                bestKey = i;
                bestCorrelation = correlation;
            }
        }

        return bestKey;
    }

    /// <summary>
    /// Uses the flat spellings, so pitch class 10 is written as bes rather than ais.
    /// </summary>
    public static string GetMajorKeyForPitchClass(int pc)
    {
        return "\n\\key " + pitchClassNames_Common[pc] + " \\major\n";
    }
}
