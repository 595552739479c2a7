/*
 * Forwards two NGUI sliders' values to the GUIChooser singleton's library as fingering and
 * rotation settings, and passes close requests on to it.
 */
using UnityEngine;

public class SliderChangerLibrary : MonoBehaviour
{
    private MainLibrary mainLib;
    public UISlider sliderFingering, sliderRotate;

    public void OnChangeFingering()
    {
        mainLib = SingletonBehaviour<GUIChooser>.Instance.lib;
        mainLib.ChangeFingering(sliderFingering.value);
    }

    public void OnPressFingering()
    {
        // Any value other than exactly 1, including a part-way position, flips to 1; only 1 flips
        // to 0.
        sliderFingering.value = sliderFingering.value == 1 ? 0 : 1;
    }

    public void OnChangeRotation()
    {
        mainLib = SingletonBehaviour<GUIChooser>.Instance.lib;
        mainLib.ChangeRotation(sliderRotate.value);
    }

    public void OnPressRotation()
    {
        sliderRotate.value = sliderRotate.value == 1 ? 0 : 1;
    }

    public void CloseMenu()
    {
        mainLib = SingletonBehaviour<GUIChooser>.Instance.lib;
        mainLib.CloseMenu();
    }
}
