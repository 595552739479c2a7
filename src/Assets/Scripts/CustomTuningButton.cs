/*
 * Peg button for one string in the custom tuning editor. It shows its string's note name, reports
 * clicks to CustomTuning by id, and switches between a filled and an empty look when selected or
 * deselected.
 */
using UnityEngine;
using Drasaren.WelEvaluator;

public class CustomTuningButton : MonoBehaviour {
    public int id;
    public CustomTuning custom;
    private Transform mTransform;
    public UILabel letter;
    public UILabel number;
    public UISprite background;
    public Transform arrowTrans;

    void Awake() {
        mTransform = transform;
        letter = mTransform.Find("Icon").GetComponent<UILabel>();
        background = mTransform.Find("Background").GetComponent<UISprite>();

        // The matching arrow is found by this object's own name under the grandparent's Arrows
        // group, then hidden.
        arrowTrans = mTransform.parent.parent.Find("Arrows/" + mTransform.name);
        arrowTrans.gameObject.SetActive(false);
    }

    void OnClick() {
        // The id selects which string becomes active.
        custom.ReciveNewPeg(id);
    }

    public void Set(int midi) {
        // Shows only the note name, with no octave.
        letter.text = Tuner.getNote(midi, GUIChooser.conventionLanguage, GUIChooser.conventionSharp);
    }

    public void Activate() {
        background.spriteName = "pegbuttonfull";
        // Active pegs use the filled sprite and a 70-point label, inactive ones the empty sprite
        // and 60; the colour stays the same.
        letter.fontSize = 70;
        letter.color = new Color32(70, 70, 70, 255);
    }

    public void Disable() {
        background.spriteName = "pegbuttonempty";
        letter.fontSize = 60;
        letter.color = new Color32(70, 70, 70, 255);
    }
}
