using UnityEngine;

// Places the camera at a tilt angle and distance around a look-at target.
public class MGP3DCameraRotator : SingletonBehaviour<MGP3DCameraRotator>
{
	public delegate void MGP3DCameraRotatorCallback<T>(T parameter);
	/// <summary>
	/// Static, so listeners can subscribe without the instance. GtrStringObjects unsubscribes in
	/// OnDestroy.
	/// </summary>
	public static event MGP3DCameraRotatorCallback<float> OnMainGameplayCameraTiltChanged;

	public Transform cameraTransform;
	public Vector3 lookAtTarget;
	public float distance;
	public float initialTiltAngle = 45f;

	private float tiltAngleDegrees;
	private Vector3 initialLookAtTarget;


	private void Awake()
	{
		RegisterSingleton();

		// Kept so ShowContents(true) can restore the original target.
		initialLookAtTarget = lookAtTarget;

		if(cameraTransform == null)
		{
			cameraTransform = transform;
		}

		// The tilt field starts at 0. If initialTiltAngle is also 0, the early return skips
		// positioning here.
		SetTiltAngleDegrees(initialTiltAngle);
	}

	private void OnDestroy()
	{
		UnregisterSingleton();
	}

	public void UpdateCameraPosition()
	{
		// This section is same as in Unity3D sample, except that camera's default direction is not +Z but -Z.
		cameraTransform.localEulerAngles = new Vector3(tiltAngleDegrees, 0, 0);
		float tilt = tiltAngleDegrees * Mathf.Deg2Rad;
		// At 45° and distance 10, both distances are about 7.07, putting the camera at the target
		// plus (0, 7.07, -7.07).
		float horizDist = Mathf.Cos(tilt) * distance;
		float vertDist = Mathf.Sin(tilt) * distance;

		// Allow using of look at target.
		Vector3 cameraOffset = Vector3.zero; // x is the target's, as the camera is only tilted
		cameraOffset.y = vertDist;
		cameraOffset.z = -horizDist; // Camera's directions is -Z.
		cameraTransform.localPosition = cameraOffset + lookAtTarget;
	}

	// Moves the camera to show the contents, or to look away from them.
	public void ShowContents(bool doShow)
	{
		if(doShow)
		{
			lookAtTarget = initialLookAtTarget;
		}
		else
		{
			lookAtTarget = initialLookAtTarget;
			// Moves the target far below the contents. The tilt is kept.
			lookAtTarget.y = -50f;
		}
		UpdateCameraPosition();
	}

	// 0 = horizontal, 90 = vertical
	public void SetTiltAngleDegrees(float angle)
	{
		// An exactly equal angle returns early, so no event is raised.
		if(tiltAngleDegrees == angle)
		{
			return;
		}

		tiltAngleDegrees = angle;

		UpdateCameraPosition();

		// Listeners see the new tilt after the camera has moved.
		if(OnMainGameplayCameraTiltChanged != null)
		{
			OnMainGameplayCameraTiltChanged(tiltAngleDegrees);
		}
	}

	public float GetCurrentCameraTiltDegrees()
	{
		return tiltAngleDegrees;
	}
}
