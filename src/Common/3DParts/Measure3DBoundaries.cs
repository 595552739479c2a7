/*
 * Keeps one pooled grid object per bar of the tempo track, placed at the 3D x position of each
 * bar's first beat. Exercise definition changes and recalculated mapper positions both run the
 * same pass, which resizes the pool first and then positions the objects.
 */
using UnityEngine;
using LanleTor;

public class Measure3DBoundaries : MonoBehaviour
{
	public GameObjectTimeGrid grid;
	public PlaybackTimeTo3DPositionMapper timeToPositionMapper;

	private void Start()
	{
		MessageHandler.Register(MessageHandler.MessageType.ExerciseDefinitionChanged, ExerciseDataChanged);

		timeToPositionMapper.OnPositionsRecalculated += HandleOnPositionsRecalculated;
	}

	/// <summary>
	/// ExerciseDataChanged does not read its message arguments, so null values are enough here.
	/// </summary>
	private void HandleOnPositionsRecalculated()
	{
		// Reuse all Message code by faking one.
		ExerciseDataChanged(null, null);
	}

	private void OnDestroy()
	{
		timeToPositionMapper.OnPositionsRecalculated -= HandleOnPositionsRecalculated;

		MessageHandler.Unregister(MessageHandler.MessageType.ExerciseDefinitionChanged, ExerciseDataChanged);
	}

	private void ExerciseDataChanged(Object obj, string info)
	{
		EnsureCorrectPoolSize();

		UpdateMeasurePositions();
	}

	private void EnsureCorrectPoolSize()
	{
		TempoTrack tempoTrack = ExerciseAPI.getTempoTrack();
		if(tempoTrack == null)
		{
			return;
		}

		int[] barStartIndices = tempoTrack.GetBarStartIndices();
		if(barStartIndices == null)
		{
			return;
		}

		int barCount = barStartIndices.Length;
		// A bar count of zero leaves the pool size unchanged; UpdateMeasurePositions hides the
		// pooled objects instead.
		if(grid.PoolSize != barCount && barCount > 0)
		{
			grid.SetPoolSize(barCount);
		}
	}

	private void UpdateMeasurePositions()
	{
		TempoTrack tempoTrack = ExerciseAPI.getTempoTrack();
		if(tempoTrack == null)
		{
			return;
		}

		int[] barStartIndices = tempoTrack.GetBarStartIndices();
		if(barStartIndices == null)
		{
			return;
		}

		int barCount = barStartIndices.Length;
		if(barCount == 0)
		{
			GameObjectUtility.SetActiveForAll(grid.pool, false);
			return;
		}

		// position is the beat position to 3d.
		float[] barXPositions = new float[barCount];
		float[] beatPositions = tempoTrack.GetBeatPositions();
		for(int i = 0; i < barCount; i++)
		{
			// barStartIndices holds indices into the beat positions, and each selected beat
			// position is mapped to an x position by the mapper.
			barXPositions[i] = timeToPositionMapper.GetPositionForPlaybackTime( beatPositions[barStartIndices[i]] );
		}

		grid.SetGameObjectXPositions(barXPositions, new Vector3(0, 10f, 0f), Vector3.zero, new Vector3(0.1f, 20f, 1f));
		// Activation follows positioning, so objects hidden while a track had no bars reappear
		// once bars exist again.
		GameObjectUtility.SetActiveForAll(grid.pool, true);
	}
}
