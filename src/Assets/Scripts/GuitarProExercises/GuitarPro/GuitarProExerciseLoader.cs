/*
 * Turns one track of a Guitar Pro file into timed chord events for a WelEvaluator, and builds a
 * beat and bar grid for a TempoTrack from the same GuitarProTimeGrid.
 * LoadGuitarProTrackToEvaluator walks a range of rolled-out measures and turns each non-rest beat
 * into a ChordEvent timed in audio seconds. It keeps chord events, tie flags and source beats in
 * three parallel lists sorted by start time. These lists pass through ProcessTiedNotes,
 * RemoveNonProperFretEvents and CopyChordNamesForSequences before each chord and its bends is
 * added to the evaluator. The lists must stay aligned index for index through every step. Other
 * static helpers thin chords to single notes at random or recompute left-hand fingers from the
 * fret movement between single-note events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;
using Drasaren.WelEvaluator;
using LanleTor;

public class GuitarProExerciseLoader
{
	/// <summary>
	/// Orders chord events by start time in seconds only, so two events with the same ftime compare
	/// as equal.
	/// </summary>
	public class ChordEventTimeComparer : IComparer<ChordEvent>
	{
		public int Compare(ChordEvent x, ChordEvent y)
		{
			return x.ftime.CompareTo(y.ftime);
		}
	}
	
	ChordEventTimeComparer ceTimeComparer = new ChordEventTimeComparer();
	
	/// <summary>
	/// Adds the track's events for rolled-out measures firstMeasureId through lastMeasureId
	/// inclusive, each mapped to a Guitar Pro measure by the time grid. It returns the source beats
	/// aligned index for index with the chords added to the evaluator.
	/// </summary>
	public List<Beat> LoadGuitarProTrackToEvaluator (WelEvaluator wel, GpFile gpFile, GuitarProTimeGrid timeGrid, int gpTrackId, int firstMeasureId, int lastMeasureId)
	{
		var track = gpFile.Body.Tracks[gpTrackId];
		int trackCount = gpFile.Body.Tracks.Length;

		// set string count
		var tuning = GuitarProFileTool.GetTuningNotes(track);
		
		// Counts tuning entries above -1; the result sets the string count of the tab display
		// further down.
		int stringCount = ExerciseDataTools.CountEntriesGreaterThan<sbyte>(-1, tuning);
		
		wel.setOpenStringMidiNotes(tuning);
		
		// iterate all events
		var measureTrackPairs = gpFile.Body.MeasureTrackPairs;
		var chordEvents = new List<ChordEvent>();
		var tiedNotes = new List<int[]>();
		var guitarProBeats = new List<Beat>();

		for (int gpMeasureId = firstMeasureId; gpMeasureId <= lastMeasureId; gpMeasureId++)
		{
			int gpMeasureIdIndex = timeGrid.GetGuitarProMeasureIdForRolloutMeasureId(gpMeasureId);
			
			var measure = gpFile.Body.Measures[gpMeasureIdIndex];
			float measureTime = GuitarProFileTool.GetMeasureLengthIn4thNoteBeats(measure.NumeratorSignature, measure.DenominatorSignature); 
						
			// Measure-track pairs are stored measure-major, so with 3 tracks, measure 2 of track 1
			// is entry 2*3+1 = 7.
			var mtp = measureTrackPairs[gpMeasureIdIndex * trackCount + gpTrackId];
			var beats = mtp.Beats;
			var bcount = beats.Count;
					
			// Position inside the current measure in quarter notes; it restarts at zero for every
			// measure.
			float timeSum = 0;
			for (int i = 0; i < bcount; i++)
			{
				var beat = beats[i];
				
				float btd =  GuitarProFileTool.BeatDurationTo4thNotes(beat);
				
				if (beat.RestBit || beat.EmptyBit)
				{
					timeSum += btd;
					// Beats that run past the measure wrap back: in a 4-beat measure, 3.5 plus a
					// 1-beat note gives 0.5, and later beats are timed from the start of the same
					// measure.
					if (timeSum >= measureTime)
					{
						timeSum -= measureTime;
					}
				}
				else
				{
					// Per-string tie flags, filled by GetFretsAndActions: 1 tied, 0 played but not
					// tied, -1 no note.
					var curTiedNotes = new int[6];
					
					var chordEvent = new ChordEvent();
					GetFretsAndActions(beat, track.StringNumber, chordEvent.frets, chordEvent.actions, curTiedNotes, chordEvent.fingers);
					
					float timeInSeconds = timeGrid.GetAudioTimeForGuitarProTime(gpMeasureId, timeSum);
					// Duration is the difference of two mapped times, so it follows the grid's
					// mapping at both ends instead of scaling btd by a single tempo.
					float endTimeInSeconds = timeGrid.GetAudioTimeForGuitarProTime(gpMeasureId, timeSum+btd);
					chordEvent.ftime = timeInSeconds;
					chordEvent.fduration = endTimeInSeconds - timeInSeconds;
					
					chordEvent.shortName = GuitarProFileTool.GetChordNameFromDiagram(beat.ChordDiagram);
					
					// BinarySearch returns a matching index or the complement of the first larger
					// element; an event with the same time as an existing one goes in at whichever
					// matching index the search returns.
					int insertIndex = chordEvents.BinarySearch(chordEvent, ceTimeComparer);
					
					if (insertIndex < 0)
					{
						insertIndex = ~insertIndex;
					}
					
					// All three lists are inserted at the same index so they stay aligned.
					chordEvents.Insert(insertIndex, chordEvent);
					tiedNotes.Insert(insertIndex, curTiedNotes);
					guitarProBeats.Insert(insertIndex, beat);
					
					timeSum += btd;
					if (timeSum >= measureTime)
					{
						timeSum -= measureTime;
					}
				}
			}
		}
		
		// Must run before RemoveNonProperFretEvents because tiedNotes is never filtered and would
		// no longer line up; clearing tied frets here can also leave events empty so that the
		// removal drops them.
		ProcessTiedNotes(chordEvents, tiedNotes);
		
		chordEvents = RemoveNonProperFretEvents(chordEvents, ref guitarProBeats);
		
		CopyChordNamesForSequences(chordEvents);
		
		TabBlocks.Instance.gtrStringsRef.SetStringCount(stringCount);
		
		ApplyPossibleInstrumentTuningChange(chordEvents, wel);
		
		for (int i = 0; i < chordEvents.Count; i++)
		{
			var notes = guitarProBeats[i].Notes;
			// One entry per string, null when no note of the beat has a bend.
			Expression[] bendExpressions = null; // will be instantiated lazily if needed
			
			ChordEvent ce = chordEvents[i];
			
			for (int j = 0; j < notes.Length; j++) {
				var note = notes[j];
				
				// Bends on strings outside the chord's fret array are ignored.
				if (note.Effects != null && note.Effects.Bend != null && note.StringIndex < ce.frets.Length) {
					
					var expr = new Expression(ExpressionType.none, 0);
					expr.semitones = GuitarProTrackSynthesizer.ConvertGPBendValueToSemitones(note.Effects.Bend.Value);
					
					switch (note.Effects.Bend.Type) {
					case BendType.Bend:
						expr.expressionType = ExpressionType.bend;
						break;
					case BendType.BendRelease:
						expr.expressionType = ExpressionType.bendRelease;
						break;
					case BendType.PrebendRelease:
						expr.expressionType = ExpressionType.preBendRelease;
						break;
					case BendType.BendReleaseBend:
						// NOTE: this is not handled by the wel evaluator right now
						expr.expressionType = ExpressionType.bendRelease;
						break;
					case BendType.Prebend:
						expr.expressionType = ExpressionType.preBendHoldRelease;
						break;
					default:
						expr.expressionType = ExpressionType.bend;
						break;
					}
					
					if (bendExpressions == null)
						bendExpressions = new Expression[ce.frets.Length];
					bendExpressions[note.StringIndex] = expr;
				}
			}
			
			wel.addChord (ce.ftime, ce.fduration, ce.frets, ce.actions, ce.fingers, ce.shortName, ce.longName, bendExpressions, false);
		}
		
		// This is the filtered list that RemoveNonProperFretEvents assigned by ref, so it matches
		// the chords added.
		return guitarProBeats;
	}
	
	static bool ApplyPossibleInstrumentTuningChange (List<ChordEvent> chordEvents, WelEvaluator wel)
	{
		return false;
	}
	
	/// <summary>
	/// When two or more strings have a fret of 0 or more, it keeps one chosen at random and clears
	/// the rest. Random.Range excludes its int maximum, so the kept position is 0 to count-1. With
	/// frets {-1,3,2,0} and a draw of 1, only the fret-2 string stays. The event is changed in
	/// place and returned.
	/// </summary>
	public static ChordEvent RemoveNotesFromChordEvent(ChordEvent chordEvent)
	{
		int nonNegativeCount = 0;
		for(int i = 0; i < chordEvent.frets.Length; i++)
		{
			if (chordEvent.frets[i] >= 0)
			{
				nonNegativeCount++;
			}
		}
		
		if (nonNegativeCount > 1)
		{
			int randomRemove = Random.Range(0, nonNegativeCount);
			int currentNonNegativeCount = 0;
			for(int i = 0; i < chordEvent.frets.Length; i++)
			{
				if (chordEvent.frets[i] >= 0)
				{
					if (currentNonNegativeCount != randomRemove)
					{
						chordEvent.frets[i] = -1;
						chordEvent.actions[i] = ActionType.none;
						chordEvent.fingers[i] = -1;
					}
					currentNonNegativeCount++;
				}
			}
		}
		
		return chordEvent;
	}
	
	public static void RandomlyRemoveNotes (List<ChordEvent> chordEvents)
	{
		for(int i = 0; i < chordEvents.Count; i++)
		{
			chordEvents[i] = RemoveNotesFromChordEvent(chordEvents[i]);
		}
	}
	
	/// <summary>
	/// Open strings get finger 0 and unused strings -1. Only frets above zero count as notes, and
	/// the last one is remembered. When both this event and the previous one have exactly one such
	/// note, the finger moves by the fret difference and is clamped to 1..4. For example, previous
	/// fret 5 with finger 1 and current fret 7 gives finger 3. The method returns the number of
	/// frets above zero.
	/// </summary>
	public static int ReassignFingeringsForEvent(ChordEvent currentEvent, ChordEvent previousEvent)
	{
		int numNotes = 0;
		int musicalNoteValue = -1;
		int musicalIndex = -1;
		int newFingering = -1;
		for(int i = 0; i < currentEvent.frets.Length; i++)
		{
			if (currentEvent.frets[i] < 0)
			{
				currentEvent.fingers[i] = -1;
			}
			else if (currentEvent.frets[i] == 0)
			{
				currentEvent.fingers[i] = 0;
			}
			else
			{
				musicalNoteValue = currentEvent.frets[i];
				musicalIndex = i;
				numNotes++;
			}
		}
		
		// check to see if we can copy over values from a previous event
		if (previousEvent != null)
		{
			int previousNumNotes = 0;
			int prevFinger = -1;
			int prevMelodyValue = -1;
			for(int i = 0; i < previousEvent.frets.Length; i++)
			{
				// As for the current event, open strings are not counted as notes.
				if (previousEvent.frets[i] > 0)
				{
					previousNumNotes++;
					prevFinger = previousEvent.fingers[i];
					prevMelodyValue = previousEvent.frets[i];
				}
			}
			
			if (previousNumNotes == 1 && numNotes == 1)
			{
				// figure out the difference between the movement and then adjust fingering
				int valueDifference = musicalNoteValue - prevMelodyValue;
				newFingering = prevFinger + valueDifference;
				newFingering = Mathf.Clamp(newFingering, 1, 4);
			}
		}
		
		if (newFingering != -1)
		{
			currentEvent.fingers[musicalIndex] = (sbyte)newFingering; 
		}

		// make sure any remaining fingers have proper default values
		for (int i = 0; i < currentEvent.frets.Length; i++)
		{
			// Any fretted string still without a finger (0 or -1) falls back to finger 1.
			if (currentEvent.frets[i] > 0 && currentEvent.fingers[i] <= 0)
			{
				currentEvent.fingers[i] = 1;
			}
		}
		
		return numNotes;
	}
	
	/// <summary>
	/// Keeps events where at least one string is not -1 and rebuilds the beat list in step, then
	/// swaps it in through ref so the caller's two lists stay aligned.
	/// </summary>
	public static List<ChordEvent> RemoveNonProperFretEvents(List<ChordEvent> chordEvents, ref List<Beat> guitarProBeats)
	{
		List<ChordEvent> filteredEvents = new List<ChordEvent>();
		List<Beat> filteredBeats = new List<Beat>();
		
		for (int i = 0; i < chordEvents.Count; i++)
		{
			ChordEvent evt = chordEvents[i];
			
			bool hasProperFrets = false;
			for (int j = 0; j < evt.frets.Length; j++)
			{
				if (evt.frets[j] != -1)
				{
					hasProperFrets = true;
					break;
				}
			}
			
			if (hasProperFrets)
			{
				filteredEvents.Add(evt);
				filteredBeats.Add(guitarProBeats[i]);
			}
		}
		
		guitarProBeats = filteredBeats;
		return filteredEvents;
	}

	/// <summary>
	/// previousEvent advances only after single-note events, so a chord between two single notes
	/// does not break the finger chain.
	/// </summary>
	public static void ProcessFingers (List<ChordEvent> chordEvents)
	{
		ChordEvent previousEvent = null;
		for(int i = 0; i < chordEvents.Count; i++)
		{
			ChordEvent currentEvent = chordEvents[i];
			
			int numNotes = ReassignFingeringsForEvent(currentEvent, previousEvent);
			if (numNotes == 1)
			{
				previousEvent = currentEvent;
			}
		}
	}
	
	/// <summary>
	/// Needs tiedNotes aligned with chordEvents, with each flag array at least as long as frets.
	/// Tied strings are cleared so they are not struck again. The duration then runs to the end of
	/// the last following event in a row whose flags tie every remaining note. If A plays string 0,
	/// B and C tie string 0 and D does not, A lasts until C ends.
	/// </summary>
	public static void ProcessTiedNotes (List<ChordEvent> chordEvents, List<int[]> tiedNotes)
	{
		int numberChordEvents = chordEvents.Count;
		for (int i = 0; i < numberChordEvents; i++)
		{
			ChordEvent chordEvent = chordEvents[i];
			
			// tied notes continue a previous note so they are not played again
			int[] curTiedNotes = tiedNotes[i];
			for (int j = 0; j < chordEvent.frets.Length; j++)
			{
				if (curTiedNotes[j] == 1)
				{
					chordEvent.frets[j] = -1;
				}
			}
			
			int playedNoteCount = 0;
			for (int j = 0; j < chordEvent.frets.Length; j++)
			{
				if (chordEvent.frets[j] != -1)
				{
					playedNoteCount++;
				}
			}
			
			// find the last following event in which all played notes are tied
			int lastTiedIndex = -1;
			// The scan stops at the first following event that does not tie all played notes, so
			// only an unbroken run extends the duration.
			for (int j = i + 1; j < numberChordEvents; j++)
			{
				int tiedNoteCount = 0;
				int[] nextTiedNotes = tiedNotes[j];
				for (int k = 0; k < chordEvent.frets.Length; k++)
				{
					if (chordEvent.frets[k] != -1 && nextTiedNotes[k] == 1)
					{
						tiedNoteCount++;
					}
				}
				
				if (playedNoteCount == tiedNoteCount)
				{
					lastTiedIndex = j;
				}
				else
				{
					break;
				}
			}
			
			// extend the duration over the tied events
			if (lastTiedIndex != -1)
			{
				float endTime = chordEvents[lastTiedIndex].ftime + chordEvents[lastTiedIndex].fduration;
				chordEvent.fduration = endTime - chordEvent.ftime;
			}
		}
	}
	
	/// <summary>
	/// An unnamed event takes the name of the last named event while its frets equal that named
	/// event's frets. The comparison is always with the named event, not with the previous copy. An
	/// unnamed event with different frets ends the run until another named event appears.
	/// </summary>
	public static void CopyChordNamesForSequences(List<ChordEvent> chordEvents)
	{
		int lastIndex = -1;
		int count = chordEvents.Count;
		for(int i = 0; i < count; i++)
		{
			ChordEvent evt = chordEvents[i];
			if (string.IsNullOrEmpty(evt.shortName))
			{
				if (lastIndex != -1)
				{
					ChordEvent lastEvent = chordEvents[lastIndex];
					bool fretsAreEqual = evt.frets.SequenceEqual(lastEvent.frets);
					if (fretsAreEqual)
					{
						evt.shortName = lastEvent.shortName;
					}
					else
					{
						lastIndex = -1;
					}
				}
			}
			else 
			{
				lastIndex = i;
			}
		}
	}
 
	// debugging
	static string ArrayToString<T>(T[] a)
	{
		// Joins the items with a trailing comma after each one.
		string s = string.Empty;
		for (int i = 0; i < a.Length; i++)
		{
			s += a[i].ToString();
			s += ",";
		}
		
		return s;
	}
	
	/// <summary>
	/// Fills beatTimeSeconds with one time per beat, and measureStartIndices with the index of each
	/// bar's first beat. There are four lead-in bars (ids -4..-1, using the signature of rolled-out
	/// measure 0), then every rolled-out measure, then four trailing bars. With two 4/4 measures
	/// this makes 10 bars and 40 beats, starting at 0, 4, ..., 36.
	/// </summary>
	static void GetTempoTrackFromGuitarPro(GpFile gpFile, GuitarProTimeGrid timeGrid, List<float> beatTimeSeconds, List<int> measureStartIndices)
	{
		// using the gp time grid we already know at what times beats are played in the audio (and where measure
		// starts are). to get measure values and their lengths we need to lookup these in the gpfile instances
		int rolloutMeasureCount = timeGrid.RolledOutMeasureIds.Length;
		
		// These values carry the last measure's signature into the trailing loop.
		float beatLengthIn4thNotes = 1;
		int numerator = 4;
		
		for (int rolloutMeasureId = -4; rolloutMeasureId < rolloutMeasureCount; rolloutMeasureId++)
		{
			int safeEvalutatorMeasureId;

			if(rolloutMeasureId < 0)
			{
				safeEvalutatorMeasureId = 0;
			}
			else
			{
				safeEvalutatorMeasureId = rolloutMeasureId;
			}

			int barGuitarProId = timeGrid.RolledOutMeasureIds[safeEvalutatorMeasureId];
			var measure = gpFile.Body.Measures[barGuitarProId];
			
			// first we generate the beats for this measure Id
			beatLengthIn4thNotes = 4f / measure.DenominatorSignature;
			
			// The start index is recorded before the bar's beats are added, so it points at the
			// bar's first beat.
			measureStartIndices.Add(beatTimeSeconds.Count);
			
			numerator = measure.NumeratorSignature;
			
			// A 6/8 bar gives a beat length of 4/8 = 0.5 quarter notes, so its beats fall at 0,
			// 0.5, ..., 2.5.
			for (int beat = 0; beat < numerator; beat++)
			{
				// passing in negative measure Ids is ok (for Guitar Pro parts before start)
				float timeInSeconds = timeGrid.GetAudioTimeForGuitarProTime(rolloutMeasureId, beat * beatLengthIn4thNotes);
				beatTimeSeconds.Add(timeInSeconds);
			}
		}
		
		// add some extra space for safe measure transitioning measure Ids for measures beyond the ones that
		// were rolled out
		for (int rolloutMeasureId = rolloutMeasureCount; rolloutMeasureId < rolloutMeasureCount + 4; rolloutMeasureId++)
		{
			measureStartIndices.Add(beatTimeSeconds.Count);
			// beat length and numerator is identical to the value the last rolled out measure was in.
			for (int beat = 0; beat < numerator; beat++)
			{
				float timeInSeconds = timeGrid.GetAudioTimeForGuitarProTime(rolloutMeasureId, beat * beatLengthIn4thNotes);
				
				beatTimeSeconds.Add(timeInSeconds);
			}
		}
	}
	
	/// <summary>
	/// Builds the beat and bar arrays and hands them to the tempo track.
	/// </summary>
	public static void LoadTempoTrackFromGuitarPro(GpFile gpFile, GuitarProTimeGrid timeGrid, TempoTrack tempoTrack)
	{
		List<float> beatTimesSeconds = new List<float>();
		List<int> measureSliceIndices = new List<int>();
		
		GetTempoTrackFromGuitarPro(gpFile, timeGrid, beatTimesSeconds, measureSliceIndices);
		tempoTrack.SetBeatPositions(beatTimesSeconds.ToArray());
		tempoTrack.SetBarStartIndices(measureSliceIndices.ToArray());
	}
	
	/// <summary>
	/// Resets every string to fret -1, action none and finger -1, and sets tie flags to -1 when
	/// tiedNotes is given. It then fills strings from the beat's notes. Notes on strings at or
	/// beyond frets.Length are skipped. Dead notes become percussive events and all other notes
	/// become strumAny.
	/// </summary>
	public static void GetFretsAndActions(Beat beat, int gpTrackstringCount, sbyte[] frets, ActionType[] actions, int[] tiedNotes, sbyte[] fingers)
	{
		int stringCount = frets.Length;
		
		for (int i = 0; i < stringCount; i++)
		{
			frets[i] = -1;
			if (tiedNotes != null)
				tiedNotes[i] = -1;
			actions[i] = ActionType.none;
			fingers[i] = -1;
		}
		
		var noteCount = beat.Notes.Length;
		for (int i = 0; i < noteCount; i++)
		{
			var note = beat.Notes[i];
			int stringIndex = note.StringIndex;
			
			if (stringIndex >= stringCount)
			{
				// since the string is equal or higher than the current count we should never expand no matter what
				continue;
			}
			
			if (tiedNotes != null)
				tiedNotes[stringIndex] = (note.IsTieNote ? 1 : 0);
			frets[stringIndex] = (sbyte)note.FretNumber;
            actions[stringIndex] = (note.IsDeadNote ? ActionType.percussiveEvent : ActionType.strumAny);
			
			// Left-hand fingers map index..little to 1..4; any other fingering leaves -1.
			switch (note.FingeringLeftHand)
			{
			case PhoneGuitarTab.Tablature.GuitarPro.Fingering.Index:
				fingers[stringIndex] = 1;
				break;
			case PhoneGuitarTab.Tablature.GuitarPro.Fingering.MiddleFinger:
				fingers[stringIndex] = 2;
				break;
			case PhoneGuitarTab.Tablature.GuitarPro.Fingering.RingFinger:
				fingers[stringIndex] = 3;
				break;
			case PhoneGuitarTab.Tablature.GuitarPro.Fingering.LittleFinger:
				fingers[stringIndex] = 4;
				break;
			default:
				break;
			}
		}
	}
	
	/// <summary>
	/// Works on the song already loaded in the exercise API. Each event with a single fretted note
	/// above zero is compared with the previous such event. The finger of the previous event's
	/// first sounding string is shifted by the fret difference and clamped to 1..4. For example,
	/// previous fret 5 with finger 2 and current fret 3 gives 0, clamped to 1.
	/// </summary>
	public static void ReassignFingeringsForExerciseData()
	{
		ExerciseSong exerciseSong = ExerciseAPI.getSong();
		WelEvaluator wel = exerciseSong.getMainEvaluator();
		
		int chordCount = exerciseSong.getNumberOfTrackEvents();
		int firstMusicalNoteIndex = -1;
		for (int chordIndex = 0; chordIndex < chordCount; chordIndex++)
		{
			int numNotes = 0;
			int musicalNoteValue = -1;
			
			sbyte[] frets = exerciseSong.getFrets(chordIndex);
			foreach (sbyte fret in frets)
			{
				if (fret != -1)
				{
					numNotes++;
					musicalNoteValue = fret;
				}
			}
			
			if (numNotes == 1 && musicalNoteValue > 0)
			{
				if (firstMusicalNoteIndex != -1)
				{
					int prevNumNotes = 0;
					int prevMusicalNoteValue = -1;
					sbyte[] prevFrets = exerciseSong.getFrets(firstMusicalNoteIndex);
					foreach (sbyte fret in prevFrets)
					{
						if (fret != -1)
						{
							prevNumNotes++;
							prevMusicalNoteValue = fret;
						}
					}
					
					if (prevNumNotes == 1 && prevMusicalNoteValue > 0)
					{
						int valueDifference = musicalNoteValue - prevMusicalNoteValue;
						sbyte[] fingers = exerciseSong.getFingers(chordIndex);
						sbyte[] prevFingers = exerciseSong.getFingers(firstMusicalNoteIndex);
						
						for (int i = 0; i < frets.Length; i++)
						{
							if (prevFrets[i] != -1)
							{
								int newFinger = prevFingers[i] + valueDifference;
								newFinger = Mathf.Clamp(newFinger, 1, 4);
								
								for (int j = 0; j < frets.Length; j++)
								{
									// Only the first open string or the first string whose finger
									// is -2 is changed, then the scan stops.
									if (frets[j] == 0)
									{
										fingers[j] = -1;
										break;
									}
									else if (fingers[j] == -2)
									{
										fingers[j] = (sbyte)newFinger;
										break;
									}
								}
								break;
							}
						}
						
						// Writes the adjusted fingers back into the evaluator's chord info at the
						// same index.
						System.Array.Copy(fingers, wel.chordInfos[chordIndex].fingers, fingers.Length);
					}
				}
				
				// Every qualifying single-note event becomes the reference for the next one, so
				// comparisons chain through the song.
				firstMusicalNoteIndex = chordIndex;
			}
		}
	}
}
