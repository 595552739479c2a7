/*
 * Dips a block below its rest height and lets it rise back. A positive bounceDepth means idle, a
 * negative one moves the block there and rises by one unit per second, and reaching zero resets it
 * to y 0 and idle. A depth of -0.5 returns in about half a second, while positive depths do
 * nothing.
 */
using UnityEngine;

public class TabBlockBouncer : MonoBehaviour
{
	private Transform transformToBounce;
	private float bounceDepth = 1f;
	
	private void Awake()
	{
		transformToBounce = transform;
	}
	
	public void DoVerticalBounce(float bounceDepth)
	{
		this.bounceDepth = bounceDepth;
	}
	
	private void OnEnable()
	{
		// Resetting on enable starts reused blocks level and idle.
		StopAllCoroutines();
		ResetBouncePosition();
	}
	
	private void Update()
	{
		if(bounceDepth > 0f)
		{
			return;	
		}
		else if(bounceDepth < 0f)
		{
			GameObjectUtility.SetTransformLocalPositionY(bounceDepth, transformToBounce);
			bounceDepth+= Time.smoothDeltaTime;
			if(bounceDepth > 0f)
			{
				bounceDepth = 0f;	
			}
		}
		else
		{
			ResetBouncePosition();	
		}
	}
	
	private void ResetBouncePosition()
	{
		GameObjectUtility.SetTransformLocalPositionY(0f, transformToBounce);
		bounceDepth = 1f;
	}
}
