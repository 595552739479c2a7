using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// Whether the animation will be played or stopped.
	/// </summary>

	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// Tween's enable condition -- what to do if the target game object is inactive.
	/// </summary>

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay,
		IgnoreDisabledState,
	}

	/// <summary>
	/// Tween's disable condition -- what to do with the target game object when the animation finishes.
	/// </summary>

	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}
}
