using System.Collections.Generic;
using UnityEngine;

// A path through timed points (ascending in time), for the ball that hops from note to note.
public class TrajectoryInterpolator
{
	public class TimeAndPosition
	{
		public float time;
		public Vector3 position;

		public TimeAndPosition(float time, Vector3 position)
		{
			this.time = time;
			this.position = position;
		}
	}

	public List<TimeAndPosition> points = new List<TimeAndPosition>();

	public void AddPoint(TimeAndPosition point)
	{
		points.Add(point);
	}

	public void ClearPoints()
	{
		points.Clear();
	}

	// The last point at or before time t; next is the one after it.
	public int FindCurrentAndNextPointIds(float t, out int next)
	{
		int current = 0;
		while (current + 1 < points.Count && points[current + 1].time <= t) {
			current++;
		}
		next = current + 1;
		return current;
	}

	public static float ToNormalizedRange(float value, float start, float end)
	{
		return (value - start) / (end - start);
	}

	public static Vector3 InterpolateOnLine(Vector3 start, Vector3 end, float progress)
	{
		return start + (end - start) * progress;
	}
}
