/*
 * Holds the result of playing one song part: score, event count, correct events per timing class,
 * whether the part was finished, and a derived star rating. Records built during play take timing
 * counts and derive the totals and stars from them. Archived records take the stars directly and
 * mark the total as unknown. ToDictionary gives the key/value form of a record.
 */
using System;

public class SongPartRecord {
	public SongPartRecord(string songId, int songPartIndex, int score, int totalEventCount, DateTime timeStamp, bool finishedByPlaying, int[] correctlyPlayedEventsByTiming) {
		Init(songId, songPartIndex, score, totalEventCount, timeStamp, finishedByPlaying, correctlyPlayedEventsByTiming);
	}

	// Constructor used by the archived song records
	public SongPartRecord(string songId, int songPartIndex, int score, int stars) {
		SongId = songId;
		SongPartIndex = songPartIndex;
		Score = score;
		PartFinishedSuccessfully = stars > 0 ? true : false;
		StarCount = stars;
		ArchivedRecord = true;
		TotalCorrectlyPlayedEvents = -1;
		CorrectlyPlayedEventsByTiming = new int[5];
	}

	public string SongId { get; private set; }
	public int SongPartIndex { get; private set; }
	public int Score { get; private set; }
	public int EventsInPart { get; private set; }
	public int[] CorrectlyPlayedEventsByTiming { get; private set; }
	public bool PartFinishedSuccessfully { get; private set; }
	public DateTime TimeStamp { get; private set; }

	public int TotalCorrectlyPlayedEvents { get; private set; }
	public int StarCount { get; private set; }
	public bool ArchivedRecord { get; private set; }

	/// <summary>
	/// The array is stored as given, not copied. The totals must be computed before the stars,
	/// because CalculateStarCount reads TotalCorrectlyPlayedEvents.
	/// </summary>
	private void Init(string songId, int songPartIndex, int score, int totalEventCount, DateTime timeStamp, bool finishedByPlaying, int[] correctlyPlayedEventsByTiming) {
		ArchivedRecord = false;
		SongId = songId;
		SongPartIndex = songPartIndex;
		Score = score;
		EventsInPart = totalEventCount;
		PartFinishedSuccessfully = finishedByPlaying;
		TimeStamp = timeStamp;
		CorrectlyPlayedEventsByTiming = correctlyPlayedEventsByTiming;

		TotalCorrectlyPlayedEvents = CalculateCorrectlyPlayedEventCount();
		StarCount = CalculateStarCount();
	}

	private int CalculateCorrectlyPlayedEventCount() {
		int n = 0;
		for (int i = 0; i < CorrectlyPlayedEventsByTiming.Length; ++i) {
			n += CorrectlyPlayedEventsByTiming[i];
		}
		return n;
	}

	/// <summary>
	/// An unfinished part, or zero correct events in a non-empty part, gives 0 stars. An empty part
	/// gives 1, and all correct gives 4. Otherwise accuracy picks the tier: for example, 7 of 10
	/// (0.7) gives 2 stars. Unlike the song-level rating, low accuracy here still gives 1 star.
	/// </summary>
	private int CalculateStarCount() {
		if (!PartFinishedSuccessfully) // just in case something inconsistent was passed to the constructor
			return 0;
		else if (TotalCorrectlyPlayedEvents == 0 && EventsInPart != 0)
			return 0;
		else if (EventsInPart == 0)
			return 1;
		else if (EventsInPart == TotalCorrectlyPlayedEvents)
			return 4;

		float accuracy = TotalCorrectlyPlayedEvents / (float)EventsInPart;

		if (accuracy < 0.67f)
			return 1;
		else if (accuracy < 0.8f)
			return 2;
		else
			return 3;
	}

	public System.Collections.IDictionary ToDictionary() {
		var result = new System.Collections.Generic.Dictionary<string, object>();
		result["songId"] = SongId;
		result["songPartId"] = SongPartIndex;
		result["score"] = Score;
		result["nbEvents"] = EventsInPart;
		// Unix seconds, truncated to int. This is correct only when TimeStamp is UTC, as with the
		// UtcNow passed by ScoringHandler.
		result["time"] = (int)(TimeStamp - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		result["finished"] = PartFinishedSuccessfully;
		result["timing"] = CorrectlyPlayedEventsByTiming;
		return result;
	}

	/// <summary>
	/// Assumes the timing array has at least five entries, indexed early, a bit early, perfect, a
	/// bit late, late.
	/// </summary>
	public override string ToString() {
		return string.Format(
			"SongId = {0}, SongPartIndex = {1}, Score = {2}, EventsInPart = {3}, StarCount = {4}, TotalCorrectlyPlayedEvents = {5}, early = {6}, a bit early = {7}, perfect = {8}, a bit late = {9}, late = {10}",
			SongId,
			SongPartIndex,
			Score,
			EventsInPart,
			StarCount,
			TotalCorrectlyPlayedEvents,
			CorrectlyPlayedEventsByTiming[0],
			CorrectlyPlayedEventsByTiming[1],
			CorrectlyPlayedEventsByTiming[2],
			CorrectlyPlayedEventsByTiming[3],
			CorrectlyPlayedEventsByTiming[4]
		);
	}
}
