/*
 * Each frame, zeroes the object's rotation in either portrait orientation and rotates it 90
 * degrees about Z otherwise.
 */
using UnityEngine;

public class YSLoadingBG : MonoBehaviour
{
	private void Update()
	{
		if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
		{
			base.transform.eulerAngles = new Vector3(0f, 0f, 0f);
		}
		else
		{
			base.transform.eulerAngles = new Vector3(0f, 0f, 90f);
		}
	}
}
