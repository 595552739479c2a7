/*
 * Runs a tuner display each physics step. It sets up microphone capture feeding a Tuner, reads the
 * Tuner's current string, wrong-string and deviation history, and paints one row per new history
 * sample into a 256×128 scrolling texture while moving a needle, cents label and arrows. Start
 * builds two row templates, fills the texture and starts capture. FixedUpdate then runs
 * wrong-string detection before drawing, so the draw step sees this step's wrong-string state.
 * Tuning progress of 0.95 or more marks a string tuned, and finishing all strings may arm a
 * one-time rate or YS popup that is shown once the reading ends.
 */
using UnityEngine;
using Drasaren.WelEvaluator;
using Drasaren.Microphone;
public class TunerHistory : MonoBehaviour
{
    
    private const float freqDiffSmoothing = 0.5f;


    /// <summary>
    /// Starts with no active string (-1); the 12-entry tuned array bounds how many strings can be
    /// tracked.
    /// </summary>
    void Awake()
    {
        activeNote = -1;
        stringsTuned = new bool[12];
    }

    void Start()
    {

        // The row templates must exist before ResetHistoryTex copies them into the texture.
        CreateClearLine();

        // Linear, mipmap-free ARGB texture that holds the scrolling history, one row per sample.
        tunerHistoryTex = new Texture2D(tunerHistoryTexWidth, tunerHistoryTexHeight, TextureFormat.ARGB32, false, true);
        
        
        graphMaterial.SetTexture("_MainTex", tunerHistoryTex);

        ResetHistoryTex();

        // Apply uploads the pixels written by SetPixels; until then the GPU copy stays unfilled.
        tunerHistoryTex.Apply();


        SignalProcessingInitialization();
        
        
        // Persisted counters that gate the rate and YS popups. The -5 defaults let both session
        // checks pass on early sessions: -5 + 5 = 0 < 3.
        isRate = PlayerPrefs.GetInt("Rated", 0);
      
        tunedYS = PlayerPrefs.GetInt("TunedYS", 0);
        
        
        ratePrevious = PlayerPrefs.GetInt("RatePreviousTime", -5);
        tunedPrevious = PlayerPrefs.GetInt("TunedPreviousTime", -5);
    }


    void FixedUpdate()
    {
        
      

        // One-time setup on the first step. It rescales the note range to the sprite width, for
        // example width 1000 gives 500 * 1.6 / 580 ≈ 1.38, though the drawing path later reassigns
        // midiNotesToEachSide to 1.4 or 2.2.
        if (!once)
        {
            once = true;
            midiNotesToEachSide = (historySize.width * 0.5f) * midiNotesToEachSide / pixelsInHistoryHorizontaly;
            pixelsInHistoryHorizontaly = historySize.width * 0.5f;

            // The iOS 7 microphone check runs once per component, and only when the session count
            // is not 1.
            if (!iOS7MicWarningShown)
                if (tunerGUI.sessionCount != 1)
                {
                    iOS7MicWarningShown = true;
                    iOS7Microphone.iOS7CheckMicrophone(Localization.Get("iOS7MicTitle"), Localization.Get("iOS7Mic"), "OK");
                }
            // tunerObject stays null when the processor object was not found, so the error popup
            // is the only feedback and the per-step work below is skipped.
            if (tunerObject == null)
            {
                WarningPopUp.ShowWarningWindow(true, "Error", "Mic can not start recording.");
            }


        }

        if (tunerObject != null)
        {
            // Wrong-string detection must run before drawing because LetsDrawHistory reads
            // previousSetWrongStringId.
            activeNote = tunerObject.ExtractStringIndex();
            UpdateWrongStringDetection();
            LetsDrawHistory();
        }
    }

    /// <summary>
    /// Overwritten every step from the Tuner; -1 means no string.
    /// </summary>
    public int activeNote { get; set; }
    public int notePressed { get; set; }
    /// <summary>
    /// A Time.time deadline. While the clock is before it, detection is reset each step; 0 means
    /// inactive.
    /// </summary>
    public float soundPlayed { get; set; }

    public int prevActiveNote;


    /// <summary>
    /// Removes only when the feeder reports at least one sink, passing a fresh delegate built from
    /// the same Tuner method.
    /// </summary>
    public void SignalSinkRemove()
    {
        // Remove the recorder from the listeners.
        if (micRecorder != null && tunerObject != null)
        {
            if (micRecorder.GetAudioSignalSinkCount() > 0)
            {
                micRecorder.RemoveAudioSignalSink(new MicSignalFeeder.AudioSignalSink(tunerObject.ProcessAudio));
            }
            else
            {
                Debug.Log("TunerHistory - Remove - GetAudioSignalSinkCount <= 0");
            }
        }
    }

    /// <summary>
    /// Adds a sink only when the count is zero or less, so repeated calls do not stack several
    /// ProcessAudio callbacks.
    /// </summary>
    public void SignalSinkAdd()
    {
        if (micRecorder != null && tunerObject != null)
        {
            if (micRecorder.GetAudioSignalSinkCount() <= 0)
            {
                micRecorder.AddAudioSignalSink(new MicSignalFeeder.AudioSignalSink(tunerObject.ProcessAudio));
            }
            else
            {
                Debug.Log("TunerHistory - Add - GetAudioSignalSinkCount > 0");
            }
        }
    }

    /// <summary>
    /// Does nothing when initialization failed, because both references are then null.
    /// </summary>
    public void StartRecording()
    {
        if (micRecorder != null && tunerObject != null)
        {
            if (!micRecorder.IsRecording())
            {
                micRecorder.StartRecording();
            }
        }
    }

    public void StopRecording()
    {
        if (micRecorder != null && tunerObject != null)
        {
            if (micRecorder.IsRecording())
            {
                micRecorder.StopRecording();
            }
        }
    }


    /// <summary>
    /// Order matters here. The feeder must exist before WelEvaluator is built from its sampling
    /// rate, and the sink is attached before recording starts so the first buffers reach the Tuner.
    /// The feeder is only set up when the MicSignalProcessor object is present and active.
    /// </summary>
    private void SignalProcessingInitialization()
    {
        
        GameObject go = GameObject.Find("MicSignalProcessor");

        if (go != null && go.activeSelf)
        {      

                micRecorder = go.AddComponent<MicSignalFeeder>();

                MicrophoneRecordingKicker kicker = go.AddComponent<MicrophoneRecordingKicker>();
                // The kicker component is handed the same feeder instance it works with.
                kicker.mic = micRecorder;



                tunerObject = new Tuner();

                tunerObject.welEvaluator = new WelEvaluator(this.micRecorder.GetSamplingRateHz(), 0.1f, SingletonBehaviour<GUIChooser>.Instance.accuracyHelp, SingletonBehaviour<GUIChooser>.Instance.accuracy, false);

                SignalSinkAdd();


                if (!this.micRecorder.IsRecording())
                {
                    this.micRecorder.StartRecording();
                }

                // -1 leaves the Tuner without a chosen string.
                tunerObject.setActiveString(-1);


                Debug.Log("Recording Sample Rate: " + this.micRecorder.GetSamplingRateHz());


                iosAudio.RerouteAudioToSpeaker();

        }
        else
        {
            Debug.Log("Mic is null.");
           
        }
    }

    /// <summary>
    /// Paints every row from the templates. Rows 0, 16, …, 112 (8 of 128) get the grid template.
    /// </summary>
    private void ResetHistoryTex()
    {
        for (int i = 0; i < tunerHistoryTexHeight; i++)
        {
            bool gridline = i % 16 == 0;
            DrawGridLineBackground(i, gridline);
        }
    }

    /// <summary>
    /// Builds two 256-pixel row templates, a background row and a grid row. Both have black end
    /// pixels, nine pairs of gridColor ticks mirrored around the centre, and a two-pixel centre
    /// mark at columns 127 and 128.
    /// </summary>
    private void CreateClearLine()
    {
        historyTextureBgLine = new Color[tunerHistoryTexWidth];
        historyTextureGridLine = new Color[tunerHistoryTexWidth];
        for (int i = 0; i != historyTextureBgLine.Length; i++)
        {
            historyTextureBgLine[i] = bgColor;
            historyTextureGridLine[i] = gridColor;
        }

        int zero = (historyTextureBgLine.Length / 2);
        int mid = zero;
        // With width 256, zero is 128 and halfWidth is 127.
        int halfWidth = mid - pixelsOffset;

        historyTextureBgLine[0] = Color.black;
        historyTextureBgLine[historyTextureBgLine.Length - 1] = Color.black;
        historyTextureGridLine[0] = Color.black;
        historyTextureGridLine[historyTextureBgLine.Length - 1] = Color.black;

        float[] halfGrays = { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f };

        for (int i = 0; i < halfGrays.Length; i++)
        {
            // For 0.1 this gives round(12.7) = 13, so ticks land at 141 and 115. For 0.9 it gives
            // 114, so ticks land at 242 and 14.
            int grayPos = Mathf.RoundToInt(halfWidth * halfGrays[i]);
            historyTextureBgLine[zero + grayPos] = gridColor;
            historyTextureBgLine[zero - grayPos] = gridColor;
            historyTextureGridLine[zero + grayPos] = gridColor;
            historyTextureGridLine[zero - grayPos] = gridColor;
        }
        historyTextureBgLine[zero] = middleColor;
        historyTextureGridLine[zero] = middleColor;
        historyTextureBgLine[zero - 1] = middleColor;
        historyTextureGridLine[zero - 1] = middleColor;
    }

    private void DrawGridLineBackground(int pixelRowId, bool gridLine = false)
    {
        tunerHistoryTex.SetPixels(0, pixelRowId, tunerHistoryTexWidth, 1, historyTextureBgLine);
        if (gridLine)
        {
            tunerHistoryTex.SetPixels(0, pixelRowId, tunerHistoryTexWidth, 1, historyTextureGridLine);
        }
        else
        {
            tunerHistoryTex.SetPixels(0, pixelRowId, tunerHistoryTexWidth, 1, historyTextureBgLine);
        }
    }

    /// <summary>
    /// True when a wrong string has been confirmed and a pressed string is known.
    /// </summary>
    private bool IsWrongStringDetected()
    {
        return previousSetWrongStringId >= 0 && notePressed >= 0;
    }

    private bool IsCurrentWrongStringHigherThanCurrentNote()
    {
        if (!IsWrongStringDetected())
            return false;

        // Out-of-range ids also reset the wrong-note frame counter.
        if (previousSetWrongStringId < 0 || previousSetWrongStringId > tuningsAndInstruments.HowManyStrings() ||
            notePressed < 0 || notePressed > tuningsAndInstruments.HowManyStrings())
        {
            framesHearingWrongNote = 0;
            return false;
        }
        else
        {
            
            int wrongNote = tunerObject.GetStringMidiNote(previousSetWrongStringId);
            int correctNote = tunerObject.GetStringMidiNote(notePressed);

            // Compares the two strings' MIDI notes to decide which edge of the graph the marker is
            // pinned to.
            return wrongNote > correctNote;
        }
    }

    private int wrongNote = 0, wrongFrames = 0;

    private int previousSetWrongStringId = -1;


    /// <summary>
    /// Debounces wrong-string readings. The counter grows while the same id repeats and returns to
    /// 0 on any change. An id of 0 or more becomes confirmed on the 17th identical step, when the
    /// counter exceeds 15. A confident note, or silence with low confidence, clears it. The mixed
    /// case leaves every state unchanged.
    /// </summary>
    private void UpdateWrongStringDetection()
    {
        int wrongStringId = tunerObject.ExtractStringIndexWrong();

        if (wrongStringId != previousWrongStringId)
        {
            framesHearingWrongNote = 0;
        }
        else
        {
            framesHearingWrongNote++;
        }
        previousWrongStringId = wrongStringId;

        if (wrongStringId >= 0 && framesHearingWrongNote > 15)
        {
            previousSetWrongStringId = wrongStringId;
        }
        else if (tunerObject.IsSomethingLooksLikeANote() && tunerObject.IsConfidenceHighEnough())
        {
            previousSetWrongStringId = -1;
            framesHearingNotes++;
            framesNotHearingAnything = 0;
        }
        else if (tunerObject.IsSomethingLooksLikeANote() == false && tunerObject.IsConfidenceHighEnough() == false)
        {
            previousSetWrongStringId = -1;
            framesNotHearingAnything++;
            framesHearingNotes = 0;
        }
    }

    private void LetsDrawHistory()
    {
        // Keeps detection suppressed until the soundPlayed deadline passes, then clears the
        // deadline.
        if (soundPlayed != 0f)
        {
            if (Time.time < soundPlayed)
            {
                if (tunerObject != null)
                {
                    tunerObject.ResetDetection();
                }
            }
            else
            {
                soundPlayed = 0f;
            }
        }

        float needlePosition = 0f;
        int zero = (int)(tunerHistoryTexWidth * 0.5f);
        int mid = zero;
        int halfWidth = mid - pixelsOffset;

        // historyIndex is the next slot to write, so the newest sample is one before it, wrapping
        // to the last element when the index is 0.
        int lastHistoryPoint = tunerObject.historyIndex - 1;
        if (lastHistoryPoint < 0)
        {
            lastHistoryPoint = tunerObject.noteDeviationHistory.Length - 1;
        }

        float tunedAmount = Mathf.Clamp(tunerObject.GetTuningProgress(), 0f, 1f);

        // The sound flag latches, so the tuned actions fire once per rise to 0.95. They can fire
        // again only after progress drops below 0.95.
        if (tunedAmount >= 0.95f && !sound)
        {
            if (!onceOneStringTuned)
            {
                onceOneStringTuned = true;
                SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("TunedOneString");
            }

            stringsTuned[activeNote] = true;
            tunerGUI.stringButtons[activeNote].Enable();
            sound = true;

            if (!tunerGUI.muteSound)
            {
                audioSource.playOnAwake = false;
                audioSource.volume = 1f;
                audioSource.Play();
                tunerGUI.letterResize.Default();
                tunerGUI.letterResize.Animate();
                tunerGUI.letterDisplay.color = new Color32(128, 201, 0, 255);
            }

            tunerGUI.pegResizer[activeNote].Animate();
            tuningsAndInstruments.SameStringCompletedAndAnimate();

            if (!allStringsTuned)
            {
                // Stops at the first untuned entry. All strings count as tuned only when the loop
                // reaches index HowManyStrings() - 1 without breaking, so entries beyond the
                // instrument's strings are ignored.
                for (int i = 0; i < stringsTuned.Length; i++)
                {
                    if (!stringsTuned[i])
                        break;

                    if (i == tuningsAndInstruments.HowManyStrings() - 1)
                    {
                        allStringsTuned = true;

                        if (!onceAllStringTuned)
                        {
                            onceAllStringTuned = true;
                            SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("TunedSuccess");
                        }

                        // The rate popup is armed at most every sixth session. For example, after
                        // it is armed at session 4, the next chance is session 10, because 4 + 5 =
                        // 9 < 10.
                        if (!readyToYSTuned && !readyToRate && isRate == 0 &&
                            Application.internetReachability != NetworkReachability.NotReachable &&
                            tunerGUI.sessionCount >= 3 && ratePrevious + 5 < tunerGUI.sessionCount && TunerGUI.tutorialState == 0)
                        {
                            ratePrevious = tunerGUI.sessionCount;
                            PlayerPrefs.SetInt("RatePreviousTime", tunerGUI.sessionCount);
                            PlayerPrefs.Save();
                            readyToRate = true;
                        }
                        else if (!readyToRate && !readyToYSTuned && tunedYS == 0 &&
                            Application.internetReachability != NetworkReachability.NotReachable &&
                            tunerGUI.sessionCount >= 2 && tunedPrevious + 2 < tunerGUI.sessionCount && TunerGUI.tutorialState == 0)
                        {
                            // A second arming stores 20000 instead of the session count, which
                            // keeps the condition false in later sessions until the count exceeds
                            // 20002.
                            if (tunedPrevious != -5)
                            {
                                PlayerPrefs.SetInt("TunedPreviousTime", 20000);
                            }
                            else
                            {
                                PlayerPrefs.SetInt("TunedPreviousTime", tunerGUI.sessionCount);
                            }
                            tunedPrevious = tunerGUI.sessionCount;
                            PlayerPrefs.Save();
                            readyToYSTuned = true;
                        }
                    }
                }
            }
        }
        else if (tunedAmount < 0.95f)
        {
            sound = false;
        }

        tunerGUI.barLeft.value = tunedAmount;
        tunerGUI.barRight.value = tunedAmount;

        // Draws only when the Tuner has produced a new history sample; otherwise the else branch
        // keeps scrolling smoothly.
        if (drawnHistoryPoint != lastHistoryPoint)
        {
            float scrollOffset = 0.222f;
            // round(128 * 0.778) = 100. With historyDrawLineId 10, clearRow is -90, which wraps to
            // 38, so the cleared row sits 28 rows ahead of the draw row.
            int offsetRows = Mathf.RoundToInt(tunerHistoryTexHeight * (1f - scrollOffset));
            int clearRow = historyDrawLineId - offsetRows;
            if (clearRow < 0)
            {
                clearRow = tunerHistoryTexHeight + clearRow;
            }

            // Every 16th cleared row gets the grid template, which continues the spacing used by
            // ResetHistoryTex.
            bool gridLine = gridLineCounter == 0;
            gridLineCounter++;
            DrawGridLineBackground(clearRow, gridLine);
            if (gridLineCounter == 16)
            {
                gridLineCounter = 0;
            }

            drawnHistoryPoint = lastHistoryPoint;

            bool wrongString = IsWrongStringDetected();

            // Samples at or below -9990 and the first second of play are not drawn, but a
            // confirmed wrong string always is.
            if ((tunerObject.noteDeviationHistory[lastHistoryPoint] > -9990f && Time.time > 1f) || wrongString)
            {
                if (tunerGUI.proAccuracy)
                {
                    midiNotesToEachSide = 1.4f;
                    dividerForCents = 1f;
                }
                else
                {
                    midiNotesToEachSide = 2.2f;
                    dividerForCents = 0.1f;
                }

                // Deviation is clamped to the visible range of ±1.4 notes in pro mode or ±2.2
                // notes otherwise.
                float deviation = Mathf.Clamp(tunerObject.noteDeviationHistory[lastHistoryPoint], -1f * midiNotesToEachSide, midiNotesToEachSide);

                if (wrongString)
                {
                    float wrongDeviation;
                    if (IsCurrentWrongStringHigherThanCurrentNote())
                    {
                        // A confirmed wrong string pins the marker to an edge: the right edge if
                        // the heard string is higher, the left edge otherwise.
                        wrongDeviation = midiNotesToEachSide;
                    }
                    else
                    {
                        wrongDeviation = -1f * midiNotesToEachSide;
                    }
                    deviation = wrongDeviation;
                }

                // For example, deviation 0.7 with range 1.4 and 580 pixels gives a needle position
                // of 290.
                needlePosition = deviation / midiNotesToEachSide * pixelsInHistoryHorizontaly;

                // Green shades to red. A deviation of 0.2 is halfway, and 0.4 or more is fully
                // red.
                float colorLerp = Mathf.Abs(deviation) * 2.5f;
                colorLerp = Mathf.Clamp(colorLerp, 0f, 1f);
                Color pointColor = Color.Lerp(new Color32(128, 201, 0, 255), new Color32(214, 41, 2, 255), colorLerp);

                // Maps ±range to columns 1 through 255 around column 128. The point is drawn two
                // pixels wide, at pixelX and pixelX - 1.
                int pixelX = Mathf.RoundToInt(deviation / midiNotesToEachSide * halfWidth + zero);
                pixelX = Mathf.Clamp(pixelX, 0, tunerHistoryTexWidth - 1);

                int cents = (int)tunerObject.GetCentsDeviation();

                tunerHistoryTex.SetPixel(pixelX, historyDrawLineId, pointColor);
                tunerHistoryTex.SetPixel(pixelX - 1, historyDrawLineId, pointColor);

                if (wrongString && notePressed >= 0 && previousSetWrongStringId >= 0)
                {
                    // For a wrong string, cents become the note-value gap times 100, negated. For
                    // example, a gap of 2 with the pressed string higher gives -200.
                    cents = -1 * (int)(tunerObject.GetMidiNoteValue(tunerObject.GetStringMidiNote(notePressed)) - tunerObject.GetMidiNoteValue(tunerObject.GetStringMidiNote(previousSetWrongStringId))) * 100;
                }

                if (!tunerGUI.proAccuracy)
                {
                    // In beginner mode, readings within ±7 cents replace the number with the
                    // beginner object.
                    if (cents <= 7 && cents >= -7)
                    {
                        tunerGUI.needleCents.gameObject.SetActive(false);
                        tunerGUI.beginerGO.SetActive(true);
                    }
                    else
                    {
                        tunerGUI.needleCents.gameObject.SetActive(true);
                        tunerGUI.beginerGO.SetActive(false);
                    }

                    if (cents >= 0)
                    {
                        // Scales by 0.1 and rounds away from zero. 25 cents shows "+3" and -25
                        // shows "-3".
                        tunerGUI.needleCents.text = "+" + (int)(cents * dividerForCents + 1f);
                    }
                    else
                    {
                        tunerGUI.needleCents.text = "" + (int)(cents * dividerForCents - 1f);
                    }
                }
                else if (cents >= 0)
                {
                    tunerGUI.needleCents.text = "+" + cents;
                }
                else
                {
                    tunerGUI.needleCents.text = "" + cents;
                }

                tunerGUI.needleCentsBG.color = pointColor;

                // The arrows use the same ±7 cent dead zone as the beginner display.
                if (cents < -7)
                {
                    tunerGUI.ActivateArrow(-1);
                }
                else if (cents > 7)
                {
                    tunerGUI.ActivateArrow(1);
                }
                else
                {
                    tunerGUI.DisableArrow();
                }

                tunerGUI.ShowLetterOnDisplay(activeNote);
                prevActiveNote = activeNote;
            }
            else
            {
                // needlePosition starts at 0 on this path, so the needle is placed at the centre.
                needlePosition *= 0.8f;

                // A non-black label background means a reading was on screen. This block resets
                // the display once, then sets the background to black so later silent steps skip
                // it.
                if (tunerGUI.needleCentsBG.color != Color.black)
                {
                    // oncePopup allows one popup per component, and only after a reading ends. The
                    // two ready flags are never set together here, so only one popup can start.
                    if (!oncePopup && readyToRate && !readyToYSTuned)
                    {
                        oncePopup = true;
                        tunerGUI.StartRateCor();
                    }
                    else if (!oncePopup && readyToYSTuned && !readyToRate)
                    {
                        oncePopup = true;
                        tunerGUI.StartTunedCoroutine();
                    }

                    tunerGUI.letterResize.Default();
                    tunerGUI.letterDisplay.color = Color.white;
                    prevActiveNote = activeNote;
                    tunerGUI.needleCents.text = " ";
                    tunerGUI.needleCentsBG.color = Color.black;
                    tunerGUI.DisableArrow();
                    tunerGUI.beginerGO.SetActive(false);

                    // In auto mode the letter and string highlights are cleared; otherwise the
                    // current string's letter stays.
                    if (tunerGUI.autoMode)
                    {
                        tunerGUI.ShowLetterOnDisplay(-1);
                        tuningsAndInstruments.DisableAllString();
                    }
                    else
                    {
                        tunerGUI.ShowLetterOnDisplay(activeNote);
                    }
                }
            }

            tunerGUI.needleTransform.localPosition = new Vector3(needlePosition, 2f, 0f);

            tunerHistoryTex.Apply();

            // Ties the UV offset to the newest row. For row 64 the offset is 0.222 + 0.5 = 0.722,
            // giving a uvRect y of -0.559.
            historyTextureOffset.y = scrollOffset + (float)historyDrawLineId / (float)tunerHistoryTexHeight;
            graphUITexture.uvRect = new Rect(historyTextureOffset.x, historyTextureOffset.y * -1f + 0.163f, 1f, 1f);

            // historyDrawLineId wraps at 128, making the texture a ring buffer.
            historyDrawLineId++;
            if (historyDrawLineId == tunerHistoryTexHeight)
            {
                historyDrawLineId = 0;
            }
        }
        else
        {
            // Between samples the offset advances with frame time, and the next drawn sample snaps
            // it back to its row.
            historyTextureOffset.y += Time.deltaTime * 0.092f;
            graphUITexture.uvRect = new Rect(historyTextureOffset.x, historyTextureOffset.y * -1f + 0.163f, 1f, 1f);
        }
    }

    /// <summary>
    /// The last raw wrong-string id, compared each step to count repeats.
    /// </summary>
    private int previousWrongStringId = -1;
    private bool sound;
    private Texture2D tunerHistoryTex;

    /// <summary>
    /// Indexed by string number and set true when that string reaches 0.95 progress.
    /// </summary>
    public bool[] stringsTuned;
    public bool allStringsTuned = false;
    public UITexture graphUITexture;
    public AudioSource audioSource;


    private MicSignalFeeder micRecorder;


    int tunerHistoryTexWidth = 256;
    int tunerHistoryTexHeight = 128;

    /// <summary>
    /// The texture row the next sample is written to, in the range 0 to 127.
    /// </summary>
    int historyDrawLineId = 0;
    int gridLineCounter = 0;
    /// <summary>
    /// The history index last drawn; -1 makes sure the first sample is drawn.
    /// </summary>
    int drawnHistoryPoint = -1;
    Vector2 historyTextureOffset = new Vector2(0.0f, 0.0f);

    /// <summary>
    /// The range in notes mapped to half the graph width. The needle uses
    /// pixelsInHistoryHorizontaly and the texture uses halfWidth.
    /// </summary>
    float midiNotesToEachSide = 1.6f;
    float pixelsInHistoryHorizontaly = 580f;
    /// <summary>
    /// Inset from the centre used to compute halfWidth, so the edge columns stay black.
    /// </summary>
    int pixelsOffset = 1;

    Color[] historyTextureBgLine;
    Color[] historyTextureGridLine;

    /// <summary>
    /// Alpha values of 30, 200 and 10 let the grid and background stay faint over the graph
    /// material.
    /// </summary>
    Color gridColor = new Color32(255, 255, 255, 30);
    Color middleColor = new Color32(182, 39, 0, 200);
    Color bgColor = new Color32(137, 137, 137, 10);

    /// <summary>
    /// The cents multiplier for beginner labels: 1 in pro mode, 0.1 otherwise.
    /// </summary>
    float dividerForCents = 1f;

    /// <summary>
    /// Counters kept by wrong-string detection. Hearing notes and hearing nothing reset each other.
    /// </summary>
    int framesHearingNotes = 0;
    int framesHearingWrongNote = 0;
    int framesNotHearingAnything = 0;

    int isRate;

    int tunedYS;

    /// <summary>
    /// The session counts at which the rate and YS popups were last armed, loaded from PlayerPrefs.
    /// </summary>
    int ratePrevious;
    int tunedPrevious;

    bool readyToRate;
    bool readyToYSTuned;

    bool once;
    bool oncePopup;
    bool onceOneStringTuned = false;
    bool onceAllStringTuned = false;

    bool iOS7MicWarningShown;

	public TuningsAndInstruments tuningsAndInstruments;
    public TunerGUI tunerGUI;

    public Material graphMaterial;
    public UISprite historySize;


    /// <summary>
    /// Null when microphone setup failed, and every per-step call is guarded on it.
    /// </summary>
    public Tuner tunerObject { get; set; }
}
