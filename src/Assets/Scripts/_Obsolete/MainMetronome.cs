/*
 * Drives a metronome screen. Start reads the saved time signature and tempo from PlayerPrefs,
 * passes them to the audio metronome component and shows them in labels, a rotating dial and a row
 * of step lights. While enabled, each beat event from the audio component starts a coroutine that
 * waits out the beat's delay and then briefly flashes the lights. Tempo comes from the +/-
 * buttons, SetBPM or tapping, which smooths the last few tap intervals. Key changes cycle through
 * a fixed table of signatures and save the chosen one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMetronome : MonoBehaviour
{
    /// <summary>
    /// Each row is {numerator, denominator}. Row 0 (4/4) is the fallback when the saved pair
    /// matches no row.
    /// </summary>
    public static int[,] keys = new int[,] { 
        { 4, 4 },
        { 1, 4 },
        { 2, 4 },
        { 3, 4 },
        { 5, 4 },
        { 7, 4 },
        { 5, 8 },
        { 6, 8 },
        { 7, 8 },
        { 9, 8 },
        { 12, 8 }
    };


    /// <summary>
    /// Lets PlaySound act as a toggle between starting and stopping.
    /// </summary>
    bool isPlaying;

    public bool keyActive;
    /// <summary>
    /// Index of the beat lit last. It picks the smallLights entry to flash and then to dim.
    /// </summary>
    int currentStep;

    /// <summary>
    /// The tempo range is 30 to 240 BPM, and 120 is the default.
    /// </summary>
    int maxBpm = 240;
    int minBpm = 30;
    int bpm = 120;

    public AudioBeatTimer audioBeatTimer;
    public AudioSourceMetronome audioSourceMetronome;
    /// <summary>
    /// Numerator of the current key. CreateSmallLights shows only this many step lights.
    /// </summary>
    int steps = 4;

    public UILabel displayBpm;
    public UILabel metronomeKey;
    public UISprite playButtonImage;
    public Transform rotatorButton;
    /// <summary>
    /// lightSmall is indexed 0 to 3 directly, so it needs at least four entries.
    /// </summary>
    public UISprite[] lightSmall;
    public UISprite[] smallLights;

    Color32 firstColor = new Color32(128, 201, 0, 255);
    Color32 otherColor = new Color32(180, 180, 180, 255);
    Color32 disableColor = new Color32(39, 39, 39, 255);
    Color32 disableColorPanel = new Color32(50, 50, 50, 255);
    Color whiteColor = Color.white;

    //Tap
    List<float> prevTime;
    /// <summary>
    /// Smoothed seconds between taps. A value of 0 means there is no estimate yet.
    /// </summary>
    float deltaTap;

    public int currentKey;

    public Transform menuRoot, scrollLine;

    /// <summary>
    /// Built from a Resources prefab the first time the window opens, then reused.
    /// </summary>
    Transform keyWindow;
    KeyWindowScript keyWindowScript;

    void Start()
    {
        prevTime = new List<float>();

        currentKey = 0;
        int menuKey1 = PlayerPrefs.GetInt("Metronome1", 4);
        int menuKey2 = PlayerPrefs.GetInt("Metronome2", 4);

        // Finds the row matching the saved pair. A saved 6/4, for example, matches nothing and
        // leaves currentKey at 0.
        for (int k = 0; k < keys.GetLength(0); k++)
        {
            if (keys[k, 0] == menuKey1 && keys[k, 1] == menuKey2)
            {
                currentKey = k;
                break;
            }
            else
            {
                if (k == keys.GetLength(0) - 1)
                    currentKey = 0;
            }
        }

        steps = keys[currentKey, 0];
        int subSteps = keys[currentKey, 1];

        metronomeKey.text = "" + steps + "/" + subSteps;
        audioSourceMetronome.timeSignatureNumerator = steps;
        audioSourceMetronome.timeSignatureDenominator = subSteps;

        bpm = PlayerPrefs.GetInt("BPM", 120);

        // An out-of-range saved tempo resets to 120 rather than being clamped.
        if (bpm > maxBpm || bpm < minBpm)
            bpm = 120;

        displayBpm.text = "" + bpm;
        audioSourceMetronome.tempoBPM = bpm;
        ChangeRotationOfButton(BPM2Angle(bpm));

        CreateSmallLights();

        lightSmall[0].color = disableColor;
        lightSmall[1].color = disableColor;
        lightSmall[2].color = disableColor;
        lightSmall[3].color = disableColor;
    }

    void OnEnable()
    {
        // Subscribes here and unsubscribes in OnDisable, so beat events only arrive while the
        // object is enabled.
        audioSourceMetronome.OnNextBeatWillPlay += Beat;
    }

    void OnDisable()
    {
        audioSourceMetronome.OnNextBeatWillPlay -= Beat;

        prevTime.Clear();
        StopSound();
    }

    public void PlaySound()
    {
        if (!isPlaying)
        {
            isPlaying = true;
            playButtonImage.color = firstColor;

            prevTime.Clear();

            // Places the timer 0.1 beat short of its loop length and resets the DSP clock and beat
            // count. Only after that does doPlay start playback.
            audioBeatTimer.SetCurrentBeat(audioBeatTimer.LoopLengthInBeats - 0.1);
            audioBeatTimer.ResetDSPTimer();
            audioSourceMetronome.ResetBeats();

            audioBeatTimer.doPlay = true;
        }
        else
        {
            StopSound();
        }
    }

    public void StopSound()
    {
        isPlaying = false;
        playButtonImage.color = whiteColor;
        audioBeatTimer.doPlay = false;

        // Cancels pending Play delays and light flashes. DisableColors runs before currentStep is
        // zeroed, so the last lit step gets dimmed.
        StopAllCoroutines();

        DisableColors();
        currentStep = 0;
    }

    /// <summary>
    /// id is the beat index and time is the delay in seconds before it sounds. Each event gets its
    /// own coroutine, so flashes can overlap.
    /// </summary>
    void Beat(int id, double time)
    {
        StartCoroutine(Play(id, time));
    }

    IEnumerator Play(int id, double time)
    {
        yield return new WaitForSeconds((float)time);

        currentStep = id;

        // Beat 0 flashes in green, and every other beat flashes in grey.
        if (id != 0)
        {
            StartCoroutine(ShowLight(false));
        }
        else
        {
            StartCoroutine(ShowLight(true));
        }
    }

    public void IncreaseBPM()
    {
        if (bpm < maxBpm)
        {
            bpm++;
            SetBPM(bpm, BPM2Angle(bpm));
        }
    }

    public void DecreaseBPM()
    {
        if (bpm > minBpm)
        {
            bpm--;
            SetBPM(bpm, BPM2Angle(bpm));
        }
    }

    public void SetBPM(int newBPM, int newAngle)
    {
        prevTime.Clear();

        bpm = newBPM;
        PlayerPrefs.SetInt("BPM", bpm);

        displayBpm.text = "" + bpm;
        audioSourceMetronome.tempoBPM = bpm;
        ChangeRotationOfButton(newAngle);

        // Moves the scroll line by the last digit of the tempo, so 125 gives x = 50.
        scrollLine.localPosition = new Vector3((bpm % 10) * 10, scrollLine.localPosition.y, scrollLine.localPosition.z);
    }

    /// <summary>
    /// Maps tempo linearly onto the dial and truncates toward zero. 120 gives (194-120)*1.5238 =
    /// 112.76, stored as 112. 194 gives 0, 240 gives -70 and 30 gives 249.
    /// </summary>
    int BPM2Angle(int bpm)
    {
        return (int)((bpm - 194) * 1.523809523809524f * -1);
    }

    public void TapPressed()
    {
        if (isPlaying)
            StopSound();

        // Dropping the oldest time before adding keeps at most four taps, which gives three
        // intervals.
        if (prevTime.Count > 3)
            prevTime.RemoveAt(0);

        deltaTap = 0;
        prevTime.Add(Time.time);

        List<float> tempPrevTimes = new List<float>();

        if (prevTime.Count > 1)
        {
            for (int i = 1; i < prevTime.Count; i++)
            {
                tempPrevTimes.Add(prevTime[i] - prevTime[i - 1]);
            }

            // The first pass averages the first two intervals. Each later interval pulls the
            // estimate halfway toward itself. With intervals 0.5, 0.6 and 0.4, the first pass
            // gives 0.55 and the second gives 0.55 - 0.075 = 0.475.
            for (int i = 1; i < tempPrevTimes.Count; i++)
            {
                if (deltaTap == 0)
                {
                    float dec = tempPrevTimes[i - 1] - tempPrevTimes[i];
                    deltaTap = tempPrevTimes[i] + dec * 0.5f;
                }
                else
                {
                    float dec = deltaTap - tempPrevTimes[i];
                    deltaTap += dec * -0.5f;
                }
            }

            // With two taps the single interval is used as is. With one tap deltaTap stays 0 and
            // nothing changes.
            if (tempPrevTimes.Count == 1)
                deltaTap = tempPrevTimes[0];
        }

        tempPrevTimes.Clear();

        if (deltaTap != 0)
        {
            // Taps are read as denominator-length notes and converted to quarter-note BPM. In 6/8,
            // taps 0.25 s apart give 60/0.25*0.5 = 120.
            if (keys[currentKey, 1] == 4)
            {
                bpm = (int)(60f / deltaTap);
            }
            else if (keys[currentKey, 1] == 8)
            {
                bpm = (int)(60f / deltaTap * 0.5f);
            }
            else if (keys[currentKey, 1] == 16)
            {
                bpm = (int)(60f / deltaTap * 0.25f);
            }
            else if (keys[currentKey, 1] == 32)
            {
                bpm = (int)(60f / deltaTap * 0.125f);
            }
            else if (keys[currentKey, 1] == 2)
            {
                bpm = (int)(60f / deltaTap * 2f);
            }

            // The tapped tempo is clamped and applied, but unlike SetBPM it is not written to
            // PlayerPrefs.
            if (bpm > maxBpm)
                bpm = maxBpm;
            else if (bpm < minBpm)
                bpm = minBpm;

            displayBpm.text = "" + bpm;
            audioSourceMetronome.tempoBPM = bpm;
            ChangeRotationOfButton(BPM2Angle(bpm));
        }
    }

    public void OpenWindow()
    {
        ShowKeyWindow(true);
    }

    public void CloseWindow()
    {
        ShowKeyWindow(false);
    }

    public void ShowKeyWindow(bool show)
    {
        // Opening or closing the key list always stops playback first.
        StopSound();

        keyActive = show;

        if (keyWindow == null && show)
        {
            GameObject prefab = Instantiate(Resources.Load("Prefabs/Menu/KeyList"),
                Vector3.zero, Quaternion.identity) as GameObject;
            keyWindow = prefab.transform;
            // Parents the new window under menuRoot at unit scale and local origin.
            keyWindow.parent = menuRoot;
            keyWindow.localScale = Vector3.one;
            keyWindow.localPosition = Vector3.zero;
            keyWindowScript = keyWindow.GetComponent<KeyWindowScript>();
        }

        // The window stays active in both cases. The animation coroutine handles the opening or
        // closing.
        keyWindow.gameObject.SetActive(true);

        MenuAnimation anim = keyWindow.GetComponent<MenuAnimation>();

        if (anim != null)
        {
            if (keyActive)
                StartCoroutine(anim.OpenCoroutine(MenuAnimation.Menu.Key));
            else
            {
                StartCoroutine(anim.CloseCoroutine(MenuAnimation.Menu.Key));
            }
        }
    }

    public void IncreaseKey()
    {
        // The key window un-highlights the old key before the index moves. The index then wraps
        // around the table.
        if (keyWindowScript != null)
            keyWindowScript.DisablePrevKey(currentKey);

        currentKey++;

        if (currentKey > keys.GetLength(0) - 1)
            currentKey = 0;

        ChangeKey();
    }

    public void DecreaseKey()
    {
        if (keyWindowScript != null)
            keyWindowScript.DisablePrevKey(currentKey);

        currentKey--;

        if (currentKey < 0)
            currentKey = keys.GetLength(0) - 1;

        ChangeKey();
    }

    public void ChangeKey()
    {
        PlayerPrefs.SetInt("Metronome1", keys[currentKey, 0]);
        PlayerPrefs.SetInt("Metronome2", keys[currentKey, 1]);

        // Tap history is kept only when the new key is row 0.
        if (currentKey != 0)
        {
            prevTime.Clear();
        }

        steps = keys[currentKey, 0];
        int subSteps = keys[currentKey, 1];

        metronomeKey.text = "" + steps + "/" + subSteps;
        audioSourceMetronome.timeSignatureNumerator = steps;
        audioSourceMetronome.timeSignatureDenominator = subSteps;

        // Rebuilds the light row for the new numerator.
        CreateSmallLights();
    }

    public void ChangeRotationOfButton(int newAngle)
    {
        rotatorButton.eulerAngles = new Vector3(0f, 0f, newAngle);
    }

    IEnumerator ShowLight(bool main)
    {
        // All four main lights and the current step's panel light take one colour. After 0.075 s
        // they are dimmed again.
        if (main == true)
        {
            lightSmall[0].color = firstColor;
            lightSmall[1].color = firstColor;
            lightSmall[2].color = firstColor;
            lightSmall[3].color = firstColor;

            smallLights[currentStep].color = firstColor;
        }
        else
        {
            lightSmall[0].color = otherColor;
            lightSmall[1].color = otherColor;
            lightSmall[2].color = otherColor;
            lightSmall[3].color = otherColor;

            smallLights[currentStep].color = otherColor;
        }

        yield return new WaitForSeconds(0.075f);

        DisableColors();
    }

    void DisableColors()
    {
        lightSmall[0].color = disableColor;
        lightSmall[1].color = disableColor;
        lightSmall[2].color = disableColor;
        lightSmall[3].color = disableColor;

        // Dims the current step's panel light and, for steps above 0, the one before it as well.
        if (currentStep == 0)
        {
            smallLights[currentStep].color = disableColorPanel;
        }
        else
        {
            smallLights[currentStep].color = disableColorPanel;

            if (currentStep - 1 >= 0)
            {
                smallLights[currentStep - 1].color = disableColorPanel;
            }
        }
    }

    void CreateSmallLights()
    {
        // Lights past the numerator are hidden, and the rest are laid out and dimmed.
        for (int i = 0; i < smallLights.Length; i++)
        {
            if (i >= steps)
            {
                smallLights[i].gameObject.SetActive(false);
            }
            else
            {
                smallLights[i].gameObject.SetActive(true);

                // Centres the row on x = 0, with 100 spacing for up to 7 lights and 60 above that.
                // For 4 steps the positions are -150, -50, 50 and 150. For 12 steps they run from
                // -330 to 330.
                if (steps <= 7)
                {
                    smallLights[i].transform.localPosition = new Vector3((i * 100) - (steps * 0.5f * 100) + 50, 0, 0);
                }
                else
                {
                    smallLights[i].transform.localPosition = new Vector3((i * 60) - (steps * 0.5f * 60) + 30, 0, 0);
                }

                // The first light is nudged a further 5 units left, so 4 steps start at -155.
                if (i == 0)
                {
                    smallLights[i].transform.localPosition = new Vector3(smallLights[i].transform.localPosition.x - 5, 0, 0);
                }

                smallLights[i].color = disableColorPanel;
            }
        }
    }
}
