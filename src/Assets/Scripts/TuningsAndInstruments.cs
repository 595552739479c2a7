/*
 * Keeps the current tuning, a tuning name plus up to twelve per-string MIDI note numbers, in step
 * between PlayerPrefs, the tuner object and the on-screen instrument model. Awake restores or
 * seeds the saved tuning and Start passes it to ApplyTuning. ApplyTuning takes the instrument from
 * substrings of the tuning name, swaps in the matching prefab, groups strings that share a note,
 * sends per-string frequencies and a note range to the tuner, and saves the result. Most loops are
 * bounded by HowManyStrings, which reads instrument, so instrument must be set before any string
 * count is used.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TuningsAndInstruments : MonoBehaviour
{
    #region variables
    /// <summary>
    /// Holds the tuner object that receives frequencies and the active string, plus per-string
    /// tuned flags and the active note index.
    /// </summary>
    public TunerHistory tunerHistory;
    public TunerGUI tunerGUI;
    /// <summary>
    /// Parent under which instrument prefabs are instantiated; each new instance is placed at its
    /// local origin.
    /// </summary>
    public Transform instrumentRoot;
    /// <summary>
    /// These per-instrument transforms act as a cache: null means the prefab has not been
    /// instantiated yet, and ChangeInstrument fills them on demand.
    /// </summary>
    public Transform guitarTransform;
    public Transform guitarElectricTransform;
    public Transform guitar7Transform;
    public Transform guitar12Transform;
    public Transform ukuleleTransform;
    public Transform cavaquinhoTransform;
    public Transform bass4Transform;
    public Transform bass5Transform;
    public Transform banjo4Transform;
    public Transform banjo5Transform;
    public Transform balalaikaTransform;
    public Transform mandolinTransform;
    public Transform pipaTransform;
    public Transform violinTransform;
    public Transform violaTransform;
    public Transform celloTransform;
    
    /// <summary>
    /// Values are not contiguous (GuitarElectric is 22 and 12, 14, 19 and 20 are unused), so code
    /// should compare by name rather than by range; the names also form part of the prefab resource
    /// path.
    /// </summary>
    public enum Instrument
    {
        None = 0,
        Guitar = 1,
        GuitarElectric = 22,
        Ukulele = 2,
        Bass4 = 3,
        Bass5 = 4,
        Bass6 = 5,
        Guitar7 = 6,
        Guitar8 = 7,
        Guitar9 = 8,
        Guitar10 = 9,
        Guitar12 = 10,
        Balalaika = 11,
        Violin = 13,
        Mandolin = 15,
        Mandola = 16,
        Banjo4 = 17,
        Banjo5 = 18,
        Cavaquinho = 21
    };
    /// <summary>
    /// Instrument derived from choosedTuning by CheckWhatInstrument; instrument below is the one
    /// currently set up on screen, and ApplyTuning compares the two to decide whether to swap
    /// models.
    /// </summary>
    private Instrument instrum = Instrument.Guitar;
    /// <summary>
    /// Selects Guitar over GuitarElectric for standard-family tunings; left unset it is false, so
    /// those tunings map to GuitarElectric.
    /// </summary>
    public bool acousticGuitar { get; set; }
    public bool prevAcousticGuitar { get; set; }
    /// <summary>
    /// Tuning key such as "a0__stan0"; its substrings choose the instrument, and everything from
    /// the fifth character on is used as the localization key for the title.
    /// </summary>
    public string choosedTuning = TuningsAndInstruments.DEFAULT_GUITAR_TUNING;
    public static string DEFAULT_GUITAR_TUNING = "a0__stan0";
    public static string CUSTOM_GUITAR_TUNING = "d0__CustomGuitar";
    public Instrument instrument { get; set; }
    /// <summary>
    /// One MIDI note per string, sized 12 to fit the widest instrument (Guitar12); slots beyond the
    /// string count are 0 and are ignored by the same-note grouping.
    /// </summary>
    public  int[] midi { get; set; }
    /// <summary>
    /// Maps string index to MIDI note, only for strings whose note also occurs on another string;
    /// rebuilt on every ApplyTuning.
    /// </summary>
    private Dictionary<int, int> dictOfSameNotes = null;
    /// <summary>
    /// Note of the group whose first string was last added to dictOfSameNotes, used so the lower
    /// string of a group is added only once.
    /// </summary>
    private int prevSameNote;
    #endregion
    private void Awake()
    {
        // Must be allocated before any session method writes into it.
        midi = new int[12];
        // A missing "NV30" flag takes the first-run path, which clears older keys and seeds
        // standard guitar notes; otherwise the saved tuning is read back.
        if(PlayerPrefs.GetInt("NV30", 0) == 0)
        {
            FirstTimeCheckSession();
        }
        else
        {
            // Runs first because it sets instrument, which HowManyStrings needs in
            // NotDefaultTuningCheckSession.
            ReadTuningCheckSession();
            if(!choosedTuning.Equals(DEFAULT_GUITAR_TUNING))
            {
                NotDefaultTuningCheckSession();
            }
            else
            {                
                DefaultTuningCheckSession();
            }
        }
        PlayerPrefs.Save();
    }

    private void Start()
    {
        // ApplyTuning needs both the tuner object and its evaluator; without them a warning window
        // is shown and no tuning is applied.
        if(tunerHistory.tunerObject != null && tunerHistory.tunerObject.welEvaluator != null)
        {
            ApplyTuning();
        }
        else
        {
            Debug.LogWarning("Microphone can not start recording");
            WarningPopUp.ShowWarningWindow(true, "Microphone Error - 0", "Microphone can not start recording");
        }

        // The GUI is only rebuilt for the hand setting when left-handed; right-handed is treated
        // as the layout the scene starts with.
        if(!TunerGUI.rightHand)
        {
            tunerGUI.ChangeHand(TunerGUI.rightHand);
        }
    }
    /// <summary>
    /// Wipes tutorial and animation flags, stores the "NV30" marker and seeds six standard guitar
    /// notes (40, 45, 50, 55, 59, 64), deleting slots 6 to 11 so no stale notes from a wider
    /// instrument survive.
    /// </summary>
    private void FirstTimeCheckSession()
    {
        PlayerPrefs.DeleteKey("firstTimeNew235");
        PlayerPrefs.DeleteKey("firstTimeNew234");
        PlayerPrefs.DeleteKey("storeAnimation");
        PlayerPrefs.DeleteKey("firstTimeHand");
        PlayerPrefs.DeleteKey("firstTutorial");
        // Setting this flag makes later launches take the read-back path in Awake.
        PlayerPrefs.SetInt("NV30", 1);
        PlayerPrefs.SetString("CurrentTuningSet", TuningsAndInstruments.DEFAULT_GUITAR_TUNING);
        PlayerPrefs.SetInt("Midi0", 40);
        PlayerPrefs.SetInt("Midi1", 45);
        PlayerPrefs.SetInt("Midi2", 50);
        PlayerPrefs.SetInt("Midi3", 55);
        PlayerPrefs.SetInt("Midi4", 59);
        PlayerPrefs.SetInt("Midi5", 64);
        PlayerPrefs.DeleteKey("Midi6");
        PlayerPrefs.DeleteKey("Midi7");
        PlayerPrefs.DeleteKey("Midi8");
        PlayerPrefs.DeleteKey("Midi9");
        PlayerPrefs.DeleteKey("Midi10");
        PlayerPrefs.DeleteKey("Midi11");
        choosedTuning = TuningsAndInstruments.DEFAULT_GUITAR_TUNING;
        instrum = CheckWhatInstrument();
        midi[0] = 40;
        midi[1] = 45;
        midi[2] = 50;
        midi[3] = 55;
        midi[4] = 59;
        midi[5] = 64;
        midi[6] = 0;
        midi[7] = 0;
        midi[8] = 0;
        midi[9] = 0;
        midi[10] = 0;
        midi[11] = 0;
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Fallback used when a saved note is missing: resets the tuning name and the first six notes
    /// to the standard guitar values in both PlayerPrefs and midi.
    /// </summary>
    private void MidiIsZeroCheckSession()
    {
        PlayerPrefs.SetString("CurrentTuningSet", TuningsAndInstruments.DEFAULT_GUITAR_TUNING);
        choosedTuning = TuningsAndInstruments.DEFAULT_GUITAR_TUNING;
        instrum = CheckWhatInstrument();
        PlayerPrefs.SetInt("Midi0", 40);
        PlayerPrefs.SetInt("Midi1", 45);
        PlayerPrefs.SetInt("Midi2", 50);
        PlayerPrefs.SetInt("Midi3", 55);
        PlayerPrefs.SetInt("Midi4", 59);
        PlayerPrefs.SetInt("Midi5", 64);
        midi[0] = 40;
        midi[1] = 45;
        midi[2] = 50;
        midi[3] = 55;
        midi[4] = 59;
        midi[5] = 64;
    }
    private void ReadTuningCheckSession()
    {
        // A stored name of one character or less is treated as corrupt and replaced by the
        // default, both in memory and in PlayerPrefs.
        choosedTuning = PlayerPrefs.GetString("CurrentTuningSet", TuningsAndInstruments.DEFAULT_GUITAR_TUNING);
        if (choosedTuning.Length <= 1)
        { 
            choosedTuning = TuningsAndInstruments.DEFAULT_GUITAR_TUNING; 
            PlayerPrefs.SetString("CurrentTuningSet", TuningsAndInstruments.DEFAULT_GUITAR_TUNING); 
        }
        instrum = CheckWhatInstrument();
        instrument = instrum;
    }
    /// <summary>
    /// Loads one saved note per string; a 0 (the GetInt default for a missing key) aborts the load
    /// and falls back to the default guitar tuning, and notes already copied past slot 5 stay in
    /// midi.
    /// </summary>
    private void NotDefaultTuningCheckSession()
    {
        int strings = HowManyStrings();
        for(int i = 0; i < strings; i++)
        {
            midi[i] = PlayerPrefs.GetInt("Midi" + i, 0);
            if (midi[i] == 0)
            {
                MidiIsZeroCheckSession();
                break;
            }
        }
    }
    /// <summary>
    /// Rewrites the stored six notes even when they are already saved, so the default tuning always
    /// starts from the standard values.
    /// </summary>
    private void DefaultTuningCheckSession()
    {
        choosedTuning = TuningsAndInstruments.DEFAULT_GUITAR_TUNING;
        instrum = CheckWhatInstrument();
        PlayerPrefs.SetInt("Midi0", 40);
        PlayerPrefs.SetInt("Midi1", 45);
        PlayerPrefs.SetInt("Midi2", 50);
        PlayerPrefs.SetInt("Midi3", 55);
        PlayerPrefs.SetInt("Midi4", 59);
        PlayerPrefs.SetInt("Midi5", 64);
        midi[0] = 40;
        midi[1] = 45;
        midi[2] = 50;
        midi[3] = 55;
        midi[4] = 59;
        midi[5] = 64;
    }
    /// <summary>
    /// Loads the prefab named after instrum, e.g. "Prefabs/InstrumentPart/Violin", parents it under
    /// instrumentRoot and scales it per device and instrument before caching its transform.
    /// </summary>
    private void InstantiateInstrument()
    {
        GameObject go;
        Transform trans = null;

        go = Instantiate( Resources.Load( "Prefabs/InstrumentPart/" + (instrum) ) ) as GameObject;
        trans = go.transform;
        trans.parent = instrumentRoot;
        trans.localPosition = Vector3.zero;
        // Listed device generations get enlarged models: Violin 1.2, Banjo5 and GuitarElectric
        // 1.1, Bass4, Banjo4 and Mandolin 1.1 with unchanged height, everything else 1.15; on
        // other devices only Violin is enlarged.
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
                    iPhone.generation == iPhoneGeneration.iPadAir1 ||
                    iPhone.generation == iPhoneGeneration.iPadMini1Gen ||
                    iPhone.generation == iPhoneGeneration.iPadMini2Gen)
        {
            if(instrum == Instrument.Violin)
            {
                trans.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            }
            else if(instrum == Instrument.Banjo5 || instrum == Instrument.GuitarElectric)
            {
                trans.localScale = new Vector3(1.1f, 1.1f, 1.1f);
            }
            else if(instrum == Instrument.Bass4 || instrum == Instrument.Banjo4 || instrum == Instrument.Mandolin)
            {
                trans.localScale = new Vector3(1.1f, 1.0f, 1.1f);
            }
            else
            {
                trans.localScale = new Vector3(1.15f, 1.15f, 1.15f);
            }
        }
        else if(instrum == Instrument.Violin)
        {
            trans.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        }
        else
        {
            trans.localScale = Vector3.one;
        }

        // Caches the new transform under the current instrument field, so callers must set
        // instrument to the same value as instrum first, as ChangeInstrument does.
        InstrumentTrans(trans);
    }

    /// <summary>
    /// Matches substrings in order and the first hit wins, so the standard-family tags, including
    /// the custom slot tags "d0b_", "d0c_" and "d0d_", are checked before any other instrument tag.
    /// </summary>
    private Instrument CheckWhatInstrument()
    {
        Instrument inst = Instrument.None;
        if(choosedTuning.Contains("stan") || choosedTuning.Contains("powe") || choosedTuning.Contains("open") || choosedTuning.Contains("d0b_") || choosedTuning.Contains("d0c_") || choosedTuning.Contains("d0d_") || choosedTuning.Contains("extr"))
        {
            if(acousticGuitar)
            {
                inst = Instrument.Guitar;
            }
            else
            {
                inst = Instrument.GuitarElectric;
            }
        }
        else if(choosedTuning.Contains("guit7"))
        {
            inst = Instrument.Guitar7;
        }
        else if(choosedTuning.Contains("guit12"))
        {
            inst = Instrument.Guitar12;
        }
        else if(choosedTuning.Contains("bass4"))
        {
            inst = Instrument.Bass4;
        }
        else if(choosedTuning.Contains("bass5"))
        {
            inst = Instrument.Bass5;
        }
        else if(choosedTuning.Contains("banj4"))
        {
            inst = Instrument.Banjo4;
        }
        else if (choosedTuning.Contains("banj5"))
        {
            inst = Instrument.Banjo5;
        }
        else if(choosedTuning.Contains("ukul"))
        {
            inst = Instrument.Ukulele;
        }
        else if (choosedTuning.Contains("cava"))
        {
            inst = Instrument.Cavaquinho;
        }
        else if(choosedTuning.Contains("mand"))
        {
            inst = Instrument.Mandolin;
        }
        else if(choosedTuning.Contains("bala"))
        {
            inst = Instrument.Balalaika;
        }
        else if(choosedTuning.Contains("vili"))
        {
            inst = Instrument.Violin;
        }
        else
        {
            inst = Instrument.Guitar;
            choosedTuning = DEFAULT_GUITAR_TUNING;
        }

        return inst;
    }

    /// <summary>
    /// Stores the transform in the cache slot of the current instrument; instruments without a slot
    /// are not cached, so ChangeInstrument will find nothing for them.
    /// </summary>
    private void InstrumentTrans(Transform trans)
    {
        if(trans != null)
        {
            switch(instrument)
            {
                case Instrument.Guitar:
                    guitarTransform = trans;
                    break;
                case Instrument.GuitarElectric:
                    guitarElectricTransform = trans;
                    break;
                case Instrument.Guitar7:
                    guitar7Transform = trans;
                    break;
                case Instrument.Guitar12:
                    guitar12Transform = trans;
                    break;
                case Instrument.Ukulele:
                    ukuleleTransform = trans;
                    break;
                case Instrument.Cavaquinho:
                    cavaquinhoTransform = trans;
                    break;
                case Instrument.Bass4:
                    bass4Transform = trans;
                    break;
                case Instrument.Bass5:
                    bass5Transform = trans;
                    break;
                case Instrument.Violin:
                    violinTransform = trans;
                    break;
                case Instrument.Banjo4:
                    banjo4Transform = trans;
                    break;
                case Instrument.Banjo5:
                    banjo5Transform = trans;
                    break;
                case Instrument.Balalaika:
                    balalaikaTransform = trans;
                    break;
                case Instrument.Mandolin:
                    mandolinTransform = trans;
                    break;
                default:
                    trans = null;
                    break;
            }
        }
    }
    /// <summary>
    /// Returns the cached transform for instr, or null when it has no slot or has not been
    /// instantiated yet.
    /// </summary>
    private Transform InstrumentTrans(Instrument instr) 
    {
        Transform trans = null;
        switch(instr)
        {
            case Instrument.Guitar:
                trans = guitarTransform;
                break;
            case Instrument.GuitarElectric:
                trans = guitarElectricTransform;
                break;
            case Instrument.Guitar7:
                trans = guitar7Transform;
                break;
            case Instrument.Guitar12:
                trans = guitar12Transform;
                break;
            case Instrument.Ukulele:
                trans = ukuleleTransform;
                break;
            case Instrument.Cavaquinho:
                trans = cavaquinhoTransform;
                break;
            case Instrument.Bass4:
                trans = bass4Transform;
                break;
            case Instrument.Bass5:
                trans = bass5Transform;
                break;
            case Instrument.Violin:
                trans = violinTransform;
                break;
            case Instrument.Banjo4:
                trans = banjo4Transform;
                break;
            case Instrument.Banjo5:
                trans = banjo5Transform;
                break;
            case Instrument.Balalaika:
                trans = balalaikaTransform;
                break;
            case Instrument.Mandolin:
                trans = mandolinTransform;
                break;
            default:
                trans = null;
                break;
        }

        return trans;
    }
    /// <summary>
    /// Looks up the new and old models before instrument is overwritten, reuses or instantiates the
    /// new one, rebinds the string buttons to its children, and hides the old model only when it is
    /// a different object.
    /// </summary>
    private void ChangeInstrument(Instrument instr)
    {
        Transform instTrans = InstrumentTrans(instr);
        Transform prevInstTrans = InstrumentTrans(instrument);
        // Assigned before InstantiateInstrument because the cache write and the HowManyStrings
        // loop below both read instrument.
        instrument = instr;
        if(instTrans != null)
        {
            // Instrument Exist before
            instTrans.gameObject.SetActive(true);
        }
        else
        {
            InstantiateInstrument();

            instTrans = InstrumentTrans(instrument);
        }

        if(instTrans != null)
        {
            // Expects a "Buttons" child whose children are named "0", "1" and so on, one per
            // string, each carrying a StringButton.
            Transform buttons = instTrans.Find("Buttons").transform;
            if(buttons != null)
            {
                for(int i = 0; i < HowManyStrings(); i++)
                {
                    tunerGUI.stringButtons[i] = buttons.Find("" + i).GetComponent<StringButton>();
                }
            }
        }

        if(prevInstTrans != null && instTrans != prevInstTrans)
        {
            prevInstTrans.gameObject.SetActive(false);
        }

        // Reapplies the hand layout so the newly shown model matches the current setting.
        tunerGUI.ChangeHand(TunerGUI.rightHand);
    }
    /// <summary>
    /// Instruments with no case, including None, give 0, which turns every string loop into a
    /// no-op; Guitar12 gives 12, the full size of midi.
    /// </summary>
    public int HowManyStrings()
    {
        int stringCount = 0;
        switch (instrument)
        {
            case Instrument.Balalaika:
                stringCount = 3;
                break;
            case Instrument.Ukulele:
            case Instrument.Bass4:
            case Instrument.Violin:
            case Instrument.Banjo4:
            case Instrument.Cavaquinho:
                stringCount = 4;
                break;
            case Instrument.Bass5:
            case Instrument.Banjo5:
                stringCount = 5;
                break;
            case Instrument.Guitar:
            case Instrument.Bass6:
            case Instrument.GuitarElectric:
                stringCount = 6;
                break;
            case Instrument.Guitar7:
                stringCount = 7;
                break;
            case Instrument.Guitar8:
            case Instrument.Mandolin:
            case Instrument.Mandola:
                stringCount = 8;
                break;
            case Instrument.Guitar9:
                stringCount = 9;
                break;
            case Instrument.Guitar10:
                stringCount = 10;
                break;
            case Instrument.Guitar12:
                stringCount = 12;
                break;
        }
        return stringCount;
    }
    #region Apply Tunings
    /// <summary>
    /// Saves a six-string custom tuning both as the current tuning and into slot index, which
    /// TuningWindowApplyTuning reads back for "d0b_", "d0c_" and "d0d_" as slots 0, 1 and 2; midis
    /// needs at least six entries and at most twelve to fit the copy.
    /// </summary>
    public void ApplyCustomTuning(string tuningName, int index, int[] midis)
    {
        PlayerPrefs.SetString("CurrentTuningSet", tuningName);
        PlayerPrefs.SetInt("Midi0", midis[0]);
        PlayerPrefs.SetInt("Midi1", midis[1]);
        PlayerPrefs.SetInt("Midi2", midis[2]);
        PlayerPrefs.SetInt("Midi3", midis[3]);
        PlayerPrefs.SetInt("Midi4", midis[4]);
        PlayerPrefs.SetInt("Midi5", midis[5]);
        PlayerPrefs.SetString("CustomT_" + index + "_Name", tuningName);
        PlayerPrefs.SetInt("CustomT_" + index + "_Midi0", midis[0]);
        PlayerPrefs.SetInt("CustomT_" + index + "_Midi1", midis[1]);
        PlayerPrefs.SetInt("CustomT_" + index + "_Midi2", midis[2]);
        PlayerPrefs.SetInt("CustomT_" + index + "_Midi3", midis[3]);
        PlayerPrefs.SetInt("CustomT_" + index + "_Midi4", midis[4]);
        PlayerPrefs.SetInt("CustomT_" + index + "_Midi5", midis[5]);
        PlayerPrefs.Save();
        System.Array.Copy(midis, midi, midis.Length);
        choosedTuning = tuningName;
        // Destroys the open tuning window and clears both references before the apply-button event
        // fires.
        GameObject.Destroy(tunerGUI.tuningWindow.gameObject);
        tunerGUI.tuningWindow = null;
        tunerGUI.tuningWindowScript = null;
        tunerGUI.ButtonClicked(ButtonScript.Button.TuningApplyButton);
        // Only if handling the apply-button event has created a new tuning window script are its
        // items disabled before custom window 0 is shown.
        if(tunerGUI.tuningWindowScript != null)
        {
            tunerGUI.tuningWindowScript.DisableItemsBeforeGoingToCustomWindow();
        }
        tunerGUI.ShowCustomWindow(0);
    }
    private void CheckWindowApplyTuning()
    {
        if (tunerGUI.tuningWindowScript != null)
        {
            TuningWindowApplyTuning();
        }
    }
    /// <summary>
    /// Takes the name picked in the tuning window; custom slot names reload their six notes from
    /// PlayerPrefs, defaulting each to the standard guitar note, while other names leave midi
    /// unchanged.
    /// </summary>
    private void TuningWindowApplyTuning()
    {
        choosedTuning = tunerGUI.tuningWindowScript.GetChoosedTuningTemp();

        #region Custom Tunings
        if (choosedTuning.Contains("d0b_"))
        {
            midi[0] = PlayerPrefs.GetInt("CustomT_0_Midi0", 40);
            midi[1] = PlayerPrefs.GetInt("CustomT_0_Midi1", 45);
            midi[2] = PlayerPrefs.GetInt("CustomT_0_Midi2", 50);
            midi[3] = PlayerPrefs.GetInt("CustomT_0_Midi3", 55);
            midi[4] = PlayerPrefs.GetInt("CustomT_0_Midi4", 59);
            midi[5] = PlayerPrefs.GetInt("CustomT_0_Midi5", 64);
        }
        else if (choosedTuning.Contains("d0c_"))
        {
            midi[0] = PlayerPrefs.GetInt("CustomT_1_Midi0", 40);
            midi[1] = PlayerPrefs.GetInt("CustomT_1_Midi1", 45);
            midi[2] = PlayerPrefs.GetInt("CustomT_1_Midi2", 50);
            midi[3] = PlayerPrefs.GetInt("CustomT_1_Midi3", 55);
            midi[4] = PlayerPrefs.GetInt("CustomT_1_Midi4", 59);
            midi[5] = PlayerPrefs.GetInt("CustomT_1_Midi5", 64);
        }
        else if (choosedTuning.Contains("d0d_"))
        {
            midi[0] = PlayerPrefs.GetInt("CustomT_2_Midi0", 40);
            midi[1] = PlayerPrefs.GetInt("CustomT_2_Midi1", 45);
            midi[2] = PlayerPrefs.GetInt("CustomT_2_Midi2", 50);
            midi[3] = PlayerPrefs.GetInt("CustomT_2_Midi3", 55);
            midi[4] = PlayerPrefs.GetInt("CustomT_2_Midi4", 59);
            midi[5] = PlayerPrefs.GetInt("CustomT_2_Midi5", 64);
        }
        #endregion
    }
    /// <summary>
    /// Swaps models when the derived instrument differs from the shown one or has no cached model,
    /// or when a Guitar tuning stays on Guitar but the acoustic setting has changed.
    /// </summary>
    private void InstrumentCheckerApplyTuning()
    {
        instrum = CheckWhatInstrument();
        if (instrument != instrum || InstrumentTrans(instrum) == null)
        {
            ChangeInstrument(instrum);
        }
        else if (instrum == Instrument.Guitar && prevAcousticGuitar != acousticGuitar)
        {
            ChangeInstrument(instrum);
        }
    }
    /// <summary>
    /// When the active string belongs to a same-note group, every other string in that group is
    /// marked tuned, enabled and has its peg animated, so one tuning pass completes all of them.
    /// </summary>
    public void SameStringCompletedAndAnimate()
    {
        if (dictOfSameNotes != null && dictOfSameNotes.Count != 0 && dictOfSameNotes.ContainsKey(tunerHistory.activeNote))
        {
            foreach (KeyValuePair<int, int> kvp in dictOfSameNotes)
            {
                if (kvp.Key < HowManyStrings() && kvp.Key != tunerHistory.activeNote && kvp.Value == dictOfSameNotes[tunerHistory.activeNote])
                {
                    tunerHistory.stringsTuned[kvp.Key] = true;
                    tunerGUI.stringButtons[kvp.Key].Enable();
                    tunerGUI.pegResizer[kvp.Key].Animate();
                }
            }
        }
    }
    /// <summary>
    /// Builds dictOfSameNotes by comparing each string with every later one. Example: midi {50, 50,
    /// 50}: i=0, j=2 adds 0 and 2 with prevSameNote=50; j=1 then adds only 1 because the group is
    /// already open; at i=1, j=2 is skipped as key 2 exists, giving {0, 2, 1}.
    /// </summary>
    private void SameNoteCheckerApplyTuning()
    {
        if (dictOfSameNotes == null)
        {
            dictOfSameNotes = new Dictionary<int, int>();
        }
        else
        {
            dictOfSameNotes.Clear();
        }

        for (int i = 0; i < midi.Length; i++)
        {
            for (int j = midi.Length - 1; j > i; j--)
            {
                // Zero notes are unused slots and never form a group; the ContainsKey check on j
                // keeps Add from throwing on a string already grouped.
                if (midi[i] == midi[j] && midi[i] != 0 && !dictOfSameNotes.ContainsKey(j))
                {
                    if (dictOfSameNotes.Count == 0 || prevSameNote != midi[i])
                    {
                        if (!dictOfSameNotes.ContainsKey(i))
                        {
                            prevSameNote = midi[i];
                            dictOfSameNotes.Add(i, prevSameNote);
                        }
                    }
                    dictOfSameNotes.Add(j, midi[j]);
                }
            }
        }
    }
    /// <summary>
    /// Sets the string the tuner listens to; if stringg shares a note with a lower-numbered string,
    /// a lower string of that group becomes active instead, so a group is always tuned through a
    /// lower index.
    /// </summary>
    public void SameNoteAutoOrManualMode(int stringg)
    {
        if (dictOfSameNotes != null && dictOfSameNotes.Count != 0)
        {
            if (dictOfSameNotes.ContainsKey(stringg))
            {
                int i = 0;
                foreach (KeyValuePair<int, int> kvp in dictOfSameNotes)
                {
                    i++;
                    if (kvp.Key != stringg && kvp.Value == dictOfSameNotes[stringg] && kvp.Key < stringg)
                    {
                        tunerHistory.tunerObject.setActiveString(kvp.Key);
                        tunerHistory.notePressed = kvp.Key;
                        tunerHistory.activeNote = kvp.Key;
                        // Drives the counter negative so the fallback branch, which fires only on
                        // the last entry, cannot override a lower string already picked.
                        i = -100;
                    }
                    else if (i >= 0 && i == dictOfSameNotes.Count)
                    {
                        tunerHistory.tunerObject.setActiveString(stringg);
                        tunerHistory.notePressed = stringg;
                        tunerHistory.activeNote = stringg;
                    }
                }
            }
            else
            {
                tunerHistory.tunerObject.setActiveString(stringg);
                tunerHistory.notePressed = stringg;
                tunerHistory.activeNote = stringg;
            }
        }
        else
        {
            tunerHistory.tunerObject.setActiveString(stringg);
            tunerHistory.notePressed = stringg;
            tunerHistory.activeNote = stringg;
        }
    }
    /// <summary>
    /// Disables all buttons, then enables stringg and every other in-range string of its same-note
    /// group so they light up together.
    /// </summary>
    public void ActivateSameStrings(int stringg)
    {
        DisableAllString();
        if (dictOfSameNotes != null && dictOfSameNotes.Count != 0)
        {
            if (dictOfSameNotes.ContainsKey(stringg))
            {
                ActivateString(stringg, false);
                foreach (KeyValuePair<int, int> kvp in dictOfSameNotes)
                {
                    if (kvp.Key < HowManyStrings() && kvp.Key != stringg && kvp.Value == dictOfSameNotes[stringg])
                    {
                        ActivateString(kvp.Key, false);
                    }
                }
            }
            else
            {
                ActivateString(stringg, false);
            }
        }
        else
        {
            ActivateString(stringg, false);
        }
    }
    private void SetInstrumentTuningsApplyTuning()
    {
        InstrumentsApplyTuning();
    }
    /// <summary>
    /// Builds per-string arrays and hands them to the tuner in one call. Each frequency is scaled
    /// by calibrateHz / 440, e.g. a 442 Hz calibration multiplies by about 1.0045; note names and
    /// octaves come from the MIDI number.
    /// </summary>
    private void InstrumentsApplyTuning()
    {
        float[] freq = new float[HowManyStrings()];
        string[] groupName = new string[HowManyStrings()];
        int[] powOf = new int[HowManyStrings()];
        for (int i = 0; i < HowManyStrings(); i++)
        {
            freq[i] = ((float)GUIChooser.calibrateHz / 440.0f) * tunerHistory.tunerObject.calculateGroupFrequency(midi[i]);
            groupName[i] = Drasaren.WelEvaluator.Tuner.getNote(midi[i], GUIChooser.conventionLanguage, GUIChooser.conventionSharp);
            powOf[i] = Drasaren.WelEvaluator.Tuner.getOctave(midi[i]);
        }
        tunerHistory.tunerObject.setMultConditions(freq, groupName, powOf);
    }
    /// <summary>
    /// Starts from 40 to 64, the low and high notes of standard guitar, and widens the range to
    /// cover every string in use. Example: Bass4 notes {28, 33, 38, 43} give min 28 and max 64.
    /// </summary>
    private void SetMinMaxApplyTuning()
    {
        int newMin = 40;
        int newMax = 64;
        foreach (int check in System.Linq.Enumerable.Take(midi, HowManyStrings()))
        {
            if(check < newMin)
            {
                newMin = check;
            }
            else if(check > newMax)
            {
                newMax = check;
            }
        }
        if(tunerHistory.tunerObject != null && tunerHistory.tunerObject.welEvaluator != null)
        {
            tunerHistory.tunerObject.welEvaluator.setMinAndMaxLevels(newMin, newMax);
        }
        else
        {
            WarningPopUp.ShowWarningWindow(true, "Microphone Error - 2", string.Empty);
        }
    }
    public void LanguageApplyTuning()
    {
        // Drops the first four characters to form the localization key, e.g. "a0__stan0" gives
        // "stan0", so the name must be at least four characters long or Substring throws.
        string title = Localization.Get(choosedTuning.Substring(4));
        // Turns the "[b]" marker in translated titles into a plain b before upper-casing.
        title = title.Replace("[b]", "b");
        tunerGUI.displayTitle.text = title.ToUpper();
    }
    private void FlurryStuffApplyTuning()
    {
        tunerGUI.NewTuningFlurry(instrum, midi);
    }
    /// <summary>
    /// Writes only the slots the current instrument uses; higher "MidiN" keys keep whatever was
    /// stored before.
    /// </summary>
    private void SaveNewApplyTuning()
    {
        PlayerPrefs.SetString("CurrentTuningSet", choosedTuning);
        for (int i = 0; i < HowManyStrings(); i++)
        {
            PlayerPrefs.SetInt("Midi" + i, midi[i]);
        }
    }
    /// <summary>
    /// Steps run in dependency order: the window choice sets the name, the instrument swap sets
    /// instrument and rebinds buttons that later steps index, the note groups and tuner conditions
    /// are built from midi, and letters are read back from the tuner object after
    /// setMultConditions.
    /// </summary>
    public void ApplyTuning()
    {
        if (tunerHistory.tunerObject != null)
        {
            CheckWindowApplyTuning();
            InstrumentCheckerApplyTuning();
            SameNoteCheckerApplyTuning();
            SetInstrumentTuningsApplyTuning();
            SetMinMaxApplyTuning();
            LanguageApplyTuning();
            FlurryStuffApplyTuning();
            DisableAllString();
            ChangeStringLetters();
            SaveNewApplyTuning();
            tunerGUI.ChangeTutorial(-1);
        }
    }
    #endregion

    #region StringButon
    /// <summary>
    /// The light flag is not read; the index check against the bound buttons lets callers pass a
    /// string the current model does not have.
    /// </summary>
    public void ActivateString(int stringg, bool light)
    {
        if(tunerGUI.stringButtons != null && tunerGUI.stringButtons.Length > stringg)
        {
            tunerGUI.stringButtons[stringg].Enable();
        }
    }
    private void DisableString(int stringg)
    {
        if (tunerGUI.stringButtons != null && tunerGUI.stringButtons.Length > stringg)
        {
            tunerGUI.stringButtons[stringg].Disable();
        }
    }
    public void DisableAllString()
    {
        for (int i = 0; i < HowManyStrings(); i++)
        {
            DisableString(i);
        }
    }
    /// <summary>
    /// Indexes stringButtons for every string without a bounds check, so buttons must already be
    /// bound by ChangeInstrument.
    /// </summary>
    private void ChangeStringLetters()
    {
        for(int i = 0; i < HowManyStrings(); i++)
        {
            string note = tunerHistory.tunerObject.getStringNote(i);
            tunerGUI.stringButtons[i].ChangeLetter(note, midi[i]);
        }
    }
    #endregion
    /// <summary>
    /// Stores a time one second ahead of now in tunerHistory.soundPlayed.
    /// </summary>
    public void PlaySound()
    {
        tunerHistory.soundPlayed = Time.time + 1f;
    }
}
