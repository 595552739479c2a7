/*
 * One selectable note in the editor's scroll list. Generate labels it with a note name and a
 * superscript octave. A click highlights it, sets the note on the active string through
 * CustomTuning, and centres the list on it. custom.prevNote tracks the one item drawn white.
 */
using UnityEngine;
using Drasaren.WelEvaluator;

public class CustomTuningListItem : MonoBehaviour {
    public CustomTuning custom { get; set; }
    public UILabel letter;
    private int midi;

    public void Awake() {
        // Items start grey; only the highlighted item turns white.
        letter.color = Color.grey;
    }

    public void Generate(int midi) {
        this.midi = midi;
        letter.text = Drasaren.WelEvaluator.Tuner.getNote(midi, GUIChooser.conventionLanguage, GUIChooser.conventionSharp);

        // Octaves 0 to 9 get a superscript digit; any other octave leaves the label without one.
        int octave = Tuner.getOctave(midi);

        switch (octave) {
            case 0:
                letter.text += '⁰';
                break;
            case 1:
                letter.text += '¹';
                break;
            case 2:
                letter.text += '²';
                break;
            case 3:
                letter.text += '³';
                break;
            case 4:
                letter.text += '⁴';
                break;
            case 5:
                letter.text += '⁵';
                break;
            case 6:
                letter.text += '⁶';
                break;
            case 7:
                letter.text += '⁷';
                break;
            case 8:
                letter.text += '⁸';
                break;
            case 9:
                letter.text += '⁹';
                break;
        }
    }

    public void Clicked() {
        // The highlight comes first, then the note is stored on the active string, then centring
        // starts on this item.
        HighLightButton();
        custom.ReciveNewMidi(midi);
        custom.CenterOnChildTrans(transform);
    }

    public void HighLightButton() {
        // custom must already be set, because the previous item is read from it and this item is
        // written back.
        DisableHighLight();
        letter.color = Color.white;
        custom.prevNote = this;
    }

    private void DisableHighLight() {
        UILabel uil = null;
        if (custom.prevNote != null) {
            // The previous item's label is found through its child named Letter, not through its
            // letter field.
            uil = custom.prevNote.transform.Find("Letter").GetComponent<UILabel>();
            if (uil != null)
                uil.color = Color.grey;
        }
    }
}
