/*
 * Shows short timing labels that drift upward and fade, using a ring of four pooled text objects.
 * Start builds the pool from the prototype, caches each TextMesh and Transform, keeps a color to
 * restore on reuse, then hides every text by zeroing its alpha and parking it at x = -20.
 * PlayTimingTextAnimation fills the next slot in turn, so a fifth label reuses the oldest one even
 * if it is still showing, and Update moves and fades only texts whose alpha is above zero.
 */
using UnityEngine;

public class NoteTimingTexts : MonoBehaviour
{
	private const int updateAlphaEveryNthFrame = 3;

	public GameObject textPrototype;
	public float movementSpeed = 1;
	public float textAlphaChangeSpeed = 1f;
	public float beginningLabelVerticalOffset = 0.5f;

	private Color resetColor;

	private int poolSize = 4;
	private GameObject[] textsPool;
	private TextMesh[] textMeshCache;
	private Transform[] textTransformsCache;
	private int nextTextId;

	private int alphaUpdateFrame;

	public bool playParticles = false;

	private void Start()
	{
		GameObjectUtility.InstantiateObjectPool(ref textsPool, textPrototype, poolSize, true, true);

		TextMesh mesh = textPrototype.GetComponent<TextMesh>();
		// 'text' must set in Xcode for some reason.
		mesh.color = new Color(1f, 1f, 1f, 0f);
		mesh.text = "EearlyLltPfc Abi!God"; //"Early, Perfect, Slightly Late" - note that Late must not be written because in all-caps it is wider.

		textMeshCache = new TextMesh[poolSize];
		textTransformsCache = new Transform[poolSize];
		for(int i = 0; i < poolSize; i++)
		{
			textMeshCache[i] = textsPool[i].GetComponent<TextMesh>();
			textTransformsCache[i] = textsPool[i].transform;
		}

		// Read before the loop below zeroes the alphas, so PlayTimingTextAnimation can restore it
		// to make a reused text visible again.
		resetColor = textMeshCache[0].color;

		for(int i = 0; i < poolSize; i++)
		{
			Color textColor = textMeshCache[i].color;
			textColor.a = 0f;
			textMeshCache[i].color = textColor;

			textTransformsCache[i].localPosition = new Vector3(-20f, 0f, 0f);
		}
	}

	private void Update()
	{
		float dt = Time.smoothDeltaTime;
		float movementStep = dt * movementSpeed;
		float alphaChangeStep = dt * textAlphaChangeSpeed;

		// Counter cycles 1, 2, 0, so alpha changes only on every third frame.
		alphaUpdateFrame++;
		if(alphaUpdateFrame >= updateAlphaEveryNthFrame)
		{
			alphaUpdateFrame = 0;
		}

		for(int i = 0; i < poolSize; i++)
		{
			Color col = textMeshCache[i].color;
			if(col.a > 0)
			{
				Vector3 pos = textTransformsCache[i].localPosition;
				pos.y += movementStep;

				textTransformsCache[i].localPosition = pos;

				if(alphaUpdateFrame == 0)
				{
					// Scaled by three to keep the fade per second close to updating every frame;
					// with speed 1 at 60 fps each update subtracts about 0.05, so alpha 1 reaches
					// zero in about a second, after which the text stops moving.
					col.a -= alphaChangeStep * (float)updateAlphaEveryNthFrame;

					textMeshCache[i].color = col;
				}
			}
		}
	}

	public void PlayTimingTextAnimation(Vector3 startPosition, string text)
	{
		TextMesh txtMesh = textMeshCache[nextTextId];
		txtMesh.color = resetColor;
		txtMesh.text = text;

		Transform txtTransform = textTransformsCache[nextTextId];
		txtTransform.localPosition = startPosition;
		MGP3DCameraRotator rotator = MGP3DCameraRotator.Instance;
		Vector3 cameraRotation = Vector3.zero;
		if(rotator != null)
		{
			cameraRotation.x = rotator.GetCurrentCameraTiltDegrees();
		}
		txtTransform.localEulerAngles = cameraRotation;

		// Translate works in local space by default, so this offset follows the tilt set above.
		txtTransform.Translate(beginningLabelVerticalOffset * Vector3.up);

		UpdateNextTextId();
	}

	private void UpdateNextTextId()
	{
		nextTextId++;
		if(nextTextId >= poolSize)
		{
			nextTextId = 0;
		}
	}
}
