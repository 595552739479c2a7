/*
 * NGUI sends OnClick to the clicked object. The button's id, set in the inspector, goes to the
 * tuner screen's ButtonClicked. When there is no GUIChooser or tuner, only CloseWarningWindow
 * still acts, and every other id is ignored.
 */
using UnityEngine;

// An NGUI button of the tuner and its popups: a click hands its id to the tuner screen.
public class ButtonScript : MonoBehaviour
{
    /// <summary>
    /// Unity stores an enum field as its number, so inserting a member mid-list changes the meaning
    /// of ids already set on buttons.
    /// </summary>
    public enum Button
    {
        None, TutorialCloseButton, SettingsButton, FacebookButton, Privacy, GBSettings, TwitterButton, DrasarenButton,
        CloseWarningWindowAndDims, AdButton, OkButton, SureButton, LaterButton, AutoButton, StoreButton, StoreCloseButton,
        TuningButton, TuningButtonFromMenu, TuningCloseButton, CloseWarningWindow, RestoreButton, BuyButton,
        TuningApplyButton, CustomApplyButton, CustomCloseButton, TuningButtonAndOpenTuningWindow, ShowCustomeTuningList,
        Button1, Button2, Button3, GuitarHeadstock, GuitarHeadstockClose, ConventionOpen, ConventionClose,
        ChooseOtherTuning, TuningStoreButton, ShowTuningSubLevel, HideTuningSubLevel
    }

    public Button id;

    void OnClick()
    {
        TunerGUI root = GUIChooser.Instance != null ? GUIChooser.Instance.root : null;
        if (root != null)
        {
            root.ButtonClicked(id);
        }
        else if (id == Button.CloseWarningWindow)
        {
            WarningPopUp.ShowWarningWindow(false);
        }
    }
}
