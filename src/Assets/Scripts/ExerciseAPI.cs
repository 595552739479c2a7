/*
 * Sets up and tears down microphone-driven exercise playback through static state. Initialization
 * creates one object carrying a MicSignalFeeder and another carrying an ExerciseSong, caches the
 * song, its audio track and its tempo track, and then sets a running flag. The getters return
 * those cached references, and the parent-prefixed methods only forward to the same calls.
 */
using UnityEngine;
using Drasaren.Microphone;

namespace LanleTor
{
	public static class ExerciseAPI {

		private static GameObject audioProcessorObj = null;
		private static MicSignalFeeder audioPro;
        
		private static GameObject songObject;
        private static ExerciseSong song;
        private static ExerciseAudioTrack exeSong;
        private static TempoTrack tempoTrack;

		private static bool audioRunning = false;

		// Initializes the system so it will start listening for sounds
		public static void initializeMicAudioProcessing()
		{
			// The flag makes repeated calls do nothing until uninitialize clears it.
			if (audioRunning) return;

			audioProcessorObj = new GameObject();
			audioProcessorObj.name = "MicSignalProcessor";
			audioPro = audioProcessorObj.AddComponent<MicSignalFeeder>();

            songObject = new GameObject();
            songObject.name = "ExerciseSongObject";
            song = songObject.AddComponent<ExerciseSong>();
            // The audio track is looked up rather than added, so it is only found if the song
            // object already carries one once ExerciseSong is attached; otherwise the error below
            // is logged.
            exeSong = songObject.GetComponent<ExerciseAudioTrack>();
            tempoTrack = song.getTempoTrack();

            if (exeSong == null)
                Debug.LogError("Could not initialize ExerciseAudioTrack reference");
            if (tempoTrack == null)
                Debug.LogError("Could not initialize TempoTrack reference");
            audioRunning = true;
            
        }

		public static void uninitializeMicAudioProcessing()	{
            // Destroying both objects and clearing the flag lets a later initialize build a fresh
            // pair.
            Object.Destroy(songObject);
            songObject = null;
            Object.Destroy(audioProcessorObj);
            audioProcessorObj = null;
            audioRunning = false;
        }

		public static bool microphoneIsInitialized()	{
            return audioRunning;
        }

		public static ExerciseSong getSong () {
            return song;
        }

        public static TempoTrack getTempoTrack() {
            return tempoTrack;
        }
        public static ExerciseAudioTrack getExerciseAudioTrack() {
            return exeSong;
        }

        public static MicSignalFeeder getMicSignalFeeder() {
            return audioPro;
        }

        public static bool isPlaying()    {
            // Before initialization, or when no track was found, this reports not playing instead
            // of throwing.
            if (exeSong == null) return false;
            return exeSong.GetPlaybackStatus() == ExerciseAudioTrack.PlaybackStatus.Playing;
        }
		// On parent -> C# Side
		public static void parentInitializeMicAudioProcessing() {
            initializeMicAudioProcessing();
        }

        public static void parentUninitializeMicAudioProcessing() {
            uninitializeMicAudioProcessing();
        }

        public static ExerciseSong parentGetSong() {
            return getSong();
        }

        public static TempoTrack parentGetTempoTrack() {
            return getTempoTrack();
        }

        public static ExerciseAudioTrack parentGetExerciseAudioTrack() {
            return getExerciseAudioTrack();
        }

        public static MicSignalFeeder parentGetMicSignalFeeder() {
            return getMicSignalFeeder();
        }
    }
}
