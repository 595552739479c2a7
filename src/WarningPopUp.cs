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
		if (warningRoot == null && show)
		{
			GameObject gameObject = GameObject.Find("UI Root (2D)/Camera/Anchor/Warnings");
			if (gameObject != null)
			{
				warningRoot = gameObject.transform;
			}
		}
		if (!(warningRoot != null))
		{
			return;
		}
		warningActive = show;
		if (warningTransform == null)
		{
			GameObject gameObject2 = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Popups/Warning"), Vector3.zero, Quaternion.identity) as GameObject;
			warningTransform = gameObject2.transform;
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
		Transform transform = null;
		transform = warningTransform.Find("Title");
		UILabel component = transform.GetComponent<UILabel>();
		component.text = "[80C900]" + Localization.Get(title) + "[-]";
		transform = warningTransform.Find("Text");
		component = transform.GetComponent<UILabel>();
		component.text = Localization.Get(text);
		transform = warningTransform.Find("Button");
		if (transform != null)
		{
			ButtonScript component2 = transform.GetComponent<ButtonScript>();
			if (component2 != null)
			{
				component2.id = ButtonScript.Button.CloseWarningWindow;
			}
		}
	}

	private static void ShowWarningWindow_iOS(bool show, string title = "", string text = "")
	{
		if (show)
		{
			iOSWarningWindow.ShowWarningWindow(Localization.Get(title), Localization.Get(text), "OK");
		}
	}
}
