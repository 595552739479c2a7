using UnityEngine;

// The song's beats in seconds and which beats start a bar; answers the beat and measure at a time.
public class TempoTrack
{
    private float[] beatPositions = new float[0];
    private int[] barStartIndices = new int[0];
    private int beatIndex;

    public void SetBeatPositions(float[] positions) { beatPositions = positions; beatIndex = 0; }
    public void SetBarStartIndices(int[] indices) { barStartIndices = indices; }
    public float[] GetBeatPositions() { return beatPositions; }
    public int[] GetBarStartIndices() { return barStartIndices; }

    // The last beat at or before the time (-1 before the first).
    public int UpdateBeatIndex(float time)
    {
        beatIndex = System.Array.BinarySearch(beatPositions, time);
        if (beatIndex < 0)
        {
            beatIndex = ~beatIndex - 1;
        }
        return beatIndex;
    }

    // The measure the time falls in (-1 before the first bar).
    public int GetMeasureIndex(float time)
    {
        return GetMeasureIndexForBeatId(UpdateBeatIndex(time));
    }

    // The measure the beat is in (-1 before the first bar).
    public int GetMeasureIndexForBeatId(int beat)
    {
        int measure = -1;
        while (measure + 1 < barStartIndices.Length && barStartIndices[measure + 1] <= beat)
        {
            measure++;
        }
        return measure;
    }

    // The start of the bar nearest to the time (the time itself when there are no bars).
    public float FindNearestAtMeasureStartTime(float time)
    {
        float nearest = time;
        float distance = float.MaxValue;
        foreach (int bar in barStartIndices)
        {
            if (bar < beatPositions.Length && Mathf.Abs(beatPositions[bar] - time) < distance)
            {
                distance = Mathf.Abs(beatPositions[bar] - time);
                nearest = beatPositions[bar];
            }
        }
        return nearest;
    }
}
