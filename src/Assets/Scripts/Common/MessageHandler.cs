using UnityEngine;

/// <summary>
/// A static class responsible for distributing messages throughout all the game objects.
/// Components that wish to use the MessageHandler should implement the correct MessageType
/// and register to one or more message types. Then other gameobjects can send this message
/// using the MessageHandler. Every object that has been registered to the right message type
/// will be notified of the sent message.
/// </summary>
public static class MessageHandler
{
	// define a function signature that can be used to notify listeners
	public delegate void EventSignature(UnityEngine.Object sender, string info);

	// an enum containing all possible messages that a MessageListener can send/receive
	public enum MessageType
	{
		Dummy         = 0,
		
		// asset loader messages
		AssetMetadataLoaded = 1,
		AssetLoadANY = 2,
		AssetLoadOK = 3,
		AssetLoadFAIL = 4,
		AssetUnload = 5,

		SceneDataLoaded    = 10,
		SongMetadataLoaded = 11,
		SongAssetReady     = 12,
		TransitionReady    = 13,
		ABConfigChanged    = 14,
		SongMetadataLoadingFailed = 15,

		ExerciseDefinitionChanged = 20,
		ExerciseEvaluationReset = 21,
		ExerciseEventsListChanged = 22,
		ExerciseEventEvaluationsChanged = 23,
		ExercisePartChanged = 24,
		ExerciseAudioTrackChanged = 25,
		TutorialCompleted = 26,

		SongPartLocked     = 30,
		SongScoresUpdated  = 31,
		SongStarsUpdate    = 32,
		BadgeUnlocked      = 33,
		
		PlayerHitNote      = 40,
		PlayerMissedNote   = 41,
		PlayerFailingHard  = 42,
		PlayerDoingOk      = 43,
		PlayerOnFire       = 44,
		PlayerFailedSong   = 45,
		PlayerCompletedSong = 46,

		FretboardSpacingChanged = 50,
		InGameTunerActivated = 51,
		InGameTunerDeactivated = 52,

		ActiveGameComponentChanged = 53,
		ScreenAspectRatioChanged = 54,
		PracticeModeChanged = 55,
		TutorialModeChanged = 56,

		FocusBass    = 60,
		FocusKeyboard= 61,
		FocusDrums   = 62,
		FocusGuitar  = 63,
		PlayingBig   = 64,
		PlayingSmall = 65,
		PlayingRealSmall = 67,
		
		SongStarted       = 68,
		SongPaused = 69,
		SongResumed = 70,

		VolumeChanged     = 80,
		MenuChanged = 81,

		TutorialForceStatus = 82,

		Testing      = 1337
	};

	// create dictionary for all the events
	private static System.Collections.Generic.Dictionary<MessageType, EventSignature> events = new System.Collections.Generic.Dictionary<MessageType, EventSignature>();

	/// <summary>
	/// Register the specified type and callback function.
	/// You probably want to do this in the start() function)
	/// </summary>
	/// <param name="type">The message type to listen to</param>
	/// <param name="callback">The function to call if a message of this type is received</param>
	public static void Register(MessageType type, EventSignature callback)
	{
		if (type == MessageType.Dummy){
			return;
		}
		
		try
		{
			if (!events.ContainsKey(type))
			{
				// this is the first time this event type is encountered -> add a new signature
				events[type] = callback;
			}
			else
			{
				// this event type has been encountered before -> add callback
				events[type] += callback;
			}
		}
		catch (System.Exception e)
		{
            Debug.LogError(e.StackTrace);
		}
	}
	
	/// <summary>
	/// Unregisters the specified callback function. You should always call this
	/// when an object is destroyed, so the message handler knows not to call this
	/// listener anymore.
	/// </summary>
	/// <param name="type">The MessageType this listener component is listening to</param>
	/// <param name="callback">The function this listener is using for callback</param>
	public static void Unregister (MessageType type, EventSignature callback)
	{
		if (type == MessageType.Dummy){
			return;
		}
		
		if ( events.ContainsKey ( type ) )
		{
			try
			{
				events[type] -= callback;
			}
			catch(System.Exception e)
			{
				Debug.LogError(e.StackTrace);
			}
		}
	}
	
	/// <summary>
	/// Send a message of the specified type, with the specified info
	/// </summary>
	/// <param name="type">The MessageType of this message</param>
	/// <param name="sender">A reference to the sender of this message</param>
	/// <param name="info">A string containing additional information about this message</param>
	public static void Send(MessageType type, UnityEngine.Object sender, string info) {
		if (type == MessageType.Dummy){
			return;
		}

		EventSignature thisSignature;

		bool eventFound = events.TryGetValue(type, out thisSignature);

		if (eventFound && thisSignature != null) {
			thisSignature(sender, info);
		} else {
			// no listeners for this message, so do nothing
		}
	}
}
