/*
 * Controls one chord block's size, its main and secondary text labels with their shadow copies,
 * and a gradual colour fade across its mesh. SetColor only records a fade from the last colour
 * actually applied toward the new one. Update then advances the fade each frame and writes the
 * colour to every mesh vertex. That write goes through a static buffer shared by all instances,
 * sized from the mesh of the first instance to run Awake.
 */
using UnityEngine;

public class TabChordBlock : MonoBehaviour {

	public GameObject chordBlock;
	private Transform chordBlockTransform;
	private Mesh chordBlockMesh;
	
	public TextMesh mainLabel;
	public TextMesh mainLabelShadow;
	public TextMesh secondaryLabel;
	public TextMesh secondaryLabelShadow;

	private Color32 targetColor;
	private Color32 startColor;
	private Color32 previouslySetColor;
	private Color32 originalColor;

	private float colorFade = 1;
	private float nextApplicableColorFade = 1;

	static private Color32[] vertexColorBuffer;

	private void Awake ()
    {
		chordBlockTransform = chordBlock.GetComponent<Transform>();
		chordBlockMesh = chordBlock.GetComponent<MeshFilter>().mesh;

		if (vertexColorBuffer == null) {
			vertexColorBuffer = new Color32[chordBlockMesh.vertexCount];
		}
	}

	public void SetChordBlockStringSpan (float span)
    {
		GameObjectUtility.SetTransformLocalScaleZ(span, chordBlockTransform);
	}

	public void SetBlockWidth (float width)
    {
		GameObjectUtility.SetTransformLocalScaleX(width, chordBlockTransform);
	}

	public void SetChordTextLabels (string mainText, string secondaryText)
    {
		bool hasMainLabel = string.IsNullOrEmpty(mainText) == false;
		// The secondary label shows only when there is a main label, so ("", "7") hides both
		// labels.
		bool hasSecondaryLabel = hasMainLabel && string.IsNullOrEmpty(secondaryText) == false;
        
		mainLabel.gameObject.SetActive(hasMainLabel);
		secondaryLabel.gameObject.SetActive(hasSecondaryLabel);

		if (hasMainLabel) {
			mainLabel.text = mainText;
			mainLabelShadow.text = mainText;
		}

		if (hasSecondaryLabel) {
			secondaryLabel.text = secondaryText;
			secondaryLabelShadow.text = secondaryText;
		}
	}

	static private void SetSingleColorToBuffer (Color32[] buffer, Color32 color)
    {
		for (int i = 0, iCount = buffer.Length; i != iCount; ++i) {
			buffer[i] = color;
		}
	}

	private void SetMeshColors (Color32 color)
    {
		SetSingleColorToBuffer(vertexColorBuffer, color);
		chordBlockMesh.colors32 = vertexColorBuffer;
	}

	public void SetColor (Color32 color)
    {
		// Starting from the last applied colour lets a fade interrupted midway continue smoothly
		// instead of jumping back.
		startColor = previouslySetColor;
		targetColor = color;
		colorFade = 0;
		nextApplicableColorFade = 0;
	}

	private void Update ()
    {
		if (colorFade < 1) {
			
			// At 6 units per second a full fade lasts about a sixth of a second.
			colorFade += (Time.smoothDeltaTime * 6);
			
			// Overshooting 1 snaps to the exact target, and the next frame's check stops further
			// updates.
			if (colorFade >= 1) {
				previouslySetColor = targetColor;
				nextApplicableColorFade = colorFade;
			} else if (colorFade > nextApplicableColorFade) {
				previouslySetColor = Color32.Lerp(startColor, targetColor, colorFade);
				nextApplicableColorFade = colorFade + 0.1f;
			}

			SetMeshColors(previouslySetColor);
		}
	}
}
