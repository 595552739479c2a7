/*
 * Runs the gameplay for one loaded song. SetSongData turns a SongData into exercise events, song
 * parts and timing thresholds through ExerciseAPI and the GuitarProFilePlayer component. Play,
 * Pause, Stop and Restart then drive the exercise audio track. Flags for practice, editor, tuner
 * and end-screen modes gate each other, and static events report changes to listeners. Update
 * checks every frame whether playback has passed the exercise end and keeps the Guitar Pro
 * player's time in step with the audio. Song data must be set before EnterMainGameplay. The
 * needsRestart flag makes the first Play after loading go through Restart.
 */
using System;
using System.Runtime.CompilerServices;
using LanleTor;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

public class MainGameplayController : SingletonBehaviour<MainGameplayController>
{
    /// <summary>
    /// One-parameter callback shared by all the static events below, so each event only picks its
    /// argument type.
    /// </summary>
    public delegate void MainGameplayControllerCallback<T>(T parameter);

    /// <summary>
    /// Raised at the very end of SetSongData, after LoadedSongData and LoadedPartIds have been
    /// assigned.
    /// </summary>
    public static event MainGameplayControllerCallback<SongData> OnSongDataLoaded;
    public static event MainGameplayControllerCallback<bool> OnPracticeModeEnabled;
    public static event MainGameplayControllerCallback<bool> OnPlayStatusChanged;
    public static event MainGameplayControllerCallback<bool> OnSongRestarted;
    public static event MainGameplayControllerCallback<bool> OnNoUserFeedbackChanged;
    public static event MainGameplayControllerCallback<bool> OnSongEditorModeChanged;

	public static event MainGameplayControllerCallback<SongData> OnNewSongImported;

	/// <summary>
	/// Filled in Awake with the component on this GameObject; GetGuitarProFilePlayer exposes it
	/// statically.
	/// </summary>
	private GuitarProFilePlayer guitarProFilePlayer;
    public PauseMenuController pauseMenuController { get; private set; }

    public SongData LoadedSongData { get; private set; }
	public SongData EditorSong { get; private set; }
	/// <summary>
	/// Base64 text of the last uploaded Guitar Pro file, kept from OnGpFileUpload until
	/// ClearSongUploadData.
	/// </summary>
	public string EditorSongBase64 { get; private set; }
	public string EditorSongFilename { get; set; }
	/// <summary>
	/// Indices into LoadedSongData.TimeSections; when SetSongData gets null this is every index, 0
	/// to Count-1.
	/// </summary>
	public int[] LoadedPartIds { get; private set; }
    public GuitarProDataMapper LoadedGuitarProNotes { get; private set; }
    public bool InPracticeMode { get; private set; }
    public bool InSongEditorMode { get; private set; }
	public bool SongReadyToBeSaved { get; set; }
    public bool InTutorial { get; private set; }
    public bool InSongEndScreen { get; private set; }

	/// <summary>
	/// Set on each EnterMainGameplay call and read through IsTimingTextsEnabled.
	/// </summary>
	private bool _timingTexts = true;

	public bool IsTimingTextsEnabled() { return _timingTexts; }

    public bool InSkillTest { get; private set; }
    public bool InTuner { get; private set; }
    public bool NoFeedbackToUser { get; private set; }

    /// <summary>
    /// Returns null when no instance is available, so callers must check before use.
    /// </summary>
    public static GuitarProFilePlayer GetGuitarProFilePlayer()
    {
        var mgpc = MainGameplayController.GetInstance();
        if (mgpc == null) { return null; }
        return mgpc.guitarProFilePlayer;
    }

    /// <summary>
    /// The pause menu controller is created here, so it already exists when Awake and the tuner
    /// methods use it.
    /// </summary>
    public MainGameplayController()
    {
        pauseMenuController = new PauseMenuController(this);
    }

    private void Awake()
    {
        InPracticeMode = false;
        InTutorial = false;
        InSkillTest = false;
        InSongEndScreen = false;
        InTuner = false;
        NoFeedbackToUser = false;

        // The field is passed by ref so the call can assign the component it finds or adds.
        GameObjectUtility.AddComponentIfDoesNotExist(gameObject, ref guitarProFilePlayer);
        RegisterSingleton();

        // Resets the shared exercise audio track to normal speed, so a speed left over from
        // earlier use does not carry into this scene.
        var exerciseAudioTrack = ExerciseAPI.getExerciseAudioTrack();
        exerciseAudioTrack.ResetTransform();
        exerciseAudioTrack.SetPlaybackSpeed(1);

        InMainGamePlay = false;
        LoadedSongData = null;
        LoadedPartIds = null;
        LoadedGuitarProNotes = null;
    }

    private void OnDestroy()
    {
        UnregisterSingleton();
    }

    public void OpenTuner()
    {
        // Setting InTuner before pausing matters: Pause only opens the pause menu when InTuner is
        // false, so the menu stays closed while the tuner is shown.
        if (InTuner) { return; }
        InTuner = true;

        if (pauseMenuController.IsOpened())
            pauseMenuController.Close();

        if (IsPlaying())
            Pause();
    }

    public void CloseTuner()
    {
        // Playback was paused by OpenTuner, so leaving the tuner reopens the pause menu instead of
        // resuming.
        if (!InTuner) { return; }
        
        InTuner = false;

        if (!pauseMenuController.IsOpened())
            pauseMenuController.Open();
    }
    public void OpenSongEndScreen()
    {
        // Hides the 3D view and stops playback; Stop raises OnPlayStatusChanged(false) before the
        // flag is set.
        if (InSongEndScreen) { return; }

        SingletonBehaviour<MGP3DCameraRotator>.Instance.ShowContents(false);

        Stop();
        InSongEndScreen = true;
    }

    public void CloseSongEndScreen()
    {
        if (!InSongEndScreen) { return; }
	    SingletonBehaviour<MGP3DCameraRotator>.Instance.ShowContents(true);
        InSongEndScreen = false;
    }

    public void SetNoFeedbackForUser(bool noFeedbackToUser)
    {
        // The event fires only on a real change, so repeated calls with the same value are silent.
        if (NoFeedbackToUser != noFeedbackToUser)
        {
            NoFeedbackToUser = noFeedbackToUser;

            if (OnNoUserFeedbackChanged != null)
                OnNoUserFeedbackChanged(NoFeedbackToUser);
        }
    }

    public void ToggleTuner()
    {
        // Ignored while the end screen is up; otherwise it flips between OpenTuner and CloseTuner.
        if (InSongEndScreen) { return; }
        if (InTuner) { CloseTuner(); }
        else { OpenTuner(); }
    }

    private void HandlePracticeModeMenus()
    {
    }

    public void SetPracticeMode(bool practiceModeOn)
    {
        // Example: true to false gives changed = true, raises OnPracticeModeEnabled(false) and
        // then restarts the song; false to false raises nothing and does not restart.
        var changedPracticeMode = (InPracticeMode != practiceModeOn);

        InPracticeMode = practiceModeOn;

        if (changedPracticeMode && OnPracticeModeEnabled != null)
            OnPracticeModeEnabled(InPracticeMode);

        HandlePracticeModeMenus();

        // Leaving practice mode restarts from the beginning so a scored run never continues from a
        // practice position.
        if (changedPracticeMode && !InPracticeMode)
        {            
            Restart();
        }
    }

    public void TogglePracticeMode()
    {
        // Only allowed inside main gameplay and not on the end screen or in the tuner.
        if (!InMainGamePlay) return;

        if (InSongEndScreen) { return; }
        // In the song editor, practice mode cannot be switched off through this toggle.
        if (InPracticeMode && InSongEditorMode) { return; }
        if (InTuner) { return; }

        SetPracticeMode(!InPracticeMode);
    }

    public void SetSongEditorMode(bool songEditorModeOn)
    {
        var changed = (InSongEditorMode != songEditorModeOn);
        InSongEditorMode = songEditorModeOn;

        if (changed && OnSongEditorModeChanged != null)
            OnSongEditorModeChanged(InSongEditorMode);
    }

    public bool IsPlaying()
    {
        return ExerciseAPI.isPlaying();        
    }

    private void Update()
    {
        // Example: an exercise duration of 120 and a position of 120.02 loops back with Restart in
        // practice mode, or opens the end screen otherwise.
        if (IsPlaying())
        {
            var exerciseAudioTrack = ExerciseAPI.getExerciseAudioTrack();
            var playbackTimeSeconds = exerciseAudioTrack.CurrentSongPositionSec();

            if (playbackTimeSeconds > ExerciseAPI.getSong().GetExerciseDuration())
            {
                if (InPracticeMode)
                    Restart();
                else
                    OpenSongEndScreen();
            }

            if (guitarProFilePlayer != null)
            {
                var songTimeSeconds = exerciseAudioTrack.CurrentSongPositionSec();
                guitarProFilePlayer.SetPlaybackTimeSeconds(songTimeSeconds);
            }
        }
    }

    public bool IsInTutorial()
    {
        return false;
    }

    public void TogglePause()
    {
        // Blocked while the tuner is open, because CloseTuner handles returning from it.
        if (InTuner) { return; }

        if (IsPlaying())
            Pause();
        else
            Play();
    }

    public bool UserRequestedRestart()
    {
        // Returns false when the restart is refused, in a skill test or in the tuner, and
        // otherwise the result of Restart.
        if (InSkillTest) { return false; }
        if (InTuner) { return false; }

        return Restart();
    }

    public bool Restart()
    {
        // The exercise is restarted as a coroutine on this component; the menus are closed and
        // both events raised right away, without waiting for it.
        StartCoroutine(ExerciseAPI.getSong().startExercise(false));

        if (pauseMenuController.IsOpened())
            pauseMenuController.Close();
        if (InSongEndScreen)
            CloseSongEndScreen();

        if (OnPlayStatusChanged != null)
            OnPlayStatusChanged(true);

        if (OnSongRestarted != null)
            OnSongRestarted(true);

        return true;
    }

    public void Play()
    {
        // needsRestart is true after each SetSongData, so the first Play of a newly loaded song
        // starts the exercise from scratch instead of resuming the audio.
        if (needsRestart)
        {
            Restart();
            needsRestart = false;
        }
        else
        {
            var exerciseAudioTrack = ExerciseAPI.getExerciseAudioTrack();
            exerciseAudioTrack.PlayBackAudioTrack(true);

            if (pauseMenuController.IsOpened())
                pauseMenuController.Close();

            if (OnPlayStatusChanged != null)
                OnPlayStatusChanged(true);
        }
    }

    public void Pause()
    {
        var exerciseAudioTrack = ExerciseAPI.getExerciseAudioTrack();
        exerciseAudioTrack.PausePlayback();

        // The pause menu is not opened while the tuner is shown.
        if (!InTuner)
            pauseMenuController.Open();

        if (OnPlayStatusChanged != null)
            OnPlayStatusChanged(false);
    }

    public void Stop()
    {
        var exerciseAudioTrack = ExerciseAPI.getExerciseAudioTrack();
        exerciseAudioTrack.StopPlayback();

        if (OnPlayStatusChanged != null)
            OnPlayStatusChanged(false);
    }

    /// <summary>
    /// Starts true and is set again by SetSongData; only Play clears it.
    /// </summary>
    private bool needsRestart = true;

    /// <summary>
    /// Detaches the audio clip, empties the Guitar Pro player and stops the exercise; needsRestart
    /// is left as it is.
    /// </summary>
    public void ClearSongData()
    {
        var exerciseAudioTrack = ExerciseAPI.getExerciseAudioTrack();
        exerciseAudioTrack.SetAudioSourceClip(null);

        guitarProFilePlayer.LoadGuitarProFile(null, 0, 0f);

        var exerciseSong = ExerciseAPI.getSong();
        exerciseSong.Stop();

        LoadedSongData = null;
        LoadedPartIds = null;
        LoadedGuitarProNotes = null;
    }

    public void SetSongData(SongData songData, int[] timeSectionIds)
    {
        var activeGpTrackNumber = songData.ExerciseTrackId;
        InSkillTest = songData.IsSkillTest;
        // A skill test replaces the song's Guitar Pro file with randomly selected phrases, which
        // changes the passed SongData itself, and uses track 0 of that result.
        if (songData.IsSkillTest)
        {
            songData.GuitarProFile = ExerciseGenerator.RandomlySelectPhrasesFromGuitarProFile(songData.GuitarProFile);
            activeGpTrackNumber = 0;
        }

        var allBeats = GuitarProFileTool.GetAllBeatsFromTrack(songData.GuitarProFile, activeGpTrackNumber);
        GuitarProFileTool.ProcessFingers(allBeats);

        float addSilenceAtStart = 0;
        // User songs without audio get 2 seconds of lead-in in the Guitar Pro player.
        if (!songData.ContainsAudio && songData.IsUserSong)
        {
            // give some time for GP song to breathe
            // because song play seems to start immediately in this case
            addSilenceAtStart = 2f;
        }

        guitarProFilePlayer.LoadGuitarProFile(songData.GuitarProFile, activeGpTrackNumber, addSilenceAtStart);

        var exerciseAudioTrack = ExerciseAPI.getExerciseAudioTrack();
        exerciseAudioTrack.SetAudioSourceClip(songData.SongAudioClip);

        var exerciseSong = ExerciseAPI.getSong();
        exerciseSong.Stop();
        // The tempo track is built from the file and the player's time grid before any events are
        // loaded, and the exercise is stopped first.
        GuitarProExerciseLoader.LoadTempoTrackFromGuitarPro(
            songData.GuitarProFile,
            guitarProFilePlayer.GpTimeGrid,
            ExerciseAPI.getTempoTrack());

        if (timeSectionIds == null)
        {
            var timeSections = songData.TimeSections;

            timeSectionIds = new int[timeSections.Count];
            for (var i = 0; i < timeSections.Count; i++)
            {
                timeSectionIds[i] = i;
            }
        }

        var exerciseLoader = new GuitarProExerciseLoader();
        LoadedGuitarProNotes = new GuitarProDataMapper();
        // Events from all selected sections are appended in order to one evaluator, so each
        // section's indices are taken from the running event count.
        for (var iTimeSection = 0; iTimeSection < timeSectionIds.Length; iTimeSection++)
        {
            var timeSection = songData.TimeSections[timeSectionIds[iTimeSection]];
            // Example: 10 events before this section and 5 loaded by it give
            // FirstExerciseEventIndex 10 and LastExerciseEventIndex 14; 0 loaded gives -1 for
            // both.
            timeSection.FirstExerciseEventIndex = exerciseSong.getNumberOfTrackEvents();
            var guitarProBeats = exerciseLoader.LoadGuitarProTrackToEvaluator(
                exerciseSong.getMainEvaluator(),
                songData.GuitarProFile,
                guitarProFilePlayer.GpTimeGrid,
                activeGpTrackNumber,
                timeSection.FirstMeasureIndex,
                timeSection.LastMeasureIndex);
            LoadedGuitarProNotes.AddLoadedBeats(guitarProBeats);

            // Update time section bounds
            var firstTime = guitarProFilePlayer.GpTimeGrid.GetAudioTimeForGuitarProTime(timeSection.FirstMeasureIndex, 0);
            // The end time is the start of the measure after the last one, so the section covers
            // its final measure fully.
            var lastTime = guitarProFilePlayer.GpTimeGrid.GetAudioTimeForGuitarProTime(timeSection.LastMeasureIndex + 1, 0);
            if (timeSection.FirstExerciseEventIndex == exerciseSong.getNumberOfTrackEvents())
            {
                // No exercise events in this time section
                timeSection.FirstExerciseEventIndex = -1;
                timeSection.LastExerciseEventIndex = -1;
            } else
            {
                timeSection.LastExerciseEventIndex = exerciseSong.getNumberOfTrackEvents() - 1;
            }

            // One song part is added per selected section, in the order given by timeSectionIds.
            exerciseSong.addSongPart(firstTime, lastTime);
        }

        // Called once after all song parts are added.
        exerciseSong.updateSongPlaybackRange();

        // set difficulty of exercise
        if (songData.Level <= 1)
        {
            // Level 1 or lower gets the widest windows; levels 2 and 3 narrow them, and any level
            // above 3 uses the tightest set.
            exerciseSong.SetExerciseEventTimeOnsetThresholds(0.1f, 0.14f, 0.08f, 0.12f); // late - onset for notes and chords, early - onset for notes and chords
        }
        else if (songData.Level == 2)
        {
            exerciseSong.SetExerciseEventTimeOnsetThresholds(0.08f, 0.12f, 0.06f, 0.1f);
        }
        else if (songData.Level == 3)
        {
            exerciseSong.SetExerciseEventTimeOnsetThresholds(0.06f, 0.09f, 0.04f, 0.07f);
        }
        else
        {
            exerciseSong.SetExerciseEventTimeOnsetThresholds(0.045f, 0.08f, 0.032f, 0.06f);
        }
        Debug.Log(
            $@"Set timing thresholds for song level {songData.Level}. Perfect / a bit off, chords {exerciseSong.PerfectChordOnsetThreshold} / {exerciseSong.BitLateOrEarlyChordOnsetThreshold}, notes {exerciseSong.PerfectNoteOnsetThreshold} / {exerciseSong.BitLateOrEarlyNoteOnsetThreshold}");

        // Listeners are told the exercise changed before the background tracks, flags and loaded
        // data are updated below.
        MessageHandler.Send(MessageHandler.MessageType.ExerciseDefinitionChanged, this, null);

        var backgroundSynth = SingletonBehaviour<BackgroundTrackSynthesizer>.GetInstance();
        if (backgroundSynth != null)
        {
            // Background tracks play only when the song has no audio clip of its own.
            backgroundSynth.PlaybackBackgroundTracks(songData.SongAudioClip == null);
        }

        needsRestart = true;
        LoadedSongData = songData;
        LoadedPartIds = timeSectionIds;

        if (OnSongDataLoaded != null)
        {
            OnSongDataLoaded(LoadedSongData);
        }
    }

    /// <summary>
    /// Runs the same section loading as SetSongData for the given track, without skill-test
    /// handling, lead-in or audio, to read a difficulty estimate. If the estimate throws, 15 is
    /// returned. It ends with ClearSongData, so any song loaded before the call is unloaded, and it
    /// writes event indices into songData's time sections.
    /// </summary>
    public float CalcualteTrackDifficulty(SongData songData, int trackNumber, int[] timeSectionIds)
    {
        var activeGpTrackNumber = trackNumber;

        var allBeats = GuitarProFileTool.GetAllBeatsFromTrack(songData.GuitarProFile, activeGpTrackNumber);
        GuitarProFileTool.ProcessFingers(allBeats);
        guitarProFilePlayer.LoadGuitarProFile(songData.GuitarProFile, activeGpTrackNumber, 0);

        var exerciseSong = ExerciseAPI.getSong();
        exerciseSong.Stop();
        GuitarProExerciseLoader.LoadTempoTrackFromGuitarPro(
            songData.GuitarProFile,
            guitarProFilePlayer.GpTimeGrid,
            ExerciseAPI.getTempoTrack());

        if (timeSectionIds == null)
        {
            var timeSections = songData.TimeSections;

            timeSectionIds = new int[timeSections.Count];
            for (var i = 0; i < timeSections.Count; i++)
            {
                timeSectionIds[i] = i;
            }
        }

        var exerciseLoader = new GuitarProExerciseLoader();
        LoadedGuitarProNotes = new GuitarProDataMapper();

        for (var iTimeSection = 0; iTimeSection < timeSectionIds.Length; iTimeSection++)
        {
            var timeSection = songData.TimeSections[timeSectionIds[iTimeSection]];
            timeSection.FirstExerciseEventIndex = exerciseSong.getNumberOfTrackEvents();
            var guitarProBeats = exerciseLoader.LoadGuitarProTrackToEvaluator(
                exerciseSong.getMainEvaluator(),
                songData.GuitarProFile,
                guitarProFilePlayer.GpTimeGrid,
                activeGpTrackNumber,
                timeSection.FirstMeasureIndex,
                timeSection.LastMeasureIndex);
            LoadedGuitarProNotes.AddLoadedBeats(guitarProBeats);

            // Update time section bounds
            var firstTime = guitarProFilePlayer.GpTimeGrid.GetAudioTimeForGuitarProTime(timeSection.FirstMeasureIndex, 0);
            var lastTime = guitarProFilePlayer.GpTimeGrid.GetAudioTimeForGuitarProTime(timeSection.LastMeasureIndex + 1, 0);
            if (timeSection.FirstExerciseEventIndex == exerciseSong.getNumberOfTrackEvents())
            {
                // No exercise events in this time section
                timeSection.FirstExerciseEventIndex = -1;
                timeSection.LastExerciseEventIndex = -1;
            }
            else
            {
                timeSection.LastExerciseEventIndex = exerciseSong.getNumberOfTrackEvents() - 1;
            }

            exerciseSong.addSongPart(firstTime, lastTime);
        }

        var diff = 15f;
        try
        {
            diff = ExerciseAPI.getSong().getExerciseDifficultyEstimate();
        }
        catch (Exception)
        {
        }
        SingletonBehaviour<MainGameplayController>.Instance.ClearSongData();

        return diff;
    }

    // ###########
    // Main Gameplay Control
    // ###########

    public bool InMainGamePlay { get; private set; }

    public void EnterMainGameplay(bool startInPracticeMode = false, bool timingTexts = true)
    {
        // Order matters: practice mode is set before Play, and InMainGamePlay becomes true only
        // after Play, so TogglePracticeMode stays blocked until then.
        _timingTexts = timingTexts;

        ShowMainGameplayElements(true);

		SingletonBehaviour<MGP3DCameraRotator>.Instance.ShowContents(true);

        SetPracticeMode(startInPracticeMode);

        Play();
        InMainGamePlay = true;
    }

    public void ExitMainGameplay()
    {
        // Closes the end screen and pause menu, stops and unloads the song, then leaves editor
        // mode and hides the gameplay objects.
        if (InSongEndScreen) { CloseSongEndScreen(); }
        pauseMenuController.Close();

		InMainGamePlay = false;

        Stop();
        ClearSongData();

        if (InSongEditorMode) { SetSongEditorMode(false); }

        ShowMainGameplayElements(false);
    }

    public void ShowMainGameplayElements(bool doShow)
    {
	    // The TabBlocks GameObject is what gets shown or hidden for gameplay.
	    SingletonBehaviour<TabBlocks>.Instance.gameObject.SetActive(doShow);
    }
    
    // Custom song upload
    public void OnGpFileUpload(string gpFileInBase64)
    {
        // make sure there is no other song data present when importing
        ClearSongData();
        ClearSongUploadData();

        EditorSongBase64 = gpFileInBase64;

        var songData = new SongData("temp", false);
        songData.EditorSong = true;

        // Convert.FromBase64String throws FormatException on text that is not valid base64, so a
        // bad upload stops here before EditorSong is set.
        byte[] data = Convert.FromBase64String(gpFileInBase64);
        songData.GuitarProFile = SongData.ImportGuitarProData(data);

        // add chord diagrams
        GuitarProFileTool.DetectChordsAndAddDiagrams(songData.GuitarProFile);
        EditorSong = songData;
        // Time sections are built after chord diagrams are added, and the event is raised last
        // with the finished song.
        EditorSong.UpdateTimeSections();
        OnNewSongImported(songData);
    }

    public void ShowUploadedSong()
    {
        // Requires a prior OnGpFileUpload so EditorSong is set; it loads every section, turns on
        // editor mode and enters gameplay in practice mode.
        SetSongData(EditorSong, null);
        SetSongEditorMode(true);
        EnterMainGameplay(true); // timing texts = true
    }

    public void ClearSongUploadData()
    {
        // SetSongEditorMode(false) raises OnSongEditorModeChanged if editor mode was on.
        EditorSong = null;
        EditorSongBase64 = null;
        EditorSongFilename = null;
        SongReadyToBeSaved = false;
        SetSongEditorMode(false);
    }
}
