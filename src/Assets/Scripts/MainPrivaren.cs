/*
 * Shows a panel whose button and text labels can be replaced by A/B test strings. The first button
 * plays an embedded video in a child player object, and the second sends a click with a store
 * link. The dim object works as a busy flag: ButtonOnePressed activates it while the player
 * exists, and both button handlers ignore presses while it is active. Closing the video, pressing
 * the background or disabling the component hides dim and destroys the player object.
 */
using System;
using UnityEngine;

public class MainPrivaren : MonoBehaviour
{
	public GameObject dim;
	/// <summary>
	/// Created by ButtonOnePressed and destroyed by the close handler, BackgroundPressed or
	/// OnDisable; it is null when no video has been opened.
	/// </summary>
	private GameObject uniWebViewMoviePlayerUI;
	public UILabel firstButtonLabel;
	public UILabel secondButtonLabel;

	public UILabel headline;
	public UILabel item1;
	public UILabel item2;
	public UILabel item3;
	public UILabel persuasive;

	void Start()
	{
		dim.SetActive(false);
		UILocalize _l;

		// Each label keeps its localized text unless its A/B string is non-empty; UILocalize is
		// disabled first so it does not write the localized text back over the override.
		if (ABTests.listABText[ABText.PRIVAREN_BUTTON_2].Length != 0)
		{
			_l = secondButtonLabel.GetComponent<UILocalize>();
			_l.enabled = false;
			secondButtonLabel.text = ABTests.listABText[ABText.PRIVAREN_BUTTON_2];
		}

		if (ABTests.listABText[ABText.PRIVAREN_BUTTON_1].Length != 0)
		{
			_l = firstButtonLabel.GetComponent<UILocalize>();
			_l.enabled = false;
			firstButtonLabel.text = ABTests.listABText[ABText.PRIVAREN_BUTTON_1];
		}

		if (ABTests.listABText[ABText.PRIVAREN_HEADLINE].Length != 0)
		{
			_l = headline.GetComponent<UILocalize>();
			_l.enabled = false;
			headline.text = ABTests.listABText[ABText.PRIVAREN_HEADLINE];
		}

		if (ABTests.listABText[ABText.PRIVAREN_BENEFIT_1].Length != 0)
		{
			_l = item1.GetComponent<UILocalize>();
			_l.enabled = false;
			item1.text = ABTests.listABText[ABText.PRIVAREN_BENEFIT_1];
		}

		if (ABTests.listABText[ABText.PRIVAREN_BENEFIT_2].Length != 0)
		{
			_l = item2.GetComponent<UILocalize>();
			_l.enabled = false;
			item2.text = ABTests.listABText[ABText.PRIVAREN_BENEFIT_2];
		}

		if (ABTests.listABText[ABText.PRIVAREN_BENEFIT_3].Length != 0)
		{
			_l = item3.GetComponent<UILocalize>();
			_l.enabled = false;
			item3.text = ABTests.listABText[ABText.PRIVAREN_BENEFIT_3];
		}

		if (ABTests.listABText[ABText.PRIVAREN_PERSUASIVE].Length != 0)
		{
			_l = persuasive.GetComponent<UILocalize>();
			_l.enabled = false;
			persuasive.text = ABTests.listABText[ABText.PRIVAREN_PERSUASIVE];
		}
	}

	void OnDisable()
	{
		if (dim != null)
		{
			dim.SetActive(false);
		}
		if (uniWebViewMoviePlayerUI != null)
		{
			Destroy(uniWebViewMoviePlayerUI);
		}
	}

	public void ButtonOnePressed()
	{
		if (dim.activeSelf) return;

		// Checked before dim is shown or the player is created, so an offline press changes
		// nothing except showing the warning.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			WarningPopUp.ShowWarningWindow(true, "offlineTitle", "offlineTextiOS");
			return;
		}


		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("PrivarenVideoClicked");

		dim.SetActive(true);
		// Parented to this panel at local origin with unit scale, so it is placed and scaled with
		// the panel and is destroyed along with it.
		uniWebViewMoviePlayerUI = new GameObject("UniWebViewMoviePlayerUI");
		uniWebViewMoviePlayerUI.transform.parent = transform;
		uniWebViewMoviePlayerUI.transform.localPosition = Vector3.zero;
		uniWebViewMoviePlayerUI.transform.localScale = Vector3.one;

		ABTests.GetInstance().SendClick(ABText.PRIVAREN_TAB, null, false);

		var uniWeb = uniWebViewMoviePlayerUI.AddComponent<UniWebViewMoviePlayerUI>();

		string url = "https://www.youtube.com/embed/xFnB0uK7PcQ?rel=0&autoplay=1&playsinline=0";

		uniWeb.OnVideoClosed += HandleOnVideoClosed;
		uniWeb.OnVideoPlaybackStartFailed += HandleOnVideoPlaybackStartFailed;

		uniWeb.PlayVideoFromUrl(url);
	}

	/// <summary>
	/// Only shows a warning; dim and the player object stay until the video-closed event, a
	/// background press or OnDisable removes them.
	/// </summary>
	private void HandleOnVideoPlaybackStartFailed(object sender, EventArgs e)
	{
		Debug.Log("Failed to start video playback");
		WarningPopUp.ShowWarningWindow(true, "FailedToLoadVideoTitle", "FailedToLoadVideoText");
	}

	private void HandleOnVideoClosed(object sender, EventArgs e)
	{
		dim.SetActive(false);
		if (uniWebViewMoviePlayerUI != null)
		{
			Destroy(uniWebViewMoviePlayerUI);
		}
	}

	public void ButtonTwoPressed()
	{
		if (dim.activeSelf) return;

		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("PrivarenButtonClicked");

		ABTests.GetInstance().SendClick(ABText.PRIVAREN_TAB, "https://itunes.apple.com/gb/app/id959883039", true);
	}

	public void BackgroundPressed()
	{
		dim.SetActive(false);
		Destroy(uniWebViewMoviePlayerUI);
	}
}
