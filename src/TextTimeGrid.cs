/*
 * Shows a row of text labels cloned from a hidden prototype, destroying and rebuilding the whole
 * pool on each SetTexts call.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextTimeGrid : MonoBehaviour {

	public GameObject textPrototype;
	
	GameObject[] textsPool;
	
	TextMesh[] textMeshReferences;

	void Start ()
    {
		textPrototype.SetActive(false);
	}
	
	public void SetTexts (IList<string> texts, IList<float> xPositions, float yPosition = 0)
    {
		GameObjectUtility.DestroyAllInObjectPool(textsPool);
		// The pool size comes from texts.Count, so xPositions needs at least that many entries.
		GameObjectUtility.InstantiateObjectPool(ref textsPool, textPrototype, texts.Count, true, false);
		textMeshReferences = GameObjectUtility.GetComponentFromEach<TextMesh>(textsPool);
		
		for (int i = 0; i < textsPool.Length; ++i) {
			
			Transform tr = textsPool[i].transform;
			tr.localPosition = new Vector3(xPositions[i], yPosition);
			tr.localEulerAngles = Vector3.zero;
			textMeshReferences[i].text = texts[i];
		}
	}

	public void SetTextColor (int textIndex, Color color)
    {
		// Calls made before the first SetTexts or after ClearTexts are ignored, because the
		// references are null then.
		if (textMeshReferences != null) {
			textMeshReferences[textIndex].color = color;
		}
	}

	public void ClearTexts ()
    {
		GameObjectUtility.DestroyAllInObjectPool(textsPool);
		textMeshReferences = null;
	}
}
