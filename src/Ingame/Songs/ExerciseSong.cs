/*
 * Drives a guitar exercise in a Unity scene. It turns an editor song's track into chord events
 * inside a WelEvaluator, keeps playback inside the range covered by the song parts, and feeds
 * microphone audio and the game's own playback audio to that evaluator so each event gets a score.
 * Loading goes through loadExerciseDefinition or addEditorSong, which collect parts and merge
 * tracks, and then applyExerciseDefinition, which fills the evaluator and sets the playback range;
 * clearExercise undoes all of this. Each frame, Update follows the song position: it reports part
 * changes, dispatches meta events, tracks which events are sounding and broadcasts which events
 * changed evaluation state. Separately, the microphone feeder calls
 * updateAnalysisWithAudioEvidence with each input block. Start must run before clearExercise or
 * any analysis, because it allocates the slot array, builds the evaluator and registers the audio
 * sink.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using LanleTor;
using Drasaren.WelEvaluator;
using Drasaren.AudioUtils;
using Drasaren.Microphone;

using Action = Drasaren.WelEvaluator.ActionType;

/// <summary>
/// Unity adds an ExerciseAudioTrack alongside this component, so the GetComponent calls in Awake
/// and Start always find one.
/// </summary>
[RequireComponent(typeof(ExerciseAudioTrack))]
public class ExerciseSong : MonoBehaviour
{
	public bool exerciseStepModeEnabled = false; // hopefully temporary extra functionality for a limited period

	public bool stepWasSuccessful = false; // hopefully temporary extra functionality for a limited period
	/// <summary>
	/// Evaluator event indices that are analyzed alone in wait-for-note mode; while this is null
	/// and step mode is off, every event is analyzed as the song plays.
	/// </summary>
	private int[]			eventIdsForAnalysis;
	public Drasaren.WelEvaluator.WelEvaluator	mainEvaluator;
	/// <summary>
	/// Built together with the evaluator in Awake_LocalDetectionVars and bound to it, so it is
	/// replaced whenever the evaluator is.
	/// </summary>
	private Drasaren.WelEvaluator.Tuner			tuner = null;
	/// <summary>
	/// While true, each microphone block goes only to the tuner and no exercise scoring happens.
	/// </summary>
	private bool				tuningInsteadOfAnalyzing = false;
	private ExerciseAudioTrack	songTrack_;
	private GameAudioRecorder	audioRecorder_;
	private TempoTrack			tempoTrack_;
	MicSignalFeeder				defaultMicSignalFeeder_ = null;

	/// <summary>
	/// Number of recorder samples already handed to the evaluator; the difference from the
	/// recorder's running count is what the next microphone block reads.
	/// </summary>
	private int					lastBufferInfoTimeStampSamples_;
	/// <summary>
	/// Allocated in Awake with 16384 samples; any backlog larger than this is skipped rather than
	/// read.
	/// </summary>
	private float[]				playbackDataBuffer_ = null;
	private float 				songPlaybackStartTime_;
	public float				defaultMicSpottingDistanceTime_ = 57f; // with the next, the offset and scale of ExerciseDifficulty's weights
	public float				defaultMicSpottingDistanceTimeExtra_ = 1f;
	/// <summary>
	/// Index of the next meta event to dispatch; Update checks only this one event, so meta events
	/// must be stored in time order.
	/// </summary>
	private int					nextMetaEventId_;
	/// <summary>
	/// Holds the evaluator's playbackToMicDelaySec value, copied after each analyzed block.
	/// </summary>
	public float				lastPlaybackToMicDelayCountFrames_ = 0f;
	/// <summary>
	/// This and the next field are running averages (0.9 old, 0.1 new) of the seconds spent per
	/// microphone block on reference audio and on microphone analysis.
	/// </summary>
	public float 				timeOutsideExerciseProcessing_ = 0f;
	public float 				timeInsideExerciseProcessing_ = 0f;
	private ExerciseDifficulty 	exerciseDifficulty_ = null;
	/// <summary>
	/// One slot per string (six, allocated in Start) holding the index of an event that is sounding
	/// now; -1 marks a free slot.
	/// </summary>
	private int[]				trackEventIndicesBeingPlayed_;
	private bool				exerciseBeingExported_;
	private EditorSong 			songAsGivenFromEditor_;

	private float				previousUpdateTimeStamp_ = 0f;
	/// <summary>
	/// Each event's evaluated flag as seen on the previous frame; comparing against it shows which
	/// events flipped.
	/// </summary>
	private bool[]				trackEventEvaluationPreviousFrame_;
	/// <summary>
	/// Reused each frame to avoid allocations; after a change it holds exactly the indices that
	/// flipped.
	/// </summary>
	private List<int>			trackEventIndicesEvaluated_;
	/// <summary>
	/// True only when Awake had to add the recorder itself, so OnDestroy removes just what this
	/// component created.
	/// </summary>
	private bool				destroyRecorderOnExit_ = false;

	private DSPSettingsHandler 	dspSettingsHandler_ = null;

	public bool					applySongFixes_ = true;
	private float				defaultMicMarginOfErrorSeconds_ = 0.15f;
	private float				correctScoreThreshold_ = 70f;
	private float				partiallyCorrectScoreThreshold_ = 30f;
	/// <summary>
	/// Sampling rate the current evaluator was built for; Update rebuilds the evaluator when the
	/// feeder reports a different rate.
	/// </summary>
	private int					lastMicSamplingRate_ = -2;
	/// <summary>
	/// Stays -1 until tuning is first switched on.
	/// </summary>
	private float				lastTuneStartedTime_ = -1f;
	/// <summary>
	/// Parallel lists indexed by part id; loading adds one start and one end per part, and
	/// clearExercise empties both.
	/// </summary>
	private List<float>			songPartStartTimes_ = new List<float>();
	private List<float>			songPartEndTimes_ = new List<float>();
	private float				songPlaybackEndTime_ = 1f;
	/// <summary>
	/// -1 while playback is outside every part; -2 after clearExercise, a value
	/// findCurrentExercisePart never returns, so the next Update always reports a part change.
	/// </summary>
	private int 				songPartForBackingAudio_ = -1;
	private List<MetaEvent>		metaEvents_ = new List<MetaEvent>();
	private List<TextEvent>		textEvents_ = new List<TextEvent>();
	private List<ArpeggioEvent>	arpeggioEvents_ = new List<ArpeggioEvent>();
	/// <summary>
	/// Filled by updateExerciseDataForGivenTimeFromSongStart: the first event not yet started, and
	/// the latest events that have started or ended; each is -1 when no such event exists.
	/// </summary>
	private int					nextTrackEventIndex_ = -1;
	private int					lastEndedTrackEventIndex_ = -1;
	private int					lastStartedTrackEventIndex_ = -1;
	/// <summary>
	/// Position n holds the editor-track position of evaluator event n, so this list is indexed the
	/// same way as chordInfos.
	/// </summary>
	private List<int>			exerciseEventTrackIndices_ = new List<int>();
	/// <summary>
	/// Indexed by the string ids used across this class, with 0 the thinnest string and 5 the
	/// thickest.
	/// </summary>
	private string[]			stringNames_ = new string[] { "E (hi)", "B", "G", "D", "A", "E (low)" };
	private string[]			stringThicknessNames_ = new string[] { "thinnest", "2nd-thinnest", "3rd-thinnest", "3rd-thickest", "2nd-thickest", "thickest" };
	/// <summary>
	/// Event the player must get right before step mode lets the song move on; -1 while step mode
	/// is off.
	/// </summary>
	private int					stepModeEventIndex_ = -1;
	/// <summary>
	/// A one-element array reused for every step-mode analysis call, so no allocation happens in
	/// the audio callback.
	/// </summary>
	private int[]				stepModeEventIdsForAnalysis_ = new int[1];

	public Drasaren.WelEvaluator.Tuner getTuner()
	{
		return tuner;
	}

	/// <summary>
	/// Switching tuning on stamps the real time, which getLastTuneStartedTime reports; switching it
	/// off keeps the old stamp.
	/// </summary>
	public void setTuningInsteadOfAnalyzing(bool tune)
	{
		tuningInsteadOfAnalyzing = tune;
		if(tuningInsteadOfAnalyzing) {
			lastTuneStartedTime_ = Time.realtimeSinceStartup;
		}
	}

	public float getLastTuneStartedTime()
	{
		return lastTuneStartedTime_;
	}

	public bool isTuningInsteadOfAnalyzing()
	{
		return tuningInsteadOfAnalyzing;
	}

	public void setEventIdsForAnalysis(int[] eventIds)
	{
		eventIdsForAnalysis = eventIds;
	}

	public int[] getEventIdsForAnalysis()
	{
		return eventIdsForAnalysis;
	}

	/// <summary>
	/// Enabling starts stepping from the next upcoming event as found by the last update (this can
	/// be -1); disabling resets the step index and clears the success flag.
	/// </summary>
	public void setExerciseStepModeEnabled(bool exerciseStepModeEnabled)
	{
		this.exerciseStepModeEnabled = exerciseStepModeEnabled;
		if(this.exerciseStepModeEnabled) {
			stepModeEventIndex_ = getNextExerciseEventIndex();
		}
		else {
			stepModeEventIndex_ = -1;
			stepWasSuccessful = false;
		}
	}

	public bool isExerciseStepModeEnabled()
	{
		return exerciseStepModeEnabled;
	}

	public List<ArpeggioEvent> getArpeggioEvents()
	{
		return arpeggioEvents_;
	}

	public List<TextEvent> getTextEvents()
	{
		return textEvents_;
	}

	/// <summary>
	/// Builds a new list on each call, keeping the stored order.
	/// </summary>
	public List<TextEvent> getLyricsEvents()
	{
		List<TextEvent> lyrics = new List<TextEvent>();
		foreach(TextEvent textEvent in textEvents_) {
			if(textEvent.type == TextEventType.lyrics) {
				lyrics.Add(textEvent);
			}
		}
		return lyrics;
	}

	/// <summary>
	/// The exported flag keeps isExerciseReady false until applyExerciseDefinition resets it.
	/// </summary>
	public void prepareForExerciseDefinitionChange()
	{
		exerciseBeingExported_ = true;
		clearExercise();
	}

	/// <summary>
	/// Takes an evaluator event index and returns where that event sits in the editor track.
	/// </summary>
	public int getTrackIndexOfExerciseEvent(int trackEventId)
	{
		return exerciseEventTrackIndices_[trackEventId];
	}

	public EditorSong getSongAsGivenFromEditor()
	{
		return songAsGivenFromEditor_;
	}

	/// <summary>
	/// Copies the merged editor song into the evaluator and the local event lists, sets the beat
	/// grid and tuning, recomputes the playback range and tells listeners. Nothing is added to the
	/// evaluator here without a song, but the range update and the message still run.
	/// </summary>
	public void applyExerciseDefinition()
	{
		if(songAsGivenFromEditor_ != null) {
			textEvents_.Clear();
			arpeggioEvents_.Clear();
			exerciseEventTrackIndices_.Clear();
			int trackIndex = 0;
			foreach(TrackEvent trackEvent in songAsGivenFromEditor_.Track()) {
				// These are exact type comparisons, so each subclass reaches only its own branch;
				// an ArpeggioEvent, which is cast to ChordEvent below, is never added to the
				// evaluator as a chord.
				if(trackEvent.GetType() == typeof(ChordEvent)) {
					ChordEvent chordEvent = trackEvent as ChordEvent;
					mainEvaluator.addChord(chordEvent.ftime, chordEvent.fduration, chordEvent.frets, chordEvent.actions, 
					                       chordEvent.fingers, chordEvent.shortName, chordEvent.longName, null, false);
					// One entry is recorded per addChord call, in the same order as the calls.
					exerciseEventTrackIndices_.Add(trackIndex);
				}
				else if(trackEvent.GetType() == typeof(MetaEvent)) {
					metaEvents_.Add(new MetaEvent((MetaEvent)trackEvent));
				}
				else if(trackEvent.GetType() == typeof(TextEvent)) {
					textEvents_.Add(new TextEvent((TextEvent)trackEvent));
				}
				else if(trackEvent.GetType() == typeof(ArpeggioEvent)) {
					arpeggioEvents_.Add(new ArpeggioEvent((ChordEvent)trackEvent));
				}
				// Incremented for every event type, including skipped ones, so stored positions
				// point into the full track.
				++trackIndex;
			}

			string instrumentType = ExerciseAPI.getSong().getInstrumentType();
			mainEvaluator.setInstrumentType(instrumentType);

			float[] beatTimes;
			int[] barStartIndices;
			songAsGivenFromEditor_.getBeatTimes(out beatTimes, out barStartIndices);
			tempoTrack_.SetBeatPositions(beatTimes);
			tempoTrack_.SetBarStartIndices(barStartIndices);

			// The last part's end is pushed out by half a second before the playback range is
			// computed from it; every call adds another half second.
			if(songPartEndTimes_.Count > 0) {
				songPartEndTimes_[songPartEndTimes_.Count - 1] += 0.5f;
			}

			mainEvaluator.setOpenStringMidiNotes(songAsGivenFromEditor_.openStringMidiNotes);
		}

		updateSongPlaybackRange();
		MessageHandler.Send(MessageHandler.MessageType.ExerciseDefinitionChanged, this, null);
		exerciseBeingExported_ = false;
		// The estimate is computed from the evaluator's events just added.
		Debug.Log("Current exercise difficulty estimate " + getExerciseDifficultyEstimate());
	}

	/// <summary>
	/// Start is the first part's start minus 4 s, snapped to 0 when below 15 s. For example, a
	/// first part at 12 s gives 8 s and so 0, and one at 30 s gives 26 s. End is the last part's
	/// end plus 1 s, capped at one second before the clip's end. Without parts, the previous values
	/// stay as they were.
	/// </summary>
	public void updateSongPlaybackRange()
	{
		float leadInSeconds = 4f;
		float leadOutSeconds = 1f;
		if(songPartStartTimes_.Count > 0) {
			songPlaybackStartTime_ = songPartStartTimes_[0] - leadInSeconds;
		}
		if(songPlaybackStartTime_ < 15f) {
			songPlaybackStartTime_ = 0f;
		}
		if(songPartEndTimes_.Count > 0) {
			songPlaybackEndTime_ = songPartEndTimes_[songPartEndTimes_.Count - 1] + leadOutSeconds;
		}

		ExerciseAudioTrack exerciseAudioTrack = ExerciseAPI.getExerciseAudioTrack();
		// The cap applies only once a clip is assigned, because the clip length is meaningless
		// before that.
		if(exerciseAudioTrack.IsAudioClipAssigned() && songPlaybackEndTime_ > songTrack_.GetSongLengthInSeconds() - 1f) {
			songPlaybackEndTime_ = songTrack_.GetSongLengthInSeconds() - 1f;
		}

		if(Debug.isDebugBuild && exerciseAudioTrack.IsAudioClipAssigned()) {
			for(int sectionI = 0; sectionI < songPartEndTimes_.Count; ++sectionI) {
				if(songPartEndTimes_[sectionI] > songTrack_.GetSongLengthInSeconds()) {
					Debug.LogWarning("For song section id " + sectionI + " end time " + songPartEndTimes_[sectionI] + 
					                 " is longer than the song audio length " + songTrack_.GetSongLengthInSeconds() + 
					                 ". Fix either exercise or the audio");
				}
			}
		}

		// The audio track's own start and end positions are set to the first part only, not to the
		// whole playback range.
		if(getNumberOfSongParts() > 0) {
			songTrack_.SetStartPositionSec(getSongPartStartTime(0));
			songTrack_.SetEndPositionSec(getSongPartEndTime(0));
		}

		if(Debug.isDebugBuild) {
			Debug.Log("Song playback range " + songPlaybackStartTime_ + "-" + songPlaybackEndTime_);
		}
	}

	/// <summary>
	/// Walks the slot array allocated in Start, so this must not be called before Start has run.
	/// </summary>
	public void clearExercise()
	{
		setEventIdsForAnalysis(null);
		for(int i = 0; i < trackEventIndicesBeingPlayed_.Length; ++i) {
			trackEventIndicesBeingPlayed_[i] = -1;
		}
		nextTrackEventIndex_ = -1;
		lastStartedTrackEventIndex_ = -1;
		// -2 cannot equal any value returned by findCurrentExercisePart, so the next Update sends
		// ExercisePartChanged.
		lastSongPartForBackingAudio_ = -2;
		songPartForBackingAudio_ = -2;
		songPartStartTimes_.Clear();
		songPartEndTimes_.Clear();
		metaEvents_.Clear();
		textEvents_.Clear();
		arpeggioEvents_.Clear();
		exerciseEventTrackIndices_.Clear();
		nextMetaEventId_ = 0;
		songAsGivenFromEditor_ = null;
		mainEvaluator.clear();
		MessageHandler.Send(MessageHandler.MessageType.ExerciseDefinitionChanged, this, null);
	}

	/// <summary>
	/// Returns false when versionMajor is missing, unparsable (TryParse leaves 0) or below 2, or
	/// when the editor song fails to load. Each successful load adds one part and merges the song
	/// at offset 0, so applyExerciseDefinition must follow.
	/// </summary>
	public bool loadExerciseDefinition(string definition)
	{
		IniHandler iniHandler = new IniHandler();
		iniHandler.loadString(definition);
		int versionMajor = 0;
		int.TryParse(iniHandler.getValue("format", "versionMajor"), out versionMajor);
		if(versionMajor >= 2) {
			if(songAsGivenFromEditor_ == null) {
				songAsGivenFromEditor_ = new EditorSong();
			}
			EditorSong editorSong = new EditorSong();
			bool loaded = editorSong.loadExisting(iniHandler);
			if(loaded) {
				songPartStartTimes_.Add(editorSong.startTime);
				songPartEndTimes_.Add(editorSong.endTime);
				songAsGivenFromEditor_.merge(editorSong, 0);
			}
			return loaded;
		}

		Debug.LogError("No more support for old WildChords style exercises.");
		return false;
	}

	public void addSongPart(float startTime, float endTime)
	{
		songPartStartTimes_.Add(startTime);
		songPartEndTimes_.Add(endTime);
	}

	public void addEditorSong(EditorSong es)
	{
		if(songAsGivenFromEditor_ == null) {
			songAsGivenFromEditor_ = new EditorSong();
		}
		songPartStartTimes_.Add(es.startTime);
		songPartEndTimes_.Add(es.endTime);
		// Copies as many notes as the destination holds, so the source array must be at least that
		// long; the last song added decides the tuning.
		Array.Copy(es.openStringMidiNotes, songAsGivenFromEditor_.openStringMidiNotes, songAsGivenFromEditor_.openStringMidiNotes.Length);
		songAsGivenFromEditor_.merge(es, 0);
	}

	public void addBackingEditorSong(EditorSong es)
	{
	}

	/// <summary>
	/// Every text event of the background tracks is copied and forced to the lyrics type.
	/// applyExerciseDefinition clears textEvents_, so lyrics added before it are lost.
	/// </summary>
	public void addLyricsFromBackgroundTracks(List<EditorSong> backgroundTracks)
	{
		foreach(EditorSong backgroundTrack in backgroundTracks) {
			foreach(TrackEvent trackEvent in backgroundTrack.Track()) {
				if(trackEvent.GetType() == typeof(TextEvent)) {
					TextEvent textEvent = new TextEvent((TextEvent)trackEvent);
					textEvent.type = TextEventType.lyrics;
					textEvents_.Add(textEvent);
				}
			}
		}
	}

	/// <summary>
	/// Returns at most the first five instruction texts, in stored order.
	/// </summary>
	public List<string> getInstructionTexts()
	{
		List<string> texts = new List<string>();
		foreach(TextEvent textEvent in textEvents_) {
			if(textEvent.type == TextEventType.instruction) {
				texts.Add(textEvent.text);
				if(texts.Count >= 5) {
					break;
				}
			}
		}
		return texts;
	}

	public Action[] getActionTypes(int trackEventIndex)
	{
		return mainEvaluator.chordInfos[trackEventIndex].actions;
	}

	/// <summary>
	/// Falls back to the first entry when all entries are Disabled; an empty array throws.
	/// </summary>
	public Action getFirstEnabledAction(Action[] types)
	{
		for(int i = 0; i < types.Length; ++i) {
			if(types[i] != Action.Disabled) {
				return types[i];
			}
		}
		return types[0];
	}

	/// <summary>
	/// Index 0 is the thinnest string, so the lowest-pitched played string is the highest index.
	/// For frets {-1,-1,2,2,0,-1}, lowest becomes 4 and highest becomes 2. With no played strings,
	/// the outputs stay 0 and Length-1.
	/// </summary>
	public void getStringRangeInChord(sbyte[] frets, out int lowestStringInChord, out int highestStringInChord)
	{
		lowestStringInChord = 0;
		highestStringInChord = frets.Length - 1;
		for(int stringI = 0; stringI < frets.Length; ++stringI) {
			if(frets[stringI] != -1 && lowestStringInChord < stringI) {
				lowestStringInChord = stringI;
			}
			if(frets[stringI] != -1 && highestStringInChord > stringI) {
				highestStringInChord = stringI;
			}
		}
	}

	public float getSongPartDuration(int sectionId)
	{
		return songPartEndTimes_[sectionId] - songPartStartTimes_[sectionId];
	}

	public int getCurrentSongPart()
	{
		return songPartForBackingAudio_;
	}

	public float getSongPartStartTime(int sectionId)
	{
		return songPartStartTimes_[sectionId];
	}

	public float getSongPartEndTime(int sectionId)
	{
		return songPartEndTimes_[sectionId];
	}

	public int getNumberOfSongParts()
	{
		return songPartStartTimes_.Count;
	}

	/// <summary>
	/// Maps a song position into the playback range. For example, with range 26–91 s, position 58.5
	/// s gives 0.5. Positions outside the range give values below 0 or above 1, and an empty range
	/// gives 0.
	/// </summary>
	public float getPlaybackRatio(float songPositionSeconds)
	{
		float playbackLength = songPlaybackEndTime_ - songPlaybackStartTime_;
		float ratio = 0f;
		if(playbackLength > 0f) {
			ratio = (songPositionSeconds - songPlaybackStartTime_) / playbackLength;
		}
		return ratio;
	}

	/// <summary>
	/// Inverse of getPlaybackRatio: ratio 0.5 with range 26–91 s gives 58.5 s.
	/// </summary>
	public float getSongPositionFromRatio(float ratioBetweenZeroAndOne)
	{
		float songPositionSeconds = ratioBetweenZeroAndOne * (songPlaybackEndTime_ - songPlaybackStartTime_) + songPlaybackStartTime_;
		return songPositionSeconds;
	}

	public sbyte[] getFingers(int trackEventIndex)
	{
		return mainEvaluator.chordInfos[trackEventIndex].fingers;
	}

	public sbyte[] getFrets(int trackEventIndex)
	{
		return mainEvaluator.chordInfos[trackEventIndex].frets;
	}

	public string getStringName(int stringId)
	{
		return stringNames_[stringId];
	}

	public string getStringThicknessName(int stringId)
	{
		return stringThicknessNames_[stringId];
	}

	/// <summary>
	/// Guesses which string a single evaluated note was actually played on, from the evaluator's
	/// pitch offset. Multi-string events, unevaluated events and a zero offset all return false
	/// with both outputs 0.
	/// </summary>
	public bool isPlayedOnWrongString(int trackEventIndex, out int correctStringId, out int playedStringId)
	{
		correctStringId = 0;
		playedStringId = 0;
		if(!isValidTrackEventIndex(trackEventIndex)) {
			return false;
		}
		if(!isExerciseEventEvaluated(trackEventIndex) || getNumberOfPlayedStringsInEvent(trackEventIndex) != 1) {
			return false;
		}

		int pitchOffset = mainEvaluator.chordInfos[trackEventIndex].detectedPitchOffset;
		if(pitchOffset == 0) {
			return false;
		}

		correctStringId = getFirstPlayedString(trackEventIndex);
		int stringOffset = 0;
		// Offsets are treated as five steps per string. A remainder of 0 rounds, 4 rounds up and
		// -4 rounds down: offset 5 gives 1 string, 9 gives 1.8 and so 2, and -4 gives -1. Any
		// other remainder gives 0 and returns false.
		int remainder = pitchOffset % 5;
		float stringsApart = pitchOffset / 5f;
		if(remainder == 0) {
			stringOffset = Mathf.RoundToInt(stringsApart);
		}
		else if(remainder == 4) {
			stringOffset = Mathf.CeilToInt(stringsApart);
		}
		else if(remainder == -4) {
			stringOffset = Mathf.FloorToInt(stringsApart);
		}

		if(stringOffset == 0) {
			return false;
		}

		// A positive offset moves toward a lower string id. For example, correct string 3 with
		// offset 5 gives played string 2; results outside 0–5 return false.
		playedStringId = correctStringId - stringOffset;
		return playedStringId >= 0 && playedStringId <= 5;
	}

	/// <summary>
	/// Returns -1 when every string is muted (-1).
	/// </summary>
	public int getFirstPlayedString(int trackEventIndex)
	{
		sbyte[] frets = getFrets(trackEventIndex);
		for(int stringI = 0; stringI < frets.Length; ++stringI) {
			if(frets[stringI] != -1) {
				return stringI;
			}
		}
		return -1;
	}

	public Drasaren.WelEvaluator.ExerciseEvent getExerciseEvent(int eventIndex)
	{
		return mainEvaluator.chordInfos[eventIndex];
	}

	public bool isValidTrackEventIndex(int index)
	{
		return index >= 0 && index < getNumberOfTrackEvents();
	}

	public bool isExerciseEventEvaluated(int eventIndex)
	{
		return mainEvaluator.chordInfos[eventIndex].evaluated;
	}

	/// <summary>
	/// Compares over the event's own string count, so the given array must be at least that long.
	/// </summary>
	public bool doesExerciseEventHaveFrets(int eventId, sbyte[] frets)
	{
		int numberOfStrings = mainEvaluator.chordInfos[eventId].frets.Length;
		for(int stringI = 0; stringI < numberOfStrings; ++stringI) {
			if(mainEvaluator.chordInfos[eventId].frets[stringI] != frets[stringI]) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The same index counts as a duplicate even when invalid; otherwise an invalid index returns
	/// false, which is what ends the duplicate-skipping loop in step mode at the last event.
	/// </summary>
	public bool isExerciseEventDuplicateOfAnother(int eventId1, int eventId2)
	{
		if(eventId1 == eventId2) {
			return true;
		}
		if(!isValidTrackEventIndex(eventId1)) {
			return false;
		}
		if(!isValidTrackEventIndex(eventId2)) {
			return false;
		}
		int numberOfStrings = mainEvaluator.chordInfos[eventId1].frets.Length;
		for(int stringI = 0; stringI < numberOfStrings; ++stringI) {
			if(mainEvaluator.chordInfos[eventId1].frets[stringI] != mainEvaluator.chordInfos[eventId2].frets[stringI]) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Counts every non-negative fret, so -1 and any other negative value mean muted.
	/// </summary>
	public int getNumberOfPlayedStrings(sbyte[] frets)
	{
		int playedStrings = 0;
		for(int stringI = 0; stringI != frets.Length; ++stringI) {
			if(frets[stringI] >= 0) {
				++playedStrings;
			}
		}
		return playedStrings;
	}

	public int getNumberOfPlayedStringsInEvent(int eventId)
	{
		return getNumberOfPlayedStrings(mainEvaluator.chordInfos[eventId].frets);
	}

	/// <summary>
	/// The thresholds of 70 (correct) and 30 (partially correct) are percentages of this value.
	/// </summary>
	public float getMaxScore()
	{
		return 100f;
	}

	public float getExerciseEventScore(int eventIndex)
	{
		return mainEvaluator.chordInfos[eventIndex].score;
	}

	/// <summary>
	/// Correct means strictly above 70. Passing false for requireEvaluatedFlag reads the score of
	/// an event that has not been evaluated yet.
	/// </summary>
	public bool isExerciseEventCorrect(int trackChordIndex, bool requireEvaluatedFlag = true)
	{
		if(!mainEvaluator.chordInfos[trackChordIndex].evaluated && requireEvaluatedFlag) {
			return false;
		}
		return mainEvaluator.chordInfos[trackChordIndex].score > correctScoreThreshold_;
	}

	public bool isExerciseEventPartiallyCorrect(int trackChordIndex)
	{
		return mainEvaluator.chordInfos[trackChordIndex].evaluated && mainEvaluator.chordInfos[trackChordIndex].score > partiallyCorrectScoreThreshold_;
	}

	/// <summary>
	/// A detected onset at or below 0.1 s is treated as no onset.
	/// </summary>
	public bool hasExerciseEventOnset(int trackChordIndex)
	{
		return mainEvaluator.chordInfos[trackChordIndex].evaluated && getExerciseEventDetectedOnsetTime(trackChordIndex) > 0.1f;
	}

	/// <summary>
	/// A negative difference means early. For example, a chord detected 0.05 s late is not perfect
	/// (not below 0.04) but is a bit early or late (below 0.08), so earlyOrLate is false. A note at
	/// the same 0.05 s misses 0.05 and is early or late.
	/// </summary>
	public bool getExerciseEventOnsetTiming(int trackChordIndex, out bool onsetPerfect, out bool aBitEarlyOrLate, out bool earlyOrLate, out float temporalDifference)
	{
		if(!hasExerciseEventOnset(trackChordIndex)) {
			onsetPerfect = false;
			aBitEarlyOrLate = false;
			earlyOrLate = false;
			temporalDifference = 0f;
			return false;
		}

		float detectedOnsetTime = getExerciseEventDetectedOnsetTime(trackChordIndex);
		float expectedOnsetTime = getExerciseEventStartTime(trackChordIndex);
		temporalDifference = detectedOnsetTime - expectedOnsetTime;
		float absoluteDifference = Mathf.Abs(temporalDifference);
		bool isChord = getNumberOfPlayedStringsInEvent(trackChordIndex) > 1;
		if(isChord) {
			onsetPerfect = absoluteDifference < PerfectChordOnsetThreshold;
			aBitEarlyOrLate = absoluteDifference < BitLateOrEarlyChordOnsetThreshold;
		}
		else {
			onsetPerfect = absoluteDifference < PerfectNoteOnsetThreshold;
			aBitEarlyOrLate = absoluteDifference < BitLateOrEarlyNoteOnsetThreshold;
		}
		// aBitEarlyOrLate is also true for perfect onsets; earlyOrLate is set only beyond the
		// wider window.
		earlyOrLate = !aBitEarlyOrLate;
		return true;
	}

	public float getExerciseEventDetectedOnsetTime(int trackEventIndex)
	{
		return mainEvaluator.chordInfos[trackEventIndex].detectedOnsetTime;
	}

	public Drasaren.WelEvaluator.WelEvaluator getMainEvaluator()
	{
		return mainEvaluator;
	}

	public float getExerciseEventStartTime(int trackEventIndex)
	{
		return mainEvaluator.chordInfos[trackEventIndex].startTime;
	}

	public float getExerciseEventEndTime(int trackEventIndex)
	{
		return mainEvaluator.chordInfos[trackEventIndex].startTime + mainEvaluator.chordInfos[trackEventIndex].duration;
	}

	public float getExerciseEventDuration(int trackEventIndex)
	{
		return mainEvaluator.chordInfos[trackEventIndex].duration;
	}

	public string getExerciseEventShortName(int trackEventIndex)
	{
		return mainEvaluator.chordInfos[trackEventIndex].shortName;
	}

	public string getExerciseEventLongName(int trackEventIndex)
	{
		return mainEvaluator.chordInfos[trackEventIndex].longName;
	}

	/// <summary>
	/// Returns 0 until Start has built the evaluator.
	/// </summary>
	public int getNumberOfTrackEvents()
	{
		if(mainEvaluator == null) {
			return 0;
		}
		return mainEvaluator.numChordInfos;
	}

	/// <summary>
	/// Half-open interval: an event at 2.0 s lasting 0.5 s is active from 2.0 up to, but not
	/// including, 2.5.
	/// </summary>
	public bool isExerciseEventActiveAt(int eventIndex, float timeStamp)
	{
		return getExerciseEventStartTime(eventIndex) <= timeStamp && timeStamp < getExerciseEventEndTime(eventIndex);
	}

	public int[] getTrackEventIndicesBeingPlayed()
	{
		return trackEventIndicesBeingPlayed_;
	}

	public int getNextExerciseEventIndex()
	{
		return nextTrackEventIndex_;
	}

	public int getLastEndedExerciseEventIndex()
	{
		return lastEndedTrackEventIndex_;
	}

	public int getLastStartedExerciseEventIndex()
	{
		return lastStartedTrackEventIndex_;
	}

	/// <summary>
	/// Walks back from the last started event to the nearest evaluated one; -1 when none is
	/// evaluated.
	/// </summary>
	public int getLastEvaluatedExerciseEventIndex()
	{
		int eventIndex = lastStartedTrackEventIndex_;
		while(eventIndex >= 0 && !isExerciseEventEvaluated(eventIndex)) {
			--eventIndex;
		}
		return eventIndex;
	}

	/// <summary>
	/// Refreshes the sounding-event slots and the next, last-started and last-ended indices for a
	/// song time. Events must be sorted by start time, because the forward scan stops at the first
	/// event that has not started yet.
	/// </summary>
	private void updateExerciseDataForGivenTimeFromSongStart(float timeStamp)
	{
		int numberOfSlots = trackEventIndicesBeingPlayed_.Length;
		for(int slot = 0; slot != numberOfSlots; ++slot) {
			int eventIndex = trackEventIndicesBeingPlayed_[slot];
			if(eventIndex != -1 && !isExerciseEventActiveAt(eventIndex, timeStamp)) {
				trackEventIndicesBeingPlayed_[slot] = -1;
			}
		}

		nextTrackEventIndex_ = -1;
		int firstEventToCheck = 0;
		// When time moved forward, the scan starts four events before the last ended event from
		// the previous call; after a backward seek it restarts at 0.
		if(previousUpdateTimeStamp_ <= timeStamp) {
			firstEventToCheck = lastEndedTrackEventIndex_ - 4;
			if(firstEventToCheck < 0) {
				firstEventToCheck = 0;
			}
		}
		previousUpdateTimeStamp_ = timeStamp;

		int numberOfEvents = getNumberOfTrackEvents();
		for(int eventIndex = firstEventToCheck; eventIndex < numberOfEvents; ++eventIndex) {
			if(isExerciseEventActiveAt(eventIndex, timeStamp)) {
				bool alreadyListed = false;
				for(int slot = 0; slot != numberOfSlots; ++slot) {
					if(trackEventIndicesBeingPlayed_[slot] == eventIndex) {
						alreadyListed = true;
						break;
					}
				}
				// When all six slots are taken, an extra active event is not listed.
				if(!alreadyListed) {
					for(int slot = 0; slot != numberOfSlots; ++slot) {
						if(trackEventIndicesBeingPlayed_[slot] == -1) {
							trackEventIndicesBeingPlayed_[slot] = eventIndex;
							break;
						}
					}
				}
			}

			// The first event starting after the time stamp ends the scan; when none is found,
			// next stays -1.
			if(nextTrackEventIndex_ == -1 && timeStamp < getExerciseEventStartTime(eventIndex)) {
				nextTrackEventIndex_ = eventIndex;
				break;
			}
		}

		lastStartedTrackEventIndex_ = -1;
		lastEndedTrackEventIndex_ = -1;
		// The backward search starts at the next event, or at the last event once the song is past
		// every start.
		int searchStart = nextTrackEventIndex_;
		if(searchStart == -1) {
			searchStart = numberOfEvents - 1;
		}
		for(int eventIndex = searchStart; eventIndex >= 0; --eventIndex) {
			if(lastStartedTrackEventIndex_ == -1 && timeStamp > getExerciseEventStartTime(eventIndex)) {
				lastStartedTrackEventIndex_ = eventIndex;
			}
			if(lastEndedTrackEventIndex_ == -1 && timeStamp > getExerciseEventEndTime(eventIndex)) {
				lastEndedTrackEventIndex_ = eventIndex;
			}
			if(lastStartedTrackEventIndex_ != -1 && lastEndedTrackEventIndex_ != -1) {
				break;
			}
		}
	}

	public List<int> getTrackEventIndicesEvaluated()
	{
		return trackEventIndicesEvaluated_;
	}

	public int getStepModeEventIndex()
	{
		return stepModeEventIndex_;
	}

	/// <summary>
	/// Compares each event's evaluated flag with last frame's and, when any flipped in either
	/// direction (resets included), leaves their indices in trackEventIndicesEvaluated_ and
	/// broadcasts ExerciseEventEvaluationsChanged.
	/// </summary>
	private void handleExerciseEventEvaluationChanges()
	{
		int numberOfEvents = getNumberOfTrackEvents();
		if(numberOfEvents == 0) {
			return;
		}

		if(trackEventIndicesEvaluated_ == null) {
			trackEventIndicesEvaluated_ = new List<int>();
		}

		// A change in event count, such as after a reload, starts over with every event seen as
		// unevaluated, so events already evaluated are reported once.
		if(trackEventEvaluationPreviousFrame_ == null || trackEventEvaluationPreviousFrame_.Length != numberOfEvents) {
			trackEventIndicesEvaluated_.Clear();
			trackEventIndicesEvaluated_.Capacity = numberOfEvents;
			trackEventEvaluationPreviousFrame_ = new bool[numberOfEvents];
			for(int eventIndex = 0; eventIndex != numberOfEvents; ++eventIndex) {
				trackEventEvaluationPreviousFrame_[eventIndex] = false;
			}
		}

		bool evaluationsChanged = false;
		int numberOfChanged = 0;
		for(int eventIndex = 0; eventIndex != numberOfEvents; ++eventIndex) {
			bool evaluated = isExerciseEventEvaluated(eventIndex);
			if(evaluated != trackEventEvaluationPreviousFrame_[eventIndex]) {
				evaluationsChanged = true;
				// Entries are overwritten in place before the list grows, so a list kept from
				// earlier frames is reused without reallocation.
				if(numberOfChanged < trackEventIndicesEvaluated_.Count) {
					trackEventIndicesEvaluated_[numberOfChanged] = eventIndex;
				}
				else {
					trackEventIndicesEvaluated_.Add(eventIndex);
				}
				++numberOfChanged;
			}
			trackEventEvaluationPreviousFrame_[eventIndex] = evaluated;
		}

		if(evaluationsChanged) {
			// Entries left from a longer earlier change set are cut off so only this frame's
			// indices remain.
			if(trackEventIndicesEvaluated_.Count > numberOfChanged) {
				trackEventIndicesEvaluated_.RemoveRange(numberOfChanged, trackEventIndicesEvaluated_.Count - numberOfChanged);
			}
			MessageHandler.Send(MessageHandler.MessageType.ExerciseEventEvaluationsChanged, this, null);
		}
	}

	// Use this for initialization
	void Awake()
	{
		// Only scene lookups and buffers are set up here; the evaluator is built later, in Start.
		songTrack_ = GetComponent<ExerciseAudioTrack>();
		tempoTrack_ = new TempoTrack();
		defaultMicSignalFeeder_ = (MicSignalFeeder)FindObjectOfType(typeof(MicSignalFeeder));

		// find audio listener for main audio output
		AudioListener audioListener = (AudioListener)FindObjectOfType(typeof(AudioListener));
		if(audioListener == null) {
			Debug.LogWarning("Scene was missing AudioListener, adding one to self. This is for debugging only.");
			audioListener = gameObject.AddComponent<AudioListener>(); // for non wel example test scene
		}

		// determine what audio signal is the main output via audio listener's ability to hijack audio signal (otherwise filter won't work)
		if(audioListener.gameObject.GetComponent<GameAudioRecorder>() == null) {
			// A recorder added here belongs to this component and is destroyed in OnDestroy; a
			// recorder found already in place is left alone.
			audioRecorder_ = audioListener.gameObject.AddComponent<GameAudioRecorder>();
			destroyRecorderOnExit_ = true;
		}
		else {
			destroyRecorderOnExit_ = false;
		}

		audioRecorder_ = audioListener.gameObject.GetComponent<GameAudioRecorder>();
		if(audioRecorder_ == null) {
			Debug.LogError("Please add GameAudioRecorder component to AudioListener object to enable cross-talk cancellation!");
		}

		lastBufferInfoTimeStampSamples_ = 0;
		playbackDataBuffer_ = new float[16384];

		// Default windows for the absolute onset difference: 0.04 / 0.08 for chords and 0.025 /
		// 0.05 for single notes.
		SetExerciseEventTimeOnsetThresholds(0.04f, 0.08f, 0.025f, 0.05f);
	}

	/// <summary>
	/// In each pair, the perfect window must be smaller than the bit-early-or-late window;
	/// otherwise an error is logged but the values are still kept.
	/// </summary>
	public void SetExerciseEventTimeOnsetThresholds(float 	perfectChordOnsetThreshold,
													float 	bitLateOrEarlyChordOnsetThreshold,
													float	perfectNoteOnsetThreshold, 
													float	bitLateOrEarlyNoteOnsetThreshold) 
	{
		this.PerfectChordOnsetThreshold = perfectChordOnsetThreshold;
		this.BitLateOrEarlyChordOnsetThreshold = bitLateOrEarlyChordOnsetThreshold;
		if(PerfectChordOnsetThreshold >= BitLateOrEarlyChordOnsetThreshold) {
			Debug.LogError("PerfectChordOnsetThreshold >= BitLateOrEarlyChordOnsetThreshold: " + PerfectChordOnsetThreshold + " >= " + BitLateOrEarlyChordOnsetThreshold);
		}
		this.PerfectNoteOnsetThreshold = perfectNoteOnsetThreshold;
		this.BitLateOrEarlyNoteOnsetThreshold = bitLateOrEarlyNoteOnsetThreshold;
		if(PerfectNoteOnsetThreshold >= BitLateOrEarlyNoteOnsetThreshold) {
			Debug.LogError("PerfectNoteOnsetThreshold >= BitLateOrEarlyNoteOnsetThreshold: " + PerfectNoteOnsetThreshold + " >= " + BitLateOrEarlyNoteOnsetThreshold);
		}
	}

	public float PerfectChordOnsetThreshold {get; private set; }
	public float PerfectNoteOnsetThreshold {get; private set; }

	public float BitLateOrEarlyChordOnsetThreshold {get; private set; }
	public float BitLateOrEarlyNoteOnsetThreshold {get; private set; }

	void OnDestroy()
	{
		// Removes only a recorder this component added, and drops the message registration made in
		// Start.
		if(destroyRecorderOnExit_) {
			Destroy(audioRecorder_);
		}
		MessageHandler.Unregister(MessageHandler.MessageType.ExerciseAudioTrackChanged, delOnExerciseAudioTrackChanged);
	}

	// Use this for initialization
	void Start()
	{
		// Allocates the six slots before the evaluator is built; from the sink registration
		// onward, microphone blocks reach updateAnalysisWithAudioEvidence.
		songTrack_ = GetComponent<ExerciseAudioTrack>();
		trackEventIndicesBeingPlayed_ = new int[6]; // six strings
		for (int i = 0; i < 6; ++i)
		{
			trackEventIndicesBeingPlayed_[i] = -1;
		}

		Awake_LocalDetectionVars(); 

		defaultMicSignalFeeder_.AddAudioSignalSink(updateAnalysisWithAudioEvidence);

		MessageHandler.Register(MessageHandler.MessageType.ExerciseAudioTrackChanged, delOnExerciseAudioTrackChanged);
	}

	/// <summary>
	/// Replaces the evaluator and tuner with new instances for the feeder's current rate. When
	/// Update calls this after a rate change, events held by the old evaluator are not carried
	/// over.
	/// </summary>
	void Awake_LocalDetectionVars()
	{
		// analyzer for real-time user feedback
		mainEvaluator = new Drasaren.WelEvaluator.WelEvaluator(defaultMicSignalFeeder_.GetSamplingRateHz(), 
			                                                 defaultMicMarginOfErrorSeconds_, 
			                                                 defaultMicSpottingDistanceTime_, 
			                                                 defaultMicSpottingDistanceTimeExtra_, false);

		tuner = new Drasaren.WelEvaluator.Tuner();
		tuner.welEvaluator = mainEvaluator;

		lastMicSamplingRate_ = defaultMicSignalFeeder_.GetSamplingRateHz();		
	}

	/// <summary>
	/// Returns null when the evaluator is missing or the index is out of range.
	/// </summary>
	public float[] getExerciseEventAnalysisHistory(int trackEventId)
	{
		if(mainEvaluator == null || trackEventId >= getNumberOfTrackEvents() || trackEventId < 0) {
			return null;
		}

		return mainEvaluator.chordInfos[trackEventId].pfGetData_; // this is public for color analysis display purposes
	}

	/// <summary>
	/// A changed audio track can change the clip length, which caps the playback range.
	/// </summary>
	private void delOnExerciseAudioTrackChanged(System.Object sender, string info)
	{
		updateSongPlaybackRange();
	}

	public TempoTrack getTempoTrack()
	{
		return tempoTrack_;
	}

	public ExerciseAudioTrack getSongAudioTrack()
	{
		return songTrack_;
	}

	/// <summary>
	/// Returns the first part whose half-open range contains the position, or -1 when none does.
	/// </summary>
	int findCurrentExercisePart(float playbackPosition)
	{
		int sectionId = -1;
		for (int sectionI = 0; sectionI < getNumberOfSongParts(); ++sectionI)
		{
			if (getSongPartStartTime(sectionI) <= playbackPosition && playbackPosition < getSongPartEndTime(sectionI))
			{
				sectionId = sectionI;
				break;
			}
		}

		return sectionId;
	}

    int lastSongPartForBackingAudio_ = -2;

    public int getLastSongPartForBackingAudio()
    {
        return lastSongPartForBackingAudio_;
    }

	/// <summary>
	/// Runs each frame in this order: rebuild on a rate change, report part changes, update the
	/// beat, keep playback in range, dispatch one meta event, refresh active events, report
	/// evaluation changes and update the playback delay.
	/// </summary>
	void Update()
	{
		// make sure if users disables the audio within a track the evaluator is also updated accordingly
		if(lastMicSamplingRate_ != defaultMicSignalFeeder_.GetSamplingRateHz()) {
			// The rest of the frame is skipped; the next frame runs normally with the new
			// evaluator.
			Awake_LocalDetectionVars();
			return;
		}

		float exerciseStartTime = 0.0f;
		float exerciseEndTime   = 1.0f;
		
		// see if exercise part changed
		float songPositionSeconds = songTrack_.CurrentSongPositionSec();
		getSongTimeRange(out exerciseStartTime, out exerciseEndTime);
		int currentSongPart = findCurrentExercisePart(songPositionSeconds);
		if (currentSongPart != songPartForBackingAudio_) {
		    // The previous part is kept so listeners of ExercisePartChanged can read where
		    // playback came from.
		    lastSongPartForBackingAudio_ = songPartForBackingAudio_;
			songPartForBackingAudio_ = currentSongPart;
			MessageHandler.Send(MessageHandler.MessageType.ExercisePartChanged, null, null);
		}

		// update nearest beat
		tempoTrack_.UpdateBeatIndex(songPositionSeconds);

		if(applySongFixes_) { // undesirable to have them in this case, but no choice now
			// A position outside the range jumps to 0.01 s past its start; the stop below applies
			// only while the song is playing.
			if (songPositionSeconds < exerciseStartTime || songPositionSeconds > exerciseEndTime)	{
				songTrack_.SetSongPositionSec(exerciseStartTime + 0.01f);
			}
			
			if (songTrack_.GetPlaybackStatus() == ExerciseAudioTrack.PlaybackStatus.Playing && songPositionSeconds > exerciseEndTime) {
				Debug.Log("Song end has passed, forcing stop");
				stopExercise();
			}
		}

		// At most one meta event is dispatched per frame; its message value is cast straight to a
		// message type.
		if (nextMetaEventId_ < metaEvents_.Count && metaEvents_[nextMetaEventId_].ftime < songPositionSeconds) {
			MessageHandler.Send((MessageHandler.MessageType)(metaEvents_[nextMetaEventId_].message), null, null);
			++nextMetaEventId_;
		}

		updateExerciseDataForGivenTimeFromSongStart(songPositionSeconds);

		handleExerciseEventEvaluationChanges();

		// perform real-time retarget of cross-talk cancelation to match song
		updateReTargetingCrossTalkCancelationToCurrentSong();
	}

	/// <summary>
	/// Used only when no server-provided delay is available. A positive browser estimate sets both
	/// the delay and the input latency; otherwise only the latency is set, to 0.05 s.
	/// </summary>
	private void updateReTargetingCrossTalkCancelationToCurrentSong() {
		if(dspSettingsHandler_ == null ) {
			dspSettingsHandler_ = FindObjectOfType<DSPSettingsHandler>();
		}

		if(dspSettingsHandler_ == null || !dspSettingsHandler_.FoundDevicePlaybackToMicDelayFromServer) {
			float estimatedPlaybackToMicDelay = DSPSettingsHandler.CalculatePlaybackToMicDelaySec();
			if(estimatedPlaybackToMicDelay > 0.0f) {			
				// No server speed info, estimate from browser
				mainEvaluator.PlaybackToMicDelay = estimatedPlaybackToMicDelay;
				mainEvaluator.AudioInputLatencySeconds = DSPSettingsHandler.CalculateAudioInputLatencySeconds();
			}
			else {
				// 50 ms might not be the best one, but better than 0
				mainEvaluator.AudioInputLatencySeconds = 0.05f;
			}
		}
	}

	/// <summary>
	/// Coroutine that starts recording if needed, waits one frame, then seeks, resets the evaluator
	/// and plays. When the in-game editor is active, it hands over the editor song and pauses right
	/// after starting.
	/// </summary>
	public IEnumerator startExercise(bool fadeIn = false)
	{
		if(!defaultMicSignalFeeder_.IsRecording()) {
			defaultMicSignalFeeder_.StartRecording();
		}
		yield return null;

		float exerciseStartTime = 0f;
		float exerciseEndTime = 1f;
		lastStartedTrackEventIndex_ = -1;
		getSongTimeRange(out exerciseStartTime, out exerciseEndTime);

		float playbackStartTime = exerciseStartTime;
		// With looping on, playback begins 2 s before the loop start but not before the exercise
		// start. For example, a loop at 30 s begins at 28 s, and one at 27 s with the exercise
		// starting at 26 s begins at 26 s.
		if(songTrack_.Loop) {
			playbackStartTime = songTrack_.GetStartPositionSec();
			playbackStartTime -= 2f;
			if(playbackStartTime < exerciseStartTime) {
				playbackStartTime = exerciseStartTime;
			}
		}

		Debug.Log("Exercise start time " + exerciseStartTime + ", end time " + exerciseEndTime + ", starting the song from " + playbackStartTime);
		songTrack_.SetSongPositionSec(playbackStartTime);
		tempoTrack_.UpdateBeatIndex(playbackStartTime);
		mainEvaluator.reset();
		songTrack_.PlayBackAudioTrack(fadeIn);

		if(IngameSongEditor.IsEditorActive()) {
			SingletonBehaviour<IngameSongEditor>.GetInstance().PassEditorSongToExerciseSong();
			songTrack_.PausePlayback();
		}
		yield return null;
	}

	/// <summary>
	/// Resets every event's evaluation and the history, then notifies listeners; the event
	/// definitions stay.
	/// </summary>
	public void resetExerciseEvaluation()
	{
		for(int eventIndex = 0; eventIndex < mainEvaluator.numChordInfos; ++eventIndex) {
			mainEvaluator.chordInfos[eventIndex].reset();
		}
		mainEvaluator.evaluationHistory.reset();
		MessageHandler.Send(MessageHandler.MessageType.ExerciseEvaluationReset, this, null);
	}

	/// <summary>
	/// Created on first use for six strings with the same spotting distances as the evaluator.
	/// </summary>
	public float getExerciseDifficultyEstimate()
	{
		if(exerciseDifficulty_ == null) {
			exerciseDifficulty_ = new ExerciseDifficulty(6, defaultMicSpottingDistanceTime_, defaultMicSpottingDistanceTimeExtra_);
		}
		return exerciseDifficulty_.ProcessExercise(mainEvaluator.chordInfos, mainEvaluator.numChordInfos);
	}

	public void stopExercise()
	{
		songTrack_.StopPlayback();
	}

	/// <summary>
	/// False while no clip is assigned or while a definition change is in progress.
	/// </summary>
	public bool isExerciseReady()
	{
		return songTrack_.IsAudioClipAssigned() && !exerciseBeingExported_;
	}

	/// <summary>
	/// Returns the range computed by updateSongPlaybackRange.
	/// </summary>
	public void getSongTimeRange(out float startTime, out float endTime, float slack = 4f)
	{
		startTime = songPlaybackStartTime_;
		endTime = songPlaybackEndTime_;
	}

	public float getSongPlaybackStartTime()
	{
		return songPlaybackStartTime_;
	}

	public float getSongPlaybackEndTime()
	{
		return songPlaybackEndTime_;
	}

	// called from portable filter callback, do minimal amount of work to analyze the played audio
	public void updateAnalysisWithAudioEvidence(float[] signal, int numSamples, int numChannels, double micTimeStampAbsolute)
	{
		// Multi-channel input is only logged; the block is still processed as given.
		if (numChannels != 1) {
			Debug.Log("Error in AnalyzeMicInputAudio: numChannels != 1. TODO: implement handling this.");
		}

		if (tuningInsteadOfAnalyzing) {
			tuner.ProcessAudio(signal, numSamples, numChannels, micTimeStampAbsolute);
			return;
		}

		double playbackTimeAbsolute;
		// While playing, the stored song start time is the reference; otherwise the reference is
		// one second before the microphone stamp.
		if(songTrack_.GetPlaybackStatus() == ExerciseAudioTrack.PlaybackStatus.Playing) { // use stored time at playback change
			playbackTimeAbsolute = songTrack_._songStartTimeSec;
		}
		else { // there is supposedly no playback, so static time with some amount of margin 
			playbackTimeAbsolute = micTimeStampAbsolute - 1;
		}
		float playbackSampleRate = songTrack_.getAudioSampleRateHz();
		// For example, a mic stamp of 105.5 s with the song started at 100 s gives 5.5 s, or
		// 242550 samples at 44100 Hz.
		float micToPlaybackDelaySec = (float)(micTimeStampAbsolute - playbackTimeAbsolute);
		float micToPlaybackDelaySamples = micToPlaybackDelaySec * playbackSampleRate;

		float dspOutputToPlaybackDelaySec = (float)(audioRecorder_.getLatestAudioFilterReadTimeSec() - playbackTimeAbsolute);
		float dspOutputToPlaybackDelaySamples = dspOutputToPlaybackDelaySec * playbackSampleRate;

		audioRecorder_.informAboutPlaybackSpeed(playbackSampleRate); // for offline analysis

		// get playback data that has passed made it to dsp output
		// NOTE: the song does HAVE to be playing for this to work, otherwise we're reading "dead" buffer. Thus, we need to pause the exercise
		int numberOfSamplesToGetFromDspOutput = audioRecorder_.getNumSamplesReceived() - lastBufferInfoTimeStampSamples_;
		// When more samples are waiting than fit, the older ones are skipped. For example, 20000
		// waiting with 16384 slots advances the mark by 3616 and reads 16384.
		if (numberOfSamplesToGetFromDspOutput > playbackDataBuffer_.Length) {
			// this can happen only once, when track is looped for the first time (track is much longer than our audio sample buffer there -> ignore rest)
			lastBufferInfoTimeStampSamples_ += (numberOfSamplesToGetFromDspOutput - playbackDataBuffer_.Length);
			numberOfSamplesToGetFromDspOutput = playbackDataBuffer_.Length;
			if (Debug.isDebugBuild)
				Debug.Log("Warning: truncated playback data (OK to happen once).");
		}

		if (numberOfSamplesToGetFromDspOutput > 0)
		{
			float startTime = Time.realtimeSinceStartup;

			// MARK: get data
			audioRecorder_.getPlaybackBufferData(playbackDataBuffer_, numberOfSamplesToGetFromDspOutput);

			// next doesn't nice, but works... pass data onto evaluator
			mainEvaluator.updateWithLatestRefAudio(playbackDataBuffer_, numberOfSamplesToGetFromDspOutput, 
													audioRecorder_.outputSampleRate, dspOutputToPlaybackDelaySamples);
			// Marks the read samples as consumed, so the next block reads only newer output.
			lastBufferInfoTimeStampSamples_ += numberOfSamplesToGetFromDspOutput;
			timeOutsideExerciseProcessing_ = 0.9f * timeOutsideExerciseProcessing_ + 
				0.1f * (Time.realtimeSinceStartup - startTime);
		}

		// NOTE: use micTimeStamp, not unityTimeStamp, for best results!
		float startTimeInner = Time.realtimeSinceStartup;
		// In step mode, the song holds on stepModeEventIndex_ until it is played correctly,
		// pausing playback and analyzing only that event.
		if(exerciseStepModeEnabled) {
			var evalEventId = getNextExerciseEventIndex();

			// Resynchronizes when the next event has run more than four past the step event or has
			// moved behind it, as after a seek.
			if(evalEventId > stepModeEventIndex_ + 4) { //  initially differs by -1
				stepModeEventIndex_ = evalEventId;
				stepWasSuccessful = false;
			}
			else if(evalEventId >= 0 && evalEventId < stepModeEventIndex_){ // initially differs by -1
				stepModeEventIndex_ = evalEventId;
				stepWasSuccessful = false;
			}

			// Clamped to the last event, so a completed exercise keeps pointing at it.
			if(stepModeEventIndex_ >= getNumberOfTrackEvents()) {
				stepModeEventIndex_ = getNumberOfTrackEvents() - 1;
			}

			// While the step event has been evaluated as wrong, playback pauses and only that
			// event is analyzed, waiting for the note; the success flag is raised during this
			// hold.
			if(stepModeEventIndex_ >= 0 &&
			   isExerciseEventEvaluated(stepModeEventIndex_) && 
               !isExerciseEventCorrect(stepModeEventIndex_, true))  {
				if(songTrack_.GetPlaybackStatus() == ExerciseAudioTrack.PlaybackStatus.Playing) {
					songTrack_.PausePlayback();
				}

				stepModeEventIdsForAnalysis_[0] = stepModeEventIndex_;
				stepWasSuccessful = true;
				mainEvaluator.updateWithLatestMicAudio( signal, numSamples, micToPlaybackDelaySamples, 
				                                        EvaluationMode.waitForNote, stepModeEventIdsForAnalysis_,
				                                        songTrack_.getAudioSampleRateHz());
			}
			else { // update status for next found chord
				// A correct step event advances the index, skipping following events with
				// identical frets. For example, if events 4, 5 and 6 have the same frets and event
				// 4 was correct, stepping continues at 7.
				if(stepModeEventIndex_ >= 0 && isExerciseEventEvaluated(stepModeEventIndex_) && 
	               isExerciseEventCorrect(stepModeEventIndex_, true)) {
					var skipOverEventId = stepModeEventIndex_;
					stepModeEventIndex_++;
					while(isExerciseEventDuplicateOfAnother(skipOverEventId, stepModeEventIndex_)) {
						stepModeEventIndex_++;
					}
				}

				GameMain gameMainInstance = SingletonBehaviour<GameMain>.GetInstance();
				stepWasSuccessful = false;
				// Playback resumes with a fade-in only when GameMain exists and allows it.
				if(songTrack_.GetPlaybackStatus() != ExerciseAudioTrack.PlaybackStatus.Playing && gameMainInstance != null && gameMainInstance.MayResumePlayback()) { 
					// resume from manual pause
					songTrack_.PlayBackAudioTrack(/*withFadein*/ true);
				}

				mainEvaluator.updateWithLatestMicAudio( signal, numSamples, micToPlaybackDelaySamples, 
				                                        EvaluationMode.performingExercise, null,
				                                        songTrack_.getAudioSampleRateHz());
			}
			
		}
		else if(eventIdsForAnalysis != null) { // wait for user to attempt given chord
			mainEvaluator.updateWithLatestMicAudio(signal, numSamples, micToPlaybackDelaySamples, 
			                                       EvaluationMode.waitForNote, eventIdsForAnalysis /*single chord*/,
			                                       songTrack_.getAudioSampleRateHz());
		}
		else { // analyze every chord
			mainEvaluator.updateWithLatestMicAudio(signal, numSamples, micToPlaybackDelaySamples, 
			                                       EvaluationMode.performingExercise, null, 
			                                       songTrack_.getAudioSampleRateHz());
		}

		// Kept so the delay measured by the evaluator can be read from outside after each block.
		this.lastPlaybackToMicDelayCountFrames_ = mainEvaluator.playbackToMicDelaySec;

		timeInsideExerciseProcessing_ = 0.9f * timeInsideExerciseProcessing_ + 
			0.1f * (Time.realtimeSinceStartup - startTimeInner);
	}

	/// <summary>
	/// Reports the instrument from the global settings, not the one set on the evaluator from the
	/// song.
	/// </summary>
	public string getInstrumentType() { return PrivarenSettings.Instrument.ToString(); }
	// Stops the song and clears its events, before another song's are loaded (its callers count the events from 0).
	public void Stop() { stopExercise(); clearExercise(); }
	// The exercise's length: the end of its last part (the playback runs on a second past it).
	public float GetExerciseDuration() { return getSongPartEndTime(getNumberOfSongParts() - 1); }

	// Whether the timing text of an evaluated event is shown: not while the song waits for each note (step mode).
	public bool getEvaluationEventTextVisible(int trackEventIndex, bool requireEvaluatedFlag)
	{
		return !exerciseStepModeEnabled && (!requireEvaluatedFlag || isExerciseEventEvaluated(trackEventIndex));
	}
	/// <summary>
	/// Sums the two smoothed per-block processing times.
	/// </summary>
	public RuntimeAccountant GetRuntimeAccountant() { return new RuntimeAccountant(timeInsideExerciseProcessing_ + timeOutsideExerciseProcessing_); }
}
