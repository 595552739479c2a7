/*
 * Keeps a list of pooled SingleNote3DBlock children for one group of notes, grown or shrunk by
 * ReserveNotes, and forwards per-note positions, labels, colors and widths to them by index. The
 * array-taking setters read one entry per block, so they need arrays at least as long as the list,
 * and ReserveNotes should be called with the note count first.
 */
using UnityEngine;
using System.Collections.Generic;

public class SingleNoteGroup : MonoBehaviour
{
	public GameObjectPool singleNoteBlockPool;
	
	public List<SingleNote3DBlock> SingleNote3DBlocks
	{
		get;
		private set;
	}
	
	void Awake()
	{
		SingleNote3DBlocks = new List<SingleNote3DBlock>();
	}
	
	private SingleNote3DBlock GetNoteBlockInstance()
	{
		GameObject go = singleNoteBlockPool.GetFromPool();
		Transform goTransform = go.transform;
		// A pooled object may keep the transform from its last use, so it is reparented and reset
		// here.
		goTransform.parent = transform;
		goTransform.localScale = Vector3.one;
		goTransform.localPosition = Vector3.zero;
		SingleNote3DBlock noteBlock = go.GetComponent<SingleNote3DBlock>();
		// Enabling the block lets its Update run color fades again.
		noteBlock.enabled = true;
		
		return noteBlock;
	}
	
	private void ReleaseNoteBlockInstance(SingleNote3DBlock block)
	{
		GameObject go = block.gameObject;
		// Disabled before returning to the pool so its Update stops.
		block.enabled = false;
		singleNoteBlockPool.ReturnToPool(go);
		go.transform.localPosition = Vector3.zero;
	}
	
	public void SetNoteZPositions(float[] zPositions)
	{
		for(int i = 0, length = SingleNote3DBlocks.Count; i < length; ++i)
		{
			GameObjectUtility.SetTransformLocalPositionZ(zPositions[i], SingleNote3DBlocks[i].GetComponent<Transform>());
		}
	}
	
	public void SetNoteLabels(string[] labels)
	{
		for(int i = 0, length = SingleNote3DBlocks.Count; i < length; ++i)
		{
			SingleNote3DBlocks[i].SetFretLabelText(labels[i]);
		}
	}
	
	public void SetNoteColors(Color32[] colors)
	{
		for(int i = 0, length = SingleNote3DBlocks.Count; i < length; ++i)
		{
			SingleNote3DBlocks[i].SetNoteColor(colors[i]);
		}		
	}
	
	public void SetOneColorForAllNotes(Color32 color)
	{
		for(int i = 0, length = SingleNote3DBlocks.Count; i < length; ++i)
		{
			SingleNote3DBlocks[i].SetNoteColor(color);
		}
	}
	
	public void SetNotesWidth(float width)
	{
		for(int i = 0, length = SingleNote3DBlocks.Count; i < length; ++i)
		{
			SingleNote3DBlocks[i].SetNoteWidth(width);
		}
	}
	
	/// <summary>
	/// Releases from the end first and appends new blocks at the end, so leading blocks keep their
	/// state; going from 5 to 3 releases indices 4 and 3.
	/// </summary>
	public void ReserveNotes(int noteCount)
	{
		while(noteCount < SingleNote3DBlocks.Count)
		{
			int blockIndex = SingleNote3DBlocks.Count - 1;
			SingleNote3DBlock block = SingleNote3DBlocks[blockIndex];
			SingleNote3DBlocks.RemoveAt(blockIndex);
			ReleaseNoteBlockInstance(block);
		}
		
		while(noteCount > SingleNote3DBlocks.Count)
		{
			SingleNote3DBlock noteBlock = GetNoteBlockInstance();
			SingleNote3DBlocks.Add(noteBlock);
		}
		
	}
	
}
