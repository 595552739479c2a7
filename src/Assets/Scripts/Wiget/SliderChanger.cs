/*
 * Forwards settings-screen slider values to the root TunerGUI and keeps the calibration pitch
 * within a fixed range. Press handlers flip a slider between 0 and 1, while change handlers pass
 * the slider's value on. Calibration buttons adjust the static GUIChooser.calibrateHz, refresh its
 * label and reset button, and save it to PlayerPrefs.
 */
using UnityEngine;

public class SliderChanger : MonoBehaviour
{
	private TunerGUI mainGUI;

	public UISlider slider;

	public UISlider sliderMute;

	public UISlider sliderNotification;

	public UISlider sliderPro;

	public UILabel settingTuningName;

	public UILabel calibrateText;

	public GameObject calibrateResetButton;

	private void Awake()
	{
		SetCalibrateText();
		mainGUI = SingletonBehaviour<GUIChooser>.Instance.root;
	}

	public void OnChangeLeft()
	{
		mainGUI.OnSliderChangeLeft(slider.value);
	}

	public void OnPressLeft()
	{
		// Only exactly 1 becomes 0; any other value, such as 0.4, becomes 1.
		slider.value = ((slider.value == 1f) ? 0 : 1);
	}

	public void OnChangeMute()
	{
		mainGUI.OnSliderChangeMute(sliderMute.value);
	}

	public void OnPressMute()
	{
		sliderMute.value = ((sliderMute.value == 1f) ? 0 : 1);
	}

	public void OnChangeNotification()
	{
		mainGUI.OnSliderChangeNotification(sliderNotification.value);
	}

	public void OnPressNotigfication()
	{
		sliderNotification.value = ((sliderNotification.value == 1f) ? 0 : 1);
	}

	public void OnChangePro()
	{
		mainGUI.OnSliderChangePro(sliderPro.value);
	}

	public void OnPressPro()
	{
		if (sliderPro != null)
		{
			sliderPro.value = ((sliderPro.value == 1f) ? 0 : 1);
			return;
		}
		// With no slider assigned, the setting is toggled directly: a false proAccuracy sends 1, a
		// true one sends 0.
		mainGUI.OnSliderChangePro((!mainGUI.proAccuracy) ? 1 : 0);
		GameObject gameObject = GameObject.FindGameObjectWithTag("SliderPro");
		if (gameObject != null)
		{
			UISlider component = gameObject.GetComponent<UISlider>();
			if (component != null)
			{
				// The tagged slider is set from proAccuracy as read after the call above.
				component.value = ((!mainGUI.proAccuracy) ? 0 : 1);
			}
		}
	}

	public void ChangeTuning(string name)
	{
		settingTuningName.text = Localization.Get("tuningText") + " " + Localization.Get(name);
	}

	public void CalibrateIncrease()
	{
		GUIChooser.calibrateHz++;
		// Clamps to 415–466, so increasing at 466 leaves it at 466.
		if (GUIChooser.calibrateHz > 466)
		{
			GUIChooser.calibrateHz = 466;
		}
		SetCalibrateText();
		PlayerPrefs.SetInt("CalibrateHz", GUIChooser.calibrateHz);
	}

	public void CalibrateDecrease()
	{
		GUIChooser.calibrateHz--;
		if (GUIChooser.calibrateHz < 415)
		{
			GUIChooser.calibrateHz = 415;
		}
		SetCalibrateText();
		PlayerPrefs.SetInt("CalibrateHz", GUIChooser.calibrateHz);
	}

	private void SetCalibrateText()
	{
		if (calibrateText != null)
		{
			calibrateText.text = string.Empty + GUIChooser.calibrateHz + " " + Localization.Get("Hz");
		}
		// The reset button appears only when the pitch differs from the 440 that CalibrateReset
		// restores.
		if (GUIChooser.calibrateHz != 440)
		{
			calibrateResetButton.SetActive(true);
		}
		else
		{
			calibrateResetButton.SetActive(false);
		}
	}

	public void CalibrateReset()
	{
		GUIChooser.calibrateHz = 440;
		SetCalibrateText();
		PlayerPrefs.SetInt("CalibrateHz", GUIChooser.calibrateHz);
	}
}
