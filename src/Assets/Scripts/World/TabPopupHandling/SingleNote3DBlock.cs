/*
 * Draws one note as three rectangle meshes — start cap, middle and end cap — laid along local x to
 * a requested width, with a fret label and an expression child placed from that width.
 * SetNoteWidth splits the width through GetMeshWidths, moves vertices through MeshWithVertices and
 * hides unused parts. SetNoteColor starts a color fade that Update advances, writing one color to
 * every vertex of all three meshes through a static buffer shared by all instances.
 */
using UnityEngine;

public class SingleNote3DBlock : MonoBehaviour
{
	public TextMesh fretLabel;
	public TextMesh fretLabelShadow;
	
	public GameObject start;
	public GameObject middle;
	public GameObject end;
	
	/// <summary>
	/// Shared by every block; both caps get this width unless the note is too short.
	/// </summary>
	private static float capWidth = 0.5f; //magic number correct for 90deg camera.
	
	public SingleNote3DExpression expression;
	
	private MeshWithVertices startMesh;
	private MeshWithVertices middleMesh;
	private MeshWithVertices endMesh;
	
	/// <summary>
	/// Sized from the first block's start mesh; Mesh.colors32 needs one entry per vertex, so every
	/// start, middle and end mesh must have that vertex count.
	/// </summary>
	private static Color32[] vertexColorBuffer;
		
	private void Awake()
	{
		// MeshFilter.mesh gives this renderer its own mesh instance, so vertex edits here do not
		// change other blocks.
		startMesh = new MeshWithVertices(start.GetComponent<MeshFilter>().mesh);
		middleMesh = new MeshWithVertices(middle.GetComponent<MeshFilter>().mesh);
		endMesh = new MeshWithVertices(end.GetComponent<MeshFilter>().mesh);
		
		if(vertexColorBuffer == null)
		{
			vertexColorBuffer = new Color32[startMesh.mesh.vertexCount];
		}
	}
	
	private static void SetSingleColorToBuffer(Color32[] buffer, Color32 color)
	{
		int length = buffer.Length;
		for(int i = 0; i != length; i++)
		{
			buffer[i] = color;
		}
	}
	
	private void SetMeshColors(Color32 color)
	{		
		SetSingleColorToBuffer(vertexColorBuffer, color);
		
		startMesh.mesh.colors32 = vertexColorBuffer;
		middleMesh.mesh.colors32 = vertexColorBuffer;
		endMesh.mesh.colors32 = vertexColorBuffer;
	}
	
	public void SetFretLabelText(string labelText)
	{
		fretLabel.text = labelText;
		fretLabelShadow.text = labelText;
		float characterSize = 0.2f;
		// A two-character label shrinks only when the label sits left of 0.5, which SetNoteWidth
		// sets for notes narrower than 1, so width should be set before the label text.
		if(labelText.Length > 1)
		{
			if(fretLabel.transform.localPosition.x < 0.5f) //0.5f position is correct because tab blocks snap to even beats
			{
				characterSize = 0.16f;	
			}
		}
		
		fretLabel.characterSize = characterSize;
		fretLabelShadow.characterSize = characterSize;
	}
	
	/// <summary>
	/// Ensures that the start and end caps are always the same width throughout rounded notes
	/// and that the middle section is 0 width instead of negative on notes smaller than 1 caps width
	/// </summary>
	/// <returns>
	/// The mesh widths. x (start), y (middle), z (end)
	/// </returns>
	/// <param name='totalWidth'></param>
	/// <param name='useStartCap'></param>
	/// <param name='useEndCap'></param>
	private Vector3 GetMeshWidths(float totalWidth, bool useStartCap, bool useEndCap)
	{
		float meshMiddleWidth = totalWidth;
		
		if(useStartCap)
		{
			meshMiddleWidth -= capWidth;
		}
		
		if(useEndCap)
		{
			meshMiddleWidth -= capWidth;
		}

		Vector3 meshWithWidths = new Vector3(useStartCap?capWidth : 0f, 
											meshMiddleWidth, 
											useEndCap?capWidth : 0f);
		
		// Caps share the shortfall: width 0.6 with both caps leaves middle -0.4, so each cap
		// becomes 0.5 - 0.2 = 0.3; width 0.3 with only a start cap gives a start cap of 0.3.
		if(meshMiddleWidth < 0f)
		{
			meshWithWidths.y = 0f;
			if(useStartCap && useEndCap)
			{
				float overlapAmount = (0.5f * meshMiddleWidth);
				meshWithWidths.x += overlapAmount;
				meshWithWidths.z += overlapAmount;
			}
			else if(useStartCap)
			{
				meshWithWidths.x += meshMiddleWidth;
			}
			else if(useEndCap)
			{
				meshWithWidths.z += meshMiddleWidth;
			}
		}
		
		return meshWithWidths;
	}
	
	/// <summary>
	/// Places the start cap at 0, the middle right after it and the end cap after both, then
	/// positions the fret label and expression from the total width.
	/// </summary>
	public void SetNoteWidth(float width, bool useStartCap = true, bool useEndCap = true)
	{		
		Vector3 meshWithWidths = GetMeshWidths(width, useStartCap, useEndCap);
		float meshMiddleWidth = meshWithWidths.y;
		bool middleUsed = meshMiddleWidth>0f;
		
		if(useStartCap)
		{
			SetRectangleMeshWidth(startMesh, meshWithWidths.x);
		}
		
		if(middleUsed)
		{
			GameObjectUtility.SetTransformLocalPositionX(meshWithWidths.x, middle.transform);
			SetRectangleMeshWidth(middleMesh, meshWithWidths.y);
		}
		
		if(useEndCap)
		{
			GameObjectUtility.SetTransformLocalPositionX(meshWithWidths.x + meshWithWidths.y, end.transform);
			SetRectangleMeshWidth(endMesh, meshWithWidths.z);
		}
		
		start.SetActive(useStartCap);
		middle.SetActive(middleUsed);
		end.SetActive(useEndCap);
		
		//update the labels to be positioned appropriately
		float fretLabelWidth = width * 0.5f;
		// The label goes at half the width, never beyond 0.5.
		if(fretLabelWidth > 0.5f)
		{
			fretLabelWidth = 0.5f; //max of 0.5, which is the first doable 16th note
		}
		GameObjectUtility.SetTransformLocalPositionX(fretLabelWidth, fretLabel.transform);
		
		//expression label position
		//from 2x2 to 1x2, the position goes from center to left
		float exPos = 0.5f * (width - 1f) + 1f;
		if(width < 1f)
		{
			exPos = width;
		}
		GameObjectUtility.SetTransformLocalPositionX(exPos, expression.transform);
		
		//expression label arc width
		float expressionLabelWidth = width - 0.8f;
		expression.SetArcWidth(expressionLabelWidth);
	}
	
	/// <summary>
	/// Only vertices 0 and 3 move, so the rectangle stretches from its fixed edge to x = width;
	/// Update then writes the cached vertices back and refreshes the bounds.
	/// </summary>
	private void SetRectangleMeshWidth(MeshWithVertices mesh, float width)
	{
		Vector3[] meshVertices = mesh.vertices;
		
		Vector3 newPos = meshVertices[0];
		newPos.x = width;
		meshVertices[0] = newPos;
		
		newPos = meshVertices[3];
		newPos.x = width;
		meshVertices[3] = newPos;
		
		mesh.Update();
	}
	
	/// <summary>
	/// Keeps its own vertex array so widths can be edited and written back without reading the mesh
	/// again.
	/// </summary>
	class MeshWithVertices
	{
		public readonly Mesh mesh;
		public readonly Vector3[] vertices;
		
		public MeshWithVertices(Mesh mesh)
		{
			this.mesh = mesh;
			this.vertices = mesh.vertices;
		}
		
		public void Update()
		{
			mesh.vertices = vertices;
			mesh.RecalculateBounds();
		}
	}
	
	private Color32 targetColor;
	/// <summary>
	/// Starts a fade from the last applied color. Passing false changes the displayed color without
	/// touching originalColor or the label background, which is the new color mixed halfway with
	/// black.
	/// </summary>
	public void SetNoteColor(Color32 color, bool updateOriginal = true)
	{
		startColor = previouslySetColor;
		targetColor = color;
		colorFade = 0f;
		
		nextApplicableColorFade = 0f;
		
		if(updateOriginal)
		{
			originalColor = color;
			Color32 labelColor = Color32.Lerp(originalColor, Color.black, 0.5f);
			if(expression != null)
			{
				expression.SetLabelBgColor(labelColor);
			}
		}
	}
	
	private Color32 startColor;
	private Color32 previouslySetColor;
	private Color32 originalColor;
	/// <summary>
	/// Starting both at 1 keeps Update idle until the first SetNoteColor.
	/// </summary>
	private float colorFade = 1f;
	private float nextApplicableColorFade = 1f;
	
	private void Update()
	{
		if(colorFade < 1f)
		{
			// At 6 per second a fade takes about a sixth of a second.
			colorFade += (Time.smoothDeltaTime * 6f);
			if(colorFade >= 1f)
			{
				previouslySetColor = targetColor;
				nextApplicableColorFade = colorFade;
			}
			else if(colorFade > nextApplicableColorFade)
			{
				previouslySetColor = Color32.Lerp(startColor, targetColor, colorFade);
				nextApplicableColorFade = colorFade + 0.1f;
			}
			
			SetMeshColors(previouslySetColor);
		}
	}
}
