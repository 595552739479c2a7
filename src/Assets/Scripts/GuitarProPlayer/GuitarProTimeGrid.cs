using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

/// <summary>
/// Maps Guitar Pro positions (rolled-out measure plus a beat in quarter notes) to audio seconds. It
/// uses a list of sync points, each starting a segment of constant speed.
/// </summary>
public class GuitarProTimeGrid
{
    // mostly useful for debugging
    // sync points must be one for each measure start and include one for each
    // note start (corrected for tempo changes)
    public List<GuitarProTimeSyncPoint> synchronizationPoints = new List<GuitarProTimeSyncPoint>();

    /// <summary>
    /// A point's beatsPerSecond holds until the next point. The constructor's value is provisional
    /// until RecalculateSpeedsForSyncPoints runs.
    /// </summary>
    public class GuitarProTimeSyncPoint
    {
        public int rolledOutMeasureIndex;
        public int gpMeasureIndex;
        public float beat;
        public float audioTimeSeconds;
        public float beatsPerSecond;
        public float beatsPerMeasure;

        public GuitarProTimeSyncPoint(int roMeasureId, int gpMeasureId, float beat,
            float audioTimeSeconds, float beatsPerMeasure, float beatsPerSecond = 1f)
        {
            rolledOutMeasureIndex = roMeasureId;
            gpMeasureIndex = gpMeasureId;
            this.beat = beat;
            this.audioTimeSeconds = audioTimeSeconds;
            this.beatsPerMeasure = beatsPerMeasure;
            this.beatsPerSecond = beatsPerSecond;
        }

        public float GetTempoBeatsPerMinute()
        {
            // Example: 2 beats per second is 120 BPM.
            return 60f * beatsPerSecond;
        }

        public override string ToString()
        {
            return "ROM: " + rolledOutMeasureIndex + ", GPM: " + gpMeasureIndex + ", beat = " + beat + ", audio time = " + audioTimeSeconds + " (s), " +
                "beats / measure = " + beatsPerMeasure + ", beats / second " + beatsPerSecond + ", tempo BPM " + GetTempoBeatsPerMinute();
        }

        // useful to compare time and location at the same time
        public float GetNormalizedMeasurePosition()
        {
            // Example: measure 3, beat 2 of 4 gives 3.5. This gives one sortable position across
            // measures of different lengths.
            return rolledOutMeasureIndex + beat / beatsPerMeasure;
        }
    }

    /// <summary>
    /// BinarySearch needs the list sorted by the comparer's key. The builder adds points in
    /// increasing time and position, so all three keys ascend together.
    /// </summary>
    public class GuitarProTimeSyncPointAudioTimeComparer : IComparer<GuitarProTimeSyncPoint>
    {
        public int Compare(GuitarProTimeSyncPoint x, GuitarProTimeSyncPoint y)
        {
            return x.audioTimeSeconds.CompareTo(y.audioTimeSeconds);
        }
    }

    public class GuitarProTimeSyncPointRolloutMeasureIdComparer : IComparer<GuitarProTimeSyncPoint>
    {
        public int Compare(GuitarProTimeSyncPoint x, GuitarProTimeSyncPoint y)
        {
            return x.rolledOutMeasureIndex.CompareTo(y.rolledOutMeasureIndex);
        }
    }

    public class GuitarProTimeSyncPointGPTimeComparer : IComparer<GuitarProTimeSyncPoint>
    {
        public int Compare(GuitarProTimeSyncPoint x, GuitarProTimeSyncPoint y)
        {
            return x.GetNormalizedMeasurePosition().CompareTo(y.GetNormalizedMeasurePosition());
        }
    }

    private GuitarProTimeSyncPointAudioTimeComparer syncPointAudioComparer = new GuitarProTimeSyncPointAudioTimeComparer();
    private GuitarProTimeSyncPointRolloutMeasureIdComparer syncPointROMeasureIdComparer = new GuitarProTimeSyncPointRolloutMeasureIdComparer();
    private GuitarProTimeSyncPointGPTimeComparer syncPointGpTimeComparer = new GuitarProTimeSyncPointGPTimeComparer();
    /// <summary>
    /// Reused as the search key to avoid allocations. Each search overwrites its fields, so
    /// searches must not run concurrently.
    /// </summary>
    private GuitarProTimeSyncPoint searchSyncPoint = new GuitarProTimeSyncPoint(0, 0, 0, 0, 0);

    // Returns index to the previous sync point at a given song time, search by binary search
    public int GetPreviousSyncPointIdAtAudioTime(float time)
    {
        searchSyncPoint.audioTimeSeconds = time;
        int id = synchronizationPoints.BinarySearch(searchSyncPoint, syncPointAudioComparer);
        if (id < 0)
        {
            // On a miss, BinarySearch returns the complement of the insertion index, and minus one
            // gives the point before. Example: times [0, 2, 4] searched at 3 give id 1.
            id = ~id - 1;
        }
        // budget 'Do while ensuring bounds' -strategy
        if (id < 0)
        {
            // Times before the first point clamp to 0. With an empty list this is also 0, so
            // indexing the result throws.
            id = 0;
        }
        return id;
    }

    // Returns index to the previous sync point at a given rolled out measure id, search by binary search
    public int GetPreviousSyncPointIdAtRolledOutMeasure(int rolledOutMeasureId)
    {
        searchSyncPoint.rolledOutMeasureIndex = rolledOutMeasureId;
        int id = synchronizationPoints.BinarySearch(searchSyncPoint, syncPointROMeasureIdComparer);
        if (id < 0)
        {
            // Unlike the audio-time search, this can return -1, and callers must clamp. Several
            // points can share a measure index, so an exact match may be any one of them.
            id = ~id - 1;
        }
        return id;
    }

    /// Returns index to the previous sync point at given rolled out measure index, guitar
    /// pro beat time and beats per measure values.
    /// May return any sync point. For instance, if the rollout measure, beat and measure
    /// values indicate sync point number 3, the method may return point 3 or some other sync point.
    /// Time grid should be small enough that the result is accurate enough.
    private int GetPreviousSyncPointAtGuitarProTime(int rolledOutMeasureId, float beat, float beatsPerMeasure)
    {
        searchSyncPoint.rolledOutMeasureIndex = rolledOutMeasureId;
        searchSyncPoint.beat = beat;
        searchSyncPoint.beatsPerMeasure = beatsPerMeasure;
        int id = synchronizationPoints.BinarySearch(searchSyncPoint, syncPointGpTimeComparer);
        if (id < 0)
        {
            id = ~id - 1;
        }
        return id;
    }

    // Returns the sync point in effect at the given time, search by binary search
    public GuitarProTimeSyncPoint GetCurrentSyncPointAtAudioTime(float audioTime)
    {
        int id = GetPreviousSyncPointIdAtAudioTime(audioTime);
        return synchronizationPoints[id];
    }

    // offsets existing sync point timings by some amount of time while maintaining the current time grid
    public void OffsetAllAudioSyncPoints(float offsetSeconds)
    {
        int count = synchronizationPoints.Count;
        for (int i = 0; i < count; i++)
        {
            // A uniform shift keeps every speed valid, so only the measure start times are
            // recomputed.
            synchronizationPoints[i].audioTimeSeconds += offsetSeconds;
        }

        UpdateMeasureStartTimes();
    }

    // After modifying the time grid in any way, the speed and tempo considerations are no longer valid.
    // This can be used to recompute the beat per second and total beat position in the measure for the
    // sync points. If the last ends in a rolled out measure start, the last point will not be recalculated.
    public static void RecalculateSpeedsForSyncPoints(List<GuitarProTimeSyncPoint> syncPoints)
    {
        int count = syncPoints.Count;
        // The last point has no successor and keeps its previous speed. Times must strictly
        // increase, since equal times divide by zero.
        for (int i = 0; i < count - 1; i++)
        {
            GuitarProTimeSyncPoint sp1 = syncPoints[i];
            GuitarProTimeSyncPoint sp2 = syncPoints[i + 1];
            float timeDiff = sp2.audioTimeSeconds - sp1.audioTimeSeconds;
            int rolledOutMeasureDiff = sp2.rolledOutMeasureIndex - sp1.rolledOutMeasureIndex;
            // The builder adds a point wherever the measure length changes, so the measures
            // between sp1 and sp2 share sp1's length. Example: 1 measure of 4 beats over 2 s gives
            // 2 beats/s.
            float beatsDiff = rolledOutMeasureDiff * sp1.beatsPerMeasure + (sp2.beat - sp1.beat);
            float beatsPerSecond = beatsDiff / timeDiff;
            sp1.beatsPerSecond = beatsPerSecond;
        }
    }

    // ====== calculations ========

    /// <summary>
    /// Converts a time into the 4th note -based position in the music at the given time. Note that this may
    /// not be a valid measure position and can be greater than the amount of beats per measure. Further
    /// calculations must be made to find measure and position in said measure.
    /// </summary>
    public static float Get4thNoteBeatPositionAtTime(float audioTime, GuitarProTimeSyncPoint syncPoint)
    {
        // Example: a point at beat 1 and 10 s with 2 beats/s gives beat 4 at 11.5 s.
        return syncPoint.beat + (audioTime - syncPoint.audioTimeSeconds) * syncPoint.beatsPerSecond;
    }

    /// <summary>
    /// Converts 4th note beat position to a rolled out measure id.
    /// </summary>
    public static int GetRolledOutMeasureIndexAtBeatTime(float beatTime, GuitarProTimeSyncPoint syncPoint)
    {
        // The cast truncates toward zero, so a negative beatTime does not step back a measure.
        return syncPoint.rolledOutMeasureIndex + (int)(beatTime / syncPoint.beatsPerMeasure);
    }

    /// <summary>
    /// Converts 4th note beat position to beat in measure
    /// </summary>
    public static float GetBeatsFromMeasureStart(float beatTime, GuitarProTimeSyncPoint syncPoint)
    {
        float measureTime = beatTime / syncPoint.beatsPerMeasure;
        // Floor keeps the result in [0, beatsPerMeasure) even for negative input. Example:
        // beatTime 9 with 4 beats/measure gives 2.25, so 1 beat.
        float measureFloor = measureTime - Mathf.Floor(measureTime);
        float beatsFromMeasureStart = measureFloor * syncPoint.beatsPerMeasure;
        return beatsFromMeasureStart;
    }

    // ====== Mapping between roll out measures ==========

    // Directly converts a rolled out measure id to a Guitar pro measure id
    public int GetGuitarProMeasureIdForRolloutMeasureId(int rolloutMeasureId)
    {
        return RolledOutMeasureIds[rolloutMeasureId];
    }

    // converts guitar pro time to audio system time in seconds (approximately)
    // uses the time grid values to approximate the time by linear interpolation
    // between beat resolution correctly positioned in time and adjusted by
    // tempo inside a measure
    public float GetAudioTimeForGuitarProTime(int rolledOutMeasureId, float beatOffset)
    {
        // The first lookup, by measure only, gets the length used to carry overflowing beats into
        // later measures.
        int timeiterator1 = GetPreviousSyncPointIdAtRolledOutMeasure(rolledOutMeasureId);
        if (timeiterator1 < 0)
        {
            timeiterator1 = 0; // before start of song
        }
        float tempBeatsPerMeasure = synchronizationPoints[timeiterator1].beatsPerMeasure;

        // it's annoying, but avoids logical mistakes. We can assure that the id is in bounds
        // and the beatsPerMeasure is loosely correct, since we are not directly accessing it.

        // Beyond end of song, just handle the remaining beats.
        // Since this is extrapolation, accurate results are not guaranteed.
        // But we won't crash because of an exception.
        while (beatOffset >= tempBeatsPerMeasure)
        {
            rolledOutMeasureId++;
            beatOffset -= tempBeatsPerMeasure;
        }

        // The second lookup, by normalized position, finds the segment holding the beat, including
        // tempo changes inside the measure.
        int timeiterator2 = GetPreviousSyncPointAtGuitarProTime(rolledOutMeasureId, beatOffset, tempBeatsPerMeasure);
        if (timeiterator2 < 0)
        {
            timeiterator2 = 0; // before start of song
        }

        GuitarProTimeSyncPoint syncPoint = synchronizationPoints[timeiterator2];
        int measureDifference = rolledOutMeasureId - syncPoint.rolledOutMeasureIndex;
        float beatDuration = measureDifference * syncPoint.beatsPerMeasure;
        // offset from the sync start to current position
        float baseOffset = beatDuration - syncPoint.beat;
        float fullOffset = baseOffset + beatOffset;
        // Example: a point at measure 2, beat 1, 5 s, 4 beats/measure, 2 beats/s. Measure 3, beat
        // 0.5 is 4 - 1 + 0.5 = 3.5 beats later, so 5 + 1.75 = 6.75 s.
        float timeOffsetSeconds = syncPoint.audioTimeSeconds + fullOffset / syncPoint.beatsPerSecond;

        return timeOffsetSeconds;
    }

    public int[] RolledOutMeasureIds { get; private set; }

    public float[] MeasureStartTimes { get; private set; }

    /// <summary>
    /// Walks the rolled-out measures, accumulating time. It adds points where the measure length
    /// changes and at tempo events.
    /// </summary>
    private void CreateSparseTimeGridFromGuitarProFile(GpFile gpFile)
    {
        // New code using roll-outs.

        RolledOutMeasureIds = GuitarProFileTool.RolloutMeasureIndicesForMeasures(gpFile.Body.Measures);
        int roMeasureCount = RolledOutMeasureIds.Length;

        // tempo in seconds per 4th note
        float tempoSecPerNote = 60.0f / gpFile.Header.AdditionalInfo.Tempo;

        float currentTime = 0f;
        List<float> tempoEvents = new List<float>();
        List<int> tempoValues = new List<int>();
        float lastMeasureBeats = 0;

        // Starting below zero lets the first point, at time 0, pass the strictly-greater check.
        float lastSyncPointTime = -1f;
        for (int i = 0; i < roMeasureCount; i++)
        {
            int gpMeasureId = RolledOutMeasureIds[i];
            Measure gpMeasure = gpFile.Body.Measures[gpMeasureId];
            float measureLengthInQuarterNotes = GuitarProFileTool.GetMeasureLengthIn4thNoteBeats(gpMeasure.NumeratorSignature, gpMeasure.DenominatorSignature);
            
            // for every track in this measure get the beat list and find all tempo changes
            GetTempoEventsInMeasure(gpFile, gpMeasureId, tempoEvents, tempoValues);

            // lastMeasureBeats starts at 0, so the first measure with a nonzero length always gets
            // a point. Later measures of equal length rely on interpolation from an earlier point.
            if (measureLengthInQuarterNotes != lastMeasureBeats)
            {
                // Each measure must have at least one sync point in the time grid
                lastMeasureBeats = measureLengthInQuarterNotes;
                // A tempo event at beat 0 makes the loop below add the measure-start point, so
                // skipping here avoids two points at the same time.
                if (tempoEvents.Count == 0 || tempoEvents[0] > 0f)
                {
                    GuitarProTimeSyncPoint syncPoint =
                        new GuitarProTimeSyncPoint(i, gpMeasureId, 0, currentTime, measureLengthInQuarterNotes,  1f / tempoSecPerNote);
                    synchronizationPoints.Add(syncPoint);
                    lastSyncPointTime = currentTime;
                }
            }

            // now time subdivide across these events
            float prevEventBeat = 0f;
            int segmentCount = tempoEvents.Count;
            for (int j = 0; j < segmentCount; j++)
            {
                float segmentDuration = tempoEvents[j] - prevEventBeat;
                // The segment is timed at the old tempo before switching. Example: at 120 BPM, an
                // event at beat 2 changing to 60 BPM takes 1 s, then each beat takes 1 s.
                float segmentTimeDuration = segmentDuration * tempoSecPerNote;
                prevEventBeat += segmentDuration;
                currentTime += segmentTimeDuration;
                tempoSecPerNote = 60.0f / tempoValues[j];
                // Events at the same beat, such as from several tracks, yield no extra point. This
                // keeps times strictly increasing.
                if (currentTime > lastSyncPointTime)
                {
                    GuitarProTimeSyncPoint syncPoint =
                        new GuitarProTimeSyncPoint(i, gpMeasureId, prevEventBeat, currentTime, measureLengthInQuarterNotes, 1f / tempoSecPerNote);
                    synchronizationPoints.Add(syncPoint);
                    lastSyncPointTime = currentTime;
                }
            }

            // finally the measure length is measured in beats and the remaining beats are added to the last segment
            // we can't add another sync point yet, unless we start adding sync points to important events
            // within measure, as well
            float remainingBeats = measureLengthInQuarterNotes - prevEventBeat;
            // The remainder runs at the last tempo, which carries into the next measure.
            float remainingTime = remainingBeats * tempoSecPerNote;
            currentTime += remainingTime;
        }

        // Speeds must be final before UpdateMeasureStartTimes reads them.
        RecalculateSpeedsForSyncPoints(synchronizationPoints);
        UpdateMeasureStartTimes();
    }

    private void UpdateMeasureStartTimes()
    {
        // RolledOutMeasureIds must already be set, so offsetting requires a built grid.
        int count = RolledOutMeasureIds.Length;
        MeasureStartTimes = new float[count];

        for (int i = 0; i < count; i++)
        {
            MeasureStartTimes[i] = GetAudioTimeForGuitarProTime(i, 0f);
        }
    }

    /// <summary>
    /// Building appends to synchronizationPoints, so call ClearAll before building another grid.
    /// </summary>
    public void CreateTimeGridFromGuitarProFile(GpFile gpFile)
    {
        CreateSparseTimeGridFromGuitarProFile(gpFile);
    }

    static private void GetTempoEventsInMeasure(
        GpFile gpFile,
        int gpMeasureId,
        List<float> tempoEventBeats,
        List<int> tempoBpms)
    {
        tempoEventBeats.Clear();
        tempoBpms.Clear();

        int trackCount = gpFile.Body.Tracks.Length;

        // Pairs are stored measure-major. Example: 3 tracks, measure 2, track 1 is at index 7.
        int measurePairStart = trackCount * gpMeasureId;
        float measurePosition;

        // optimization: This should in theory only need to check the last track, since
        // 12FT isn't an editor and doesn't change how songs are played in any way
        for (int j = 0; j < trackCount; j++)
        {
            MeasureTrackPair measurePair = gpFile.Body.MeasureTrackPairs[measurePairStart + j];
            int beatCount = measurePair.Beats.Count;
            // Each track's position is counted from the start of the measure.
            measurePosition = 0;
            for (int i = 0; i < beatCount; i++)
            {
                Beat beat = measurePair.Beats[i];
                int bpm = GuitarProFileTool.GetTempoEventFromBeat(beat);
                if (bpm > 0)
                {
                    // A sorted insert keeps both lists aligned and ordered by beat. Equal
                    // positions from different tracks are all kept.
                    int indexSearchResult = tempoEventBeats.BinarySearch(measurePosition);
                    if (indexSearchResult < 0)
                    {
                        indexSearchResult = ~indexSearchResult;
                    }
                    tempoEventBeats.Insert(indexSearchResult, measurePosition);
                    tempoBpms.Insert(indexSearchResult, bpm);
                }
                measurePosition += GuitarProFileTool.BeatDurationTo4thNotes(beat);
            }
        }
    }

    public void ClearAll()
    {
        synchronizationPoints.Clear();
        MeasureStartTimes = null;
        RolledOutMeasureIds = null;
    }

    public static void PrintSyncPointsInfo(List<GuitarProTimeSyncPoint> syncPoints)
    {
        for (int i = 0; i < syncPoints.Count; i++)
        {
        }
    }
}
