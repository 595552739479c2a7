/*
 * Shows or hides one shared warning popup under a fixed UI anchor, building it from a prefab on
 * first use and reusing it afterwards. All state is static, so every caller shares the anchor, the
 * popup instance and the warningActive flag. ShowWarningWindow forwards to the default path, which
 * fills the popup's Title and Text labels with localized strings and points its button at closing
 * the warning.
 */
using System;
using UnityEngine;

public class WarningPopUp : MonoBehaviour
{
	private static Transform warningRoot;

	private static Transform warningTransform;

	public static bool warningActive;

	public static void ShowWarningWindow(bool show, string title = "", string text = "")
	{
		ShowWarningWindow_Default(show, title, text);
	}

	private static void ShowWarningWindow_Default(bool show, string title = "", string text = "")
	{
		// The anchor is only searched for on a show request, so a hide call made before any show
		// returns without doing anything.
		if (warningRoot == null && show)
		{
			GameObject gameObject = GameObject.Find("UI Root (2D)/Camera/Anchor/Warnings");
			if (gameObject != null)
			{
				warningRoot = gameObject.transform;
			}
		}
		if (warningRoot == null)
		{
			return;
		}
		warningActive = show;
		if (warningTransform == null)
		{
			GameObject warning = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Popups/Warning"), Vector3.zero, Quaternion.identity) as GameObject;
			warningTransform = warning.transform;
			// Reparenting keeps the world transform, which is why local scale and position are set
			// right after.
			warningTransform.parent = warningRoot;
			warningTransform.localScale = Vector3.one;
			warningTransform.localPosition = new Vector3(0f, 0f, -150f);
		}
		else
		{
			warningTransform.gameObject.SetActive(show);
		}
		if (!show)
		{
			return;
		}
		Transform transform = warningTransform.Find("Title");
		UILabel label = transform.GetComponent<UILabel>();
		label.text = "[80C900]" + Localization.Get(title) + "[-]";
		transform = warningTransform.Find("Text");
		label = transform.GetComponent<UILabel>();
		label.text = Localization.Get(text);
		transform = warningTransform.Find("Button");
		if (transform != null)
		{
			ButtonScript button = transform.GetComponent<ButtonScript>();
			if (button != null)
			{
				button.id = ButtonScript.Button.CloseWarningWindow;
			}
		}
	}

	private static void ShowWarningWindow_iOS(bool show, string title = "", string text = "")
	{
		if (show)
		{
			// Hide requests are ignored here; only a show passes the localized strings on.
			iOSWarningWindow.ShowWarningWindow(Localization.Get(title), Localization.Get(text), "OK");
		}
	}
}
