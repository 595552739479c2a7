using UnityEngine;
using PhoneGuitarTab.Tablature.GuitarPro;


/// <summary>
/// Handles loading and playing guitar pro files.
/// </summary>
public class GuitarProFilePlayer : MonoBehaviour 
{
	public delegate void GuitarProFilePlayerCallback<T>(T parameter);

	/// <summary>
	/// Gets or sets the guitar pro file.
	/// </summary>
	/// <value>The guitar pro file.</value>
	GpFile guitarProFile;
	public GpFile GuitarProFile
	{
		get
		{
			return guitarProFile;
		}
		private set
		{
			guitarProFile = value;
			if (OnGuitarProFileChanged != null)
				OnGuitarProFileChanged(guitarProFile);
		}
	}
	
	public event GuitarProFilePlayerCallback<GpFile> OnGuitarProFileChanged;
	
	/// <summary>
	/// Gets the measure id into the guitar pro file.
	/// </summary>
	/// <value>The measure id.</value>
	public int CurrentMeasureId { get; private set; }
	
	public GuitarProTimeGrid GpTimeGrid { get; private set; } 
	
	// Use this for initialization
	void Start() 
	{
		GpTimeGrid = new GuitarProTimeGrid();
		
		if (BackgroundTrackSynthesizer.GetInstance() == null)
		{
			CoroutineRunner.GetInstance().StartCoroutine(AdditiveSceneLoadHelper.LoadLevelAdditiveAsync("BackgroundTrackSynthesizer", 1.0f));
		}
		
		CurrentMeasureId = -1;
	}
	
	void OnDestroy()
	{
		if (BackgroundTrackSynthesizer.Instance != null)
		{
			Object.Destroy(BackgroundTrackSynthesizer.Instance.gameObject);
		}
	}
	
	public void SetPlaybackTimeSeconds(float timeSeconds)
	{	
		BackgroundTrackSynthesizer backgroundTrackSynthesizer = BackgroundTrackSynthesizer.GetInstance();
		if (backgroundTrackSynthesizer != null)
		{
			backgroundTrackSynthesizer.SetPlaybackPositionInSeconds(timeSeconds);
		}
		
		UpdateCurrentMeasureId(timeSeconds);
	}
	
	void UpdateCurrentMeasureId(float currentTime)
	{
		if (GpTimeGrid.MeasureStartTimes == null)
		{
			CurrentMeasureId = -1;
			return;
		}
		
		CurrentMeasureId = GpTimeGrid.MeasureStartTimes.FindPriorElementIndexInIncreasingArray(currentTime);
	}
	
	public int GetGuitarProMeasureId(int rollOutMeasureId)
	{
		if (GpTimeGrid.RolledOutMeasureIds == null)
			return -1;
		
		if (rollOutMeasureId < 0 || rollOutMeasureId >= GpTimeGrid.RolledOutMeasureIds.Length)
			return -1;
		
		return GpTimeGrid.RolledOutMeasureIds[rollOutMeasureId];
	}

	/// <summary>
	/// Loads a guitar pro file and sets up the track synthesizers for it.
	/// </summary>
	/// <param name="file">File.</param>
	/// <param name="exerciseTrackId">Id of the track played in the exercise.</param>
	/// <param name="timeGridOffsetSeconds">Time grid offset seconds.</param>
	public void LoadGuitarProFile(GpFile file, int exerciseTrackId, float timeGridOffsetSeconds = 0)
	{
		GpTimeGrid.ClearAll();
		GuitarProFile = file;
		
		// get background track synthesizer
		var backgroundTrackSynthesizer = BackgroundTrackSynthesizer.GetInstance();
		if (backgroundTrackSynthesizer != null)
		{
			backgroundTrackSynthesizer.DestroyTrackPlayers();
		}
		
		if (GuitarProFile == null)
			return;
		
		// first create a guitar pro time grid so we can synchronize soundtrack playback with the guitar pro file and
		// other game parts like tabs
		GpTimeGrid.CreateTimeGridFromGuitarProFile(GuitarProFile);
		GpTimeGrid.OffsetAllAudioSyncPoints(timeGridOffsetSeconds);
		
		// no background track synthesizer was created, which probably means that we're in an exercise which does not use a backing track
		if (backgroundTrackSynthesizer == null)
			return;
		
		// first find and instantiate all sample collections
		for (int trackId = 0; trackId < GuitarProFile.Body.Tracks.Length; trackId++)
		{
			var track = GuitarProFile.Body.Tracks[trackId];
			bool isDrumsTrack = track.IsDrumsTrack;
			var channel = GuitarProFile.Header.AdditionalInfo.MidiChannels[track.Channel];
			
			// get the sample collection to use for this track
			var sampleCollection = isDrumsTrack ? backgroundTrackSynthesizer.GetDrumSampleCollection() : backgroundTrackSynthesizer.GetSampleCollectionForMidiInstrument(channel.Instrument);
			
			// create the actual track
			int polyphonyCount = isDrumsTrack ? 16 : 8;
			var trackSynthesizer = backgroundTrackSynthesizer.InstantiateGPTrackSynthesizer(GuitarProFile, trackId, GpTimeGrid, sampleCollection, polyphonyCount);
			trackSynthesizer.MidiPlayer.LimitSampleDurations = !isDrumsTrack;	// limit sample durations only for non drums
			trackSynthesizer.SetTrackVolume(Mathf.Clamp(channel.Volume / 15.0f, 0, 1));
			
			if (isDrumsTrack)
			{
				trackSynthesizer.MidiPlayer.UseDrumTrackPanningMap();
			}
		}
		
		backgroundTrackSynthesizer.NormalizeTrackVolumes();
		
		backgroundTrackSynthesizer.ExerciseTrackId = exerciseTrackId;
		backgroundTrackSynthesizer.TrackSynthesizers[backgroundTrackSynthesizer.ExerciseTrackId].SetDoPlay(false);
		backgroundTrackSynthesizer.TrackSynthesizers[backgroundTrackSynthesizer.ExerciseTrackId].SetTrackVolume(1f);
		
		backgroundTrackSynthesizer.AddMetronomePlayer();
	}
}
