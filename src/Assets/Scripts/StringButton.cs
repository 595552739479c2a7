/*
 * Drives one string button of the tuner: the object's name is parsed as the string index, which
 * links it to matching arrow and peg objects under the grandparent and to slots in TunerGUI. Awake
 * looks up those objects and hides the arrow, and Start registers the button and a resizer with
 * TunerGUI when customActive is 0. OnClick makes this string the active note and highlights it,
 * while Disable and Enable switch the button, arrow and peg between plain and highlighted looks,
 * colouring the letter by whether the string is tuned. ChangeLetter sets the label and the MIDI
 * note played on click.
 */
using UnityEngine;

public class StringButton : MonoBehaviour
{
    private UISprite sprite;

    private UILabel spriteLetter;

    private TunerGUI mainGUI;

    private Transform arrowTransform;

    private UILabel arrowSprite;

    private UISprite pegSprite;

    private Transform mTransform;

    private GuitarSynthesizer synth;

    /// <summary>
    /// Set only by ChangeLetter and stays 0 until that is called.
    /// </summary>
    private int midiNumber;

    private void Awake()
    {
        mTransform = base.transform;
        mainGUI = SingletonBehaviour<GUIChooser>.Instance.root;
        synth = GameObject.Find("Synthesizer").GetComponent<GuitarSynthesizer>();
        sprite = mTransform.Find("Background").GetComponent<UISprite>();
        // The arrow and peg for this string share its name under Arrows and Pegs; the arrow stays
        // hidden until Enable.
        arrowTransform = mTransform.parent.parent.Find("Arrows/" + mTransform.name);
        arrowSprite = arrowTransform.Find("Letter").GetComponent<UILabel>();
        arrowTransform.gameObject.SetActive(false);
        pegSprite = mTransform.parent.parent.Find("Pegs/" + mTransform.name).GetComponent<UISprite>();
        spriteLetter = mTransform.Find("Icon").GetComponent<UILabel>();
        // On the listed device generations the Background's parent is scaled by 1.2 on each axis.
        if (UnityEngine.iPhone.generation == iPhoneGeneration.iPhone || UnityEngine.iPhone.generation == iPhoneGeneration.iPhone3G || UnityEngine.iPhone.generation == iPhoneGeneration.iPhone3GS || UnityEngine.iPhone.generation == iPhoneGeneration.iPhone4 || UnityEngine.iPhone.generation == iPhoneGeneration.iPhone4S || UnityEngine.iPhone.generation == iPhoneGeneration.iPodTouch1Gen || UnityEngine.iPhone.generation == iPhoneGeneration.iPodTouch2Gen || UnityEngine.iPhone.generation == iPhoneGeneration.iPodTouch3Gen || UnityEngine.iPhone.generation == iPhoneGeneration.iPodTouch4Gen || UnityEngine.iPhone.generation == iPhoneGeneration.iPad1Gen || UnityEngine.iPhone.generation == iPhoneGeneration.iPad2Gen || UnityEngine.iPhone.generation == iPhoneGeneration.iPad3Gen || UnityEngine.iPhone.generation == iPhoneGeneration.iPad4Gen || UnityEngine.iPhone.generation == iPhoneGeneration.iPadAir1 || UnityEngine.iPhone.generation == iPhoneGeneration.iPadMini1Gen || UnityEngine.iPhone.generation == iPhoneGeneration.iPadMini2Gen)
        {
            sprite.transform.parent.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        }
    }

    private void Start()
    {
        if (TunerGUI.customActive == 0)
        {
            // The name must parse as an int that falls inside the stringButtons and pegResizer
            // arrays, or int.Parse or the indexing throws.
            mainGUI.stringButtons[int.Parse(mTransform.name)] = this;
            int stringIndex = int.Parse(mTransform.name);
            // Adds a resizer to the Background and stores it in this string's slot, with
            // animateOnStart off.
            mainGUI.pegResizer[stringIndex] = sprite.gameObject.AddComponent<ThingsResizerManyTimes>();
            mainGUI.pegResizer[stringIndex].animateOnStart = false;
            mainGUI.pegResizer[stringIndex].oneValue = false;
            mainGUI.pegResizer[stringIndex].resizeValue = -0.2f;
            mainGUI.pegResizer[stringIndex].resizeValue2 = 0.4f;
            mainGUI.pegResizer[stringIndex].speedStep = 0.25f;
        }
    }

    private void OnClick()
    {
        mainGUI.tuningsAndInstruments.DisableAllString();
        // A click leaves auto mode if it is on, then records this string as both the active and
        // the pressed note.
        if (mainGUI.autoMode)
        {
            mainGUI.DisableAutoButton();
        }
        int stringIndex = int.Parse(mTransform.name);
        mainGUI.tunerHistory.activeNote = stringIndex;
        mainGUI.tunerHistory.notePressed = stringIndex;
        mainGUI.AutoOrManualMode(stringIndex);
        Enable();
        // The note plays only when sound is not muted; midiNumber comes from the last ChangeLetter
        // call.
        if (!mainGUI.muteSound)
        {
            synth.PlayMidiNote(midiNumber, 0.75f, 0f);
            mainGUI.tuningsAndInstruments.PlaySound();
        }
    }

    public void Disable()
    {
        // Both branches show the empty background at size 60 in the normal font; only the letter
        // colour depends on whether this string is tuned.
        if (mainGUI.tunerHistory.stringsTuned[int.Parse(mTransform.name)])
        {
            sprite.spriteName = "pegbuttonempty";
            spriteLetter.fontSize = 60;
            spriteLetter.color = new Color32(128, 201, 0, byte.MaxValue);
            spriteLetter.trueTypeFont = mainGUI.normalFont;
        }
        else
        {
            sprite.spriteName = "pegbuttonempty";
            spriteLetter.fontSize = 60;
            spriteLetter.color = Color.white;
            spriteLetter.trueTypeFont = mainGUI.normalFont;
        }
        arrowTransform.gameObject.SetActive(false);
        // Violin gets the wood peg sprites and every other instrument the plain ones.
        if (mainGUI.tuningsAndInstruments.instrument != TuningsAndInstruments.Instrument.Violin)
        {
            pegSprite.spriteName = "peg";
        }
        else
        {
            pegSprite.spriteName = "peg_wood";
        }
    }

    public void Enable()
    {
        // Highlighted look: full background, size 70 and bold font, using the same tuned colour as
        // Disable or a separate untuned colour.
        sprite.spriteName = "pegbuttonfull";
        spriteLetter.fontSize = 70;
        if (mainGUI.tunerHistory.stringsTuned[int.Parse(mTransform.name)])
        {
            spriteLetter.color = new Color32(128, 201, 0, byte.MaxValue);
            spriteLetter.trueTypeFont = mainGUI.boldFont;
        }
        else
        {
            spriteLetter.color = new Color32(70, 70, 70, byte.MaxValue);
            spriteLetter.trueTypeFont = mainGUI.boldFont;
        }
        arrowTransform.gameObject.SetActive(true);
        if (mainGUI.tuningsAndInstruments.instrument != TuningsAndInstruments.Instrument.Violin)
        {
            pegSprite.spriteName = "peg_glow";
        }
        else
        {
            pegSprite.spriteName = "peg_wood_glow";
        }
    }

    /// <summary>
    /// Updates the button and arrow labels and the note that OnClick plays.
    /// </summary>
    public void ChangeLetter(string letter, int midi)
    {
        midiNumber = midi;
        spriteLetter.text = letter;
        arrowSprite.text = letter;
    }
}
