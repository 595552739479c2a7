/*
 * Drives a scrolling 3D guitar-tab view. It builds blocks for the exercise events near the camera
 * from two object pools and colours them from evaluation results. It also moves a ball and its
 * particle trail that arc from event to event. Update runs every frame once Start has fetched the
 * audio track. It moves the camera and strings to the playback position, swaps blocks in and out
 * of a window of about 18 units on each side of the camera, bounces the block that just started,
 * and places the ball. When the exercise definition changes, the position mapping is rebuilt
 * first, because the ball path, the chord labels and the beat grid all read x positions from it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanleTor;

public class TabBlocks : SingletonBehaviour<TabBlocks>
{
	/// <summary>
	/// Upper limit of the multiplier applied to the unit arc height, so long gaps between points
	/// don't send the ball arbitrarily high.
	/// </summary>
	private const float ballMaxHeight = 5f;

	/// <summary>
	/// Overwritten by OnScreenSizeChanged on Awake and on every resize, so any inspector value only
	/// lasts until then.
	/// </summary>
	public float cameraPositionLookaheadPositionOffset;

	public TabColors tabColors;

	public PlaybackTimeTo3DPositionMapper TimeToPositionMapper;

	public GtrStringObjects gtrStringsRef;

	public BeatGridObjects beatGridRef;

	public Transform main3DCameraTransform;

	public Transform tabBlocksParent;

	private ExerciseAudioTrack exerciseAudioTrack;

	private ExerciseSong exerciseSong;

	public GameObjectPool chordPool;

	public GameObjectPool noteGroupPool;

	/// <summary>
	/// Labels for frets 0 to 31, built once in Awake so no new strings are created per block; a
	/// higher fret gets no label text.
	/// </summary>
	private string[] fretTextCache;

	/// <summary>
	/// Holds time-ordered ball anchor points. Two sentinel points at -100 s and 10000 s at the
	/// origin bracket the real points, so any lookup time has a surrounding segment.
	/// </summary>
	private TrajectoryInterpolator ballPositionInterpolator;

	public Transform ballTransform;

	public Transform ballTrajectoryParticles;

	private ParticleSystem ballParticleSystem;

	public float trajectoryAheadSeconds;

	/// <summary>
	/// Grows by 0.02 per frame up to trajectoryAheadSeconds and is reset to zero on seeks, so the
	/// trail point eases out ahead of the ball instead of jumping.
	/// </summary>
	private float currentTrajectoryAheadSeconds;

	/// <summary>
	/// Trail x from the previous frame, used to measure per-frame movement for the emission check.
	/// </summary>
	private float previousParticlesX;

	/// <summary>
	/// Maps event index to its pooled block for every event currently on screen; an event appears
	/// here only while it is in the visible window.
	/// </summary>
	private Dictionary<int,GameObject> currentlyShowingEvents = new Dictionary<int, GameObject>();

	/// <summary>
	/// Replaced in Awake by half the ball's local x scale.
	/// </summary>
	private float ballRadius = 0.5f;

	/// <summary>
	/// One entry per event index, filled by PrepareChordBlockNames: null for events without a chord
	/// name, an empty label for a repeated chord, otherwise the split chord name.
	/// </summary>
	private List<ChordLabel> chordBlockLabels = new List<ChordLabel>();

	/// <summary>
	/// Together with previousLastEventId, the window shown last frame; -1 means nothing is shown
	/// yet, which forces a full rebuild.
	/// </summary>
	private int previousFirstEventId = -1;

	private int previousLastEventId = -1;

	/// <summary>
	/// Event index that last received a bounce, so each started event bounces only once.
	/// </summary>
	private int lastBouncedEventId = -1;

	/// <summary>
	/// Shared scratch buffers sized for six strings, filled compactly with one entry per played
	/// string in string order.
	/// </summary>
	private static Color32[] noteColors = new Color32[6];

	private static float[] noteZPositions = new float[6];

	/// <summary>
	/// Song time read from the audio track at the start of each Update and shared by the camera,
	/// block and ball steps of that frame.
	/// </summary>
	public float BlocksPlaybackPositionTime {
		get;
		private set;
	}

	/// <summary>
	/// Sets the camera offset, ball radius, particle system and a placeholder ball path before any
	/// exercise data exists, so the first Update finds them ready.
	/// </summary>
	private void Awake ()
    {
		RegisterSingleton();
		OnScreenSizeChanged();

		// Assumes the ball mesh is one unit across, so half of its x scale is the radius in parent
		// space; a scale of 0.8 gives 0.4.
		ballRadius = 0.5f * ballTransform.localScale.x;

		UICamera.onScreenResize += OnScreenSizeChanged;

		ballParticleSystem = ballTrajectoryParticles.gameObject.GetComponent<ParticleSystem>();

        SetCameraPositionX(0.0f);

		ballPositionInterpolator = new TrajectoryInterpolator();
		// Placeholder sentinels only; PrepareBallPositionInterpolator replaces them with the real
		// path.
		ballPositionInterpolator.AddPoint(new TrajectoryInterpolator.TimeAndPosition(-100f, Vector3.zero));
		ballPositionInterpolator.AddPoint(new TrajectoryInterpolator.TimeAndPosition(10000f, Vector3.zero));

		fretTextCache = new string[32];
		for (int i = 0; i < fretTextCache.Length; ++i) {
			fretTextCache[i] = i.ToString();
		}
	}

	/// <summary>
	/// A coroutine that re-checks the microphone once per frame and only then fetches the track and
	/// song; Update does nothing until exerciseAudioTrack is set here.
	/// </summary>
	private IEnumerator Start()
    {
		if (tabColors == null) {			
			tabColors = FindObjectOfType<TabColors>();
		}

        while (ExerciseAPI.microphoneIsInitialized() == false) {
            yield return null;
        }

        exerciseAudioTrack = ExerciseAPI.getExerciseAudioTrack();
        exerciseSong = ExerciseAPI.getSong();

		// Subscribed only after the track exists; OnDestroy checks for null because the object can
		// be destroyed before this point is reached.
		exerciseAudioTrack.OnSongPositionInSecondsSet += HandleOnSongPositionInSecondsSet;

		MessageHandler.Register(MessageHandler.MessageType.ExerciseDefinitionChanged, HandleExerciseDefinitionChanged);
		MessageHandler.Register(MessageHandler.MessageType.ExerciseEventEvaluationsChanged, HandleExerciseEventEvaluationsChanged);
	}

	/// <summary>
	/// A seek clears the trail and restarts its lookahead from zero, so particles don't streak from
	/// the old position to the new one.
	/// </summary>
	private void HandleOnSongPositionInSecondsSet (float newSongPositionSeconds)
	{
		ResetBallTrajectory();
	}

	private void OnDestroy ()
    {
		UICamera.onScreenResize -= OnScreenSizeChanged;
		UnregisterSingleton();

		if (exerciseAudioTrack != null) {
			exerciseAudioTrack.OnSongPositionInSecondsSet -= HandleOnSongPositionInSecondsSet;
		}

		MessageHandler.Unregister(MessageHandler.MessageType.ExerciseDefinitionChanged, HandleExerciseDefinitionChanged);
		MessageHandler.Unregister(MessageHandler.MessageType.ExerciseEventEvaluationsChanged, HandleExerciseEventEvaluationsChanged);
	}

	/// <summary>
	/// The steps run in order on purpose. Old blocks are returned first and the window is reset, so
	/// the next Update rebuilds it against the new song. The mapping must exist before the ball
	/// path, the labels and the beat grid, because each converts times to x positions.
	/// </summary>
	private void HandleExerciseDefinitionChanged (System.Object sender, string info)
    {
		ClearAllCurrentlyShownEvents();
		TimeToPositionMapper.CreateMappingFromExerciseSong(exerciseSong);
		PrepareBallPositionInterpolator();
        PrepareChordBlockNames();
		beatGridRef.ReloadSparseBlocks();
	}

    /// <summary>
    /// Builds chordBlockLabels with exactly one entry per event, so it can be indexed by event id.
    /// For events C, C, G in one measure the result is [C], empty, [G].
    /// </summary>
    private void PrepareChordBlockNames ()
    {
        chordBlockLabels.Clear();

        int eventCount = exerciseSong.getNumberOfTrackEvents();
        int latestChordNameEventId = -1;
        TempoTrack tempoTrack = ExerciseAPI.getTempoTrack();

        // Chord name labels are measure specific, and they're added on top of the gtr strings.
        // For the first chord in each measure a label should be shown.
        for (int i = 0 ; i < eventCount ; i++) {

            string chordName = exerciseSong.getExerciseEventShortName(i);
            // A null entry is safe because ShowChord only reads labels for events that
            // ShouldUseChord accepts, and those always have a name.
            bool notPartOfChord = string.IsNullOrEmpty(chordName);

            // Notes not part of a chord should be ignored
            if (notPartOfChord) {
                chordBlockLabels.Add(null);
                continue;
            }

            if (latestChordNameEventId == -1) {

                // First event is always part of a chord
                chordBlockLabels.Add(new ChordLabel(chordName));
                latestChordNameEventId = i;
                continue;
            }

            // It's no longer the first event that contains a chord,
            // so let's see if it contains a chord that's different than the previous one

            string prevChordName = exerciseSong.getExerciseEventShortName(latestChordNameEventId);

            // Compares against the last event that got a visible label, not the event just before,
            // so chordless events in between don't cause a repeat.
            if (prevChordName != chordName) {
                
                // Ok, a new chord is being shown here, let's add it and store the latest one
                chordBlockLabels.Add(new ChordLabel(chordName));
                latestChordNameEventId = i;
                continue;
            }

            // Ah so now the chord hasn't changed, and we're in the middle
            // of a part of tab that does contain chords.
            // Check if it's the first chord on a measure, if so display the chord name.

            float prevPlaybackTime = exerciseSong.getExerciseEventStartTime(latestChordNameEventId);
            // Positions feed only the spacing test below; measure indices come from song times.
            float prevPosition = TimeToPositionMapper.GetPositionForPlaybackTime(prevPlaybackTime);
            float playbackTime = exerciseSong.getExerciseEventStartTime(i);
            float position = TimeToPositionMapper.GetPositionForPlaybackTime(playbackTime);
            int currentMeasureId = tempoTrack.GetMeasureIndex(playbackTime);
            int prevMeasureId = tempoTrack.GetMeasureIndex(prevPlaybackTime);
            // A repeated chord is labelled again only when it falls in a new measure and lies more
            // than 8 x units past the last label. For example, a label at x = 40 allows a repeat
            // at x = 49 but not at x = 47, even across a barline.
            bool measureHasChanged = currentMeasureId != prevMeasureId;

            // First block on a measure that contains the same and unchanged chord name.
            // Let's display that name once again so the user knows what the new chord is.
            if (measureHasChanged && position > prevPosition + 8) {
                chordBlockLabels.Add(new ChordLabel(chordName));
                latestChordNameEventId = i;
                continue;
            }

            // No sensible chord name to be displayed yet, so add an empty label which should be ignored.
            chordBlockLabels.Add(new ChordLabel(string.Empty, string.Empty));
        }
    }

	/// <summary>
	/// Rebuilds the path the ball follows: beat points at rest height before the first event, then
	/// one hit point per event at its start time, bracketed by the same sentinels as in Awake.
	/// Points are added in ascending time as long as beat and event times ascend.
	/// </summary>
	private void PrepareBallPositionInterpolator ()
	{
		ballPositionInterpolator.ClearPoints();
		ballPositionInterpolator.AddPoint(new TrajectoryInterpolator.TimeAndPosition(-100f, Vector3.zero));

		int eventCount = exerciseSong.getNumberOfTrackEvents();
		// Rest height puts the ball's bottom on the top of the beat-grid blocks.
		float ballRestHeight = beatGridRef.GetBlocksTopYPosition() + ballRadius;

		// Before the first event the ball bounces on the beats
		if (eventCount > 0) {

			// Beats later than 0.1 s before the first event are skipped, so a beat point can't sit
			// almost on top of the first hit and produce a near-zero arc.
			float firstEventTime = exerciseSong.getExerciseEventStartTime(0) - 0.1f;
			TempoTrack tempoTrack = ExerciseAPI.getTempoTrack();
			float[] beatPositions = tempoTrack.GetBeatPositions();

			for (int i = 0; i < beatPositions.Length; ++i) {

				float beatTime = beatPositions[i];
				if (beatTime >= firstEventTime) {
					break;
				}

				float beatPositionX = TimeToPositionMapper.GetPositionForPlaybackTime(beatTime);
				ballPositionInterpolator.AddPoint(new TrajectoryInterpolator.TimeAndPosition(beatTime, new Vector3(beatPositionX, ballRestHeight, 0f)));
			}
		}

		// Event hit points use y = ballRadius, not the rest height used for beats.
		for (int eventId = 0; eventId < eventCount; ++eventId) {
			Vector3 hitPosition = GetBallHitPositionForEvent(eventId);
			float playbackTime = exerciseSong.getExerciseEventStartTime(eventId);
			ballPositionInterpolator.AddPoint(new TrajectoryInterpolator.TimeAndPosition(playbackTime, hitPosition));
		}

		ballPositionInterpolator.AddPoint(new TrajectoryInterpolator.TimeAndPosition(10000f, Vector3.zero));
	}

    /// <summary>
    /// X comes from the event start time. For chords, Z is the centre of the played string span,
    /// matching the chord block's depth. For single notes, Z is the depth of the highest-index
    /// played string.
    /// </summary>
    public Vector3 GetBallHitPositionForEvent (int eventId)
    {
        int lowestStringPlayedInChord = 0;
        int highestStringPlayedInChord = 5;

        sbyte[] assignedFretNumbers = exerciseSong.getFrets(eventId);
        exerciseSong.getStringRangeInChord(assignedFretNumbers, out lowestStringPlayedInChord, out highestStringPlayedInChord);

        // The same test ShowEvent uses, so the ball lands where the drawn block actually is.
        bool chordIsUsed = ShouldUseChord(eventId);

        float hitPosZ = 0;
        if (chordIsUsed) {
            float stringSpanWidth = 1;
            GetBlockPositionOnStrings(lowestStringPlayedInChord, highestStringPlayedInChord, out stringSpanWidth, out hitPosZ);
        } else {
            hitPosZ = gtrStringsRef.GetGuitarStringObjects() [highestStringPlayedInChord].transform.localPosition.z;
        }

        float playbackTime = exerciseSong.getExerciseEventStartTime(eventId);
        float hitPosX = TimeToPositionMapper.GetPositionForPlaybackTime(playbackTime);

        return new Vector3(hitPosX, ballRadius, hitPosZ);
    }

    /// <summary>
    /// Does nothing while user feedback is disabled. Otherwise, for each event index the song
    /// reports, an evaluated event is coloured by its correctness, and an event that is no longer
    /// evaluated gets its original colours back.
    /// </summary>
    private void HandleExerciseEventEvaluationsChanged (System.Object sender, string info)
    {
		if (MainGameplayController.Instance.NoFeedbackToUser)
        {
			return;
		}

		List<int> incorrectEventIds = exerciseSong.getTrackEventIndicesEvaluated();
		int evalChangeCount = incorrectEventIds.Count;

		for (int i = 0 ; i < evalChangeCount ; ++i) {
			
			int evalChangeEventId = incorrectEventIds[i];
			// SetEventColor and SetOriginalBlockColorsForEvent ignore events not on screen, so
			// this pass only recolours visible blocks; a block shown later starts with its
			// original colours.
			bool hasPendingEvaluation = exerciseSong.isExerciseEventEvaluated(evalChangeEventId);

			if (hasPendingEvaluation) {
				bool noteWasCorrectlyPlayed = exerciseSong.isExerciseEventCorrect(evalChangeEventId, true);

				Color blockColor = (noteWasCorrectlyPlayed)? (tabColors.successfullChordBlockColor) : (tabColors.failedChordBlockColor);

				SetEventColor(evalChangeEventId, blockColor);
			} else {
				SetOriginalBlockColorsForEvent(evalChangeEventId);
			}
		}
	}

	/// <summary>
	/// Order matters: UpdateCameraPosition sets BlocksPlaybackPositionTime and the camera x that
	/// the window, bounce and ball steps read in the same frame.
	/// </summary>
	private void Update ()
    {
		if (exerciseAudioTrack == null) {
			return;
		}
		
		UpdateCameraPosition();
		UpdateBlocksThatShouldBeShown();
		UpdateBlockBouncing();
		UpdateBallPosition();
	}

	/// <summary>
	/// Places the ball on the path at the current time and the trail at the eased lookahead time.
	/// Emission runs only while the trail moves forward by less than one unit per frame, so seeks
	/// and backward jumps leave no streak. The particle system is paused or resumed to follow audio
	/// playback.
	/// </summary>
	private void UpdateBallPosition ()
	{
		ballTransform.localPosition = GetBallTrajectoryPositionAtTime(BlocksPlaybackPositionTime);

		currentTrajectoryAheadSeconds += 0.02f;
		if (currentTrajectoryAheadSeconds > trajectoryAheadSeconds) {
			currentTrajectoryAheadSeconds = trajectoryAheadSeconds;
		}

		Vector3 particlesPosition = GetBallTrajectoryPositionAtTime(BlocksPlaybackPositionTime + currentTrajectoryAheadSeconds);
		ballTrajectoryParticles.localPosition = particlesPosition;

		float particlesMovementX = particlesPosition.x - previousParticlesX;
		previousParticlesX = particlesPosition.x;

		ballParticleSystem.enableEmission = particlesMovementX > 0f && particlesMovementX < 1f;

		bool particlesArePlaying = ballParticleSystem.isPlaying;
		bool audioIsPlaying = exerciseAudioTrack.GetPlaybackStatus() == ExerciseAudioTrack.PlaybackStatus.Playing;

		// Pause rather than Stop keeps existing particles frozen in place while audio is paused.
		if (particlesArePlaying && !audioIsPlaying) {
			ballParticleSystem.Pause();
		} else if (!particlesArePlaying && audioIsPlaying) {
			ballParticleSystem.Play();
		}
	}

	/// <summary>
	/// Also called from the seek handler; clearing particles and the lookahead keeps the trail from
	/// spanning the jump.
	/// </summary>
	public void ResetBallTrajectory ()
	{
		ballParticleSystem.Clear();
		currentTrajectoryAheadSeconds = 0f;
	}

	/// <summary>
	/// Finds the path segment around the time and blends linearly between its two points, then adds
	/// a parabolic hop. For a 0.5 s gap at its midpoint: progress 0.5, arc 1, multiplier 1.5, so y
	/// rises 1.5 above the straight line. Out-of-range point ids give the origin.
	/// </summary>
	private Vector3 GetBallTrajectoryPositionAtTime (float time)
	{
		int nextPointId = 0;
		int currentPointId = ballPositionInterpolator.FindCurrentAndNextPointIds(time, out nextPointId);
		int pointCount = ballPositionInterpolator.points.Count;

		if (nextPointId >= pointCount || currentPointId >= pointCount) {
			return Vector3.zero;
		}

		List<TrajectoryInterpolator.TimeAndPosition> points = ballPositionInterpolator.points;

		float progress = TrajectoryInterpolator.ToNormalizedRange(time, points[currentPointId].time, points[nextPointId].time);
		Vector3 position = TrajectoryInterpolator.InterpolateOnLine(points[currentPointId].position, points[nextPointId].position, progress);

		float trajectoryHeight = GetTrajectoryHeight(progress);
		float distanceBetweenPointsSeconds = points[nextPointId].time - points[currentPointId].time;
		float heightMultiplier = GetBallHeightMultiplier(distanceBetweenPointsSeconds);

		position.y += trajectoryHeight * heightMultiplier;
		return position;
	}

	/// <summary>
	/// A parabola that is 0 at x = 0 and x = 1 and peaks at 1 when x = 0.5; for x = 0.25 it returns
	/// 0.75.
	/// </summary>
	private static float GetTrajectoryHeight (float x)
	{
		return (4f - 4f * x) * x;
	}

	private static float GetTrajectoryHeightDerivate (float x)
	{
		return 4f - 8f * x;
	}

	/// <summary>
	/// Three height units per second of gap, capped at ballMaxHeight: a 1 s gap gives 3, and a 2 s
	/// gap gives 6, which is capped to 5.
	/// </summary>
	private static float GetBallHeightMultiplier (float distanceBetweenPointsSeconds)
	{
		float multiplier = 3f * distanceBetweenPointsSeconds;
		if (multiplier > ballMaxHeight) {
			multiplier = ballMaxHeight;
		}
		return multiplier;
	}

	/// <summary>
	/// Does nothing for an empty song. Otherwise it calls ShowEventsOnRange only when the window's
	/// first or last index changed, so steady frames cost only the two index searches.
	/// </summary>
	private void UpdateBlocksThatShouldBeShown ()
    {
		int listCount = exerciseSong.getNumberOfTrackEvents();

		if (listCount == 0) {
			return;
		}

		int firstId = GetFirstEventIdToShow();
		int lastId = GetLastEventIdToShow();

		if (firstId != previousFirstEventId || lastId != previousLastEventId) {

			ShowEventsOnRange(firstId, lastId, previousFirstEventId, previousLastEventId);

			previousFirstEventId = firstId;
			previousLastEventId = lastId;
		}
	}

	/// <summary>
	/// Callers must check currentlyShowingEvents first, because Dictionary.Add throws on a
	/// duplicate key. New blocks start with their original colours, not any evaluation colour.
	/// </summary>
	private void ShowEvent (int eventId) {
		
		bool useChord = ShouldUseChord(eventId);
		GameObject block = null;

		if (useChord) {
			block = ShowChord(eventId);
		} else {
			block = ShowNoteGroup(eventId);
		}
		
		SetEventXPosition(block.transform, eventId);
		
		currentlyShowingEvents.Add(eventId, block);

		SetOriginalBlockColorsForEvent(eventId);
	}

	/// <summary>
	/// Takes a note group from the pool and reserves one note per played string. Each note gets its
	/// string depth, a width matching the event duration, a fret label, and expression and slide
	/// info from the Guitar Pro beat at the same index and its neighbours. Both loops skip unplayed
	/// strings the same way, so note indices line up.
	/// </summary>
	private GameObject ShowNoteGroup (int eventId)
    {
		GameObject block = noteGroupPool.GetFromPool();
		SingleNoteGroup noteGroup = block.GetComponent<SingleNoteGroup>();

		Transform tr = block.transform;
		tr.parent = tabBlocksParent;
		tr.localScale = Vector3.one;
		GameObjectUtility.SetTransformLocalPositionY(0, tr);
		GameObjectUtility.SetTransformLocalPositionZ(0, tr);
		
		sbyte[] assignedFretNumbers = exerciseSong.getFrets(eventId);
		
		int noteCount = exerciseSong.getNumberOfPlayedStrings(assignedFretNumbers);
		int currentNoteIndex = 0;
		
		GameObject[] gtrStrings = gtrStringsRef.GetGuitarStringObjects();
		// A negative fret means the string is not played; played strings are packed into
		// noteZPositions from index 0.
		for (int i = 0; i < assignedFretNumbers.Length; ++i) {
			
			int assignedFretNumber = assignedFretNumbers[i];
			bool stringNotPlayed = assignedFretNumber < 0;
			
			if (stringNotPlayed) {
				continue;
			}
			
			noteZPositions[currentNoteIndex] = gtrStrings[i].transform.localPosition.z;
			++currentNoteIndex;
		}
		
		// Reserved before the depths are applied, so the group has exactly noteCount notes for the
		// shared six-slot buffer.
		noteGroup.ReserveNotes(noteCount);
		noteGroup.SetNoteZPositions(noteZPositions);
		
		float noteGroupWidth = GetBlockWidth(eventId);
		
		GuitarProDataMapper guitarProDataMapper = MainGameplayController.Instance.LoadedGuitarProNotes;
		PhoneGuitarTab.Tablature.GuitarPro.Beat prevGuitarProBeat = null;
		PhoneGuitarTab.Tablature.GuitarPro.Beat currGuitarProBeat = null;
		PhoneGuitarTab.Tablature.GuitarPro.Beat nextGuitarProBeat = null;
		
		// Guitar Pro beats are matched to events by index. They are used only when loaded and when
		// the index exists; otherwise the notes get null effects and a slide distance of zero.
		if (guitarProDataMapper != null && eventId < guitarProDataMapper.LoadedGuitarProBeats.Count) {
			
			currGuitarProBeat = guitarProDataMapper.LoadedGuitarProBeats[eventId];
			
			if (eventId > 0) {
				prevGuitarProBeat = guitarProDataMapper.LoadedGuitarProBeats[eventId - 1];
			}
			
			if (eventId < guitarProDataMapper.LoadedGuitarProBeats.Count - 1) {
				nextGuitarProBeat = guitarProDataMapper.LoadedGuitarProBeats[eventId + 1];
			}
		}
		
		currentNoteIndex = 0;
		for (int j = 0; j < assignedFretNumbers.Length; ++j) {
			
			bool stringIsNotPlayed = assignedFretNumbers[j] < 0;
			
			if (stringIsNotPlayed) {
				continue;
			}
			
			var prevNote = GuitarProDataMapper.GetNoteOnString(prevGuitarProBeat, j);
			var currNote = GuitarProDataMapper.GetNoteOnString(currGuitarProBeat, j);
			var nextNote = GuitarProDataMapper.GetNoteOnString(nextGuitarProBeat, j);

			bool partOfPrevSlide = !GuitarProDataMapper.HasAnyTyingExpression(prevNote);
			bool partOfNextSlide = !GuitarProDataMapper.HasAnyTyingExpression(currNote);
			int slideDistance = 0;

			if (currNote != null && nextNote != null) {
				// Fret difference to the next beat on the same string; going from fret 5 to fret 7
				// gives 2.
				slideDistance = nextNote.FretNumber - currNote.FretNumber;
			}

			SingleNote3DBlock singleNote3DBlock = noteGroup.SingleNote3DBlocks[currentNoteIndex];
			singleNote3DBlock.SetNoteWidth(noteGroupWidth, partOfPrevSlide, partOfNextSlide);

			sbyte assignedFret = assignedFretNumbers[j];
			
			// Frets of 32 or more keep whatever label text the pooled note already had.
			if (assignedFret < fretTextCache.Length) {
				singleNote3DBlock.SetFretLabelText(fretTextCache[assignedFret]);
			}
			
			PhoneGuitarTab.Tablature.GuitarPro.EffectsOnNote beatEffects = null;
			if (currNote != null) {
				beatEffects = currNote.Effects;
			}
			
			singleNote3DBlock.expression.ShowExpression(beatEffects, slideDistance);
			
			++currentNoteIndex;
		}
		
		return block;
	}

	/// <summary>
	/// Recolours a visible block with a single colour, through the chord or note-group component
	/// chosen by the same ShouldUseChord test that built it.
	/// </summary>
	public void SetEventColor (int eventId, Color color)
    {
		if (currentlyShowingEvents.ContainsKey(eventId) == false) {
			return;
		}

		bool useChord = ShouldUseChord(eventId);
		if (useChord) {
			
			TabChordBlock tabChordBlock = currentlyShowingEvents[eventId].GetComponent<TabChordBlock>();
			tabChordBlock.SetColor(color);
			
		} else {
			
			SingleNoteGroup noteGroup = currentlyShowingEvents[eventId].GetComponent<SingleNoteGroup>();
			noteGroup.SetOneColorForAllNotes(color);
		}
	}

	/// <summary>
	/// Chord blocks take a colour from their chord name. Note groups take one colour per played
	/// string from its finger number, packed in the same order ShowNoteGroup used, so each colour
	/// reaches its matching note.
	/// </summary>
	public void SetOriginalBlockColorsForEvent (int eventId)
    {
		if (currentlyShowingEvents.ContainsKey(eventId) == false) {
			return;
		}
		
		bool useChord = ShouldUseChord(eventId);
	
		if (useChord) {

			string chordName = exerciseSong.getExerciseEventShortName(eventId);			
			Color32 tabBeatColor = tabColors.GetColorForChordName(chordName);

			TabChordBlock tabChordBlock = currentlyShowingEvents[eventId].GetComponent<TabChordBlock>();
			tabChordBlock.SetColor(tabBeatColor);

		} else {

			int currentNoteColorIndex = 0;

			sbyte[] assignedFretNumbers = exerciseSong.getFrets(eventId);
			sbyte[] assignedFingerNumbers = exerciseSong.getFingers(eventId);

			for (int i = 0; i < assignedFretNumbers.Length; ++i) {
				
				var assignedFretNumber = assignedFretNumbers[i];
				
				if (assignedFretNumber < 0) {
					continue;
				}
				
				var assignedFingerNumber = assignedFingerNumbers[i];

				// Uses the shared static buffer; slots past the played-note count keep colours
				// from earlier calls.
				noteColors[currentNoteColorIndex] = tabColors.GetColorForFingerId(assignedFingerNumber);
				
				++currentNoteColorIndex;
			}
			
			SingleNoteGroup noteGroup = currentlyShowingEvents[eventId].GetComponent<SingleNoteGroup>();
			noteGroup.SetNoteColors(noteColors);
		}
	}

	/// <summary>
	/// Takes a chord block from the pool, places it at the depth centred on its string span and
	/// sizes it to the event's duration and span. It then attaches the precomputed label for this
	/// event.
	/// </summary>
	private GameObject ShowChord (int eventId)
    {
		GameObject block = chordPool.GetFromPool();

		Transform tr = block.transform;
		tr.parent = tabBlocksParent;
		tr.localScale = Vector3.one;

		int lowestFretInChord = 0;
		int highestFretInChord = 5;

		sbyte[] assignedFretNumbers = exerciseSong.getFrets(eventId);

		exerciseSong.getStringRangeInChord(assignedFretNumbers, out lowestFretInChord, out highestFretInChord);

		float chordStringSpanWidth = 1;
		float blockDepthPosition = 0;
		
		GetBlockPositionOnStrings(lowestFretInChord, highestFretInChord, out chordStringSpanWidth, out blockDepthPosition);

		GameObjectUtility.SetTransformLocalPositionY(0, tr);
		GameObjectUtility.SetTransformLocalPositionZ(blockDepthPosition, tr);

		// Shortened by 0.1 so back-to-back chords leave a visible gap.
		float blockWidth = GetBlockWidth(eventId) - 0.1f;

		TabChordBlock chordBlockScript = block.GetComponent<TabChordBlock>();
		chordBlockScript.SetBlockWidth(blockWidth);
		chordBlockScript.SetChordBlockStringSpan(chordStringSpanWidth);

		SetChordNameToBlock(eventId, chordBlockScript);

		return block;
	}

	/// <summary>
	/// Requires PrepareChordBlockNames to have run for the current song, since it indexes
	/// chordBlockLabels by event id.
	/// </summary>
	private void SetChordNameToBlock (int eventId, TabChordBlock block)
    {
		ChordLabel label = chordBlockLabels[eventId];
		block.SetChordTextLabels(label.mainLabel, label.secondaryLabel);
	}

	private void SetEventXPosition (Transform tr, int eventId)
    {
		float xPos = GetEventXPosition(eventId);
		GameObjectUtility.SetTransformLocalPositionX(xPos, tr);
	}

	public float GetEventXPosition (int eventId)
    {
		float playbackTime = exerciseSong.getExerciseEventStartTime(eventId);
		float xPos = TimeToPositionMapper.GetPositionForPlaybackTime(playbackTime);
		return xPos;
	}

	/// <summary>
	/// Span width is the distance from the lowest to the highest played string plus one more string
	/// gap. Depth centres the block on the middle of that range. With six strings, halfBlockDepth
	/// is 2.5: strings 0 to 5 centre at 2.5 and give depth 0, while strings 0 to 1 centre at 0.5
	/// and give 2 string gaps.
	/// </summary>
	public void GetBlockPositionOnStrings (int lowestStringInChord, int highestStringInChord, out float chordStringSpanWidth, out float blockDepthPosition)
    {
		float halfStringDistance = gtrStringsRef.DistanceBetweenStrings;

		chordStringSpanWidth = gtrStringsRef.GetDistanceBetweenStrings(lowestStringInChord, highestStringInChord);
		chordStringSpanWidth += halfStringDistance;

		float halfBlockDepth = 0.5f * (gtrStringsRef.StringCount - 1);
		
		blockDepthPosition = (-( (lowestStringInChord + highestStringInChord) * 0.5f) + halfBlockDepth) * halfStringDistance;
	}

	/// <summary>
	/// Length along x between the mapped start and end of the event, so it follows whatever spacing
	/// the time mapper uses.
	/// </summary>
	public float GetBlockWidth (int eventId)
    {
		float playbackTime = exerciseSong.getExerciseEventStartTime(eventId);
		float duration = exerciseSong.getExerciseEventDuration(eventId);
		
		float currentPositionX = TimeToPositionMapper.GetPositionForPlaybackTime(playbackTime);
		float nextPositionX = TimeToPositionMapper.GetPositionForPlaybackTime(playbackTime + duration);
		
		float blockLength = nextPositionX - currentPositionX;
		return blockLength;
	}

	/// <summary>
	/// An event is drawn as a chord block only when it plays more than one string and has a short
	/// name; a named single-string event becomes a note group.
	/// </summary>
	public bool ShouldUseChord (int eventId)
    {
		// Get any chord on the current beat position
		string chord = exerciseSong.getExerciseEventShortName(eventId);
		
		// Get number of notes in an event
		int notesInChord = exerciseSong.getNumberOfPlayedStringsInEvent(eventId);
        
        bool hasChord = notesInChord > 1 && !string.IsNullOrEmpty(chord);
        
        return hasChord;
	}
	
	
	
	
	
	/**
	 *	Display to User Handling
	 *********************************************************/

	private void ClearAllCurrentlyShownEvents ()
    {
		// Keys are copied first because removing entries while enumerating a Dictionary throws.
		// Resetting the previous window to -1 makes the next Update see a change and repopulate.
		int keyCount = currentlyShowingEvents.Count;

		if (keyCount == 0) {
			return;
		}

		int[] keys = new int[keyCount];
		currentlyShowingEvents.Keys.CopyTo(keys, 0);

		for (int i = 0; i < keyCount; ++i) {
			RemoveCurrentlyShownEvent(keys[i]);
		}

		previousFirstEventId = -1;
		previousLastEventId = -1;
	}

	/// <summary>
	/// Ids not on screen are ignored, which lets range loops pass over ids that were never shown,
	/// including -1.
	/// </summary>
	private void RemoveCurrentlyShownEvent (int idToRemove)
    {
		if (currentlyShowingEvents.ContainsKey(idToRemove) == false) {
			return;
		}

		GameObject blockToRemove = currentlyShowingEvents[idToRemove];
		currentlyShowingEvents.Remove(idToRemove);

		// The pool is picked by whether a SingleNoteGroup component is present, and note groups
		// drop their notes before going back.
		SingleNoteGroup noteGroup = blockToRemove.GetComponent<SingleNoteGroup>();
		bool isNoteGroup = noteGroup != null;
		if (isNoteGroup) {
			noteGroup.ReserveNotes(0);
		}

		GameObjectPool pool = (isNoteGroup)? (noteGroupPool) : (chordPool);
		pool.ReturnToPool(blockToRemove);

		blockToRemove.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Removes ids below the new first and above the new last, then shows any id in the new range
	/// that is missing. Moving from 10–20 to 12–23 removes 10 and 11 and adds 21 to 23, leaving 12
	/// to 20 untouched.
	/// </summary>
	private void ShowEventsOnRange (int firstEventId, int lastEventId, int previousFirstId, int previousLastId)
    {
		// Remove any elements that should no longer be shown

		for (int i = previousFirstId; i < firstEventId; ++i) {
			RemoveCurrentlyShownEvent(i);
		}

		for (int i = previousLastId; i > lastEventId; --i) {
			RemoveCurrentlyShownEvent(i);
		}

		// Add any missing elements that should be shown now

		for (int id = firstEventId; id <= lastEventId; ++id) {

			if (currentlyShowingEvents.ContainsKey(id)) {
				continue;
			}

			ShowEvent(id);
		}
	}

	/// <summary>
	/// Walks back from the last started event while its end x still lies within 18 units left of
	/// the camera. It stops on the first event that ends further left, and that event is still
	/// shown. If nothing has started yet, it returns 0.
	/// </summary>
	private int GetFirstEventIdToShow ()
    {
		int firstId = exerciseSong.getLastStartedExerciseEventIndex();

		if (firstId == -1) {
			return 0;
		}

		float firstPositionX = main3DCameraTransform.localPosition.x - 18f;

		while (firstId > 0) {

			float eventPositionX = TimeToPositionMapper.GetPositionForPlaybackTime( exerciseSong.getExerciseEventEndTime(firstId) );
			if (eventPositionX < firstPositionX) {
				break;
			}

			firstId--;
		}

		return firstId;
	}

	/// <summary>
	/// Walks forward from the next event while its start x lies within 18 units right of the
	/// camera, so one event past that edge is included. The result is clamped to the last index,
	/// and if there is no next event it returns the last index.
	/// </summary>
	private int GetLastEventIdToShow ()
    {
		int lastId = exerciseSong.getNextExerciseEventIndex();
		int lastEventId = exerciseSong.getNumberOfTrackEvents() - 1;

		if (lastId == -1) {
			return lastEventId;
		}

		float lastPositionX = main3DCameraTransform.localPosition.x + 18f;

		while (lastId < lastEventId) {

			float eventPositionX = TimeToPositionMapper.GetPositionForPlaybackTime( exerciseSong.getExerciseEventStartTime(lastId) );
			if (eventPositionX > lastPositionX) {
				break;
			}

			lastId++;
		}

		if (lastId >= lastEventId) {
			return lastEventId;
		}

		return lastId;
	}

	/// <summary>
	/// Bounces only during playback, and only once per started event. If the event has no block
	/// yet, lastBouncedEventId stays unchanged, so the bounce is tried again next frame.
	/// </summary>
	private void UpdateBlockBouncing ()
    {
		if (exerciseAudioTrack.GetPlaybackStatus() != ExerciseAudioTrack.PlaybackStatus.Playing) {
			return;
		}

		int visualEventId = exerciseSong.getLastStartedExerciseEventIndex();

		if (visualEventId == lastBouncedEventId) {
			return;
		}

		GameObject eventToBounce;

		if (currentlyShowingEvents.TryGetValue(visualEventId, out eventToBounce)) {

			lastBouncedEventId = visualEventId;

			TabBlockBouncer bouncer = eventToBounce.GetComponent<TabBlockBouncer>();
			bouncer.DoVerticalBounce(-0.2f);
		}
	}

	/// <summary>
	/// The camera is placed ahead of the playhead by the lookahead offset, while the strings sit
	/// exactly at the playhead.
	/// </summary>
	private void UpdateCameraPosition ()
    {
		BlocksPlaybackPositionTime = exerciseAudioTrack.CurrentSongPositionSec();
		float cameraPositionX = TimeToPositionMapper.GetPositionForPlaybackTime(BlocksPlaybackPositionTime);

		SetCameraPositionX(cameraPositionX + cameraPositionLookaheadPositionOffset);

        // moving the strings, makes sure the strings moves with the camera
		GameObjectUtility.SetTransformLocalPositionX(cameraPositionX, gtrStringsRef.transform);
	}

	private void SetCameraPositionX (float xPos)
    {
		GameObjectUtility.SetTransformLocalPositionX(xPos, main3DCameraTransform);
	}

	/// <summary>
	/// The lookahead grows with screen width: 1920×1080 gives about 1.78 × 2 ≈ 3.56 units.
	/// </summary>
	private void OnScreenSizeChanged ()
    {
		float aspectRatio = (float)Screen.width / (float)Screen.height;
		cameraPositionLookaheadPositionOffset = aspectRatio * 2f;
	}

    /// <summary>
    /// Splits a chord name for display into a main part and a secondary part.
    /// </summary>
    private class ChordLabel
    {
        public string mainLabel;
        public string secondaryLabel;

        public ChordLabel (string main, string secondary)
        {
            mainLabel = main;
            secondaryLabel = secondary;
        }

        /// <summary>
        /// The first character becomes the main label and the rest the secondary one: "Am7" gives
        /// "A" and "m7", and "C#" gives "C" and "#". An empty name throws in Substring.
        /// </summary>
        public ChordLabel (string fullChordName)
        {
            mainLabel = fullChordName.Substring(0, 1);
            secondaryLabel = string.Empty;

            if (fullChordName.Length > 1) {
                secondaryLabel = fullChordName.Substring(1);
            }
        }
    }
}
