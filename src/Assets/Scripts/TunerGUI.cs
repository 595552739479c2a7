/*
 * Drives the tuner's main screen and its overlay windows: Awake loads persisted settings, Start
 * counts the session and runs a one-time score-key migration, and afterwards the UI calls in
 * through slider handlers and ButtonScript button ids to change settings, modes and windows.
 * Overlays are instantiated lazily from Resources prefabs under menuRoot and kept in fields; the
 * settings, tuning-list, custom, headstock and convention windows are then opened and closed
 * through their MenuAnimation component. The static flags menuActive, tuningActive, customActive
 * and tutorialState record what is on screen, and several entry points do nothing unless
 * tutorialState is 0 and no store or list is active. Tuning changes go through
 * TuningsAndInstruments.ApplyTuning and string selection through TunerHistory, while launch and
 * tuning analytics go through FlurryStuff only when the network is reachable and buttonClicked is
 * unset.
 */
using System.Collections;
using UnityEngine;
using Drasaren.WelEvaluator;

public class TunerGUI : MonoBehaviour
{
   
    /// <summary>
    /// Gives access to the tuner object, the pressed and previously active note, the per-string
    /// tuned flags and the graph texture that is hidden whenever an overlay covers the screen.
    /// </summary>
    public TunerHistory tunerHistory;
    /// <summary>
    /// Must be assigned before Awake runs, because ReadCheckSession writes its acousticGuitar flag
    /// during Awake.
    /// </summary>
    public TuningsAndInstruments tuningsAndInstruments;

    /// <summary>
    /// Read from PlayerPrefs in Awake and incremented once in Start, so it is 1 on the first
    /// launch; Start uses the values 1 and 2 to pick a tutorial.
    /// </summary>
    public int sessionCount { get; set; }
    public bool storeActive { get; set; }
    /// <summary>
    /// Mirrors the auto button, but AutoButtonPressed decides the current mode from autoText's
    /// color, so both must change together, which EnableAutoButton and DisableAutoButton do.
    /// </summary>
    public bool autoMode { get; set; }
    public bool muteSound { get; set; }

    

    /// <summary>
    /// Created with 12 empty slots in Awake; other components fill it, and ChangeHand uses slot 0's
    /// grandparent as the root of the instrument layout.
    /// </summary>
    public StringButton[] stringButtons { get; set; }
    public ThingsResizerManyTimes[] pegResizer { get; set; }
    /// <summary>
    /// Static, so every instance shares it; 0 means no tutorial is showing, and ChangeTutorial sets
    /// it to 10 for the Pro tutorial and resets it to 0 once the warning popup is gone.
    /// </summary>
    public static int tutorialState { get; set; }
    public TuningWindowScript tuningWindowScript { get; set; }
    public bool thereIsConnection { get; set; }
    public static bool notification { get; set; }
    public bool proAccuracy { get; set; }
    /// <summary>
    /// Holds the last ShowCustomWindow code: 1 while the custom window is open, 0 after an apply,
    /// and it returns to 0 when that window closes or the settings OK button is pressed.
    /// </summary>
    public static int customActive { get; set; }
    public bool tutorialPro { get; set; }

    private bool firstTime;
    private bool leftApp = false;
    /// <summary>
    /// These first-time flags are true once the matching hint has been shown, so a false value
    /// means the hint is still due; ChangeTutorial sets them to true.
    /// </summary>
    private bool firstTimeAutoButttonPressed;
    private bool firstTimeAlternativeTuning;
    private bool firstTimeUkulele;
    private bool firstTimeCava;
    private bool firstTimeBass;
    private bool firstTime12Guitar;

    /// <summary>
    /// Set only by ShowMenu; TuningButtonPressed closes the settings menu first when this is true.
    /// </summary>
    public static bool menuActive; //hlavní menu
    public static bool tuningActive; //tuning list
    /// <summary>
    /// Persisted under "RightHand" with 1 as the default, so a new install starts right-handed.
    /// </summary>
    public static bool rightHand;
    [SerializeField]
    public Transform menuRoot;
    [SerializeField]
    public Transform menuWindow;
    [SerializeField]
    public Transform storeWindow;
    [SerializeField]
    public Transform tuningWindow;
    [SerializeField]
    public Transform popupRoot;    
    [SerializeField]
    public Transform tuningGrid;
    [SerializeField]
    public Transform storeGrid;
    [SerializeField]
    public GameObject tuningPref;
    [SerializeField]
    public GameObject storePref;
    [SerializeField]
    public GameObject storeDotPref;
    [SerializeField]
    public Transform customWindow;
    
    [SerializeField]
    public UISlider barLeft;
    [SerializeField]
    public UISlider barRight;
    [SerializeField]
    public UILabel labelLeft;
    [SerializeField]
    public UILabel labelRight;
    [SerializeField]
    public Transform handRoot;
    [SerializeField]
    public UILabel letterDisplay;
    [SerializeField]
    public UILabel octaveDisplay;
    [SerializeField]
    public Transform needleTransform;
    [SerializeField]
    public UILabel needleCents;
    [SerializeField]
    public UISprite needleCentsBG;
    [SerializeField]
    public UILabel displayTitle;
    [SerializeField]
    public GameObject beginerGO;
    [SerializeField]
    public UILabel flatSign;
    [SerializeField]
    public ThingsResizerManyTimes letterResize;
    [SerializeField]
    public UILabel autoText;
    [SerializeField]
    public UISprite autoIcon;
    [SerializeField]
    public Transform tutorial1Trans;
    [SerializeField]
    public Transform tutorial2Trans;
    [SerializeField]
    public Transform tutorialAlternativeTrans;
    [SerializeField]
    public Transform tutorialTrans;
    [SerializeField]
    public Transform handTrans;
    [SerializeField]
    public Transform rateWindowTrans;
    [SerializeField]
    public Transform tunedWindowTrans;

    [SerializeField]
    public Font androidFont;
    public Font boldFont;
    public Font normalFont;

    /// <summary>
    /// Persisted counts of launches with and without network reachability, incremented once per
    /// launch in FirstUpdate and used by FlurryMetrics for its reporting thresholds.
    /// </summary>
    private int internetYes;
    private int internetNo;
    /// <summary>
    /// Total of the two counters at the last report; it is read only in Awake, so a report written
    /// during this session takes effect from the next launch.
    /// </summary>
    private int internetSended;
    /// <summary>
    /// Progress through the Button1, Button2, Button3 sequence handled by ButtonClicked(int); it
    /// reaches 21 only when that sequence is completed.
    /// </summary>
    private int buttonsClick;
    /// <summary>
    /// Once true (and persisted as "ButtonClicked"), FirstUpdate and NewTuningFlurry stop sending
    /// analytics.
    /// </summary>
    private bool buttonClicked;
    /// <summary>
    /// Set when the tuning list is opened from the main view, so ShowTuningList closes it with the
    /// Tunings2 animation and does not reopen the settings menu; it is cleared each time the list
    /// closes.
    /// </summary>
    private bool fromMainView;
    private Transform guitarWindow;
    private bool guitarActive;
    private Transform conventionWindow;
    private bool conventionActive;

    /// <summary>
    /// Resets the shared custom-window code and reads preferences before any Start runs, so other
    /// components see the saved hand, mute and pro settings from their first frame.
    /// </summary>
    void Awake()
    {
        customActive = 0;
        stringButtons = new StringButton[12];
        pegResizer = new ThingsResizerManyTimes[12];
        ReadCheckSession();
    }

    // Use this for initialization
    void Start()
    {
        // Auto mode is always on at startup; the saved hand and settings are not applied to the
        // string layout here.
        autoMode = true;
        tutorialState = 0;
        CheckSession();              
        DisableArrow();
        flatSign.text = "b";
        StartCoroutine(FirstUpdate());

        // Session 1 shows the Play tutorial and session 2 the Instrument tutorial; later sessions
        // show none from here.
        if (sessionCount == 1)
        {
            ChangeTutorial(9);
        }
        else if (sessionCount == 2)
        {
            ChangeTutorial(11);
        }
    }

       

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Called on both pause and resume, since pauseStatus is ignored; OpenFacebookPage and
    /// OpenTwitterPage read the flag to tell whether the app URL took the user out of the app.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        leftApp = true;
    }
  

    /// <summary>
    /// The slider at 1 selects the left hand and at 0 the right hand; ChangeHand runs only when the
    /// value differs from the current rightHand, so a repeated value does no work. Values between 0
    /// and 1 change nothing.
    /// </summary>
    public void OnSliderChangeLeft(float val)
    {
        if (autoText != null)
        {
            if (val == 1f && rightHand)
            {
                ChangeHand(false);
            }
            else if (val == 0 && rightHand == false)
            {
                ChangeHand(true);
            }
        }
        

        // Apart from the hand change, any object returned by GUIChooser.Instance.GetLibrary() is
        // destroyed whenever this slider reports a value.
        GUIChooser guiChooser = GUIChooser.Instance;
        if (guiChooser != null)
        {
            if (guiChooser.GetLibrary() != null)
            {
                Destroy(guiChooser.GetLibrary());
            }
        }
    }




    /// <summary>
    /// Only the end values 1 and 0 toggle muting, but the current state is written back to
    /// "MuteTuner" on every call, including intermediate values.
    /// </summary>
    public void OnSliderChangeMute(float val)
    {
        if (val == 1f && muteSound == false)
        {
            muteSound = true;
        }
        else if (val == 0 && muteSound == true)
        {
            muteSound = false;
        }

        PlayerPrefs.SetInt("MuteTuner", (muteSound == true) ? 1 : 0);
    }

    /// <summary>
    /// Turning pro accuracy on shows the cents label, hides the beginner object and, outside a
    /// tutorial, opens the "proPopup" warning; turning it off changes only the flag here.
    /// </summary>
    public void OnSliderChangePro(float val)
    {
        if (val == 1f && !proAccuracy)
        {
            proAccuracy = true;
            needleCents.gameObject.SetActive(true);
            beginerGO.SetActive(false);
            if (proAccuracy && tutorialState == 0)
            {
                WarningPopUp.ShowWarningWindow(true, string.Empty, "proPopup");
            }
        }
        else if (val == 0f && proAccuracy)
        {
            proAccuracy = false;

        }
        PlayerPrefs.SetInt("ProAccuracy", (proAccuracy == true) ? 1 : 0);
    }

    /// <summary>
    /// The autoText check gates the whole handler, so when that label is unassigned the
    /// notification setting is neither changed nor saved.
    /// </summary>
    public void OnSliderChangeNotification(float val)
    {
        if (autoText != null)
        {
            if (val == 1f && notification == false)
            {
                notification = true;
            }
            else if (val == 0 && notification == true)
            {
                notification = false;
            }

            PlayerPrefs.SetInt("Notification", (notification == true) ? 1 : 0);
        }
    }

    /// <summary>
    /// The previous acoustic flag is stored before any change so TuningsAndInstruments can compare
    /// old and new; the tuning is then reapplied and the headstock menu closed completely without
    /// returning to settings.
    /// </summary>
    public void OnChangeGuitar(float val)
    {
        tuningsAndInstruments.prevAcousticGuitar = tuningsAndInstruments.acousticGuitar;
        if (val == 1f && !tuningsAndInstruments.acousticGuitar)
        {
            tuningsAndInstruments.acousticGuitar = true;
        }
        else if (val == 0f && tuningsAndInstruments.acousticGuitar)
        {
            tuningsAndInstruments.acousticGuitar = false;
        }
        PlayerPrefs.SetInt("AcousticGuitar", (tuningsAndInstruments.acousticGuitar == true) ? 1 : 0);
        tuningsAndInstruments.ApplyTuning();

        
        GuitarHeadMenuShow(false, true);

    }

    /// <summary>
    /// The tuning list is destroyed rather than hidden, so the next ShowTuningList instantiates a
    /// fresh one; then the convention menu closes without reopening settings.
    /// </summary>
    public void OnConventionChange()
    {
        tuningsAndInstruments.ApplyTuning();
        if (tuningWindow != null)
        {
            Destroy(tuningWindow.gameObject);
        }
        tuningWindow = null;
        tuningWindowScript = null;
        ConventionMenuShow(false, true);
    }



    /// <summary>
    /// Runs from Start; counts this launch as connected or not, then initialises analytics only
    /// when connected and not unlocked, waiting until the end of the frame first.
    /// Notifications.Init runs in every case.
    /// </summary>
    IEnumerator FirstUpdate()
    {
        //Internet Connection check
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            thereIsConnection = true;
        }
        else
        {
            thereIsConnection = false;
        }       

        if (thereIsConnection)
        {
            internetYes += 1;
            PlayerPrefs.SetInt("InternetYes", internetYes);
        }
        else
        {
            internetNo += 1;
            PlayerPrefs.SetInt("InternetNo", internetNo);
        }

        if (!buttonClicked && thereIsConnection)
        {
            yield return new WaitForEndOfFrame(); //Because of Phone Application will kill our application
            FlurryStuff.Instance.Init();
            FlurryMetrics();
        }
        Notifications.Init();
    }

    /// <summary>
    /// Sends hand, session, settings and headstock events, and at most one connectivity report per
    /// launch. The report holds the connected share as a percentage: with 8 connected and 2
    /// unconnected launches (total 10) and internetSended 0, "Internet_10" carries 80 and 10 is
    /// stored.
    /// </summary>
    void FlurryMetrics()
    {

        if (rightHand)
        {
            FlurryStuff.Instance.SendToFlurry("Hand", "Hand", "Right");
        }
        else
        {
            FlurryStuff.Instance.SendToFlurry("Hand", "Hand", "Left");
        }

        FlurryStuff.Instance.SendToFlurry("Session start");

        // The thresholds are 10–29, 30–99 and 100 or more launches; since internetSended holds the
        // total at the last report, each bucket is reported once (for example, a stored 10 blocks
        // the first bucket and the second waits for a total of 30).
        if ((internetSended == 0)
            && (thereIsConnection)
            && ((internetNo + internetYes) >= 10)
            && ((internetNo + internetYes) < 30))
        {
            int lastNumInt = 1;
            FlurryStuff.Instance.SendToFlurry("Internet_Sended", "Internet_10", "" + ((((float)internetYes / (float)((internetYes + internetNo) * 1f)) * 100f) / lastNumInt));
            PlayerPrefs.SetInt("InternetSended", internetYes + internetNo);
        }
        else if ((internetSended < 30)
            && (thereIsConnection)
            && ((internetNo + internetYes) >= 30)
            && ((internetNo + internetYes) < 100))
        {
            int lastNumInt = 1;
            FlurryStuff.Instance.SendToFlurry("Internet_Sended", "Internet_30", "" + ((((float)internetYes / (float)((internetYes + internetNo) * 1f)) * 100f) / lastNumInt));
            PlayerPrefs.SetInt("InternetSended", internetYes + internetNo);
        }
        else if ((internetSended < 100)
            && (thereIsConnection)
            && ((internetNo + internetYes) >= 100))
        {
            int lastNumInt = 1;
            FlurryStuff.Instance.SendToFlurry("Internet_Sended", "Internet_100", "" + ((((float)internetYes / (float)((internetYes + internetNo) * 1f)) * 100f) / lastNumInt));
            PlayerPrefs.SetInt("InternetSended", internetYes + internetNo);
        }

        FlurryStuff.Instance.SendToFlurry("NoteConvention", "NoteConvention", "" + GUIChooser.conventionLanguage);
        FlurryStuff.Instance.SendToFlurry("ProAccuracy", "ProAccuracy", "" + proAccuracy);
        FlurryStuff.Instance.SendToFlurry("Headstock", "Acoustic", "" + tuningsAndInstruments.acousticGuitar);
        FlurryStuff.Instance.SendToFlurry("NewFlurrySystemTest");
    }

    /// <summary>
    /// Must run before CheckSession and Start's tutorial choice, which rely on sessionCount and the
    /// first-time flags loaded here; notification and acoustic guitar default to on, everything
    /// else to off.
    /// </summary>
    void ReadCheckSession() //first time it happens in Awake()
    {
        sessionCount = PlayerPrefs.GetInt("sessionCount", 0);
        rightHand = (PlayerPrefs.GetInt("RightHand", 1) == 0) ? false : true;
        muteSound = (PlayerPrefs.GetInt("MuteTuner", 0) == 0) ? false : true;

        firstTimeAutoButttonPressed = (PlayerPrefs.GetInt("autoFirstTime", 0) == 0) ? false : true;

        firstTimeAlternativeTuning = (PlayerPrefs.GetInt("alternativeFirstTime", 0) == 0) ? false : true;
        firstTimeUkulele = (PlayerPrefs.GetInt("ukuleleFirstTime", 0) == 0) ? false : true;
        firstTimeCava = (PlayerPrefs.GetInt("cavaFirstTime", 0) == 0) ? false : true;
        firstTime12Guitar = (PlayerPrefs.GetInt("guitar12FirstTime", 0) == 0) ? false : true;
        firstTimeBass = (PlayerPrefs.GetInt("bassFirstTime", 0) == 0) ? false : true;
        tutorialPro = (PlayerPrefs.GetInt("TutorialPro", 0) == 0) ? false : true;
        buttonClicked = (PlayerPrefs.GetInt("ButtonClicked", 0) == 0) ? false : true;
        internetYes = PlayerPrefs.GetInt("InternetYes", 0);
        internetNo = PlayerPrefs.GetInt("InternetNo", 0);
        internetSended = PlayerPrefs.GetInt("InternetSended", 0);

        notification = (PlayerPrefs.GetInt("Notification", 1) == 0) ? false : true;
        proAccuracy = (PlayerPrefs.GetInt("ProAccuracy", 0) == 0) ? false : true;
        tuningsAndInstruments.acousticGuitar = (PlayerPrefs.GetInt("AcousticGuitar", 1) == 0) ? false : true;
    }

    /// <summary>
    /// Counts the session and, once per install, moves stored scores and star counts between
    /// numbered keys for guitar numbers 0 to 5.
    /// </summary>
    void CheckSession()
    {
        sessionCount++;
        PlayerPrefs.SetInt("sessionCount", sessionCount);

        bool v_31 = (PlayerPrefs.GetInt("V_31", 0) == 1);
        if (!v_31) //One Time move scores
        {
            // The flag is saved before the copies, so the move is not started again on later
            // launches even if this one stops partway.
            PlayerPrefs.SetInt("V_31", 1);
            PlayerPrefs.Save();

            int first = 0;
            int oldFirst = 0;
            for (int guitarNumber = 0; guitarNumber < 6; guitarNumber++)
            {
                // Keys are copied from the highest number downward (10 to 11, 9 to 10, 8 to 9, 7
                // to 8, 4 to 7) so each value is read before it is overwritten; key 4 is then
                // cleared.
                first = PlayerPrefs.GetInt("High_Score_10_0_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("High_Score_11_0_game_" + guitarNumber, first);
                first = PlayerPrefs.GetInt("High_Score_9_0_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("High_Score_10_0_game_" + guitarNumber, first);
                first = PlayerPrefs.GetInt("High_Score_8_0_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("High_Score_9_0_game_" + guitarNumber, first);
                first = PlayerPrefs.GetInt("High_Score_7_0_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("High_Score_8_0_game_" + guitarNumber, first);
                first = PlayerPrefs.GetInt("High_Score_4_0_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("High_Score_7_0_game_" + guitarNumber, first);
                PlayerPrefs.SetInt("High_Score_4_0_game_" + guitarNumber, 0);
                // Keys 3, 5 and 6 rotate: 5 moves to 3, 6 moves to 5, and the value saved from 3
                // before it was overwritten goes to 6.
                oldFirst = PlayerPrefs.GetInt("High_Score_3_0_game_" + guitarNumber, 0);
                first = PlayerPrefs.GetInt("High_Score_5_0_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("High_Score_3_0_game_" + guitarNumber, first);
                first = PlayerPrefs.GetInt("High_Score_6_0_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("High_Score_5_0_game_" + guitarNumber, first);
                PlayerPrefs.SetInt("High_Score_6_0_game_" + guitarNumber, oldFirst);

                first = PlayerPrefs.GetInt("Star_Pack_10_max_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("Star_Pack_11_max_game_" + guitarNumber, first);
                first = PlayerPrefs.GetInt("Star_Pack_9_max_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("Star_Pack_10_max_game_" + guitarNumber, first);
                first = PlayerPrefs.GetInt("Star_Pack_8_max_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("Star_Pack_9_max_game_" + guitarNumber, first);
                first = PlayerPrefs.GetInt("Star_Pack_7_max_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("Star_Pack_8_max_game_" + guitarNumber, first);
                first = PlayerPrefs.GetInt("Star_Pack_4_max_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("Star_Pack_7_max_game_" + guitarNumber, first);
                PlayerPrefs.SetInt("Star_Pack_4_max_game_" + guitarNumber, 0);
                oldFirst = PlayerPrefs.GetInt("Star_Pack_3_max_game_" + guitarNumber, 0);
                first = PlayerPrefs.GetInt("Star_Pack_5_max_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("Star_Pack_3_max_game_" + guitarNumber, first);
                first = PlayerPrefs.GetInt("Star_Pack_6_max_game_" + guitarNumber, 0);
                PlayerPrefs.SetInt("Star_Pack_5_max_game_" + guitarNumber, first);
                PlayerPrefs.SetInt("Star_Pack_6_max_game_" + guitarNumber, oldFirst);
            }

            PlayerPrefs.Save();
        }

    }

    public void StartShowProAccuracyPopup()
    {
        StartCoroutine(ShowProAccuracyPopup());        
    }

    /// <summary>
    /// Waits two seconds and then ends without further action, so StartShowProAccuracyPopup shows
    /// nothing.
    /// </summary>
    IEnumerator ShowProAccuracyPopup()
    {        
        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Started by name in StartRateCor so that StopRateCor can cancel it by name during the
    /// 1.5-second delay.
    /// </summary>
    IEnumerator StartRateWindow()
    {
        yield return new WaitForSeconds(1.5f);
        ShowRateWindow();
    }

    IEnumerator StartTunedWindow()
    {
        yield return new WaitForSeconds(1.5f);
        ShowTunedWindow();
    }

    /// <summary>
    /// A negative value shows the right label and any other value the left one; the letter
    /// display's size and color are reset first.
    /// </summary>
    public void ActivateArrow(int arrow)
    {
        letterResize.Default();
        letterDisplay.color = Color.white;
        if (arrow < 0)
        {
            labelRight.gameObject.SetActive(true);
            labelLeft.gameObject.SetActive(false);
        }
        else
        {
            labelLeft.gameObject.SetActive(true);
            labelRight.gameObject.SetActive(false);
        }
    }

    public void DisableArrow()
    {
        labelRight.gameObject.SetActive(false);
        labelLeft.gameObject.SetActive(false);
    }

    /// <summary>
    /// Unity's string form of StopCoroutine stops only coroutines started with the string form,
    /// which is why StartRateCor starts it by name.
    /// </summary>
    public void StopRateCor()
    {
        StopCoroutine("StartRateWindow");
    }

    public void StartRateCor()
    {
        StartCoroutine("StartRateWindow");
    }

    public void StartTunedCoroutine()
    {
        StartCoroutine(StartTunedWindow());
    }

    /// <summary>
    /// -1 selects auto mode, where the tuner object has no active string and no note is pressed;
    /// any other value is passed to TuningsAndInstruments to select that string manually.
    /// </summary>
    public void AutoOrManualMode(int stringg)
    {
        if (stringg == -1)
        {
            tunerHistory.tunerObject.setActiveString(-1);
            tunerHistory.notePressed = -1;
        }
        else
        {
            tuningsAndInstruments.SameNoteAutoOrManualMode(stringg);
        }
    }

    /// <summary>
    /// Grey icon and label mark manual mode; the first time this happens, tutorial state 3 shows
    /// the auto-button hint.
    /// </summary>
    public void DisableAutoButton()
    {
        autoMode = false;
        autoIcon.spriteName = "autoempty";
        autoIcon.color = new Color32(128, 128, 128, 255);
        autoText.color = new Color32(128, 128, 128, 255);

        if (!firstTimeAutoButttonPressed) 
        {
            ChangeTutorial(3);
        }
    }

    /// <summary>
    /// This exact green is what AutoButtonPressed compares against to decide that auto mode is on.
    /// </summary>
    private void EnableAutoButton()
    {
        autoMode = true;
        autoIcon.spriteName = "dot";
        autoIcon.color = new Color32(128, 201, 0, 255);
        autoText.color = new Color32(128, 201, 0, 255);
    }

    /// <summary>
    /// Indices outside 0 to HowManyStrings()-1 hide the letter display. In auto mode, a string
    /// different from the previous active note also activates the strings sharing that note.
    /// </summary>
    public void ShowLetterOnDisplay(int stringg)
    {
        if (stringg >= 0 && stringg < tuningsAndInstruments.HowManyStrings())
        {
            if (autoMode == true && tunerHistory.prevActiveNote != stringg)
            {
                tuningsAndInstruments.ActivateSameStrings(stringg);
            }

            letterDisplay.gameObject.SetActive(true);
            string note = tunerHistory.tunerObject.getStringNote(stringg);

            letterDisplay.text = "" + note;
            int semitone;
            // Outside the default tuning the semitone from the tuner is appended as a superscript
            // digit, e.g. 3 gives '³'; values outside 0–9 add nothing.
            if (tuningsAndInstruments.choosedTuning != TuningsAndInstruments.DEFAULT_GUITAR_TUNING)
            {
                semitone = tunerHistory.tunerObject.getSemitone(stringg);
                switch (semitone)
                {
                    case 0:
                        letterDisplay.text += '⁰';
                        break;
                    case 1:
                        letterDisplay.text += '¹';
                        break;
                    case 2:
                        letterDisplay.text += '²';
                        break;
                    case 3:
                        letterDisplay.text += '³';
                        break;
                    case 4:
                        letterDisplay.text += '⁴';
                        break;
                    case 5:
                        letterDisplay.text += '⁵';
                        break;
                    case 6:
                        letterDisplay.text += '⁶';
                        break;
                    case 7:
                        letterDisplay.text += '⁷';
                        break;
                    case 8:
                        letterDisplay.text += '⁸';
                        break;
                    case 9:
                        letterDisplay.text += '⁹';
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // In the default tuning with the English convention, string index 5 gets two extra
                // superscript-style characters after its note.
                if (stringg == 5 && GUIChooser.conventionLanguage == Tuner.Convention.English)
                {
                    letterDisplay.text += 'ᴴ';
                    letterDisplay.text += 'ᴵ';
                }
            }
        }
        else
        {
            letterDisplay.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Skipped when unlocked or offline. Tuning names have their first four characters stripped
    /// before sending, so they must be at least four long; a custom tuning requires midis to hold
    /// at least six entries, sent as note and octave pairs.
    /// </summary>
    public void NewTuningFlurry(TuningsAndInstruments.Instrument instrum, int[] midis)
    {
        if (!buttonClicked && thereIsConnection)
        {
            if (tuningsAndInstruments.choosedTuning != TuningsAndInstruments.DEFAULT_GUITAR_TUNING &&
                tuningsAndInstruments.choosedTuning != TuningsAndInstruments.CUSTOM_GUITAR_TUNING)
            {
                FlurryStuff.Instance.SendToFlurry("Alternative Tuning", "" + instrum, "" + tuningsAndInstruments.choosedTuning.Substring(4));
                FlurryStuff.Instance.SendToFlurry("Alternative Tuning", "Tuning", "" + instrum);
            }
            else if(tuningsAndInstruments.choosedTuning == TuningsAndInstruments.CUSTOM_GUITAR_TUNING)
            {
                FlurryStuff.Instance.SendToFlurry("Alternative Tuning", "Custom", "" + Tuner.getNote(midis[0], GUIChooser.conventionLanguage, GUIChooser.conventionSharp) + "" + Tuner.getOctave(midis[0]) + " "
                    + Tuner.getNote(midis[1], GUIChooser.conventionLanguage, GUIChooser.conventionSharp) + "" + Tuner.getOctave(midis[1]) + " "
                    + Tuner.getNote(midis[2], GUIChooser.conventionLanguage, GUIChooser.conventionSharp) + "" + Tuner.getOctave(midis[2]) + " "
                    + Tuner.getNote(midis[3], GUIChooser.conventionLanguage, GUIChooser.conventionSharp) + "" + Tuner.getOctave(midis[3]) + " "
                    + Tuner.getNote(midis[4], GUIChooser.conventionLanguage, GUIChooser.conventionSharp) + "" + Tuner.getOctave(midis[4]) + " "
                    + Tuner.getNote(midis[5], GUIChooser.conventionLanguage, GUIChooser.conventionSharp) + "" + Tuner.getOctave(midis[5]));

                FlurryStuff.Instance.SendToFlurry("Alternative Tuning", "Tuning", "Custom guitar");
            }
        }
    }


    /// <summary>
    /// Central dispatch for ButtonScript ids; several ids are listed with no action, and the auto
    /// button is ignored until the tuner object exists.
    /// </summary>
    public void ButtonClicked(ButtonScript.Button id)
    {
        switch (id)
        {
            case ButtonScript.Button.None:
                break;
            case ButtonScript.Button.TutorialCloseButton:
                TutorialCloseButtonPressed();
                break;
            case ButtonScript.Button.SettingsButton:
                MenuButtonPressed();
                break;
            case ButtonScript.Button.FacebookButton:
                FacebookButtonPressed();
                break;
            case ButtonScript.Button.Privacy:
                PrivacyButtonPressed();
                break;
            case ButtonScript.Button.GBSettings:
                GBSettingsPressed();
                break;
            case ButtonScript.Button.TwitterButton:
                TwitterButtonPressed();
                break;
            case ButtonScript.Button.DrasarenButton:
                DrasarenButtonPressed();
                break;
            case ButtonScript.Button.CloseWarningWindowAndDims:
                CloseWarningWindowAndDim();
                break;
            case ButtonScript.Button.AdButton:
                break;
            case ButtonScript.Button.OkButton:
                OkButtonPressed();
                break;
            case ButtonScript.Button.SureButton:
                break;
            case ButtonScript.Button.LaterButton:
                break;
            case ButtonScript.Button.AutoButton:
                if (tunerHistory.tunerObject == null) return;
                AutoButtonPressed();
                break;
            case ButtonScript.Button.StoreButton:
                break;
            case ButtonScript.Button.StoreCloseButton:
                break;
            case ButtonScript.Button.TuningButton:
                fromMainView = true;
                TuningButtonPressed(MenuAnimation.Menu.Tunings2);
                break;
            case ButtonScript.Button.TuningButtonFromMenu:
                TuningButtonPressed(MenuAnimation.Menu.Tunings1);
                break;
            case ButtonScript.Button.TuningCloseButton:
                TuningCloseButtonPressed();
                break;
            case ButtonScript.Button.CloseWarningWindow:
                CloseWarningWindow();
                break;
            case ButtonScript.Button.RestoreButton:
                break;
            case ButtonScript.Button.BuyButton:
                break;
            case ButtonScript.Button.TuningApplyButton:
                TuningApplyButtonPressed();
                break;
            case ButtonScript.Button.CustomApplyButton:
                // The custom apply path first applies the tuning like the normal apply button,
                // then prepares the list items and closes the custom window with code 0.
                TuningApplyButtonPressed();
                if (tuningWindowScript != null)
                {
                    tuningWindowScript.DisableItemsBeforeGoingToCustomWindow();
                }
                ShowCustomWindow(0);
                break;
            case ButtonScript.Button.CustomCloseButton:
                CustomCloseButtonPressed();
                break;
            case ButtonScript.Button.TuningButtonAndOpenTuningWindow:
                break;
            case ButtonScript.Button.ShowCustomeTuningList:
                ShowCustomTuningList();
                break;
            case ButtonScript.Button.Button1:
                // Button1 to Button3 feed the sequence counter in the int overload, not a window
                // action.
                ButtonClicked(1);
                break;
            case ButtonScript.Button.Button2:
                ButtonClicked(2);
                break;
            case ButtonScript.Button.Button3:
                ButtonClicked(3);
                break;

            case ButtonScript.Button.GuitarHeadstock:
                GuitarHeadMenuShow(true);
                break;
            case ButtonScript.Button.GuitarHeadstockClose:
                GuitarHeadMenuShow(false);
                break;

            case ButtonScript.Button.ConventionOpen:
                ConventionMenuShow(true);
                break;

            case ButtonScript.Button.ConventionClose:
                ConventionMenuShow(false);
                break;

        }
    }

    void TutorialCloseButtonPressed()
    {
        ChangeTutorial(0);
    }

    /// <summary>
    /// Same steps as CloseWarningWindowAndDim: hide the warning and, if a tutorial is running, let
    /// ChangeTutorial(0) reset it.
    /// </summary>
    void CloseWarningWindow()
    {
        WarningPopUp.ShowWarningWindow(false, string.Empty, string.Empty);
        if (tutorialState != 0)
        {
            ChangeTutorial(0);
        }
    }
    void CloseWarningWindowAndDim()
    {
        WarningPopUp.ShowWarningWindow(false, string.Empty, string.Empty);
        if (tutorialState != 0)
        {
            ChangeTutorial(0);
        }
    }

    /// <summary>
    /// Closes settings and clears the shared custom and tuning-list flags, even if those windows
    /// were open.
    /// </summary>
    void OkButtonPressed()
    {
        ShowMenu(false);
        customActive = 0;
        tuningActive = false;
        menuActive = false;
    }

    /// <summary>
    /// The settings menu opens only with no tutorial, store or tuning list up, but the click event
    /// is sent in every case.
    /// </summary>
    public void MenuButtonPressed()
    {
        if (tutorialState == 0 && !storeActive && !tuningActive)
        {
            ShowMenu(true);
        }
        FlurryStuff.Instance.SendToFlurry("SettingsClicked");
    }

    void FacebookButtonPressed()
    {
        StartCoroutine(OpenFacebookPage());
    }

    void TwitterButtonPressed()
    {
        StartCoroutine(OpenTwitterPage());
    }

    void DrasarenButtonPressed()
    {
        Application.OpenURL("http://www.tunerapp.example");
    }

    /// <summary>
    /// Tries the app URL first; if after one second OnApplicationPause has not fired, the app was
    /// not left and the web page is opened instead. The flag is consumed when set so the next
    /// attempt starts clean.
    /// </summary>
    IEnumerator OpenFacebookPage()
    {
        Application.OpenURL("fb://profile/000000000000000");
        yield return new WaitForSeconds(1f);
        if (leftApp)
        {
            leftApp = false;
        }
        else
        {
            Application.OpenURL("https://www.facebook.com/ExampleTunerPage");
        }

    }

    IEnumerator OpenTwitterPage()
    {
        Application.OpenURL("twitter:///user?screen_name=exampletuner");
        yield return new WaitForSeconds(1f);
        if (leftApp)
        {
            leftApp = false;
        }
        else
        {
            Application.OpenURL("http://twitter.com/#!/exampletuner");
        }
    }

    void PrivacyButtonPressed()
    {
        Application.OpenURL("http://www.tunerapp.example/privacy");
    }

    /// <summary>
    /// Sends an analytics event and then a tracking request with a store link and the MADE_BY text
    /// through a new Analytics instance.
    /// </summary>
    void GBSettingsPressed()
    {
        FlurryStuff.Instance.SendToFlurry("YS_Settings_Pressed");
        Analytics analytic = new Analytics();
        analytic.SendTrackingInfo(this, "https://itunes.apple.com/gb/app/id000000000", ABText.MADE_BY.ToString());
    }

    /// <summary>
    /// The mode is read from the auto label's color, not from autoMode. Switching to manual selects
    /// string 0 and marks it pressed; switching to auto deactivates every string.
    /// </summary>
    public void AutoButtonPressed()
    {
        if (tunerHistory.tunerObject == null)
        {
            return;
        }

        if (autoText.color == new Color32(128, 201, 0, 255)) //is auto on
        {
            DisableAutoButton();
            tuningsAndInstruments.DisableAllString();
            tuningsAndInstruments.ActivateString(0, true);
            tunerHistory.notePressed = 0;
            AutoOrManualMode(0);
        }
        else
        {
            EnableAutoButton();
            tuningsAndInstruments.DisableAllString();
            AutoOrManualMode(-1);
        }
    }

    /// <summary>
    /// Counts a fixed sequence: Button1 raises the count to at most 10, Button2 continues only from
    /// 10 and stops at 20, and Button3 at exactly 20 completes it. So at least ten Button1 presses,
    /// then ten Button2 presses, then Button3 unlock; any out-of-order press resets the count to 0.
    /// </summary>
    void ButtonClicked(int state)
    {
        switch (state)
        {
            case 1:
                if (buttonsClick <= 10)
                {
                    buttonsClick++;
                }
                else
                {
                    buttonsClick = 0;
                }
                if (buttonsClick > 10)
                {
                    buttonsClick = 10;
                }
                break;
            case 2:
                if (buttonsClick >= 10)
                {
                    buttonsClick++;
                }
                else
                {
                    buttonsClick = 0;
                }
                if (buttonsClick > 20)
                {
                    buttonsClick = 20;
                }
                break;
            case 3:
                if (buttonsClick == 20)
                {
                    buttonsClick++;
                }
                else
                {
                    buttonsClick = 0;
                }
                if (buttonsClick >= 21)
                {
                    // Completing the sequence persists the unlock and two content-open flags and
                    // saves immediately; the field change also stops further analytics this
                    // session.
                    buttonClicked = true;
                    PlayerPrefs.SetInt("ButtonClicked", 1);
                    PlayerPrefs.SetInt("GuitarCustomOpen", 1);
                    PlayerPrefs.SetInt("ChordsAllOpen", 1);
                    PlayerPrefs.Save();
                }
                break;
        }
    }

    /// <summary>
    /// Does nothing during a tutorial or while the store is active; an open settings menu is closed
    /// before the list opens.
    /// </summary>
    public void TuningButtonPressed(MenuAnimation.Menu menuType)
    {
        if (tutorialState == 0 && !storeActive)
        {
            FlurryStuff.Instance.SendToFlurry("Alternative_Tuning_Clicked");
            if (menuActive)
            {
                if (menuWindow != null)
                {
                    ShowMenu(false);
                }
            }
            ShowTuningList(true, menuType);
        }
    }

    void TuninngButtonAndOpenTuningWindow()
    {
        WarningPopUp.ShowWarningWindow(false, string.Empty, string.Empty);
        TuningButtonPressed(MenuAnimation.Menu.Tunings1);
    }

    void ShowCustomTuningList()
    {
        ShowCustomWindow(1);
    }

    /// <summary>
    /// Only acts when the list script exists: it cancels the pending tuning and closes the list
    /// without reopening settings.
    /// </summary>
    public void TuningListClose()
    {
        if (tuningWindowScript != null)
        {
            if (tuningWindowScript != null)
            {
                tuningWindowScript.CancelTuning();
            }
            ShowTuningList(false, MenuAnimation.Menu.Tunings3);
        }
    }

    /// <summary>
    /// Passing completly as true makes ShowTuningList reopen the settings menu unless the list was
    /// opened from the main view.
    /// </summary>
    void TuningCloseButtonPressed()
    {
        if (tuningWindowScript != null)
        {
            tuningWindowScript.CancelTuning();
        }
        ShowTuningList(false, MenuAnimation.Menu.Tunings1, true);
    }

    void CustomCloseButtonPressed()
    {
        ShowCustomWindow(2);
    }

    /// <summary>
    /// After applying, every string is marked untuned and the tuner switches to manual mode on
    /// string 0, the same steps AutoButtonPressed uses for manual mode.
    /// </summary>
    void TuningApplyButtonPressed()
    {
        tuningsAndInstruments.ApplyTuning();

        for (int i = 0; i < tunerHistory.stringsTuned.Length; i++)
        {
            tunerHistory.stringsTuned[i] = false;
        }
        tunerHistory.allStringsTuned = false;
        DisableAutoButton();
        tuningsAndInstruments.DisableAllString();
        tuningsAndInstruments.ActivateString(0, true);
        tunerHistory.notePressed = 0;
        AutoOrManualMode(0);
    }

    /// <summary>
    /// Blocked during a tutorial or while settings is open; the graph is shown again before the
    /// shop opens on tab 0.
    /// </summary>
    void TuningStoreButtonPressed()
    {
        if (tutorialState == 0 && !menuActive)
        {
            tunerHistory.graphUITexture.gameObject.SetActive(true);
            GUIChooser.Instance.OpenShopTab(0); //ukaze Instrumenty
        }
    }

    /// <summary>
    /// These ids carry a tuning name or sub-level as the parameter and need tuningWindowScript,
    /// which exists only after the list has been created.
    /// </summary>
    public void ButtonClickedWithParameter(ButtonScript.Button id, string parameter)
    {
        switch (id)
        {
            case ButtonScript.Button.ChooseOtherTuning:
                // Choosing another tuning applies it, resets the tuned flags and closes the list
                // with the Tunings2 animation.
                tuningWindowScript.ChooseOtherTuning(parameter);
                TuningApplyButtonPressed();
                ShowTuningList(false, MenuAnimation.Menu.Tunings2);
                break;
            case ButtonScript.Button.TuningStoreButton:
                TuningStoreButtonPressed();
                break;

            case ButtonScript.Button.ShowTuningSubLevel:
                tuningWindowScript.ShowTuningSubLevel(parameter, false);
                break;
            case ButtonScript.Button.HideTuningSubLevel:
                tuningWindowScript.ShowTuningSubLevel(parameter, true);
                break;
        }
    }




    /// <summary>
    /// -1 asks for the first pending instrument hint: an alternative guitar tuning gives 4, ukulele
    /// 5, cavaquinho 6, four or five string bass 7, twelve string guitar 8, otherwise 0. For states
    /// 4 to 8 the shown flag is persisted only in this branch.
    /// </summary>
    public void ChangeTutorial(int state)
    {
        if (state == -1)
        {
            if (!firstTimeAlternativeTuning && (tuningsAndInstruments.instrument == TuningsAndInstruments.Instrument.Guitar || tuningsAndInstruments.instrument == TuningsAndInstruments.Instrument.GuitarElectric)
                && tuningsAndInstruments.choosedTuning != TuningsAndInstruments.DEFAULT_GUITAR_TUNING)
            {
                PlayerPrefs.SetInt("alternativeFirstTime", 1);
                state = 4;
            }
            else if (!firstTimeUkulele && tuningsAndInstruments.instrument == TuningsAndInstruments.Instrument.Ukulele)
            {
                PlayerPrefs.SetInt("ukuleleFirstTime", 1);
                state = 5;
            }
            else if (!firstTimeCava && tuningsAndInstruments.instrument == TuningsAndInstruments.Instrument.Cavaquinho)
            {
                PlayerPrefs.SetInt("cavaFirstTime", 1);
                state = 6;
            }
            else if (!firstTimeBass && (tuningsAndInstruments.instrument == TuningsAndInstruments.Instrument.Bass4 ||
                     tuningsAndInstruments.instrument == TuningsAndInstruments.Instrument.Bass5))
            {
                PlayerPrefs.SetInt("bassFirstTime", 1);
                state = 7;
            }
            else if (!firstTime12Guitar && tuningsAndInstruments.instrument == TuningsAndInstruments.Instrument.Guitar12)
            {
                PlayerPrefs.SetInt("guitar12FirstTime", 1);
                state = 8;
            }
            else
            {
                state = 0;
            }
        }

        // If a tutorial state is set but no warning window is up, the state is cleared and the
        // warning window is told to hide.
        if (!WarningPopUp.warningActive && tutorialState != 0)
        {
            tutorialState = 0;
            WarningPopUp.ShowWarningWindow(false, " ", " ");
        }

        // New tutorials and hints appear only when no warning window is up; states 0 and 1 just
        // serve the reset above.
        if (!WarningPopUp.warningActive)
        {
            switch (state)
            {
                case 0:
                    break;
                case 1:
                    break;
                case 3:
                    WarningPopUp.ShowWarningWindow(true, Localization.Get(" "), Localization.Get("Tutorial2"));
                    PlayerPrefs.SetInt("autoFirstTime", 1);
                    firstTimeAutoButttonPressed = true;
                    break;
                case 4:
                    WarningPopUp.ShowWarningWindow(true, Localization.Get("TutorialAlternativeTitle"), Localization.Get("TutorialAlternative"));
                    firstTimeAlternativeTuning = true;
                    break;
                case 5:
                    WarningPopUp.ShowWarningWindow(true, Localization.Get("TutorialUkuleleTitle"), Localization.Get("TutorialUkulele"));
                    firstTimeUkulele = true;
                    break;
                case 6:
                    WarningPopUp.ShowWarningWindow(true, Localization.Get("TutorialCavaTitle"), Localization.Get("TutorialCava"));
                    firstTimeCava = true;
                    break;
                case 7:
                    WarningPopUp.ShowWarningWindow(true, Localization.Get("TutorialBassTitle"), Localization.Get("TutorialBass"));
                    firstTimeBass = true;
                    break;
                case 8:
                    WarningPopUp.ShowWarningWindow(true, Localization.Get("Tutorial12GuitarTitle"), Localization.Get("Tutorial12Guitar"));
                    firstTime12Guitar = true;
                    break;
                case 9:
                    ShowTutorial(true, TutorialType.Play, transform.Find("UI/Instrument").transform, Vector3.zero);
                    break;
                case 10:
                    // The Pro tutorial sets tutorialState to 10 and syncs the pro slider from
                    // proAccuracy if it is found by tag.
                    tutorialPro = true;
                    tutorialState = 10;
                    ShowTutorial(true, TutorialType.Pro, transform.Find("Popups").transform, Vector3.zero); 
                    GameObject sliderPro = GameObject.FindGameObjectWithTag("SliderPro");
                    if (sliderPro != null)
                    {
                        UISlider slider2 = sliderPro.GetComponent<UISlider>();
                        if (proAccuracy)
                        {
                            slider2.value = 1f;
                        }
                        else
                        {
                            slider2.value = 0;
                        }
                    }
                    PlayerPrefs.SetInt("TutorialPro", 1);
                    break;
                case 11:
                    // The Instrument tutorial is placed 200 units below its parent, the tunings
                    // button.
                    ShowTutorial(true, TutorialType.Instrument, transform.Find("UI/Top/Tunings").transform, new Vector3(0, -200, 0));
                    PlayerPrefs.SetInt("TutorialInstrument", 1);
                    break;
                default:
                    break;
            }
        }

    }

    /// <summary>
    /// Loads the prefab matching the type, parents it under parentTrans and sets unit scale and the
    /// given local offset; the show argument is not read.
    /// </summary>
    void ShowTutorial(bool show, TutorialType type, Transform parentTrans, Vector3 offset)
    {
        GameObject go = null;
        if (type == TutorialType.Pro)
        {
            go = Instantiate(Resources.Load("Prefabs/Popups/ProTutorial"), Vector3.zero, Quaternion.identity) as GameObject;
        }
        else if (type == TutorialType.Play)
        {
            go = Instantiate(Resources.Load("Prefabs/Popups/PlayTutorial"), Vector3.zero, Quaternion.identity) as GameObject;
        }
        else if (type == TutorialType.Instrument)
        {
            go = Instantiate(Resources.Load("Prefabs/Popups/InstrumentTutorial"), Vector3.zero, Quaternion.identity) as GameObject;
        }
        go.transform.parent = parentTrans;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = offset;
    }

    /// <summary>
    /// Creates the rate window only if none exists and no tutorial is running, parented under
    /// menuRoot; the stored transform prevents a second copy until it is destroyed.
    /// </summary>
    void ShowRateWindow()
    {
        if (rateWindowTrans == null && tutorialState == 0)
        {
            GameObject go = Instantiate(Resources.Load("Prefabs/Menu/Rate"), Vector3.zero, Quaternion.identity) as GameObject;
            rateWindowTrans = go.transform;
            rateWindowTrans.parent = menuRoot;
            rateWindowTrans.localScale = Vector3.one;
            rateWindowTrans.localPosition = Vector3.zero;
        }
    }

    void ShowTunedWindow()
    {
        if (tunedWindowTrans == null && tutorialState == 0)
        {
            GameObject go = Instantiate(Resources.Load("Prefabs/Popups/YSTuned"), Vector3.zero, Quaternion.identity) as GameObject;
            tunedWindowTrans = go.transform;
            tunedWindowTrans.parent = menuRoot;
            tunedWindowTrans.localScale = Vector3.one;
            tunedWindowTrans.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Creates the convention window on first use and gives it a reference back to this script.
    /// Opening hides the settings menu; closing with completly false returns to settings, while
    /// completly true uses the Convention2 animation and also closes settings if it is open.
    /// </summary>
    void ConventionMenuShow(bool show, bool completly = false)
    {
        if (conventionWindow == null)
        {
            GameObject go = Instantiate(Resources.Load("Prefabs/Menu/ConventionMenu"), Vector3.zero, Quaternion.identity) as GameObject;
            conventionWindow = go.transform;
            conventionWindow.parent = menuRoot;
            conventionWindow.localScale = Vector3.one;
            conventionWindow.localPosition = Vector3.zero;

            ConventionWindow conWindow = conventionWindow.GetComponent<ConventionWindow>();

            if (conWindow != null)
            {
                conWindow.tuner = this;
                conWindow.SetConvention();
            }
        }
        conventionActive = show;
        // The graph texture stays hidden for as long as the window is shown.
        tunerHistory.graphUITexture.gameObject.SetActive(!show);
        conventionWindow.gameObject.SetActive(true);

        MenuAnimation anim = conventionWindow.GetComponent <MenuAnimation>();
        if (anim != null)
        {
            if (conventionActive)
            {
                StartCoroutine(anim.OpenCoroutine(MenuAnimation.Menu.Convention));
            }
            else
            {
                if (!completly)
                {
                    StartCoroutine(anim.CloseCoroutine(MenuAnimation.Menu.Convention));
                }
                else
                {
                    StartCoroutine(anim.CloseCoroutine(MenuAnimation.Menu.Convention2));
                }
            }
        }
        if (!show)
        {
            if (!completly)
            {
                ShowMenu(true);
            }
            else if (menuActive)
            {
                ShowMenu(false);
            }
        }
        else
        {
            ShowMenu(false);
        }
    }

    /// <summary>
    /// Same open and close pattern as ConventionMenuShow, for the headstock window with its Guitar
    /// and Guitar2 animations.
    /// </summary>
    void GuitarHeadMenuShow(bool show, bool completly = false)
    {
        if (guitarWindow == null)
        {
            GameObject go = Instantiate(Resources.Load("Prefabs/Menu/HeadstockMenu"), Vector3.zero, Quaternion.identity) as GameObject;
            guitarWindow = go.transform;
            guitarWindow.parent = menuRoot;
            guitarWindow.localScale = Vector3.one;
            guitarWindow.localPosition = Vector3.zero;

            HeadstockWindow headWindow = guitarWindow.GetComponent<HeadstockWindow>();

            if (headWindow != null)
            {
                headWindow.tuner = this;
                headWindow.SetGuitar();
            }
        }
        guitarActive = show;
        tunerHistory.graphUITexture.gameObject.SetActive(!show);
        guitarWindow.gameObject.SetActive(true);

        MenuAnimation anim = guitarWindow.GetComponent<MenuAnimation>();
        if (anim != null)
        {
            if (guitarActive)
            {
                StartCoroutine(anim.OpenCoroutine(MenuAnimation.Menu.Guitar));
            }
            else
            {
                if (!completly)
                {
                    StartCoroutine(anim.CloseCoroutine(MenuAnimation.Menu.Guitar));
                }
                else
                {
                    StartCoroutine(anim.CloseCoroutine(MenuAnimation.Menu.Guitar2));
                }
            }
        }
        if (!show)
        {
            if (!completly)
            {
                ShowMenu(true);
            }
            else if (menuActive)
            {
                ShowMenu(false);
            }
        }
        else
        {
            ShowMenu(false);
        }
    }

    /// <summary>
    /// Creates the settings window on first show and syncs each tagged control from the current
    /// fields: the hand slider is 1 for left, the mute, notification and pro sliders are 1 when on,
    /// and the convention list shows the name of the current convention.
    /// </summary>
    void ShowMenu(bool show)
    {
        GameObject obj;
        if (menuWindow == null && show)
        {
            GameObject go = Instantiate(Resources.Load("Prefabs/Menu/Settings"), Vector3.zero, Quaternion.identity) as GameObject;
            menuWindow = go.transform;
            menuWindow.parent = menuRoot;
            menuWindow.localScale = Vector3.one;                      
            menuWindow.localPosition = Vector3.zero;

            obj = GameObject.FindGameObjectWithTag("Slider");
            if (obj != null)
            {
                UISlider slider = obj.GetComponent<UISlider>();
                if (!rightHand)
                {
                    slider.value = 1f;
                }
                else
                {
                    slider.value = 0;
                }
            }
            obj = GameObject.FindGameObjectWithTag("SliderMute");
            if (obj != null)
            {
                UISlider sliderMute = obj.GetComponent<UISlider>();
                if (muteSound)
                {
                    sliderMute.value = 1f;
                }
                else
                {
                    sliderMute.value = 0;
                }
            }
            obj = GameObject.FindGameObjectWithTag("SliderNotification");
            if (obj != null)
            {
                UISlider sliderMute = obj.GetComponent<UISlider>();
                if (notification)
                {
                    sliderMute.value = 1f;
                }
                else
                {
                    sliderMute.value = 0;
                }
            }
            obj = GameObject.FindGameObjectWithTag("SliderPro");
            if (obj != null)
            {
                UISlider slider2 = obj.GetComponent<UISlider>();
                if (proAccuracy)
                {
                    slider2.value = 1f;
                }
                else
                {
                    slider2.value = 0;
                }
            }

            obj = GameObject.FindGameObjectWithTag("ConventionList");
            if (obj != null)
            {
                UIPopupList popCon = obj.GetComponent<UIPopupList>();
                switch (GUIChooser.conventionLanguage)
                {
                    case Tuner.Convention.English:
                        popCon.value = "English";
                        break;
                    case Tuner.Convention.German:
                        popCon.value = "German";
                        break;
                    case Tuner.Convention.French:
                        popCon.value = "French";
                        break;
                    case Tuner.Convention.Russian:
                        popCon.value = "Russian";
                        break;
                    case Tuner.Convention.NeoLatin:
                        // The NeoLatin convention is shown under the list label "Spanish".
                        popCon.value = "Spanish";
                        break;
                    case Tuner.Convention.Japanese:
                        popCon.value = "Japanese";
                        break;
                    case Tuner.Convention.JapaneseRomanji:
                        popCon.value = "Japanese (Romanji)";
                        break;
                    case Tuner.Convention.Korean:
                        popCon.value = "Korean";
                        break;
                    case Tuner.Convention.KoreanRomanji:
                        popCon.value = "Korean (Romanji)";
                        break;
                    default:
                        break;
                }
            }
        }

        menuActive = show;
        tunerHistory.graphUITexture.gameObject.SetActive(!show);
        // The title is the localized tuning name with its first four characters removed and the
        // literal "[b]" replaced by "b"; it is updated on both show and hide.
        string text = Localization.Get(tuningsAndInstruments.choosedTuning.Substring(4));

        text = text.Replace("[b]", "b");


        menuWindow.GetComponent<SliderChanger>().ChangeTuning(text);
        menuWindow.gameObject.SetActive(true);
        // The sliders are synced again on every show, not just on creation; hiding reapplies the
        // tuning so settings changed in the menu take effect.
        if (show)
        {
            obj = GameObject.FindGameObjectWithTag("Slider");
            if (obj != null)
            {
                UISlider slider = obj.GetComponent<UISlider>();
                if (!rightHand)
                {
                    slider.value = 1f;
                }
                else
                {
                    slider.value = 0;
                }
            }
            obj = GameObject.FindGameObjectWithTag("SliderMute");
            if (obj != null)
            {
                UISlider sliderMute = obj.GetComponent<UISlider>();
                if (muteSound)
                {
                    sliderMute.value = 1f;
                }
                else
                {
                    sliderMute.value = 0;
                }
            }
            obj = GameObject.FindGameObjectWithTag("SliderNotification");
            if (obj != null)
            {
                UISlider sliderMute = obj.GetComponent<UISlider>();
                if (notification)
                {
                    sliderMute.value = 1f;
                }
                else
                {
                    sliderMute.value = 0;
                }
            }
            obj = GameObject.FindGameObjectWithTag("SliderPro");
            if (obj != null)
            {
                UISlider slider2 = obj.GetComponent<UISlider>();
                if (proAccuracy)
                {
                    slider2.value = 1f;
                }
                else
                {
                    slider2.value = 0;
                }
            }
        }
        else
        {
            tuningsAndInstruments.ApplyTuning();
        }

        MenuAnimation anim = menuWindow.GetComponent<MenuAnimation>();
        if (anim != null)
        {
            if (menuActive)
            {
                StartCoroutine(anim.OpenCoroutine(MenuAnimation.Menu.Settings));
            }
            else
            {
                StartCoroutine(anim.CloseCoroutine(MenuAnimation.Menu.Settings));
            }
        }
    }

    /// <summary>
    /// Persists the choice, then mirrors the instrument view: each string's arrow and button and
    /// the Pegs, Arrows and Buttons groups are rotated 180° about Y for the left hand and reset to
    /// 0 for the right, and the head texture is flipped horizontally. It ends in auto mode with
    /// every string deactivated.
    /// </summary>
    public void ChangeHand(bool right)
    {
        int strings = tuningsAndInstruments.HowManyStrings();
        rightHand = right;
        PlayerPrefs.SetInt("RightHand", (rightHand == true) ? 1 : 0);
        if (stringButtons == null || stringButtons.Length == 0) return;
        Transform trans = null;
        for (int i = 0; i < strings; i++)
        {
            if (right == false)
            {
                // Children are found by the string index as their name under Arrows and Buttons,
                // so each instrument layout needs one child per string numbered from 0.
                trans = stringButtons[0].transform.parent.parent.Find("Arrows/" + i);

                trans.localEulerAngles = new Vector3(0, 180, 0);
                trans = stringButtons[0].transform.parent.parent.Find("Buttons/" + i);
                trans.localEulerAngles = new Vector3(0, 180, 0);
            }
            else
            {
                trans = stringButtons[0].transform.parent.parent.Find("Arrows/" + i);

                trans.localEulerAngles = Vector3.zero;
                trans = stringButtons[0].transform.parent.parent.Find("Buttons/" + i);
                trans.localEulerAngles = Vector3.zero;
            }
        }
        // The electric guitar moves Pegs and Head to x = -30 for the left hand and 30 for the
        // right; four string bass and balalaika move Pegs, Head, Arrows and Buttons to -100 or
        // 100. Other instruments keep their positions.
        if (tuningsAndInstruments.instrument == TuningsAndInstruments.Instrument.GuitarElectric)
        {
            if (right == false)
            {
                trans = stringButtons[0].transform.parent.parent.Find("Pegs");
                trans.localPosition = new Vector3(-30, trans.localPosition.y, 0);
                trans = stringButtons[0].transform.parent.parent.Find("Head");
                trans.localPosition = new Vector3(-30, trans.localPosition.y, 0);
            }
            else
            {
                trans = stringButtons[0].transform.parent.parent.Find("Pegs");
                trans.localPosition = new Vector3(30, trans.localPosition.y, 0);
                trans = stringButtons[0].transform.parent.parent.Find("Head");
                trans.localPosition = new Vector3(30, trans.localPosition.y, 0);
            }
        }
        else if (tuningsAndInstruments.instrument == TuningsAndInstruments.Instrument.Bass4 ||
                 tuningsAndInstruments.instrument == TuningsAndInstruments.Instrument.Balalaika)
        {
            if (right == false)
            {
                trans = stringButtons[0].transform.parent.parent.Find("Pegs");
                trans.localPosition = new Vector3(-100, trans.localPosition.y, 0);
                trans = stringButtons[0].transform.parent.parent.Find("Head");
                trans.localPosition = new Vector3(-100, trans.localPosition.y, 0);
                trans = stringButtons[0].transform.parent.parent.Find("Arrows");
                trans.localPosition = new Vector3(-100, trans.localPosition.y, 0);
                trans = stringButtons[0].transform.parent.parent.Find("Buttons");
                trans.localPosition = new Vector3(-100, trans.localPosition.y, 0);
            }
            else
            {
                trans = stringButtons[0].transform.parent.parent.Find("Pegs");
                trans.localPosition = new Vector3(100, trans.localPosition.y, 0);
                trans = stringButtons[0].transform.parent.parent.Find("Head");
                trans.localPosition = new Vector3(100, trans.localPosition.y, 0);
                trans = stringButtons[0].transform.parent.parent.Find("Arrows");
                trans.localPosition = new Vector3(100, trans.localPosition.y, 0);
                trans = stringButtons[0].transform.parent.parent.Find("Buttons");
                trans.localPosition = new Vector3(100, trans.localPosition.y, 0);
            }
        }

        if (right == false)
        {
            trans = stringButtons[0].transform.parent.parent.Find("Pegs");
            trans.localEulerAngles = new Vector3(0, 180, 0);
            trans = stringButtons[0].transform.parent.parent.Find("Arrows");
            trans.localEulerAngles = new Vector3(0, 180, 0);
            trans = stringButtons[0].transform.parent.parent.Find("Buttons");
            trans.localEulerAngles = new Vector3(0, 180, 0);
        }
        else
        {
            trans = stringButtons[0].transform.parent.parent.Find("Pegs");
            trans.localEulerAngles = Vector3.zero;
            trans = stringButtons[0].transform.parent.parent.Find("Arrows");
            trans.localEulerAngles = Vector3.zero;
            trans = stringButtons[0].transform.parent.parent.Find("Buttons");
            trans.localEulerAngles = Vector3.zero;
        }

        if (right == false)
        {
            stringButtons[0].transform.parent.parent.Find("Head").GetComponent<UITexture>().flip = UIBasicSprite.Flip.Horizontally;
        }
        else
        {

            stringButtons[0].transform.parent.parent.Find("Head").GetComponent<UITexture>().flip = UIBasicSprite.Flip.Nothing;
        }
        EnableAutoButton();
        tuningsAndInstruments.DisableAllString();
        AutoOrManualMode(-1);
    }

    /// <summary>
    /// result 1 opens the custom window, creating it if needed; 2 closes it and 0 closes it after
    /// an apply and shows the graph again. Opening hides an open tuning list without touching the
    /// graph, and closing with 2 reopens the list if it is not shown.
    /// </summary>
    public void ShowCustomWindow(int result)
    {
        if (result == 1 && customWindow == null)
        {
            GameObject go = Instantiate(Resources.Load("Prefabs/Menu/CustomGuitar"), Vector3.zero, Quaternion.identity) as GameObject;  //0 - udelal pouze aplikovat, 1 - otevrel okno, 2 - zavyrel okno
            customWindow = go.transform;
            customWindow.parent = menuRoot;      
            customWindow.localScale = Vector3.one;                      
            customWindow.localPosition = Vector3.zero;           
        }
        if (result == 0)
        {
            tunerHistory.graphUITexture.gameObject.SetActive(true);
        }

        // customActive briefly holds 2 during a close and is reset to 0 at the end, so outside
        // this method it reads 0 or 1.
        customActive = result;
        customWindow.gameObject.SetActive(true);

        MenuAnimation anim = customWindow.GetComponent<MenuAnimation>();
        if (anim != null)
        {
            if (result == 1)
            {
                StartCoroutine(anim.OpenCoroutine(MenuAnimation.Menu.Custom2));
            }
            else if (result == 2)
            {
                StartCoroutine(anim.CloseCoroutine(MenuAnimation.Menu.Custom1));
            }
            else
            {
                StartCoroutine(anim.CloseCoroutine(MenuAnimation.Menu.Custom2));
            }
        }

        if (result == 1 && tuningActive) //from menu button close
        {
            ShowTuningList(false, MenuAnimation.Menu.Tunings2, false, true);
        }
        else if (result == 2 && !tuningActive)
        {
            ShowTuningList(true, MenuAnimation.Menu.Tunings2, false, true);
        }
        if (result == 2)
        {
            customActive = 0;
        }
    }

    /// <summary>
    /// Creates the tuning list on first show. shadow leaves the graph texture alone, for when the
    /// custom window covers the screen. On close, completly reopens settings unless the list was
    /// opened from the main view, and fromMainView is always cleared.
    /// </summary>
    void ShowTuningList(bool show, MenuAnimation.Menu menuType, bool completly = false, bool shadow = false)
    {
        if (tuningWindow == null && show)
        {
            GameObject go = Instantiate(Resources.Load("Prefabs/Menu/TuningList"), Vector3.zero, Quaternion.identity) as GameObject;           
            tuningWindow = go.transform;
            tuningWindow.parent = menuRoot;
            tuningWindow.localScale = Vector3.one;                      
            tuningWindow.localPosition = Vector3.zero;
            tuningWindowScript = tuningWindow.GetComponent<TuningWindowScript>();
        }
        if (!shadow)
        {
            tunerHistory.graphUITexture.gameObject.SetActive(!show);
        }
        tuningActive = show;
        tuningWindow.gameObject.SetActive(true);

        MenuAnimation anim = tuningWindow.GetComponent<MenuAnimation>();
        if (anim != null)
        {
            if (tuningActive)
            {
                StartCoroutine(anim.OpenCoroutine(menuType));
            }
            else
            {
                if (!fromMainView)
                {
                    StartCoroutine(anim.CloseCoroutine(menuType));
                }
                else
                {
                    StartCoroutine(anim.CloseCoroutine(MenuAnimation.Menu.Tunings2));
                }
            }
        }
        if (!show && completly && !fromMainView)
        {
            ShowMenu(true);
        }
        if (!show)
        {
            fromMainView = false;
        }

        //za predpokladu vybani 7-struny na 6-strune, nastvi se standartni ladeni a tuningswindow se zavri
        if ((!show && tuningsAndInstruments.choosedTuning.Contains("d0b_")) ||
            tuningsAndInstruments.choosedTuning.Contains("d0c_") ||
            tuningsAndInstruments.choosedTuning.Contains("d0d_"))
        {
            // When the chosen tuning name contains one of the three checked markers (the first
            // only on a close) and the list grid has no entry of that name, the tuning falls back
            // to the default guitar tuning: six MIDI values are written to the shared midi array,
            // the list selection is moved to it and the tuning is reapplied.
            Transform tuning = tuningWindow.Find("Main/ScrollList/ScrollList/Grid/" + tuningsAndInstruments.choosedTuning);
            if (tuning == null)
            {
                tuningsAndInstruments.choosedTuning = TuningsAndInstruments.DEFAULT_GUITAR_TUNING;
                tunerHistory.tuningsAndInstruments.midi[0] = 40;
                tunerHistory.tuningsAndInstruments.midi[1] = 45;
                tunerHistory.tuningsAndInstruments.midi[2] = 50;
                tunerHistory.tuningsAndInstruments.midi[3] = 55;
                tunerHistory.tuningsAndInstruments.midi[4] = 59;
                tunerHistory.tuningsAndInstruments.midi[5] = 64;

                tuningsAndInstruments.LanguageApplyTuning();
                tuningWindowScript.ChooseItem(tuningsAndInstruments.choosedTuning);
                tuningsAndInstruments.ApplyTuning();
            }
        }
    }

    /// <summary>
    /// Selects which tutorial prefab ShowTutorial loads: Play on the first session, Pro for
    /// tutorial state 10, Instrument on the second session.
    /// </summary>
    enum TutorialType
    {
        Play,
        Pro,
        Instrument
    }

}
