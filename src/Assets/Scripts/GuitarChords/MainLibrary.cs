/*
 * Drives a guitar chord library screen built with NGUI. On start it fills one grid with twelve
 * root buttons, another with twelve chord-quality buttons, and a third with ten chord diagram
 * boards. ShowChord takes a root index and a quality and asks ChordLibrary for matching shapes
 * from the prototype list built in Awake. It rebases each shape's frets to its lowest fret,
 * detects a barre and presents the shape on the next board, while page dots follow the board in
 * view. The selected root and quality are kept in fields so settings changes can redraw the same
 * chord. Fingering and rotation persist in PlayerPrefs, and a settings menu is loaded from
 * Resources on first use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Drasaren.WelEvaluator.Tuner;

public class MainLibrary : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance. When true the toggle label shows "b", so the
    /// label always names the other spelling; SharpOrFlat flips it and relabels the root buttons.
    /// </summary>
    public static bool sharp = true;
    /// <summary>
    /// Static flag set from the saved setting in Start and by ChangeFingering; it also decides
    /// whether the hand image is shown.
    /// </summary>
    public static bool fingering = false;
    public Transform gridFirst;
    public Transform gridSecond;
    public GameObject chordListButton;
    public Transform gridChord;
    public GameObject chordBoard;
    public UILabel sharpText;

    [HideInInspector]
    public ChordButton prevChordLine1, prevChordLine2;
    [HideInInspector]
    public UICenterOnChild centerOnChild, centerOnChildFirst, centerOnChildSecond;

    /// <summary>
    /// Index of the page dot currently drawn white; CheckPages compares it with the index parsed
    /// from the centered board's name.
    /// </summary>
    private int currentPage;
    public GameObject pages;
    public UISprite[] page;

    public Font boldFont, normalFont;
    public GameObject handImage;
    public Transform menuRoot;

    private Transform menuWindow;
    [HideInInspector]
    public bool menuActive;
    /// <summary>
    /// None here and -1 in id are sentinels: ShowChord ignores them as arguments and keeps the
    /// stored values, which lets later redraws reuse the current selection.
    /// </summary>
    private ChordLibrary.ChordType quality = ChordLibrary.ChordType.None;
    private int id = -1;
    private Convention prevConvention = Convention.AMERICAN;
    /// <summary>
    /// Number of boards filled by the last ShowChord call; boards at or beyond this index are
    /// hidden.
    /// </summary>
    private int amount;
    /// <summary>
    /// True while a CheckPages coroutine is pending, so Update never starts a second one. OnEnable
    /// clears it because deactivating the object stops its running coroutines.
    /// </summary>
    private bool oneTime;

    private List<ChordLibrary.FretboardChord> fretboardChord;
    /// <summary>
    /// Ten boards created by GenerateBoard. ShowChord touches page[i] for every board index, so
    /// page must have at least ten entries.
    /// </summary>
    private ChordBoard[] chordBoardScript;
    private bool rotateDiagram;

    void Awake()
    {
        // Snapshot of the naming convention; OnEnable compares against it to decide whether the
        // root buttons need new labels.
        prevConvention = GUIChooser.conventionLanguage;
        chordBoardScript = new ChordBoard[10];
        // Built once here; each ShowChord call derives its shapes from this list.
        fretboardChord = CreateDefaultGuitarChordPrototypes();
    }

    void Start()
    {
        // Order matters: GenerateSecondLine sets quality to the first type before ShowChord runs,
        // and GenerateBoard must fill chordBoardScript before ShowChord and ChangeRotation index
        // into it.
        GenerateFirstLine();
        GenerateSecondLine();
        GenerateBoard();
        ShowChord(0, quality);
        currentPage = 0;
        oneTime = false;
        sharpText.text = sharp ? "b" : "#";

        // With no saved values, fingering defaults on (1) and rotation off (0). ChangeFingering
        // redraws the chord a second time, and ChangeRotation turns the boards that are already
        // filled.
        fingering = PlayerPrefs.GetInt("FingeringCL", 1) == 1 ? true : false;
        rotateDiagram = PlayerPrefs.GetInt("RotateDiagCL", 0) == 1 ? true : false;
        ChangeFingering(fingering ? 1 : 0);
        ChangeRotation(rotateDiagram ? 1 : 0);
    }

    void OnEnable()
    {
        // On the first enable this runs before Start, and ReGenerateFirstLine then does nothing
        // because gridFirst has no children yet.
        if (prevConvention != GUIChooser.conventionLanguage)
        {
            ReGenerateFirstLine();
        }

        oneTime = false;
    }

    void Update()
    {
        // Polls the centered board every quarter second through CheckPages rather than every
        // frame.
        if (!oneTime && this.gameObject.activeSelf)
        {
            oneTime = true;
            StartCoroutine(CheckPages());
        }
    }

    private IEnumerator CheckPages()
    {
        yield return new WaitForSeconds(0.25f);
        int newPos = 0;
        // GenerateBoard names the boards "0" to "9", so the name is the page index, and a name
        // that fails to parse yields 0.
        int.TryParse(centerOnChild.centeredObject.name, out newPos);
        if (currentPage != newPos)
        {
            page[currentPage].color = new Color32(80, 80, 80, 255);
            page[newPos].color = Color.white;
            currentPage = newPos;
        }
        oneTime = false;
    }

    private void GenerateFirstLine()
    {
        GameObject obj = null;
        ChordButton script = null;
        // The child name comes from TuningWindowScript.alphabet[i], which CenterOn and
        // ReGenerateFirstLine later use to find the same button again; Generate receives 24 + i.
        for (int i = 0; i < 12; i++)
        {
            obj = Instantiate(chordListButton) as GameObject;
            obj.transform.parent = gridFirst;
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.name = string.Empty + TuningWindowScript.alphabet[i];

            script = obj.GetComponent<ChordButton>();
            script.topList = true;
            script.mainLibrary = this;
            script.id = i;
            script.Generate(24 + i);
            if (i == 0)
            {
                script.HighLightButton();
            }
        }
        gridFirst.GetComponent<UIGrid>().Reposition();
        // Centers the row for the initially highlighted first button.
        CenterOn(true, 0);
    }

    private void GenerateSecondLine()
    {
        GameObject obj = null;
        ChordButton script = null;
        for (int i = 0; i < 12; i++)
        {
            obj = Instantiate(chordListButton) as GameObject;
            obj.transform.parent = gridSecond;
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.name = string.Empty + TuningWindowScript.alphabet[i];

            script = obj.GetComponent<ChordButton>();
            script.mainLibrary = this;
            script.topList = false;
            script.id = i;
            if (i == 0)
            {
                // Casting 0 makes the first quality the starting selection, which matches the
                // highlighted button.
                quality = (ChordLibrary.ChordType)i;
                script.HighLightButton();
            }
            // Button i stands for ChordType value i, so the first twelve enum values map onto the
            // twelve buttons.
            script.Generate((ChordLibrary.ChordType)i);
        }
        gridSecond.GetComponent<UIGrid>().Reposition();
        CenterOn(false, 0);
    }

    public void ShowChord(int id, ChordLibrary.ChordType quality)
    {
        // Passing -1 or None keeps the stored value, so a caller can change only the root or only
        // the quality.
        if (id != -1)
        {
            this.id = id;
        }

        if (quality != ChordLibrary.ChordType.None)
        {
            this.quality = quality;
        }

        // create chord
        List<ChordLibrary.FretboardChord> chords = ChordLibrary.GetChordsFromPrototypes(fretboardChord, this.quality, this.id, 10);
        // Each shape returned by the call above fills chordBoardScript[amount], so the list must
        // hold no more than the ten boards; the 10 passed in equals that count. frets is reused
        // and fully overwritten for each shape.
        int[] frets = new int[6];
        amount = 0;
        int minFret = 0;
        bool barre = false;
        int pos = -1;
        int fingers = 0;
        foreach (ChordLibrary.FretboardChord chord in chords)
        {
            barre = false;
            fingers = 0;
            pos = 0;
            minFret = chord.MinimumFret;
            // Values other than 0 and -1 are shifted so the lowest fret draws as 1. With
            // MinimumFret 5, fret 7 becomes 3 and fret 5 becomes 1. With MinimumFret 0 every value
            // passes through unchanged.
            for (int i = 0; i < chord.Frets.Length; i++)
            {
                if (chord.Frets[i] != 0 && chord.Frets[i] != -1 && minFret != 0)
                {
                    frets[i] = chord.Frets[i] - minFret + 1;
                }
                else
                {
                    frets[i] = chord.Frets[i];
                }
            }

            // A barre is looked for only when the first string is not 0 and the second is not -1;
            // otherwise barre stays false.
            if (frets[0] != 0 && frets[1] != -1)
            {
                // Walks the strings from index 0 and stops at the first 0. For most qualities it
                // counts strings at relative fret 1 and stops at a -1 after the first string, and
                // pos ends on the last counted index. Example: {1,1,2,3,3,1} counts indices 0, 1
                // and 5, giving fingers 3 and pos 5.
                for (int i = 0; i < frets.Length; i++)
                {
                    if (frets[i] == 0)
                    {
                        break;
                    }

                    if (this.quality != ChordLibrary.ChordType.Seventh9)
                    {
                        if (frets[i] == -1 && i != 0)
                        {
                            break;
                        }
                        else if (frets[i] == 1)
                        {
                            pos = i;
                            fingers++;
                        }
                    }
                    else
                    {
                        // Seventh9 instead counts the leading run of strings equal to the first
                        // string's fret, whatever that fret is, and stops at once if the first
                        // string is -1. Example: {2,2,2,1,…} gives fingers 3 and pos 2.
                        if (frets[0] != -1)
                        {
                            if (frets[i] == frets[0])
                            {
                                pos = i;
                                fingers++;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // Two or more counted strings make a barre; otherwise pos is dropped and 0 is
                // passed as the barre index.
                if (fingers >= 2)
                {
                    barre = true;
                }
            }
            else
            {
                barre = false;
            }

            // The board gets the rebased frets, minFret and the barre index. id and quality are
            // the arguments as given, which may be the sentinels, while the last argument is the
            // stored quality.
            chordBoardScript[amount].Present(new Diagrams.Chords(id, quality, string.Empty, frets[0], frets[1], frets[2], frets[3], frets[4], frets[5], minFret, barre ? pos : 0, this.quality));
            amount++;
        }

        Transform newTestTransform = null;

        // Sets visibility and page dots for all ten boards, including the ones left unused.
        for (int i = 0; i < chordBoardScript.Length; i++)
        {
            if (i >= amount)
            {
                chordBoardScript[i].gameObject.SetActive(false);
            }
            else if (!chordBoardScript[i].gameObject.activeSelf)
            {
                chordBoardScript[i].gameObject.SetActive(true);
            }

            // With fewer than two shapes there is nothing to page through, so the dot row is
            // hidden.
            if (amount < 2)
            {
                pages.SetActive(false);
            }
            else
            {
                pages.SetActive(true);
                if (i < amount)
                {
                    page[i].gameObject.SetActive(true);
                    // x = i*50 - amount*25 + 25 centers the row of dots. With amount 3 the dots
                    // land at -50, 0 and 50.
                    page[i].transform.localPosition = new Vector3((i * 50) - (amount * 0.5f * 50f) + 25f, 0f, 0f);
                }
                else
                {
                    page[i].gameObject.SetActive(false);
                }
            }

            // After every redraw the first dot is white and the others grey, and board 0 becomes
            // the centering target.
            if (i != 0)
            {
                page[i].color = new Color32(80, 80, 80, 255);
            }
            else
            {
                newTestTransform = chordBoardScript[0].transform;
                page[i].color = Color.white;
            }
        }

        gridChord.GetComponent<UIGrid>().Reposition();

        // StartCoroutine needs an active object, so centering is skipped while the screen is
        // hidden. It is also skipped when board 0 is already centered, compared by name.
        if (this.gameObject.activeSelf)
        {
            if (centerOnChild.centeredObject != null)
            {
                if (newTestTransform.name != centerOnChild.centeredObject.name)
                {
                    StartCoroutine(Center(centerOnChild, newTestTransform));
                }
            }
            else
            {
                StartCoroutine(Center(centerOnChild, newTestTransform));
            }
        }
    }

    private IEnumerator Center(UICenterOnChild center, Transform trans)
    {
        // The delay puts the first CenterOn after the Reposition done by the caller in the same
        // frame; the second call repeats it 0.05 seconds later.
        yield return new WaitForSeconds(0.05f);
        center.CenterOn(trans);
        yield return new WaitForSeconds(0.05f);
        center.CenterOn(trans);
    }

    /// <summary>
    /// Centers a button row on the neighbour after id rather than on id itself, clamped near the
    /// end. With twelve children, ids 0 to 9 target id + 1, id 10 targets 10 and id 11 also targets
    /// 10.
    /// </summary>
    public void CenterOn(bool isTop, int id)
    {
        Transform newTestTransform = null;
        int newPos = id;

        if (isTop)
        {
            if (id + 1 < gridFirst.childCount - 1)
            {
                newPos += 1;
            }

            if (id > gridFirst.childCount - 2)
            {
                newPos -= 1;
            }

            // Finds the target by the alphabet name given in GenerateFirstLine, then centers
            // unless the screen is inactive or that button is already centered.
            newTestTransform = centerOnChildFirst.transform.Find(TuningWindowScript.alphabet[newPos]);
            if (this.gameObject.activeSelf)
            {
                if (centerOnChildFirst.centeredObject != null)
                {
                    if (newTestTransform.name != centerOnChildFirst.centeredObject.name)
                    {
                        StartCoroutine(Center(centerOnChildFirst, newTestTransform));
                    }
                }
                else
                {
                    StartCoroutine(Center(centerOnChildFirst, newTestTransform));
                }
            }
        }
        else
        {
            // Same neighbour rule as the root row, using the quality row's child count and the
            // names given in GenerateSecondLine.
            if (id + 1 < gridSecond.childCount - 1)
            {
                newPos += 1;
            }

            if (id > gridSecond.childCount - 2)
            {
                newPos -= 1;
            }

            newTestTransform = centerOnChildSecond.transform.Find(TuningWindowScript.alphabet[newPos]);
            if (this.gameObject.activeSelf)
            {
                if (centerOnChildSecond.centeredObject != null)
                {
                    if (newTestTransform.name != centerOnChildSecond.centeredObject.name)
                    {
                        StartCoroutine(Center(centerOnChildSecond, newTestTransform));
                    }
                }
                else
                {
                    StartCoroutine(Center(centerOnChildSecond, newTestTransform));
                }
            }
        }
    }

    public void SharpOrFlat()
    {
        // The label shows the spelling that the next tap would switch to, the same rule Start
        // applies.
        sharp = !sharp;
        if (!sharp)
        {
            sharpText.text = "#";
        }
        else
        {
            sharpText.text = "b";
        }

        // Only the root buttons depend on the spelling, so only they are relabelled.
        ReGenerateFirstLine();
    }

    public void PlayChord()
    {
        // Plays whichever board is in view; this needs centerOnChild to have a centered object
        // that carries a ChordBoard.
        centerOnChild.centeredObject.GetComponent<ChordBoard>().PlayCurrentChord();
    }

    public void ChangeFingering(float finger)
    {
        // Only a value of exactly 1 turns fingering on. The saved value is truncated to int, so a
        // slider value of 0.5 is stored as 0.
        fingering = finger == 1 && true;
        PlayerPrefs.SetInt("FingeringCL", (int) finger);

        handImage.SetActive(fingering);

        // The hand image is turned 180 degrees about y when TunerGUI.rightHand is false.
        if (TunerGUI.rightHand)
        {
            handImage.transform.localEulerAngles = Vector3.zero;
        }
        else
        {
            handImage.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
        }

        // Passes the stored root and quality, so the same chord is redrawn and only the drawing
        // changes.
        ShowChord(this.id, this.quality);
    }

    public void ChangeRotation(float rotate)
    {
        rotateDiagram = rotate == 1 && true;
        PlayerPrefs.SetInt("RotateDiagCL", (int)rotate);

        // Rotates all ten boards, hidden ones included, so boards that are shown later already
        // match.
        for (int i = 0; i < chordBoardScript.Length; i++)
        {
            chordBoardScript[i].Rotate(rotateDiagram);
        }

        gridChord.GetComponent<UIGrid>().Reposition();
        SpringPanel springComponent = gridChord.GetComponent<SpringPanel>();

        if (springComponent != null)
        {
            // Keeps the spring's x and moves its target y to 60 when rotated and to 0 otherwise.
            springComponent.target = new Vector3(springComponent.target.x, rotateDiagram ? 60 : 0, 0f);
        }
    }

    public void MenuShow()
    {
        ShowMenu(true);
    }

    public void CloseMenu()
    {
        ShowMenu(false);
    }

    private void ShowMenu(bool show)
    {
        // The settings window is instantiated once and reused. Its sliders are looked up by tag
        // right after creation so they start from the current fingering and rotation values.
        if (menuWindow == null)
        {
            GameObject obj = Instantiate(Resources.Load("Prefabs/Menu/SettingsChordLibrary"),
                Vector3.zero, Quaternion.identity) as GameObject;
            menuWindow = obj.transform;
            menuWindow.parent = menuRoot;
            menuWindow.localScale = Vector3.one;
            menuWindow.localPosition = Vector3.zero;

            obj = GameObject.FindGameObjectWithTag("SliderFingering");
            if (obj != null)
            {
                UISlider slider = obj.GetComponent<UISlider>();
                slider.value = fingering ? 1 : 0;
            }

            obj = GameObject.FindGameObjectWithTag("SliderRotate");
            if (obj != null)
            {
                UISlider slider = obj.GetComponent<UISlider>();
                slider.value = rotateDiagram ? 1 : 0;
            }
        }

        this.menuActive = show;
        // The window is activated for both opening and closing, which the activeSelf check below
        // needs before either animation can start.
        this.menuWindow.gameObject.SetActive(true);

        MenuAnimation animScript = menuWindow.GetComponent<MenuAnimation>();
        if (animScript != null)
        {
            if (animScript.gameObject.activeSelf)
            {
                if (menuActive)
                {
                    StartCoroutine(animScript.OpenCoroutine(MenuAnimation.Menu.Settings));
                }
                else
                {
                    StartCoroutine(animScript.CloseCoroutine(MenuAnimation.Menu.Settings));
                }
            }
        }
    }

    private void ReGenerateFirstLine()
    {
        // Does nothing before the buttons exist. Otherwise it finds each existing button by its
        // alphabet name and calls Generate again, without creating new buttons.
        if (gridFirst.childCount > 0)
        {
            GameObject obj = null;
            ChordButton script = null;
            for (int i = 0; i < 12; i++)
            {
                obj = gridFirst.FindChild(TuningWindowScript.alphabet[i]).gameObject;
                script = obj.GetComponent<ChordButton>();
                script.Generate(24 + i);
            }
        }
    }

    /// <summary>
    /// Creates the ten boards named "0" to "9"; CheckPages parses these names as page indices, so
    /// each name must equal the board's index.
    /// </summary>
    private void GenerateBoard()
    {
        GameObject obj = null;
        for (int i = 0; i < chordBoardScript.Length; i++)
        {
            obj = Instantiate(chordBoard) as GameObject;
            obj.transform.parent = gridChord;
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.name = string.Empty + i;

            chordBoardScript[i] = obj.GetComponent<ChordBoard>();
        }

        gridChord.GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// Each entry passes a chord type, an int, a six-value fret array and a flag to FretboardChord.
    /// In these arrays ShowChord keeps 0 and -1 as they are and shifts all other values.
    /// </summary>
    public List<ChordLibrary.FretboardChord> CreateDefaultGuitarChordPrototypes()
    {
        List<ChordLibrary.FretboardChord> _chordPrototypes = new List<ChordLibrary.FretboardChord>();

        // Major

        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Major, 0, new int[] { 0, 1, 0, 2, 3, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Major, 9, new int[] { 0, 2, 2, 2, 0, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Major, 4, new int[] { 0, 0, 1, 2, 2, 0 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Major, 4, new int[] { -1, 0, 1, 2, 2, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Major, 4, new int[] { 0, 0, 1, 2, -1, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Major, 4, new int[] { -1, -1, 1, 2, 2, 0 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Major, 2, new int[] { 2, 3, 2, 0, -1, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Major, 7, new int[] { 3, 0, 0, 0, 2, 3 }, false));

        // Minor

        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Minor, 9, new int[] { 0, 1, 2, 2, 0, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Minor, 4, new int[] { 0, 0, 0, 2, 2, 0 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Minor, 2, new int[] { 1, 3, 2, 0, -1, -1 }, true));

        // Fifth

        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Fifth, 9, new int[] { -1, -1, 2, 2, 0, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Fifth, 9, new int[] { -1, -1, -1, 2, 0, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Fifth, 4, new int[] { -1, -1, -1, 2, 2, 0 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Fifth, 4, new int[] { -1, -1, -1, -1, 2, 0 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Fifth, 2, new int[] { -1, 3, 2, 0, -1, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Fifth, 2, new int[] { -1, -1, 2, 0, -1, -1 }, true));

        // Seventh

        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Seventh, 11, new int[] { -1, 0, 2, 1, 2, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Seventh, 11, new int[] { 2, 0, 2, 1, 2, -1 }, false));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Seventh, 9, new int[] { 0, 2, 0, 2, 0, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Seventh, 4, new int[] { 0, 0, 1, 0, 2, 0 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Seventh, 2, new int[] { 2, 1, 2, 0, -1, -1 }, true));

        // MajorSeventh

        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.MajorSeventh, 0, new int[] { 0, 0, 0, 2, 3, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.MajorSeventh, 9, new int[] { 0, 2, 1, 2, 0, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.MajorSeventh, 4, new int[] { -1, 0, 1, 1, 2, 0 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.MajorSeventh, 4, new int[] { -1, 0, 1, 1, -1, 0 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.MajorSeventh, 2, new int[] { 2, 2, 2, 0, -1, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.MajorSeventh, 5, new int[] { 0, 1, 2, 3, -1, -1 }, true));

        // MinorSeventh

        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.MinorSeventh, 9, new int[] { 0, 1, 0, 2, 0, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.MinorSeventh, 4, new int[] { 0, 0, 0, 0, 2, 0 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.MinorSeventh, 2, new int[] { 1, 1, 2, 0, -1, -1 }, true));

        // Sus4

        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Sus4, 9, new int[] { 0, 3, 2, 2, 0, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Sus4, 4, new int[] { 0, 0, 2, 2, 2, 0 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Sus4, 2, new int[] { 3, 3, 2, 0, -1, -1 }, true));

        // Add9
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Add9, 0, new int[] { 0, 3, 0, 2, 3, -1 }, false));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Add9, 4, new int[] { 2, 0, 1, 2, -1, -1 }, true));

        // Sus2
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Sus2, 9, new int[] { 0, 0, 2, 2, 0, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Sus2, 2, new int[] { 0, 3, 2, 0, -1, -1 }, true));

        // Seventh-Sus4
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.SeventhSus4, 9, new int[] { 0, 3, 0, 2, 0, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.SeventhSus4, 4, new int[] { 0, 0, 2, 0, 2, 0 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.SeventhSus4, 2, new int[] { 3, 1, 2, 0, -1, -1 }, true));

        // Seventh-Sharp9
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.SeventhSharp9, 10, new int[] { -1, 2, 1, 0, 1, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.SeventhSharp9, 3, new int[] { 2, 2, 0, 1, -1, -1 }, true));

        // Seventh-9
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Seventh9, 10, new int[] { -1, 1, 1, 0, 1, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Seventh9, 10, new int[] { 1, 1, 1, 0, 1, -1 }, true));
        _chordPrototypes.Add(new ChordLibrary.FretboardChord(ChordLibrary.ChordType.Seventh9, 3, new int[] { 1, 2, 0, 1, -1, -1 }, true));

        // A new list is built on every call; Awake stores the one built at startup.
        return _chordPrototypes;
    }
}
