using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DSPSettingsHandler : MonoBehaviour
{
    public bool DownloadingDSPSettingsFromServer { get; private set; }
    public bool FoundDevicePlaybackToMicDelayFromServer { get; private set; }

    public static AudioType RequiredAudioType = AudioType.MPEG;

    Dictionary<string, double> audioInputLatenciesPerDeviceModel = new Dictionary<string, double>();
    Dictionary<string, double> defaultPlaybackToMicDelayPerDeviceModel = new Dictionary<string, double>();

    void Start()
    {
        DownloadingDSPSettingsFromServer = false;
        FoundDevicePlaybackToMicDelayFromServer = false;

        PutOnDefaultSettings();
        UpdateDSPSettingsFromServer();
    }

    public void UpdateDSPSettingsFromServer()
    {
        if (DownloadingDSPSettingsFromServer == true)
            return;
        
        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(DownloadAndApplyDSPSettingsFromServer());
    }

    private IEnumerator DownloadAndApplyDSPSettingsFromServer()
    {
        DownloadingDSPSettingsFromServer = true;

        string url = PrivarenSettings.MakeUrlUniqueToPreventCaching("https://settings.example/dsp-settings.json");
        using (WWW www = new WWW(url))
        {
            yield return www;

            if (string.IsNullOrEmpty(www.error) && www.text != null)
            {
                ParseValuesFromJSON(www.text);
                ApplyValuesForDeviceModel(SystemInfo.deviceModel);
            }
        }

        DownloadingDSPSettingsFromServer = false;
    }

    private void PutOnDefaultSettings()
    {
        var exerciseTrack = LanleTor.ExerciseAPI.getExerciseAudioTrack();

        exerciseTrack.audioInputLatencySeconds = CalculateAudioInputLatencySeconds();
        Debug.Log("Set ExerciseAudioTrack audioInputLatencySeconds to " + exerciseTrack.audioInputLatencySeconds +
                  ", device " + SystemInfo.deviceModel);
    }

    public static void PrintCurrentAudioSettings()
    {
        int numBuffersInDSP, dspBufferSize;
		#if UNITY_EDITOR
        numBuffersInDSP = dspBufferSize = 0;
		#else
        AudioSettings.GetDSPBufferSize(out dspBufferSize, out numBuffersInDSP);
		#endif

        Debug.Log(string.Format("AudioSettings: number of buffers = {0}, buffer size = {1}, output sampling rate (Hz) = {2}, device model = {3}", 
                                numBuffersInDSP, dspBufferSize, AudioSettings.outputSampleRate, SystemInfo.deviceModel));
    }

    public static float CalculateAudioInputLatencySeconds()
    {
        float audioInputLatencySeconds = (float)-1;
        var deviceAudioLatencyCompensationSeconds = (float)0.005; // This could also have a value specific to devicemodel

        double inputLatencySeconds = 0;

        iosAudioManager audioManager = null;
		#if !UNITY_EDITOR && UNITY_IOS
        audioManager = SingletonBehaviour<iosAudioManager>.Instance;
		#endif
        if (audioManager != null)
        {
            inputLatencySeconds = audioManager.IOBufferDuration + audioManager.InputLatency;
        }

        // iOS implementation not ready or not failed => just give some value
        if (inputLatencySeconds == 0)
            inputLatencySeconds = 0.045;
        
        audioInputLatencySeconds = (float) inputLatencySeconds + deviceAudioLatencyCompensationSeconds;

        return audioInputLatencySeconds;
    }

    public static float CalculatePlaybackToMicDelaySec()
    {
        float deviceAudioLatencyCompensationSeconds = (float)0.005;
        int numBuffersInDSP, dspBufferSize;
		#if UNITY_EDITOR
        numBuffersInDSP = dspBufferSize = 0;
		#else
        AudioSettings.GetDSPBufferSize(out numBuffersInDSP, out dspBufferSize);
		#endif

        iosAudioManager audioManager = SingletonBehaviour<iosAudioManager>.Instance;
        if (audioManager == null)
            return (float) -1;

        double iosRoundTripLatencySeconds = audioManager.PlatformRoundTripLatency;

        // On iOS only:
        if (iosRoundTripLatencySeconds == 0)
            return (float) -1;
        
        return (float)(numBuffersInDSP * dspBufferSize) / (float)DrasarenAudioSettings.GetOutputSampleRate()
                    + (float)iosRoundTripLatencySeconds
                    + deviceAudioLatencyCompensationSeconds;
    }

    public void ApplyValuesForDeviceModel(string deviceModel)
    {
        if (audioInputLatenciesPerDeviceModel.ContainsKey(deviceModel))
        {
            var exerciseTrack = LanleTor.ExerciseAPI.getExerciseAudioTrack();
            exerciseTrack.audioInputLatencySeconds = audioInputLatenciesPerDeviceModel[deviceModel];
        }
        if (defaultPlaybackToMicDelayPerDeviceModel.ContainsKey(deviceModel))
        {
            var welEvaluator = LanleTor.ExerciseAPI.getSong().getMainEvaluator();
            welEvaluator.defaultPlaybackToMicDelaySec = (float) defaultPlaybackToMicDelayPerDeviceModel[deviceModel];
            FoundDevicePlaybackToMicDelayFromServer = true;
        }
    }

    void OnGUI_debug_only()
    {
        float width50 = Screen.width * 0.5f;
        float height50 = Screen.height * 0.5f;

        GUILayout.BeginArea(new Rect(width50 * 0.5f, 10.0f, width50, height50));

        GUILayout.Box("Device model: " + SystemInfo.deviceModel);

        var exerciseTrack = LanleTor.ExerciseAPI.getExerciseAudioTrack();
        if (exerciseTrack != null)
        {
            GUILayout.Box("audioInputLatencySeconds: " + (int)(1000.0 * exerciseTrack.audioInputLatencySeconds + 0.5f) + " ms");
            exerciseTrack.audioInputLatencySeconds = GUILayout.HorizontalSlider((float)exerciseTrack.audioInputLatencySeconds, -0.4f, 0.4f);
        }

        var welEvaluator = LanleTor.ExerciseAPI.getSong().getMainEvaluator();
        if (welEvaluator != null)
        {
            var source = " (est. " + (int)(1000.0 * welEvaluator.estimatedPlaybackToMicDelaySec + 0.5) + " rel. " + (int)(1000.0 * welEvaluator.relativePlaybackToMicDelaySec + 0.5) + ")";
            GUILayout.Box("playbackToMicDelaySec: " + (int)(1000.0 * welEvaluator.playbackToMicDelaySec + 0.5) + " ms" + source);

            var device = " (mic offset " + (int)(1000.0 * welEvaluator.deviceMicOffsetAfterPlaybackEnds + 0.5) + ")";            
            GUILayout.Box("wel.defaultPlaybackToMicDelaySec: " + (int)(1000.0 * welEvaluator.defaultPlaybackToMicDelaySec + 0.5) + " ms" + device);
            welEvaluator.defaultPlaybackToMicDelaySec = GUILayout.HorizontalSlider(welEvaluator.defaultPlaybackToMicDelaySec, 0.0f, 0.4f);
            welEvaluator.deviceMicOffsetAfterPlaybackEnds = GUILayout.HorizontalSlider(welEvaluator.deviceMicOffsetAfterPlaybackEnds, -0.1f, 0.1f);
        }

        GUILayout.EndArea();
    }

    public void ParseValuesFromJSON(string json)
    {
        object dejsonized = MiniJSON.Json.Deserialize(json);
        if (dejsonized == null)
        {
            Debug.LogWarning("DSPSettingsHandler could not parse json");
            return;
        }

        var resultDictionary = dejsonized as Dictionary<string, object>;
        if (resultDictionary == null)
            return;
        
        foreach (KeyValuePair<string, object> item in resultDictionary)
        {
            if (item.Key == "AudioInputLatencies")
            {
                audioInputLatenciesPerDeviceModel = ReadStringToDoubleDictionary(item.Value);
            }
            else if (item.Key == "DefaultPlaybackToMicDelays")
            {
                defaultPlaybackToMicDelayPerDeviceModel = ReadStringToDoubleDictionary(item.Value);
            }
        }
	}

    private Dictionary<string, double> ReadStringToDoubleDictionary(object input)
    {
        var inputDictionary = input as Dictionary<string, object>;

        var stringToFloatDictionary = new Dictionary<string, double>();
        foreach (KeyValuePair<string, object> item in inputDictionary)
        {
            stringToFloatDictionary[item.Key] = System.Convert.ToDouble(item.Value);
        }

        return stringToFloatDictionary;
    }
}
