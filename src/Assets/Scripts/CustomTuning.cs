/*
 * Lets the user pick a note for each of six guitar strings and save the set as a custom tuning.
 * Awake loads the starting notes into midi and builds an instrument whose six pegs get
 * CustomTuningButton components, then Start fills a scroll list with one CustomTuningListItem per
 * note. A peg click calls ReciveNewPeg, which limits the list to that string's range and centres
 * its current note. A list click calls ReciveNewMidi, which writes into midi at buttonActive. Save
 * hands midi to the tunings store under the first empty slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CustomTuning : MonoBehaviour {
    public CustomTuningListItem prevNote;
    private TunerGUI tunerMain;
    /// <summary>
    /// Current note per string; indexes 0 to 5 match button ids and the entries of midiMin and
    /// midiMax.
    /// </summary>
    public int[] midi { get; set; }
    /// <summary>
    /// Index of the string being edited; list clicks write into midi at this index.
    /// </summary>
    private int buttonActive;
    private CustomTuningButton[] buttons = new CustomTuningButton[6];
    public GameObject prefab;
    /// <summary>
    /// Lowest selectable note per string. midiMin[0] is also the note of list item 0, so list index
    /// = note - 33.
    /// </summary>
    private readonly int[] midiMin = new int[] {
        33,
        35,
        38,
        43,
        47,
        52
    };

    /// <summary>
    /// Highest selectable note per string; the list spans midiMin[0] to midiMax[5], 76 - 33 + 1 =
    /// 44 items.
    /// </summary>
    private readonly int[] midiMax = new int[] {
        52,
        57,
        62,
        67,
        71,
        76
    };

    public UICenterOnChild centerOnChild;
    /// <summary>
    /// Filled in note order by SetScroll, so list[i] holds note 33 + i.
    /// </summary>
    private List<GameObject> list = new List<GameObject>();
    public Transform centerOnTrans;
    public GameObject grid;
    public Transform instrumentRoot;
    public Transform scrollLine;
    public GameObject savePopUp;
    public UILabel nameInput;

    void Awake() {
        tunerMain = SingletonBehaviour<GUIChooser>.Instance.root;
        midi = new int[6];
        // LoadData must run before SetInstrument, because SetInstrument labels each peg from midi.
        LoadData();
        SetInstrument();
    }

    void Start() {
        SetScroll();
    }

    void OnEnable() {
        // Re-applies handedness from the current TunerGUI.rightHand each time the object is
        // enabled; the null check skips this if no pegs were built.
        if (buttons[0] != null)
            ChangeHand(TunerGUI.rightHand);
    }

    public void ReciveNewMidi(int midi) {
        // Example: with peg 2 active, choosing note 50 sets midi[2] = 50 and relabels peg 2.
        this.midi[buttonActive] = midi;
        buttons[buttonActive].Set(midi);
    }

    public void ReciveNewPeg(int peg) {
        buttons[buttonActive].Disable();
        // The old peg is drawn empty before the index moves, and the new one is filled only after
        // the list has been reset for it.
        buttonActive = peg;
        ResetScroll(peg);
        buttons[buttonActive].Activate();
    }

    private void LoadData() {
        string curName = PlayerPrefs.GetString("CurrentTuningSet", string.Empty);
        // Saved notes are read only when the custom guitar tuning is the current set; each missing
        // key falls back to the same value as the default array.
        if (curName == TuningsAndInstruments.CUSTOM_GUITAR_TUNING) {
            midi = new int[6];
            midi[0] = PlayerPrefs.GetInt("Midi0", 40);
            midi[1] = PlayerPrefs.GetInt("Midi1", 45);
            midi[2] = PlayerPrefs.GetInt("Midi2", 50);
            midi[3] = PlayerPrefs.GetInt("Midi3", 55);
            midi[4] = PlayerPrefs.GetInt("Midi4", 59);
            midi[5] = PlayerPrefs.GetInt("Midi5", 64);
        } else
            midi = new int[] {
                40,
                45,
                50,
                55,
                59,
                64
            };
    }

    private void SetInstrument() {
        GameObject go = null;
        if (tunerMain.tuningsAndInstruments.acousticGuitar)
            go = Instantiate(Resources.Load("Prefabs/InstrumentPart/Guitar")) as GameObject;
        else
            go = Instantiate(Resources.Load("Prefabs/InstrumentPart/GuitarElectric")) as GameObject;

        go.transform.parent = instrumentRoot;
        go.transform.localPosition = Vector3.zero;

        if (iPhone.generation == iPhoneGeneration.iPhone ||
                iPhone.generation == iPhoneGeneration.iPhone3G ||
                iPhone.generation == iPhoneGeneration.iPhone3GS ||
                iPhone.generation == iPhoneGeneration.iPhone4 ||
                iPhone.generation == iPhoneGeneration.iPhone4S ||
                iPhone.generation == iPhoneGeneration.iPodTouch1Gen ||
                iPhone.generation == iPhoneGeneration.iPodTouch2Gen ||
                iPhone.generation == iPhoneGeneration.iPodTouch3Gen ||
                iPhone.generation == iPhoneGeneration.iPodTouch4Gen ||
                iPhone.generation == iPhoneGeneration.iPad1Gen ||
                iPhone.generation == iPhoneGeneration.iPad2Gen ||
                iPhone.generation == iPhoneGeneration.iPad3Gen ||
                iPhone.generation == iPhoneGeneration.iPad4Gen ||
                iPhone.generation == iPhoneGeneration.iPad5Gen ||
                iPhone.generation == iPhoneGeneration.iPadMini1Gen ||
                iPhone.generation == iPhoneGeneration.iPadMini2Gen) {
            // older devices
            go.transform.localScale = new Vector3(1.15f, 1.15f, 1.15f);
        } else
            go.transform.localScale = Vector3.one;

        Transform buttonsRoot = go.transform.Find("Buttons");
        Transform t = null;
        // Each peg child named "0" to "5" loses its StringButton and gets a CustomTuningButton.
        // Its Awake looks up the label, background and arrow, so id, custom and the label text are
        // set after adding it.
        for (int i = 5; i >= 0; i--) {
            t = buttonsRoot.Find(i.ToString());
            t.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            Destroy(t.gameObject.GetComponent<StringButton>());
            buttons[i] = t.gameObject.AddComponent<CustomTuningButton>();
            buttons[i].id = i;
            buttons[i].custom = this;
            buttons[i].Set(midi[i]);
        }

        // Peg 0 starts active, which matches the list state SetScroll builds for string 0.
        buttonActive = 0;
        buttons[buttonActive].Activate();

        ChangeHand(TunerGUI.rightHand);
    }

    private void ChangeHand(bool right) {
        Transform t;
        if (tunerMain.tuningsAndInstruments.acousticGuitar)
            t = instrumentRoot.Find("Guitar(Clone)");
        else
            t = instrumentRoot.Find("GuitarElectric(Clone)");

        // update guitar if it's not up to date
        if (t == null) {
            // If the clone for the current type is missing, the other type's clone is destroyed
            // and SetInstrument builds the right one; SetInstrument calls ChangeHand itself.
            if (!tunerMain.tuningsAndInstruments.acousticGuitar)
                t = instrumentRoot.Find("Guitar(Clone)");
            else
                t = instrumentRoot.Find("GuitarElectric(Clone)");
            Destroy(t.gameObject);
            SetInstrument();
        }

        Transform t1 = null;
        // For the left hand, each arrow and peg button turns 180° about Y. Their Arrows and
        // Buttons parents also turn 180° below, so each child's own facing returns to normal while
        // its position is mirrored.
        for (int i = 0; i < 6; i++) {
            if (!right) {
                t1 = t.Find("Arrows/" + i);
                t1.localEulerAngles = new Vector3(0, 180f, 0);
                t1 = t.Find("Buttons/" + i);
                t1.localEulerAngles = new Vector3(0, 180f, 0);
            } else {
                t1 = t.Find("Arrows/" + i);
                t1.localEulerAngles = Vector3.zero;
                t1 = t.Find("Buttons/" + i);
                t1.localEulerAngles = Vector3.zero;
            }
        }

        // Only the electric model shifts Pegs and Head sideways, to x = -30 for left and +30 for
        // right.
        if (!tunerMain.tuningsAndInstruments.acousticGuitar) {
            if (!right) {
                t1 = t.Find("Pegs");
                t1.localPosition = new Vector3(-30f, 0, 0);
                t1 = t.Find("Head");
                t1.localPosition = new Vector3(-30f, 60f, 0);
            } else {
                t1 = t.Find("Pegs");
                t1.localPosition = new Vector3(30f, 0, 0);
                t1 = t.Find("Head");
                t1.localPosition = new Vector3(30f, 60f, 0);
            }
        }

        if (!right) {
            t1 = t.Find("Pegs");
            t1.localEulerAngles = new Vector3(0, 180f, 0);
            t1 = t.Find("Arrows");
            t1.localEulerAngles = new Vector3(0, 180f, 0);
            t1 = t.Find("Buttons");
            t1.localEulerAngles = new Vector3(0, 180f, 0);
        } else {
            t1 = t.Find("Pegs");
            t1.localEulerAngles = Vector3.zero;
            t1 = t.Find("Arrows");
            t1.localEulerAngles = Vector3.zero;
            t1 = t.Find("Buttons");
            t1.localEulerAngles = Vector3.zero;

        }

        // The head texture is mirrored by flipping the sprite, not by rotation.
        if (!right) {
            t.Find("Head").GetComponent<UITexture>().flip = UIBasicSprite.Flip.Horizontally;
        } else {
            t.Find("Head").GetComponent<UITexture>().flip = UIBasicSprite.Flip.Nothing;
        }
    }

    // create listfor the scrollview, which will show the notes of the currently selected string.
    private void SetScroll() {
        GameObject obj = null;
        CustomTuningListItem item = null;
        // Item i stands for note 33 + i, up to 76.
        for (int i = 0; i <= midiMax[5] - midiMin[0]; i++) {
            obj = NGUITools.AddChild(grid, prefab);
            list.Add(obj);
            item = obj.GetComponent<CustomTuningListItem>();
            // The name prefix changes from a to b to c as i passes the alphabet's length; the
            // alphabet entry is chosen by the remaining offset.
            if (i < TuningWindowScript.alphabet.Length)
                obj.name = "a" + TuningWindowScript.alphabet[i];
            else if (i < TuningWindowScript.alphabet.Length * 2 - 2)
                obj.name = "b" + TuningWindowScript.alphabet[i - TuningWindowScript.alphabet.Length];
            else
                obj.name = "c" + TuningWindowScript.alphabet[i - TuningWindowScript.alphabet.Length * 2];

            if (item != null) {
                item.custom = this;
                item.Generate(midiMin[0] + i);
            }

            // Note 40 starts highlighted and centred. Notes above string 0's maximum, 52, start
            // hidden, so the opening list fits peg 0.
            if (midiMin[0] + i == 40) {
                centerOnTrans = obj.transform;
                item.HighLightButton();
            }

            if (midiMin[0] + i > midiMax[0])
                obj.SetActive(false);
        }

        // The grid is repositioned first, so the delayed centring runs on the new layout.
        grid.GetComponent<UIGrid>().Reposition();
        StartCoroutine(CenterOnChild());
    }

    public void CenterOnChildTrans(Transform trans) {
        centerOnTrans = trans;
        StartCoroutine(CenterOnChild());
    }

    private IEnumerator CenterOnChild() {
        // Centring waits 0.1 s after the call and is repeated another 0.1 s later.
        yield return new WaitForSeconds(.1f);
        centerOnChild.CenterOn(centerOnTrans);
        yield return new WaitForSeconds(.1f);
        centerOnChild.CenterOn(centerOnTrans);
    }

    private void ResetScroll(int peg) {
        for (int i = 0; i <= midiMax[5] - midiMin[0]; i++) {
            // Example: for peg 2 only notes 38 to 62 stay shown, list[5] to list[29]. The item
            // equal to midi[2] is highlighted and becomes the centring target.
            if (midiMin[0] + i > midiMax[peg]) {
                if (list[i].activeSelf)
                    list[i].SetActive(false);
            } else if (midiMin[0] + i < midiMin[peg]) {
                if (list[i].activeSelf)
                    list[i].SetActive(false);
            } else
                if (!list[i].activeSelf)
                list[i].SetActive(true);

            if (midiMin[0] + i == midi[peg]) {
                centerOnTrans = list[i].transform;
                list[i].GetComponent<CustomTuningListItem>().HighLightButton();
            }
        }

        grid.GetComponent<UIGrid>().Reposition();
        StartCoroutine(CenterOnChild());
    }

    public void Back() {
        savePopUp.SetActive(true);
    }

    public void Cancel() {
        savePopUp.SetActive(false);
        // Closing through Cancel leaves midi unsaved.
        tunerMain.ButtonClicked(ButtonScript.Button.CustomCloseButton);
    }

    public void Save() {
        int freeIndex = -1;
        string cur = "empty";
        // Slots 0 to 2 are checked in order; a missing name key reads as "empty". If all three are
        // taken, freeIndex stays -1, so alphabet[0] is used and -1 is passed on.
        for (int i = 0; i < 3; i++) {
            cur = PlayerPrefs.GetString("CustomT_" + i + "_Name", "empty");
            if (cur.Equals("empty")) {
                freeIndex = i;
                break;
            }
        }

        // The stored name is "d0", the alphabet entry after the slot index, an underscore, then
        // the typed name.
        tunerMain.tuningsAndInstruments.ApplyCustomTuning("d0" + TuningWindowScript.alphabet[freeIndex + 1] + '_' + nameInput.text, freeIndex, midi);
        savePopUp.SetActive(false);
    }

    /// <summary>
    /// Shows the same popup as Back.
    /// </summary>
    public void SavePressed() {
        savePopUp.SetActive(true);
    }
}
