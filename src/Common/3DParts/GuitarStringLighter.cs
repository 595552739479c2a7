/*
 * Each frame works out a target light colour for every string from the exercise song and sends it
 * to each GuitarStringLightSetterToRenderer. Update fills nextStringColors in layers: first the
 * strings of the upcoming event, then the active event fading from lightUpColor towards
 * clearColor, then a wrongly played string. ApplyUpdatedColors then pushes only the colours that
 * differ from updatedStringColors. SetSkipUpdate halts this per-frame work, and the wrong-string
 * handling also starts and stops vibration through GtrStringObjects.
 */
using UnityEngine;

public class GuitarStringLighter : SingletonBehaviour<GuitarStringLighter>
{
	public GuitarStringLightSetterToRenderer[] guitarStringLightSetters;

	public Color lightUpColor     = new Color(0, 1, 0, 0.5f);
	public Color upcomingColor    = new Color(0.5f, 0.5f, 0, 0.5f);
	public Color clearColor       = new Color(0, 0, 0, 0.5f);
	public Color wrongStringColor = new Color(1, 0, 0, 0.5f);

	/// <summary>
	/// Colours requested this frame, while updatedStringColors holds what was last sent to the
	/// setters. Both start black, so the first clearColor differs in alpha and is sent.
	/// </summary>
	private Color[] nextStringColors;
	private Color[] updatedStringColors;
	private bool skipUpdate;

	private GtrStringObjects gtrStringsRef;

	/// <summary>
	/// Starts at -2, so the first evaluated index, even -1, differs and triggers the wrong-string
	/// check.
	/// </summary>
	private int previousHighlighterWrongStringEventId = -2;
	private int currentWrongStringId = -1;


	private void Awake()
	{
		RegisterSingleton();
		nextStringColors = new Color[DrasarenData.STANDARD_GUITAR_STRING_COUNT];
		updatedStringColors = new Color[DrasarenData.STANDARD_GUITAR_STRING_COUNT];
		for(int i = 0; i < updatedStringColors.Length; i++)
		{
			updatedStringColors[i] = Color.black;
			nextStringColors[i] = Color.black;
		}
	}

	private void Start()
	{
		gtrStringsRef = FindObjectOfType(typeof(GtrStringObjects)) as GtrStringObjects;

		ClearAllStrings();
	}

	private void OnDestroy()
	{
		UnregisterSingleton();
	}

	public void SetSkipUpdate(bool skip)
	{
		skipUpdate = skip;
	}

	private void Update()
	{
		if(skipUpdate)
		{
			return;
		}

		ExerciseSong exerciseSong = LanleTor.ExerciseAPI.getSong();
		if(exerciseSong == null)
		{
			return;
		}

		// Mark the strings of the upcoming ball event.
		int upcomingBallEventId = exerciseSong.getNextExerciseEventIndex();
		if(upcomingBallEventId >= 0)
		{
			sbyte[] upcomingStringIds = exerciseSong.getFrets(upcomingBallEventId);
			for(int i = 0; i < upcomingStringIds.Length; i++)
			{
				// Skipping the wrong string keeps its wrong-string colour from being overwritten
				// by the upcoming-event colours.
				if( i != currentWrongStringId )
				{
					if(upcomingStringIds[i] >= 0)
					{
						SetColorsForString(i, upcomingColor);
					}
					else
					{
						SetColorsForString(i, clearColor);
					}
				}
			}
		}
		else
		{
			ClearAllStrings();
		}

		// Light up the strings of the currently active ball event.
		int[] activeBallEventIds = exerciseSong.getTrackEventIndicesBeingPlayed();
		int activeBallEventId = activeBallEventIds[0];
		if(activeBallEventId >= 0)
		{
			float eventStartTime = exerciseSong.getExerciseEventStartTime(activeBallEventId);
			ExerciseAudioTrack track = LanleTor.ExerciseAPI.getExerciseAudioTrack();
			// The glow grows at twice the time since the event started and is capped at 0.8. At
			// 0.25 s it is 0.5, halfway between lightUpColor and clearColor, and from 0.4 s on it
			// stays at 0.8.
			float glowRatio = (track.CurrentSongPositionSec() - eventStartTime) * 2f;
			glowRatio = Mathf.Clamp(glowRatio, 0f, 0.8f);
			sbyte[] ballCenterStringIds = exerciseSong.getFrets(activeBallEventId);
			Color targetColor = Color.Lerp(lightUpColor, clearColor, glowRatio);

			for(int i = 0; i < ballCenterStringIds.Length; i++)
			{
				if(ballCenterStringIds[i] >= 0)
				{
					SetColorsForString(i, targetColor);
				}
			}
		}

		if(upcomingBallEventId < 0 && activeBallEventId < 0)
		{
			ClearAllStrings();
		}

		int highlighterWrongStringEventId = exerciseSong.getLastEvaluatedExerciseEventIndex();
		// The previous id is stored only when a wrong string is found. For an evaluated event
		// without one, this block therefore runs again every frame and clears the wrong mark.
		if(previousHighlighterWrongStringEventId != highlighterWrongStringEventId)
		{
			// Highlight string as wrong.
			if(gtrStringsRef != null)
			{
				// Stops the vibration of the string marked before; with -1 the call does nothing.
				gtrStringsRef.PlayStringAnimation(currentWrongStringId, "idle");
			}

			currentWrongStringId = -1;

			int guitarType, wrongStringId;
			if(exerciseSong.isPlayedOnWrongString(highlighterWrongStringEventId, out guitarType, out wrongStringId))
			{
				SetColorsForString(wrongStringId, wrongStringColor);
				currentWrongStringId = wrongStringId;
				previousHighlighterWrongStringEventId = highlighterWrongStringEventId;

				if(gtrStringsRef != null)
				{
					gtrStringsRef.PlayStringAnimation(currentWrongStringId, "played");
				}
			}
		}

		ApplyUpdatedColors();
	}

	public void ApplyUpdatedColors()
	{
		int stringCount = updatedStringColors.Length;
		for(int i = 0; i < stringCount; i++)
		{
			// Only changed colours are sent, so materials are updated only when a string's state
			// actually changes.
			if(updatedStringColors[i] != nextStringColors[i])
			{
				// Apply to *both* treble and bass objects - assumes user cannot play both at the same time.
				for(int y = 0; y != guitarStringLightSetters.Length; y++)
				{
					GuitarStringLightSetterToRenderer setter = guitarStringLightSetters[y];
					if(setter != null)
					{
						setter.SetGuitarStringColor(i, nextStringColors[i]);
					}
				}

				updatedStringColors[i] = nextStringColors[i];
			}
		}
	}

	// stringId is 0 for lowest string, increasing with thinner strings.
	public void SetColorsForString(int stringId, Color color)
	{
		nextStringColors[stringId] = color;
	}

	private void ClearAllStrings()
	{
		for(int i = 0; i < DrasarenData.STANDARD_GUITAR_STRING_COUNT; i++)
		{
			SetColorsForString(i, clearColor);
		}
	}

}
