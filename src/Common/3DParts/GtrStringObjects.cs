/*
 * Builds a row of guitar string objects under this transform, spaced evenly along local Z, and
 * keeps them tilted to match the main gameplay camera. SetStringCount destroys and recreates the
 * strings, hands each string's GlowPlane renderer to the second light setter of
 * GuitarStringLighter, and then raises OnStringSpacingChanged. Start applies the current camera
 * tilt once and subscribes to later tilt changes; OnDestroy unsubscribes. PlayStringAnimation
 * turns a string's vibration on or off, and Update moves vibrating strings up and down along local
 * Y.
 */
using UnityEngine;

public class GtrStringObjects : MonoBehaviour
{
	public delegate void GtrStringObjectsCallback();
	public event GtrStringObjectsCallback OnStringSpacingChanged;

	public GameObject trebleStringPrototype;
	public GameObject bassStringPrototype;

	public float DistanceBetweenStrings { get; private set; }

	public int StringCount { get; private set; }

	private GameObject[] gtrStringObjects;
	private float distanceBetweenHighestAndLowestString;
	/// <summary>
	/// Per-string flag read by Update and set by PlayStringAnimation; it is reset to false whenever
	/// the strings are rebuilt.
	/// </summary>
	private bool[] stringVibrationsEnabled;

	private void HandleOnMainGameplayCameraTiltChanged(float angleDegrees)
	{
		ApplyStringTilting(angleDegrees);
	}

	// angleDegrees 0 = horizontal, 90 = vertical
	private void ApplyStringTilting(float angleDegrees)
	{
		Vector3 eulerAngles = new Vector3(angleDegrees, 0f, 0f);

		// Apply the rotation to child(ren) only, not myself.
		for(int i = 0; i < gtrStringObjects.Length; i++)
		{
			gtrStringObjects[i].transform.localEulerAngles = eulerAngles;
		}
	}

	public void SetStringCount(int newStringCount)
	{
		// StringCount starts at 0, so the call from Awake always builds the strings; a later call
		// with the same count keeps the existing objects.
		if(StringCount == newStringCount)
		{
			return;
		}

		GameObjectUtility.DestroyAllInObjectPool(gtrStringObjects);

		StringCount = newStringCount; // 6 or 7.
		DistanceBetweenStrings = 7.2f / (float)StringCount;
		gtrStringObjects = new GameObject[StringCount];
		stringVibrationsEnabled = new bool[StringCount];
		// Strings are centred on z = 0. For 6 strings the spacing is 7.2 / 6 = 1.2 and halfSpan is
		// 1.2 * 5 * 0.5 = 3, which gives z = 3, 1.8, 0.6, -0.6, -1.8, -3 from index 0 downwards.
		float halfSpan = DistanceBetweenStrings * (StringCount - 1) * 0.5f;
		for(int i = 0; i < StringCount; i++)
		{
			stringVibrationsEnabled[i] = false;
			// Indices 0 to 2 use the treble prototype and every later index uses the bass
			// prototype.
			if(i < 3)
			{
				gtrStringObjects[i] = Instantiate(trebleStringPrototype) as GameObject;
			}
			else
			{
				gtrStringObjects[i] = Instantiate(bassStringPrototype) as GameObject;
			}

			gtrStringObjects[i].transform.parent = transform;
			gtrStringObjects[i].transform.localPosition = new Vector3(0f, 0f, halfSpan);
			gtrStringObjects[i].transform.localScale = new Vector3(50f, 0.15f, 1f);
			halfSpan -= DistanceBetweenStrings;
		}

		distanceBetweenHighestAndLowestString = GetDistanceBetweenObjects(
			gtrStringObjects[0], gtrStringObjects[gtrStringObjects.Length - 1]);

		// Only setter index 1 of the lighter receives these renderers, indexed by string id; a
		// string without a GlowPlane child or renderer leaves its slot as it was.
		GuitarStringLighter gtrStringLighter = GuitarStringLighter.GetInstance();
		if(gtrStringLighter != null)
		{
			GuitarStringLightSetterToRenderer setter = gtrStringLighter.guitarStringLightSetters[1];
			if(setter != null)
			{
				for(int i = 0; i < StringCount; i++)
				{
					Transform stringGlowTransform = gtrStringObjects[i].transform.Find("GlowPlane");
					if(stringGlowTransform != null && stringGlowTransform.renderer != null)
					{
						setter.stringLightRenderers[i] = stringGlowTransform.renderer;
					}
				}
			}
		}

		// Raised only after positions and renderers are set, so listeners read the new spacing.
		if(OnStringSpacingChanged != null)
		{
			OnStringSpacingChanged();
		}
	}


	private void Awake()
	{
		// Offset downwards so that ball hit happens not at center of a string but at the edge.
		transform.localPosition = new Vector3(0f, -0.4f, 0f);

		SetStringCount(DrasarenData.STANDARD_GUITAR_STRING_COUNT);
	}

	private void Start()
	{
		// Start runs after Awake, so the strings already exist when the current tilt is applied.
		float tilt = MGP3DCameraRotator.GetInstance().GetCurrentCameraTiltDegrees();
		ApplyStringTilting(tilt);

		MGP3DCameraRotator.OnMainGameplayCameraTiltChanged += HandleOnMainGameplayCameraTiltChanged;
	}

	private void OnDestroy()
	{
		MGP3DCameraRotator.OnMainGameplayCameraTiltChanged -= HandleOnMainGameplayCameraTiltChanged;
	}

	private void Update()
	{
		const float amplitude = 0.08f;

		for(int i = 0; i < StringCount; i++)
		{
			if(stringVibrationsEnabled[i])
			{
				// The offset comes from level time rather than per-string state, so all vibrating
				// strings move in the same phase, bouncing between 0 and 0.08.
				float offset = Mathf.PingPong(Time.timeSinceLevelLoad, amplitude);
				Vector3 shiftedPos = gtrStringObjects[i].transform.localPosition;
				shiftedPos.y = offset;
				gtrStringObjects[i].transform.localPosition = shiftedPos;
			}
		}
	}

	public float GetDistanceBetweenHighestAndLowestString()
	{
		return distanceBetweenHighestAndLowestString;
	}

	public float GetDistanceBetweenStrings(int stringId1, int stringId2)
	{
		return this.GetDistanceBetweenObjects(gtrStringObjects[stringId1], gtrStringObjects[stringId2]);
	}

	private float GetDistanceBetweenObjects(GameObject go1, GameObject go2)
	{
		return (go1.transform.position - go2.transform.position).magnitude;
	}

	public GameObject[] GetGuitarStringObjects()
	{
		return gtrStringObjects;
	}

	public float GetStringsMiddleDepthPosition()
	{
		return (gtrStringObjects[0].transform.position.z + gtrStringObjects[StringCount - 1].transform.position.z) * 0.5f;
	}

	public float GetStringsSpanWidth()
	{
		// Distance between the outer strings plus one spacing; with 6 strings at unit scale this
		// is 6 + 1.2 = 7.2.
		return Mathf.Abs(gtrStringObjects[0].transform.position.z - gtrStringObjects[StringCount - 1].transform.position.z)
			+ Mathf.Abs(gtrStringObjects[0].transform.position.z - gtrStringObjects[1].transform.position.z);
	}

	public void PlayStringAnimation(int stringId, string animationName)
	{
		// Out-of-range ids are ignored, including the -1 that GuitarStringLighter passes when no
		// string is marked wrong.
		if(0 <= stringId && stringId < StringCount)
		{
			// Any name other than "idle" starts vibration. The y reset below returns the string to
			// rest, so stopping vibration does not leave it offset.
			stringVibrationsEnabled[stringId] = animationName != "idle";

			Vector3 shiftedPos = gtrStringObjects[stringId].transform.localPosition;
			shiftedPos.y = 0f;
			gtrStringObjects[stringId].transform.localPosition = shiftedPos; // reset.
		}
	}
}
