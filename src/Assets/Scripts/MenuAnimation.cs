/*
 * Slides a menu panel in or out by easing an NGUI UIAnchor's relativeOffset from a start value to
 * an end value. Callers start OpenCoroutine or CloseCoroutine, which pick directions for a Menu
 * type, wait briefly, and then set move, endValue, step and finished. FixedUpdate then eases
 * toward the end value until it settles. The box object is on while an animation runs, and a
 * finished close also deactivates this object.
 */
using System.Collections;
using UnityEngine;

public class MenuAnimation : MonoBehaviour
{
	private enum Direction
	{
		Top,
		Bottom,
		Left,
		Right,
	}

	public enum Menu
	{
		Settings,
		Key,
		Tunings1,
		Tunings2,
		Guitar,
		Custom1,
		Custom2,
		Guitar2,
		Convention,
		Convention2,
		Tunings3,
	}

	/// <summary>
	/// Set per Menu by the coroutines; a type with no case in the called coroutine keeps the
	/// directions from the previous call.
	/// </summary>
	Direction openFrom = Direction.Left;
	Direction closeTo = Direction.Left;

	UIAnchor anchor;
	UIWidget widget;

	/// <summary>
	/// Starts false with move and endValue at 0, so the first FixedUpdate settles at once, sets a
	/// zero offset and hides box.
	/// </summary>
	bool finished = false;
	int endValue;
	/// <summary>
	/// Offset in hundredths of relativeOffset, so ±100 becomes ±1.
	/// </summary>
	float move;
	float step;

	public GameObject box;

	void Awake()
	{
		anchor = transform.GetComponent<UIAnchor>();
		widget = transform.GetComponent<UIWidget>();
	}

	void Start()
	{
		anchor.relativeOffset = new Vector2(0, 0);
	}

	void FixedUpdate()
	{
		if (!finished)
		{
			// step grows by 0.025 each fixed step and is the Lerp factor, so motion eases out and
			// reaches endValue by the 40th step at the latest. For example, opening from Left,
			// -100 becomes -97.5 and then -92.625 (t = 0.05).
			step += 0.025f;
			move = Mathf.Lerp(move, endValue, step);

			switch (openFrom)
			{
				case Direction.Left:
				case Direction.Right:
					anchor.relativeOffset = new Vector2(move*0.01f, 0);
					break;
				case Direction.Top:
				case Direction.Bottom:
					anchor.relativeOffset = new Vector2(0, move*0.01f);
					break;
			}

			if (Mathf.Abs(move - endValue) < 0.05f)
			{
				finished = true;

				// Snaps to the exact end so the last remainder under 0.05 does not stay in the
				// offset.
				switch (openFrom)
				{
					case Direction.Left:
					case Direction.Right:
						anchor.relativeOffset = new Vector2(endValue*0.01f, 0);
						break;
					case Direction.Top:
					case Direction.Bottom:
						anchor.relativeOffset = new Vector2(0, endValue*0.01f);
						break;
				}

				// Only a close ends away from 0, so an open leaves the object active and a close
				// deactivates it.
				if (endValue != 0) gameObject.SetActive(false);
				box.SetActive(false);
			}
		}
	}

	public IEnumerator CloseCoroutine(Menu type)
	{
		box.SetActive(true);

		switch (type)
		{
			case MenuAnimation.Menu.Settings:
				openFrom = MenuAnimation.Direction.Left;
				closeTo = MenuAnimation.Direction.Left;
				break;
			case MenuAnimation.Menu.Tunings1:
				openFrom = MenuAnimation.Direction.Right;
				closeTo = MenuAnimation.Direction.Right;
				break;
			case MenuAnimation.Menu.Tunings2:
				openFrom = MenuAnimation.Direction.Left;
				closeTo = MenuAnimation.Direction.Left;
				break;
			case MenuAnimation.Menu.Tunings3:
				openFrom = MenuAnimation.Direction.Right;
				closeTo = MenuAnimation.Direction.Left;
				break;
			case MenuAnimation.Menu.Key:
				openFrom = MenuAnimation.Direction.Left;
				closeTo = MenuAnimation.Direction.Left;
				break;
			case MenuAnimation.Menu.Guitar:
				openFrom = MenuAnimation.Direction.Right;
				closeTo = MenuAnimation.Direction.Right;
				break;
            case MenuAnimation.Menu.Guitar2:
                openFrom = MenuAnimation.Direction.Right;
                closeTo = MenuAnimation.Direction.Left;
                break;
			case MenuAnimation.Menu.Convention:
				openFrom = MenuAnimation.Direction.Right;
				closeTo = MenuAnimation.Direction.Right;
				break;
            case MenuAnimation.Menu.Convention2:
                openFrom = MenuAnimation.Direction.Right;
                closeTo = MenuAnimation.Direction.Left;
                break;
			case MenuAnimation.Menu.Custom1:
				openFrom = MenuAnimation.Direction.Right;
				closeTo = MenuAnimation.Direction.Right;
				break;
			case MenuAnimation.Menu.Custom2:
				openFrom = MenuAnimation.Direction.Right;
				closeTo = MenuAnimation.Direction.Left;
				break;
		}

		yield return new WaitForSeconds(0.1f);

		// A close always starts from offset 0 and heads to ±100; Right and Top go positive, Left
		// and Bottom go negative.
		switch (closeTo)
		{
			case Direction.Left:
				move = 0;
				endValue = -100;
				break;
			case Direction.Right:
				move = 0;
				endValue = 100;
				break;
			case Direction.Top:
				move = 0;
				endValue = 100;
				break;
			case Direction.Bottom:
				move = 0;
				endValue = -100;
				break;
		}

		finished = false;
		step = 0;
		anchor.relativeOffset = new Vector2(0, 0);
		// After the frame ends, a disabled anchor is re-enabled with runOnlyOnce off so it keeps
		// applying relativeOffset while FixedUpdate changes it.
		yield return new WaitForEndOfFrame();
		if (!anchor.enabled)
		{
			anchor.runOnlyOnce = false;
			anchor.enabled = true;
		}
	}

	public IEnumerator OpenCoroutine(Menu type)
	{
		box.SetActive(true);

		switch (type)
		{
			case MenuAnimation.Menu.Settings:
				openFrom = MenuAnimation.Direction.Left;
				closeTo = MenuAnimation.Direction.Left;
				break;
			case MenuAnimation.Menu.Tunings1:
				openFrom = MenuAnimation.Direction.Right;
				closeTo = MenuAnimation.Direction.Left;
				break;
			case MenuAnimation.Menu.Tunings2:
				openFrom = MenuAnimation.Direction.Left;
				closeTo = MenuAnimation.Direction.Left;
				break;
			case MenuAnimation.Menu.Key:
				openFrom = MenuAnimation.Direction.Left;
				closeTo = MenuAnimation.Direction.Left;
				break;
			case MenuAnimation.Menu.Guitar:
				openFrom = MenuAnimation.Direction.Right;
				closeTo = MenuAnimation.Direction.Left;
				break;
			case MenuAnimation.Menu.Custom1:
				openFrom = MenuAnimation.Direction.Right;
				closeTo = MenuAnimation.Direction.Right;
				break;
			case MenuAnimation.Menu.Custom2:
				openFrom = MenuAnimation.Direction.Right;
				closeTo = MenuAnimation.Direction.Left;
				break;
		}

		yield return new WaitForSeconds(0.1f);

		switch (openFrom)
		{
			case Direction.Left:
				move = -100;
				endValue = 0;
				// The start offset (move × 0.01) is applied at once, so the panel is not seen at
				// its resting place before the first FixedUpdate.
				anchor.relativeOffset = new Vector2(-1, 0);
				break;
			case Direction.Right:
				move = 100;
				endValue = 0;
				anchor.relativeOffset = new Vector2(1, 0);
				break;
			case Direction.Top:
				move = 100;
				endValue = 0;
				anchor.relativeOffset = new Vector2(0, 1);
				break;
			case Direction.Bottom:
				move = -100;
				endValue = 0;
				anchor.relativeOffset = new Vector2(0, -1);
				break;
		}

		finished = false;
		step = 0;

		yield return new WaitForEndOfFrame();
		if (!anchor.enabled)
		{
			anchor.runOnlyOnce = false;
			anchor.enabled = true;
		}

		// Made fully visible only after the start offset is in place.
		widget.alpha = 1;
	}
}
