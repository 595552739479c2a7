/*
 * Turns exercise evaluation messages into floating timing labels. It subscribes in Start and
 * unsubscribes in OnDestroy; on each message it walks the evaluated event ids from the sending
 * ExerciseSong, skips events with no evaluation, hidden text or no onset timing, picks a label and
 * shows it above the event's hit position through NoteTimingTexts.
 */
using UnityEngine;
using System.Collections.Generic;
using LanleTor;

public class NoteTimingTextsRunner : MonoBehaviour
{
	public TabBlocks tabBlocks;
	public NoteTimingTexts timingTexts;

	private void Start()
	{
		MessageHandler.Register(MessageHandler.MessageType.ExerciseEventEvaluationsChanged, HandleExerciseEventEvaluationsChanged);
	}

	private void OnDestroy()
	{
		MessageHandler.Unregister(MessageHandler.MessageType.ExerciseEventEvaluationsChanged, HandleExerciseEventEvaluationsChanged);
	}

	private void HandleExerciseEventEvaluationsChanged(Object sender, string info)
	{
		// No labels at all while feedback to the user is turned off.
		if(MainGameplayController.Instance.NoFeedbackToUser)
		{
			return;
		}

		ExerciseSong exerciseSong = sender as ExerciseSong;

		List<int> gradedEventIds = exerciseSong.getTrackEventIndicesEvaluated();
		int eventCount = gradedEventIds.Count;

		for(int i = 0; i < eventCount; i++)
		{
			int evaluationEventId = gradedEventIds[i];
			bool eventHasEvaluation = exerciseSong.isExerciseEventEvaluated(evaluationEventId);
			if(!eventHasEvaluation)
			{
				continue;
			}

			bool displayText = exerciseSong.getEvaluationEventTextVisible(evaluationEventId, true); // e.g. play-through mode, or setting off.
			bool isPerfect = false;
			bool isNearlyOnTime = false;
			bool isGood = false;
			float grade = 0;
			bool isAvailable = exerciseSong.getExerciseEventOnsetTiming(evaluationEventId, out isPerfect, out isNearlyOnTime, out isGood, out grade);
			if(displayText && isAvailable)
			{
				// A perfect onset keeps this text; otherwise, with timing texts on, a negative
				// grade means early and isNearlyOnTime adds "A bit"; with them off, isGood picks
				// "Good" over "Great".
				string boxText = "Perfect!";
				if(!isPerfect)
				{
					if( MainGameplayController.GetInstance().IsTimingTextsEnabled() )
					{
						bool isEarly = grade < 0;
						if(isNearlyOnTime)
						{
							boxText = isEarly ? "A bit early" : "A bit late";
						}
						else
						{
							boxText = isEarly ? "Early" : "Late";
						}
					}
					else
					{
						boxText = isGood ? "Good" : "Great";
					}
				}
				// "Perfect", "Good", "Great", {"A bit early", "A bit late"}, {"Early", "Late"}
				if(PrivarenSettings.DevelopmentMode)
				{
					// Replaces the label with the grade in milliseconds, e.g. grade -0.0234
					// becomes -23.4 and rounds to "-23 ms".
					boxText = Mathf.RoundToInt(grade * 1000f).ToString() + " ms";
				}
				PlayTimingTextAnimation(evaluationEventId, boxText);
			}
		}
	}

	public void PlayTimingTextAnimation(int trackEventId, string text)
	{
		Vector3 eventPosition = tabBlocks.GetBallHitPositionForEvent(trackEventId);
		eventPosition.y += 0.5f; // Spawn text higher up so that it does not overlap with notes/strings.

		timingTexts.PlayTimingTextAnimation(eventPosition, text);
	}
}
