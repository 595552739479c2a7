/*
 * Each frame, copies the score multiplier changer's current colour into the background camera's
 * clear colour.
 */
using UnityEngine;

public class BackgroundSceneCameraController : MonoBehaviour 
{
	public Camera backgroundCamera;

	public ScoreMultiplierColorChanger multiplierColorChanger;
	void Update () 
	{
		if(backgroundCamera != null && multiplierColorChanger != null)
			backgroundCamera.backgroundColor = multiplierColorChanger.currentColor;
	}
}
