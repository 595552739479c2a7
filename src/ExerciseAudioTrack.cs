/*
 * Plays one AudioSource and keeps an estimate of the song position, in seconds, for the exercise.
 * Each Update runs the volume fade, steps the pitch shift filter and smooths the average runtime.
 * It then estimates the position: from the source's timeSamples while not playing, or from a
 * smoothed system clock minus a predicted start time, scaled by pitch, while playing. Seeks, clip
 * changes and play calls set a flag so that the next estimate takes a fresh start time. When Loop
 * is set, Update jumps back from the end position to just before the start position.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(AudioSource))]
public class ExerciseAudioTrack : MonoBehaviour {
	public enum PlaybackStatus
	{
		NoAudio = 0, // if no audio clip assigned to source
		Playing,
		Paused,
		Stopped,
	}

	public delegate void ExerciseAudioEventHandler(ExerciseAudioTrack e);

	/// <summary>
	/// Shared by all instances: it goes up in Start and down in OnDestroy, and a second instance
	/// only gets an error logged.
	/// </summary>
	static int _instanceCount = 0;

	float _masterVolume;
	/// <summary>
	/// Holds a rate, 1/duration, not a duration: a 0.4 s fade stores 2.5, so the fade factor climbs
	/// 2.5 per second.
	/// </summary>
	float _fadeDurationOnStart = 1f;
	bool _fadeInOnStart;
	float _sourceVolume = 0f;
	float _fadeFactor = 0f;
	float _fadeTargetVolume = 0f;

	float _songStartSongPositionSec;
	float _songEndSongPosition = 15f;

	PlaybackStatus _playbackStatus;

	double _songPositionSec;
	double _currentSongPositionSeconds;
	double _songPositionSec_NoLatency;

	AudioClip _audioClip;

	double _sourceTimeSamplesToSourceStartTimeFactor; // = 1/freq

	AudioSource _audioSource;
	
	PitchShiftFilter _pitchShiftFilter;



	// predicted start time of the audio source
	public double _songStartTimeSec;
	double _currentSystemTimeSec;
	int _previousTimeSamples;
	/// <summary>
	/// Counts consecutive GetSongStartTimeSec calls whose fresh estimate lies more than 15 ms after
	/// the stored start time; any other call resets it to zero.
	/// </summary>
	int _arthmeticOperationCountdown;
	/// <summary>
	/// While set, the next GetSongStartTimeSec call takes the fresh estimate outright and then
	/// clears the flag.
	/// </summary>
	bool _criticalNeedForReEstimatingStartTime;
	/// <summary>
	/// DateTime ticks are 100 ns units, so this factor turns ticks into seconds.
	/// </summary>
	const double _100nsToSec = 1e-7;
	DateTime _systemTime;

	/// <summary>
	/// These three fields hold the state of the clock smoothing in UpdateSongPositionEstimate.
	/// </summary>
	double _systemTimeSecLastFrame;
	double currTime;
	double averageTimeSecondsSinceTimerStart;

	public double audioInputLatencySeconds = 0.06;

	public event ExerciseAudioEventHandler ExerciseAudioPlaybackStatusChanged;

	public delegate void ExerciseAudioTrackCallback<T>(T parameter);

	public event ExerciseAudioTrackCallback<float> OnExerciseAudioTrackLooped;

	public event ExerciseAudioTrackCallback<float> OnSongPositionInSecondsSet;

	public float MasterVolume {
		get {
			return _masterVolume;
		}
		set {
			_masterVolume = value;
		}
	}

	public float CurrentVolume {
		get {
			return _audioSource.volume;
		}
	}

	public bool Mute {
		get {
			return _audioSource.mute;
		}
		set {
			_audioSource.mute = value;
		}
	}

	public bool Loop {
		get { return _loop; }
		set { _loop = value; }
	}

	bool _loop;

	void Awake() {
		_audioSource = GetComponent<AudioSource>();
		_songStartTimeSec = 0;
		MasterVolume = 1f;
		Loop = false;
        ReEstimateStartTimeNextFrame();
    }

	void Start ()
	{
		_instanceCount++;
		if (_instanceCount > 1)
		{
			Debug.LogError("Instantiating more than one ExerciseAudioTrack, singleton required");
		}
		// The filter exists only from Start on, so SetAudioSourceClip, PlayBackAudioTrack and
		// SetPlaybackSpeed need Start to have run first.
		_pitchShiftFilter = base.gameObject.AddComponent<PitchShiftFilter>();
		_audioSource.playOnAwake = false;
	}

	void OnDestroy() {
		_instanceCount--;
	}

	/// <summary>
	/// Moves the volume linearly from _sourceVolume to _fadeTargetVolume. At rate 2.5 and 60 fps
	/// the factor gains about 0.042 per frame and reaches 1 after about 24 frames, which ends the
	/// fade.
	/// </summary>
	void FadeInOutProcess() {
		if (_fadeInOnStart) {
			_fadeFactor += Time.deltaTime * _fadeDurationOnStart;
			if (_fadeFactor >= 1f) {
				_fadeInOnStart = false;
				_fadeFactor = 1f;
			}
			_audioSource.volume = _sourceVolume + (_fadeTargetVolume - _sourceVolume) * _fadeFactor;
		}
	}

	double _currentFrameDSPTime;

	double _playbackSpeedInverse = 1.0;

	public double PlaybackSpeedInverse {
		get {
			return _playbackSpeedInverse;
		}
		private set {
			_playbackSpeedInverse = value;
		}
	}

	public double CurrentFrameDSPTime {
		get {
			return _currentFrameDSPTime;
		}
		set {
			_currentFrameDSPTime = value;
		}
	}

	/// <summary>
	/// Returns zero before Start has created the filter.
	/// </summary>
	double _pitchShiftingDelaySec {
		get {
			if (_pitchShiftFilter != null)
				return _pitchShiftFilter.DelayInSeconds;
			else
				return 0;
		}
	}

	
	double _averageRuntimeSec;

	void UpdateAverageRuntimeAccountant() {
		double runtimeSec = LanleTor.ExerciseAPI.getSong().GetRuntimeAccountant().AverageRuntimeSec;
		// Moving average that gives each new sample a weight of 0.01. It starts from 0, so it
		// needs a few hundred frames to settle.
		_averageRuntimeSec = 0.99 * _averageRuntimeSec + (1.0 - 0.99) * runtimeSec;
	}
	
	// Update is called once per frame
	void Update ()
	{
		FadeInOutProcess();
		
		_pitchShiftFilter.ManualUpdate();
	
		UpdateAverageRuntimeAccountant();

		// The estimate runs before the DSP time advances, so it uses the state from the previous
		// frame.
		UpdateSongPositionEstimate();
		double frameDSPTime = CurrentFrameDSPTime;
		CurrentFrameDSPTime = AudioSettings.dspTime;
		
		if (this._playbackStatus == PlaybackStatus.Playing) {
			// Example: 0.02 s of DSP time at speed 0.5 adds 0.01 s to the counter.
			_songPositionSec += (CurrentFrameDSPTime - frameDSPTime) * GetPlaybackSpeed();
		}

		if (Loop) {
			float songPos = CurrentSongPositionSec();
			// With start 10 and end 18, passing 18 jumps to 8. Listeners are told before the seek,
			// which flags a re-estimate and resets the evaluation.
			if (songPos > _songEndSongPosition) {
				float oldSongPosition = _songStartSongPositionSec - 2.0f;
				if (oldSongPosition < 0f) {
					oldSongPosition = 0f;
				}
				if (OnExerciseAudioTrackLooped != null) {
					OnExerciseAudioTrackLooped(oldSongPosition);
				}
				SetSongPositionSec(oldSongPosition);	
			}
		}
	}

	void ReEstimateStartTimeNextFrame() {
		_criticalNeedForReEstimatingStartTime = true;
	}

	public float GetStartPositionSec() {
		return _songStartSongPositionSec;
	}

	public float GetEndPositionSec() {
		return _songEndSongPosition;
	}

	/// <summary>
	/// Clamps the start so it lies at least 4 s before the end of the last event, snaps it to a
	/// measure start when a tempo track exists, and clamps it again. If the start reaches the end,
	/// the end moves to about 4 s after the start.
	/// </summary>
	public void SetStartPositionSec(float startTime) {
		ExerciseSong exerciseSong = LanleTor.ExerciseAPI.getSong();
		float ExerciseStartTime = exerciseSong.getExerciseEventStartTime(0);
		float ExerciseEndTime = exerciseSong.getExerciseEventEndTime(exerciseSong.getNumberOfTrackEvents() - 1);
		startTime = Mathf.Clamp(startTime, ExerciseStartTime, ExerciseEndTime - 4f);
		TempoTrack track = LanleTor.ExerciseAPI.getTempoTrack();
		if (track != null)
			startTime = track.FindNearestAtMeasureStartTime(startTime);
		_songStartSongPositionSec = Mathf.Clamp(startTime, ExerciseStartTime, ExerciseEndTime);
		if (_songStartSongPositionSec >= _songEndSongPosition) {
			_songEndSongPosition = track != null ? track.FindNearestAtMeasureStartTime(_songStartSongPositionSec + 4f) : _songStartSongPositionSec + 4f;
			_songEndSongPosition = Mathf.Clamp(_songEndSongPosition, ExerciseStartTime, ExerciseEndTime);
		}

	}

	/// <summary>
	/// Mirror of SetStartPositionSec: the end stays at least 4 s after the first event's start, and
	/// if the end falls to the start or below, the start moves to about 4 s before it.
	/// </summary>
	public void SetEndPositionSec(float endTime) {
		ExerciseSong exerciseSong = LanleTor.ExerciseAPI.getSong();
		float ExerciseStartTime = exerciseSong.getExerciseEventStartTime(0);
		float ExerciseEndTime = exerciseSong.getExerciseEventEndTime(exerciseSong.getNumberOfTrackEvents() - 1);
		endTime = Mathf.Clamp(endTime, ExerciseStartTime + 4f, ExerciseEndTime);
		TempoTrack track = LanleTor.ExerciseAPI.getTempoTrack();
		if (track != null)
			endTime = track.FindNearestAtMeasureStartTime(endTime);
		_songEndSongPosition = Mathf.Clamp(endTime, ExerciseStartTime, ExerciseEndTime);
		if (_songEndSongPosition <= _songStartSongPositionSec) {
			_songStartSongPositionSec = track != null ? track.FindNearestAtMeasureStartTime(_songEndSongPosition - 4f) : _songEndSongPosition - 4f;
			_songStartSongPositionSec = Mathf.Clamp(_songStartSongPositionSec, ExerciseStartTime, ExerciseEndTime);
		}
	}
	
	// Should be called after AudioSource.Play (or should be overriden).
	public double GetSongStartTimeSec() {
		// Also records the clock read that UpdateSongPositionEstimate compares against, so this
		// happens even when the method returns early.
		_systemTime = DateTime.Now;
		_currentSystemTimeSec = _systemTime.Ticks * _100nsToSec;
		
		if (_playbackStatus != PlaybackStatus.Playing) {
			return _songStartTimeSec;
		}
			
		int timeSamples = 0;
		double sampleToSecondsCoef = 0.0;

		if (_audioClip == null) {
			sampleToSecondsCoef = 44100.0;
			timeSamples = (int)(_songPositionSec * sampleToSecondsCoef);
		}
		else {
			sampleToSecondsCoef = (double)_audioClip.frequency;
			timeSamples = _audioSource.timeSamples;

		}
		// Start = now − elapsed samples × (1/freq) × (1/speed) + filter delay × (1/speed).
		// Example: now 1000, 88200 samples at 44100 Hz, speed 1, delay 0.05 gives 998.05. Without
		// a clip, the sample count comes from _songPositionSec at 44100 Hz.
		double reEstimatedStartTime = _currentSystemTimeSec 
			-  (timeSamples * _sourceTimeSamplesToSourceStartTimeFactor) * PlaybackSpeedInverse
			+  (_pitchShiftingDelaySec) * PlaybackSpeedInverse;

		// The stored start moves backward at once, but forward only slowly. After more than 20
		// calls in a row that are over 15 ms later, it creeps 1 ms per call. If it lags by more
		// than 100 ms, it jumps.
		if (reEstimatedStartTime > _songStartTimeSec + 0.015) {
			_arthmeticOperationCountdown++;
		}
		else {
			_arthmeticOperationCountdown = 0;
		}
		if (_arthmeticOperationCountdown > 20) {
			_songStartTimeSec += 0.001;
		}
		if (_songStartTimeSec < reEstimatedStartTime - 0.1) {
			if (Debug.isDebugBuild) {
				Debug.Log("Warning: songStartTimeSec discrepancy. songStartTimeSec < reEstimatedStartTime - 0.1. Correcting...");
			}
			_criticalNeedForReEstimatingStartTime = true;
		}

		if (reEstimatedStartTime < _songStartTimeSec ||
		    _criticalNeedForReEstimatingStartTime ||
		    timeSamples < _previousTimeSamples) {

			_songStartTimeSec = reEstimatedStartTime;
			_criticalNeedForReEstimatingStartTime = false;
		}
		_previousTimeSamples = timeSamples;

		return _songStartTimeSec;
	}

	public bool IsAudioClipAssigned() {
		return _audioClip != null;
	}

	public void JustAssignAudioSourceClip()
	{
		// With no clip, the position comes from the DSP-driven _songPositionSec at a nominal 44100
		// Hz.
		SetAudioSourceClip(null);
	}

	public void SetAudioSourceClip(AudioClip clip) {
		if (_playbackStatus == PlaybackStatus.Playing) {
			StopPlayback();
		}
		_audioSource.clip = clip;
		_audioClip = _audioSource.clip;
		if (_audioClip != null) {
			_sourceTimeSamplesToSourceStartTimeFactor = 1 / (double)_audioClip.frequency;
		}		
		else {
			// no audio source (using "stopwatch" as in no song, free-play)
			_sourceTimeSamplesToSourceStartTimeFactor = 1.0 / 44100.0;
		}
		// The end position resets to the clip length, which is 0 without a clip.
		_pitchShiftFilter.enabled = IsAudioClipAssigned();
		_songEndSongPosition = GetSongLengthInSeconds();
		ReEstimateStartTimeNextFrame();
	}

	public AudioClip GetAudioClip() {
		return _audioClip;
	}

	public float GetSongLengthInSeconds() {
		if (_audioClip == null) {
			return 0f;
		}
		return _audioClip.length;
	}

	// Should be called after AudioSource.Play
	void UpdateSongPositionEstimate() {
		if (_playbackStatus != PlaybackStatus.Playing) {
			double fauxPositionSec = _songPositionSec;
			if (IsAudioClipAssigned()) {
				// While paused or stopped, timeSamples gives the position; 44100 samples at 44100
				// Hz is 1 s. The filter delay is then subtracted and the result floored at 0.
				fauxPositionSec = (double)_audioSource.timeSamples * _sourceTimeSamplesToSourceStartTimeFactor;
			}
			fauxPositionSec -= _pitchShiftingDelaySec;
			if (fauxPositionSec < 0.0) {
				fauxPositionSec = 0.0;
			}
			_currentSongPositionSeconds = fauxPositionSec; 
		} else {
			_systemTime = DateTime.Now;
			double currentSystemTimeSec = _systemTime.Ticks * _100nsToSec;
			double offsetSecsFromLastFrame = currentSystemTimeSec - _systemTimeSecLastFrame;
			this._systemTimeSecLastFrame = currentSystemTimeSec;

			double offsetFromDateTimeSecs = currentSystemTimeSec - currTime;
			if (offsetFromDateTimeSecs < 0.0) {
				offsetFromDateTimeSecs = -offsetFromDateTimeSecs;
			}
			// A frame gap or a clock drift of more than 0.1 s resynchronises to the raw clock.
			// Otherwise the code predicts the time from the averaged frame interval and blends it
			// 90/10 with the raw reading.
			if (offsetSecsFromLastFrame > 0.1 || offsetFromDateTimeSecs > 0.1) {
				currTime = currentSystemTimeSec;	
			}
			else {
				averageTimeSecondsSinceTimerStart = 0.9 * averageTimeSecondsSinceTimerStart 
					+ 0.1 * offsetSecsFromLastFrame;
				double calculatedSystemTimeSec = currTime + averageTimeSecondsSinceTimerStart;
				currentSystemTimeSec = 0.9 * calculatedSystemTimeSec + 0.1 * currentSystemTimeSec;
				currTime = currentSystemTimeSec;
			}

			if (_criticalNeedForReEstimatingStartTime || 
			    	currentSystemTimeSec - _currentSystemTimeSec > 2.5) {
				Debug.Log("Explicit song start rechecking was requested.");
				_songStartTimeSec = GetSongStartTimeSec();
			}
			// Example: clock 1003, start 1000, speed 0.5 gives 1.5 s.
			_currentSongPositionSeconds = (float)((currentSystemTimeSec - _songStartTimeSec) * GetPlaybackSpeed());
		}
		// Example: average runtime 0.1, latency 0.06, speed 1 gives a position 0.04 s earlier.
		_songPositionSec_NoLatency = _currentSongPositionSeconds - (_averageRuntimeSec - audioInputLatencySeconds) * GetPlaybackSpeed();
	}
	
	public float CurrentSongPositionSec() {
		return (float)_currentSongPositionSeconds;
	}

	public float PlayerCorrectedSongPosition() {
		return (float)_songPositionSec_NoLatency;
	}

	public void StopPlayback() { 
		_audioSource.Stop();
		_playbackStatus = PlaybackStatus.Stopped;

		if (ExerciseAudioPlaybackStatusChanged != null) 
			ExerciseAudioPlaybackStatusChanged(this);
	}

	public void PausePlayback() { 
		// Starts a 0.4 s fade to zero, then pauses the source straight away.
		SetCurrentVolumeToZero(0.4f);
		_audioSource.Pause();
		_playbackStatus = PlaybackStatus.Paused;

		if (ExerciseAudioPlaybackStatusChanged != null) 
			ExerciseAudioPlaybackStatusChanged(this);
	}

	public void SetCurrentVolumeToZero(float duration = 1.0f) {
		_fadeInOnStart = true;
		_fadeTargetVolume = 0f;
		_sourceVolume = _audioSource.volume;
		// A duration of 0 gives an infinite rate, so the fade finishes in one frame.
		_fadeDurationOnStart = 1f / duration;
		_fadeFactor = 0f;
	}

	public void SetCurrentVolumeToMaster(float duration = 1.0f) {
		_fadeInOnStart = true;
		_fadeTargetVolume = MasterVolume;
		_sourceVolume = 0f;
		_fadeDurationOnStart = 1f / duration;
		_fadeFactor = 0f;
	}

	public PlaybackStatus GetPlaybackStatus() {
		return _playbackStatus;
	}

	public void SetSongPositionSec(float newSongPosition) {	
		// Both the DSP counter and the source jump, so both the clip-based and the clock-based
		// paths follow the seek.
		_songPositionSec = newSongPosition;
		_audioSource.time = newSongPosition;
		ExerciseSong exercise = LanleTor.ExerciseAPI.getSong();
		if (exercise != null)
			exercise.resetExerciseEvaluation();
		this.ReEstimateStartTimeNextFrame();
		if (OnSongPositionInSecondsSet != null) {
			OnSongPositionInSecondsSet(newSongPosition);
		}
	}
	
	public void PlayBackAudioTrack(bool fadeIn = false) {		
		ReEstimateStartTimeNextFrame();
		// Set before SetMasterVolumeToCurrent, which returns early while a fade is active.
		_fadeInOnStart = fadeIn;
		if (!fadeIn) {
			SetMasterVolumeToCurrent();
		}
		else {
			_audioSource.volume = 0f;
			SetCurrentVolumeToMaster();
		}
		
		_pitchShiftFilter.Reset();
		
		_audioSource.Play();
		// Must be Playing before GetSongStartTimeSec runs, or that call just returns the stored
		// value.
		_playbackStatus = PlaybackStatus.Playing;
		// NOTE: The first call to GetSongStartTimeSec will 
		// return slightly inaccurate estimation of the start-time 
		// The system clock correction fixes that in subsequent calls.
		_songStartTimeSec = GetSongStartTimeSec();

		if (ExerciseAudioPlaybackStatusChanged != null) {
			ExerciseAudioPlaybackStatusChanged(this);
		}
	}

	void SetMasterVolumeToCurrent() {
		if (_fadeInOnStart) {
			return;
		}
		_audioSource.volume = MasterVolume;
	}

	public void SetPlaybackSpeed(float speed) {
		_pitchShiftFilter.SetPlaybackSpeed(speed);
		_audioSource.pitch = speed;
		Drasaren.Microphone.MicSignalFeeder feeder = LanleTor.ExerciseAPI.getMicSignalFeeder();
		if (feeder != null)
			feeder.playbackSpeed = speed;
		// The inverse scales elapsed samples in the start estimate. Recomputing the start then
		// re-bases the position at the new speed.
		PlaybackSpeedInverse = 1.0 / speed;
		_songStartTimeSec = GetSongStartTimeSec();

	}

	public float GetPlaybackSpeed() {
		// The playback speed is read back from the source pitch.
		return _audioSource.pitch;
	}

	// Back to playing the song straight through, without the A-B loop.
	public void ResetTransform() { Loop = false; }
	/// <summary>
	/// The 44100 fallback matches the sample factor used when no clip is assigned.
	/// </summary>
	public float getAudioSampleRateHz() { return IsAudioClipAssigned() ? _audioClip.frequency : 44100f; }
}
