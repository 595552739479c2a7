/*
 * Forwards clicks from a list item to the root TunerGUI, passing the parent object's name for
 * tuning-related buttons and flipping a show/hide toggle along with its arrow sprite.
 */
using UnityEngine;

public class ScrollButton : MonoBehaviour
{
    public ButtonScript.Button id;

    private TunerGUI mainGUI;

    private UISprite sprite;

    private Transform mTransform;

    private void Awake()
    {
        mTransform = base.transform;
    }

    private void Start()
    {
        mainGUI = SingletonBehaviour<GUIChooser>.Instance.root;
        sprite = mTransform.parent.Find("Button").GetComponent<UISprite>();
        // Points this object's UIButtonMessage at this object.
        mTransform.GetComponent<UIButtonMessage>().target = base.gameObject;
    }

    private void ClickItem()
    {
        if (id != ButtonScript.Button.ChooseOtherTuning && id != ButtonScript.Button.TuningStoreButton && id != ButtonScript.Button.HideTuningSubLevel && id != ButtonScript.Button.ShowTuningSubLevel)
        {
            mainGUI.ButtonClicked(id);
        }
        else
        {
            mainGUI.ButtonClickedWithParameter(id, mTransform.parent.name);
            // Swaps the id so the next click does the reverse, and updates the arrow to match.
            if (id == ButtonScript.Button.ShowTuningSubLevel)
            {
                id = ButtonScript.Button.HideTuningSubLevel;
                sprite.spriteName = "arrowdown";
            }
            else if (id == ButtonScript.Button.HideTuningSubLevel)
            {
                id = ButtonScript.Button.ShowTuningSubLevel;
                sprite.spriteName = "arrowup";
            }
        }
    }

    public void SpecialCustomButton()
    {
        // Can run before Start has cached mainGUI, so it is fetched here if missing.
        if (mainGUI == null)
        {
            mainGUI = SingletonBehaviour<GUIChooser>.Instance.root;
        }
        mainGUI.ButtonClicked(ButtonScript.Button.ShowCustomeTuningList);
    }
}
