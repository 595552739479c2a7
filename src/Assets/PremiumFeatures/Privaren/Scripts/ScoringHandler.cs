/*
 * Turns the exercise engine's per-event evaluations into scores and per-part records for the song
 * being played, and answers end-of-song questions such as total score, accuracy, stars and where
 * the player failed. Messages drive it. Each evaluation-change message feeds newly evaluated
 * events into ScoreCalculator. When the last event of a loaded part is reached, the running part
 * score is saved as a SongPartRecord and the part scores are reset. A definition-change or
 * evaluation-reset message clears everything. The summary methods later read CurrentSongRecords
 * together with the loaded parts and time sections from MainGameplayController.
 */
using System.Collections.Generic;
using LanleTor;
using UnityEngine;

public class ScoringHandler : SingletonBehaviour<ScoringHandler> {
	public delegate void Callback();
	public delegate void CallbackWithParam<T>(T parameter);

	/// <summary>
	/// Event id of the most recently evaluated event; it locates the part for a partial record when
	/// lives run out or when one is requested.
	/// </summary>
	private int lastEvaluatedEventId;
	/// <summary>
	/// Every record saved by SaveNewRecord is also appended here, kept apart from
	/// CurrentSongRecords.
	/// </summary>
	private List<SongPartRecord> _newScoresToPost = new List<SongPartRecord>();

	public static event Callback OnScoringHandlerReset;
	public static event CallbackWithParam<int> OnEventEvaluated;

	public ScoreCalculator scoreCalculator { get; private set; }
	public List<SongPartRecord> CurrentSongRecords { get; private set; }
	public List<SongPartRecord> CurrentSongRecordsHistory { get; private set; }
	public List<int> CurrentSongHighScore { get; private set; }
	public bool SongStoppedDueToUserFailing { get; private set; }

	#region UnityFunctions
	void Awake() {
		scoreCalculator = new ScoreCalculator();
		CurrentSongRecords = new List<SongPartRecord>();
		CurrentSongRecordsHistory = new List<SongPartRecord>();
		CurrentSongHighScore = new List<int>();

		MessageHandler.Register(MessageHandler.MessageType.ExerciseDefinitionChanged, Reset);
		MessageHandler.Register(MessageHandler.MessageType.ExerciseEvaluationReset, Reset);
		MessageHandler.Register(MessageHandler.MessageType.ExerciseEventEvaluationsChanged, EvaluationChange);

		SongStoppedDueToUserFailing = false;

		RegisterSingleton();
	}

	void OnDestroy() {
		UnregisterSingleton();

		MessageHandler.Unregister(MessageHandler.MessageType.ExerciseDefinitionChanged, Reset);
		MessageHandler.Unregister(MessageHandler.MessageType.ExerciseEvaluationReset, Reset);
		MessageHandler.Unregister(MessageHandler.MessageType.ExerciseEventEvaluationsChanged, EvaluationChange);
	}
	#endregion

	#region LanleTor.MessageHandler callbacks
	/// <summary>
	/// For each evaluated event index, it scores the event, fires OnEventEvaluated and, in normal
	/// play, saves a record when the event closes a part. Because CreateCurrentSongPartRecord
	/// requires a fully played part by default, it returns null for every event except a part's
	/// last one. After the loop, zero lives outside practice mode ends the song. A partial record
	/// is saved then unless a full part was already saved in this same call.
	/// </summary>
	void EvaluationChange(Object sender, string info) {
		if (MainGameplayController.Instance.NoFeedbackToUser)
			return;

		ExerciseSong exerciseSong = ExerciseAPI.getSong();
		List<int> eventIndices = exerciseSong.getTrackEventIndicesEvaluated();
		bool finishedPartDuringThisCall = false;
		for (int i = 0; i < eventIndices.Count; ++i) {
			int eventId = eventIndices[i];
			if (exerciseSong.isExerciseEventEvaluated(eventId)) {
				bool overall = exerciseSong.isExerciseEventCorrect(eventId);
				// An event counts as having no wrong notes when at most one string was played in
				// it.
				bool haveNoWrongNotes = exerciseSong.getNumberOfPlayedStringsInEvent(eventId) <= 1;
				var timingForEvent = GetTimingForEventId(exerciseSong, eventId);
				const bool EVENT_CORRECTLY_SKIPPED = false;
				scoreCalculator.AccumulateScoringEvent(overall, timingForEvent, haveNoWrongNotes, EVENT_CORRECTLY_SKIPPED);
				if (ShoulBeSavingRecords()) {
					var record = CreateCurrentSongPartRecord(eventId);
					if (record != null) {
						SaveNewRecord(record);
						finishedPartDuringThisCall = true;
						scoreCalculator.ResetPartScores();
					}
				}

				lastEvaluatedEventId = eventId;

				if (OnEventEvaluated != null) {
					OnEventEvaluated(eventId);
				}
			}
		}

		if (!MainGameplayController.Instance.InPracticeMode && scoreCalculator.Lives == 0) {
			SongStoppedDueToUserFailing = true;
			// The partial record uses whatever the calculator has accumulated since the last part
			// reset. finishedPart is still true if the failing event was the part's last one.
			var record = CreateCurrentSongPartRecord(lastEvaluatedEventId, requireFullyPlayedPart: false);
			if (record != null && !finishedPartDuringThisCall) {
				SaveNewRecord(record);
			}
			MainGameplayController.Instance.OpenSongEndScreen();
		}
	}
	#endregion

	public SongPartRecord GetSongPartRecordForLastEvaluatedEvent() {
		return CreateCurrentSongPartRecord(lastEvaluatedEventId, requireFullyPlayedPart: false);
	}

	// Searches in a bruteforce manner for which part contains eventId
	private int GetPartIndexForEvent(int eventId) {
		int[] loadedPartIds = MainGameplayController.Instance.LoadedPartIds;
		var timeSections = MainGameplayController.Instance.LoadedSongData.TimeSections;
		for (int i = 0; i < loadedPartIds.Length; i++) {
			int timeSectionIndex = loadedPartIds[i];
			GuitarProTimeSection timeSection = timeSections[timeSectionIndex];
			if (timeSection.FirstExerciseEventIndex <= eventId && eventId <= timeSection.LastExerciseEventIndex)
				return timeSectionIndex;
		}

		return -1;
	}

	private bool ShoulBeSavingRecords() {
		var controller = MainGameplayController.Instance;
		// NoFeedbackToUser should not occur, but making sure.
		return !(controller.InPracticeMode || controller.InSkillTest || controller.NoFeedbackToUser);
	}

	/// <summary>
	/// Returns null when the event lies outside every loaded part. With requireFullyPlayedPart, it
	/// also returns null unless the event is that part's last event. The record takes the
	/// calculator's current part score and timing counts, so it must be built before
	/// ResetPartScores.
	/// </summary>
	private SongPartRecord CreateCurrentSongPartRecord(int lastEvaluatedEventIndex, bool requireFullyPlayedPart = true) {
		int timeSectionIndex = GetPartIndexForEvent(lastEvaluatedEventIndex);
		if (timeSectionIndex < 0)
			return null;

		var timeSections = MainGameplayController.Instance.LoadedSongData.TimeSections;
		GuitarProTimeSection timeSection = timeSections[timeSectionIndex];

		bool finishedPart = timeSection.LastExerciseEventIndex == lastEvaluatedEventIndex;

		if (requireFullyPlayedPart && !finishedPart)
			return null;

		int timeSectionEventCount = timeSection.GetExerciseEventsCount();
		string songId = MainGameplayController.Instance.LoadedSongData.SongId;
		var record = new SongPartRecord(songId, timeSectionIndex, scoreCalculator.GetPartScore(), timeSectionEventCount, System.DateTime.UtcNow, finishedPart, scoreCalculator.GetTimingEventCountsAsArray());

		return record;
	}

	private void SaveNewRecord(SongPartRecord record) {
		if (!ShoulBeSavingRecords())
			return;

		if (record == null) {
			Debug.LogError("Trying to add null song part record");
		}

		CurrentSongRecords.Add(record);

		_newScoresToPost.Add(record);
	}

	/// <summary>
	/// Clears the failure flag, every score in the calculator and the three record lists, then
	/// notifies listeners. It is triggered for both definition changes and evaluation resets.
	/// </summary>
	private void Reset(Object sender, string info) {
		SongStoppedDueToUserFailing = false;
		scoreCalculator.ResetAll();

		CurrentSongRecords.Clear();
		CurrentSongRecordsHistory.Clear();
		CurrentSongHighScore.Clear();

		if (OnScoringHandlerReset != null) {
			OnScoringHandlerReset();
		}
	}

	/// <summary>
	/// Perfect takes precedence over slightly off, which takes precedence over clearly off. A
	/// positive margin means late, and zero or negative means early; for example, slightly off with
	/// −0.03 s gives A_BIT_EARLY. NONE is returned when the engine reports the event invalid or
	/// sets none of the flags.
	/// </summary>
	private ScoreCalculator.TimingPerNote GetTimingForEventId(ExerciseSong e, int eventId) {
		bool evaluatedPerfect;
		bool evaluatedSlightlyOff;
		bool evaluatedClearlyOff;
		float timingMarginSeconds;

		bool eventValid = e.getExerciseEventOnsetTiming(eventId, out evaluatedPerfect, out evaluatedSlightlyOff, out evaluatedClearlyOff, out timingMarginSeconds);
		if (!eventValid)
			return ScoreCalculator.TimingPerNote.NONE;

		if (evaluatedPerfect) {
			return ScoreCalculator.TimingPerNote.PERFECT;
		} else if (evaluatedSlightlyOff) {
			return timingMarginSeconds > 0f ? ScoreCalculator.TimingPerNote.A_BIT_LATE : ScoreCalculator.TimingPerNote.A_BIT_EARLY;
		} else if (evaluatedClearlyOff) {
			return timingMarginSeconds > 0f ? ScoreCalculator.TimingPerNote.LATE : ScoreCalculator.TimingPerNote.EARLY;
		}

		return ScoreCalculator.TimingPerNote.NONE;
	}

	public int GetFetchedTotalHighScore() {
		int score = 0;
		foreach (int s in CurrentSongHighScore) {
			score += s;
		}
		return score;
	}

	public int GetLatestTotalScore() {
		if (CurrentSongRecords.Count == 0) {
			return 0;
		}
		int score = 0;
		for (int i = 0; i < CurrentSongRecords.Count; i++) {
			score += CurrentSongRecords[i].Score;
		}
		return score;
	}

	public int HowManyPerfectPartsInCurrentlyPlayedSong() {
		if (CurrentSongRecords.Count == 0) {
			return 0;
		}
		int perfects = 0;
		for (int i = 0; i < CurrentSongRecords.Count; i++) {
			// Four stars means the record was finished and every event in the part was played
			// correctly.
			if (CurrentSongRecords[i].StarCount == 4)
				++perfects;
		}
		return perfects;
	}

	public int SkillTestHintsShownInSession { get; set; }

	public bool ShouldShowNextSkillTest() {
		int perfects = HowManyPerfectPartsInCurrentlyPlayedSong();
		// True only when at least one part was perfect and fewer than 3 hints have been shown, as
		// counted by whoever sets SkillTestHintsShownInSession.
		return perfects > 0 && SkillTestHintsShownInSession < 3;
	}

	/// <returns>True if all the parts were finished in order, that is, the song wasn't stopped.</returns>
	public bool WasSongFinishedSuccessfully() {
		// Compares the count of records flagged finished with the number of loaded parts. A
		// partial failure record counts only if its last evaluated event closed the part.
		int[] loadedParts = MainGameplayController.Instance.LoadedPartIds;
		int numLoadedParts = loadedParts.Length;
		int numFinishedParts = 0;
		for (int i = 0; i < CurrentSongRecords.Count; ++i) {
			if (CurrentSongRecords[i].PartFinishedSuccessfully)
				++numFinishedParts;
		}

		return numFinishedParts >= numLoadedParts;
	}

	public int HowManyCorrectlyPlayedEventsOnFinishedSong() {
		int result = 0;
		for (int partIndex = 0; partIndex < CurrentSongRecords.Count; ++partIndex) {
			result += CurrentSongRecords[partIndex].TotalCorrectlyPlayedEvents;
		}
		return result;
	}

	public int HowManyEventsInTotalInSong() {
		var sections = MainGameplayController.Instance.LoadedSongData.TimeSections;
		int[] loadedParts = MainGameplayController.Instance.LoadedPartIds;
		int result = 0;
		for (int i = 0; i < loadedParts.Length; ++i) {
			// Sums the events of every loaded part, including parts never reached, so a song
			// stopped early yields a lower accuracy.
			result += sections[loadedParts[i]].GetExerciseEventsCount();
		}
		return result;
	}

	public float GetAccuracyPercentOnFinishedSong() {
		int goodEvents = HowManyCorrectlyPlayedEventsOnFinishedSong();
		int totalEvents = HowManyEventsInTotalInSong();
		// A fraction from 0 to 1, not a percentage. An empty song gives 0 instead of dividing by
		// zero.
		return (totalEvents == 0) ? 0 : goodEvents / (float)totalEvents;
	}

	public int GetStarCountOnFinishedSong() {
		int goodEvents = HowManyCorrectlyPlayedEventsOnFinishedSong();
		int totalEvents = HowManyEventsInTotalInSong();
		// Song thresholds differ from per-part ones: below 0.5 gives 0 stars. For example, 30 of
		// 40 events (0.75) gives 2 stars, and 40 of 40 gives 4.
		if (totalEvents != 0 && goodEvents == totalEvents)
			return 4;

		float accuracyPercent = GetAccuracyPercentOnFinishedSong();
		if (accuracyPercent < 0.5f)
			return 0;
		if (accuracyPercent < 0.67f)
			return 1;
		else if (accuracyPercent < 0.8f)
			return 2;
		else
			return 3;
	}

	public float[] GetTimingAccuraciesOnFinishedSong() {
		float[] result = new float[5];
		for (int partIndex = 0; partIndex < CurrentSongRecords.Count; ++partIndex) {
			var record = CurrentSongRecords[partIndex];
			// Index order follows SongPartRecord.ToString: early, a bit early, perfect, a bit
			// late, late.
			for (int timingIndex = 0; timingIndex < 5; ++timingIndex) {
				result[timingIndex] += record.CorrectlyPlayedEventsByTiming[timingIndex];
			}
		}

		float sum = 0.0f;
		for (int i = 0; i < result.Length; ++i) {
			sum += result[i];
		}
		// Normalises the counts to fractions summing to 1; for example, counts {1,2,5,2,0} become
		// {0.1,0.2,0.5,0.2,0}. With no correct events the array stays all zeros.
		if (sum > 0) {
			float oneOverSum = 1.0f / sum;
			for (int i = 0; i < result.Length; ++i) {
				result[i] *= oneOverSum;
			}
		}

		return result;
	}

	// -1 == all parts finished, song was not stopped due to user failing
	public int GetPartIndexWhereThePlayerFailedOnFinishedSong() {
		int[] loadedParts = MainGameplayController.Instance.LoadedPartIds;
		int numLoadedParts = loadedParts.Length;
		int numFinishedParts = 0;
		for (int i = 0; i < CurrentSongRecords.Count; ++i) {
			if (CurrentSongRecords[i].PartFinishedSuccessfully)
				++numFinishedParts;
		}

		// Otherwise it returns the number of finished records, which is used as a position in
		// loaded-part order, not as a time-section index.
		if (numFinishedParts == numLoadedParts)
			return -1;
		return numFinishedParts;
	}
}
