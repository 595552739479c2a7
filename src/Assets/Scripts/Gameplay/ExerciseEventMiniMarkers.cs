/*
 * Draws a strip of a song's sections and exercise events into a 512x8 texture shown on the
 * object's UI texture. A full redraw (clear, section lines, every event, upload) runs at start and
 * whenever the exercise definition or audio track changes. When only evaluations change, just the
 * events the song reports as evaluated are redrawn. Those uploads are throttled to about one per
 * second, with a delayed upload catching the last changes.
 */
using UnityEngine;
using System.Collections.Generic;
using Drasaren.WelEvaluator;

public class ExerciseEventMiniMarkers : MonoBehaviour 
{
    private Texture2D markersTexture;

    private float lastTimeEvaluationsChanged = 0;

    /// <summary>
    /// Transparent white, so cleared pixels show nothing.
    /// </summary>
    Color clearColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    /// <summary>
    /// Scratch buffer of one colour per guitar string, reused by every MarkEventId call.
    /// </summary>
    Color[] colorsPerString = new Color[6];
	
	void Awake () 
	{	
		markersTexture = new Texture2D(512, 8, TextureFormat.ARGB32, false);
	}
	
	void Start () 
	{
        UITexture markersQuad = gameObject.GetComponent<UITexture>();
		// The texture is assigned to the shared material, so the strip shows whatever was last
		// uploaded with Apply.
		markersQuad.material.mainTexture = markersTexture;
        
        MessageHandler.Register(MessageHandler.MessageType.ExerciseEventEvaluationsChanged, EvaluationsChanged);
        MessageHandler.Register(MessageHandler.MessageType.ExerciseDefinitionChanged, ExerciseDataChanged);
        MessageHandler.Register(MessageHandler.MessageType.ExerciseAudioTrackChanged, ExerciseDataChanged);
        // Draws the initial strip without waiting for a first change message.
        ExerciseDataChanged(null, null);
	}
    
    void OnDestroy()
    {
        MessageHandler.Unregister(MessageHandler.MessageType.ExerciseEventEvaluationsChanged, EvaluationsChanged);
        MessageHandler.Unregister(MessageHandler.MessageType.ExerciseDefinitionChanged, ExerciseDataChanged);
        MessageHandler.Unregister(MessageHandler.MessageType.ExerciseAudioTrackChanged, ExerciseDataChanged);
    }
	
	private void EvaluationsChanged(UnityEngine.Object obj, string info)
    {	
        // No markers to show in practice mode (where no feedback to user)
        if (SingletonBehaviour<MainGameplayController>.Instance.NoFeedbackToUser)
            return;

        ExerciseSong ces = LanleTor.ExerciseAPI.getSong();

        List<int> lastUpdatedNotes = ces.getTrackEventIndicesEvaluated();
		UpdateAllMarkers(lastUpdatedNotes);
		
		float timeNow = Time.time;
		// Uploads at once if more than a second has passed since the last immediate upload;
		// otherwise it schedules one upload a second later, unless one is already pending, so
		// bursts of evaluations do not upload every time.
		if(lastTimeEvaluationsChanged + 1.0f < timeNow)
		{
			markersTexture.Apply();
			lastTimeEvaluationsChanged = timeNow;
		}
		else if(!IsInvoking("ApplyMarkers"))
		{
			Invoke("ApplyMarkers", 1.0f);
		}
	}

	void ApplyMarkers()
	{
		markersTexture.Apply();
	}
	
	private void ExerciseDataChanged(UnityEngine.Object obj, string info)
	{
        ClearTexture();
        // Section lines are drawn before events, so an event overwrites a line in rows 1 to 6
        // where they overlap.
        MarkSections();
		UpdateAllMarkers();
		markersTexture.Apply();
	}
	
	void MarkSections()
    {		        
        float lineWidth = markersTexture.width;
		
		ExerciseSong ces = LanleTor.ExerciseAPI.getSong();
        int numSections = ces.getNumberOfSongParts();
        for (int sectionId = 0; sectionId < numSections; ++ sectionId)
        {
            float secStartSec = ces.getSongPartStartTime(sectionId);
            float secStartProportion = ces.getPlaybackRatio(secStartSec);
	        // Song time is mapped to a column through the playback ratio; a ratio of 0.25 gives
	        // column 128 of 512.
	        int secStartX = (int) (secStartProportion * lineWidth);

	        // Section lines cover the full height, including rows 0 and 7, which events never use.
	        for(int i = 0; i < markersTexture.height; ++i)
			{
		        markersTexture.SetPixel(secStartX, i, Color.yellow);
			}
        }
    }

    void UpdateAllMarkers(List<int> eventsToUpdate = null)
    {
        TabBlocks tabBlocks = SingletonBehaviour<TabBlocks>.GetInstance();
        if(tabBlocks == null)
            return;

		ExerciseSong ces = LanleTor.ExerciseAPI.getSong();
		
        float texWidthFloat = markersTexture.width;
        // With no list, every track event is redrawn; with a list, only those indices are.
        if (eventsToUpdate == null)
        {
            int numEvals = ces.getNumberOfTrackEvents();
            for (int evalId = 0; evalId < numEvals; ++evalId)
            {
                MarkEventId(ces, tabBlocks, evalId, texWidthFloat);
            }
        }
        else
        {
            for (int updateId = 0; updateId < eventsToUpdate.Count; ++updateId)
            {
                MarkEventId(ces, tabBlocks, eventsToUpdate[updateId], texWidthFloat);
            }
        }
    }
        
	private static void SetSingleColorToBuffer(Color[] buffer, Color32 color)
    {
        int numColors = buffer.Length;
        for (int i = 0; i != numColors; ++ i)
            buffer[i] = color;
    }
            
    void MarkEventId(ExerciseSong ces, TabBlocks tabBlocks, int eventId, float textureWidthFloat)
    {
        float startSec = ces.getExerciseEventStartTime(eventId);
        float endSec = ces.getExerciseEventEndTime(eventId);
        float startProportion = ces.getPlaybackRatio(startSec);
        float endProportion = ces.getPlaybackRatio(endSec);

        int minX = (int) (startProportion * textureWidthFloat);
        int maxX = (int) (endProportion * textureWidthFloat);
       
        sbyte[] notes = ces.getFrets(eventId);
        bool isChord = tabBlocks.ShouldUseChord(eventId);
        int numStrings = notes.Length;

        TabColors tabColors = tabBlocks.tabColors;
        
        // Colour choice: events with more than one played string show success or failure by
        // evaluation; single-string chord events use the chord name's colour; other events take
        // per-string finger colours.
        if (ces.getNumberOfPlayedStringsInEvent(eventId) > 1)
        {
            bool chordEvaluatedAsCorrect = ces.isExerciseEventCorrect(eventId, true);
            Color correctColor = chordEvaluatedAsCorrect ? tabColors.successfullChordBlockColor : tabColors.failedChordBlockColor;
            SetSingleColorToBuffer(colorsPerString, correctColor);
        }
        else if (isChord)
        {
            Color chordColor = tabColors.GetColorForChordName(ces.getExerciseEventShortName(eventId));

            // Use all strings, even unstringed. Otherwise some of the markers in texture would be left undefined.
            SetSingleColorToBuffer(colorsPerString, chordColor);
        }
        else // Color prepared by finger ids
        {
            sbyte[] noteFingers = ces.getFingers(eventId);
            for (int i = 0; i != numStrings; ++i)
            {
                colorsPerString[i] = tabColors.GetColorForFingerId(noteFingers[i]);
            }
        }
        
        // The alpha drops by equal steps across the event, so it fades from left to right; for
        // columns 10 to 19 each step is 0.1, and the last column is 0.9 fainter than the first.
        float alphaDecrementPerIncrementedUnit = 1.0f / (maxX - minX + 1);
              
        for (int stringId = 0; stringId != numStrings; ++stringId)
        {
            // Rows are filled with the string order reversed: row stringId + 1 takes notes[5 -
            // stringId], so six strings use rows 1 to 6.
            int guitarString1FromGuitarStringIndex0 = notes[5 - stringId];
            
            // A negative fret means the string is not played, and its row is left unchanged.
            if (guitarString1FromGuitarStringIndex0 >= 0)
            {
                Color stringColor = colorsPerString[5-stringId];
                for (int x = minX; x <= maxX; ++x)
                {
                    markersTexture.SetPixel(x, stringId + 1, stringColor);
                    stringColor.a -= alphaDecrementPerIncrementedUnit;
                }
            }
        }
    }
	
	/// <summary>
	/// Only clears pixels; the caller must call Apply to upload the change.
	/// </summary>
	void ClearTexture()
	{
    	int textureWidth = markersTexture.width;
    	int textureHeight = markersTexture.height;
    	    
        for (int x = 0; x != textureWidth; ++x)
        {
            for (int y = 0; y < textureHeight; ++y)
            {
                markersTexture.SetPixel(x, y, clearColor);
            }
        }	    
	}
}
