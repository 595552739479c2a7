/*
 * Counts how often each fret value appears at each index of the events' fret arrays in the current
 * song: eventFretsHeatMap[index][fret] = number of events. Negative frets are skipped. The map is
 * created in Start, so calling this before Start fails.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExerciseEventStatistics : MonoBehaviour {
	public Dictionary<int, Dictionary<int, int>> eventFretsHeatMap;

	void Start ()
	{
		eventFretsHeatMap = new Dictionary<int, Dictionary<int, int>>();
	}

	public void UpdateFretboardHeatMap(bool singleNotesOnly = false)
	{
		ExerciseSong currentExerciseSong = LanleTor.ExerciseAPI.getSong();
		if (currentExerciseSong == null) {
			return;
		}

		// Each call rebuilds the counts from scratch.
		eventFretsHeatMap.Clear ();

		var eventCount = currentExerciseSong.getNumberOfTrackEvents();

		for(int i = 0; i < eventCount; i++) {
			sbyte[] frets = currentExerciseSong.getFrets(i);
			var fretCount = currentExerciseSong.getNumberOfPlayedStringsInEvent(i);
			var eventText = currentExerciseSong.getExerciseEventShortName(i);

			// With singleNotesOnly, any event that plays more than one string and has a short name
			// is left out.
			if (fretCount > 1 && singleNotesOnly && !string.IsNullOrEmpty(eventText)) {
				continue; // exclude labels when computing statistics
			}
			for(int j = 0; j < frets.Length; j++) {
				if (frets[j] < 0) {
					continue;
				}

				if (!eventFretsHeatMap.ContainsKey(j)) {
					eventFretsHeatMap[j] = new Dictionary<int, int>();
				}

				if (eventFretsHeatMap[j].ContainsKey(frets[j])) {
					eventFretsHeatMap[j][frets[j]]++;
				} else {
					eventFretsHeatMap[j][frets[j]] = 1;
				}
			}
		}
	}
}
