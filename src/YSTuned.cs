/*
 * Runs a "tuned" popup. It plays its show animation on enable, may swap its label text for an
 * A/B-test string, and on a button press saves a flag in PlayerPrefs and sends the user to a
 * destination picked by an A/B-test value.
 */
using System;
using UnityEngine;

public class YSTuned : MonoBehaviour
{
	public Animation myAnimation;

	public BoxCollider boxCollider;

	public UILabel text;

	private void OnEnable()
	{
		// The collider is switched off while the show animation plays.
		if (base.gameObject.activeSelf)
		{
			if (boxCollider != null)
			{
				boxCollider.enabled = false;
			}
			if (myAnimation != null)
			{
				myAnimation.Play("ShowTuned");
			}
		}
	}

	private void Start()
	{
		if (ABTests.listABText[ABText.GUITAR_TUNED_TEXT].Length > 0)
		{
			// UILocalize is disabled first so that localization does not overwrite the A/B-test
			// text.
			text.GetComponent<UILocalize>().enabled = false;
			text.text = ABTests.listABText[ABText.GUITAR_TUNED_TEXT];
		}
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("TunedPopUpOpen");
	}

	public void ButtonPressed()
	{
		PlayerPrefs.SetInt("TunedYS", 1);
		PlayerPrefs.Save();
		boxCollider.enabled = false;
		base.gameObject.SetActive(false);
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("YS_TunedButton_Pressed");
		// A value starting with "http" becomes a tracked link click; "SONGS" opens the skill test,
		// "GAME" opens games, and any other value falls back to OpenPrivaren.
		if (ABTests.listABText[ABText.GUITAR_TUNED_LINK].StartsWith("http"))
		{
			ABTests.GetInstance().SendClick(ABText.TUNING, ABTests.listABText[ABText.GUITAR_TUNED_LINK], true);
			return;
		}
		if (ABTests.listABText[ABText.GUITAR_TUNED_LINK] == "SONGS")
		{
			SingletonBehaviour<GUIChooser>.Instance.OpenSkillTest();
			return;
		}
		if (ABTests.listABText[ABText.GUITAR_TUNED_LINK] == "GAME")
		{
			SingletonBehaviour<GUIChooser>.Instance.OpenGames();
			return;
		}
		SingletonBehaviour<GUIChooser>.Instance.OpenPrivaren();
	}

	public void KillIt()
	{
		boxCollider.enabled = false;
		base.gameObject.SetActive(false);
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("TunedPopUpClosed");
	}
}
