using UnityEngine;

// The end screen's accuracy: counts up on its label to the percentage set.
public class AccuracyTextAnimator : MonoBehaviour
{
	public float countSeconds = 1f;

	private int percentage;
	private float shown;

	// Set before the end screen shows, so looked up when needed.
	private UILabel label { get { return GetComponent<UILabel>(); } }

	public void SetPercentage(int value)
	{
		percentage = value;
		shown = 0f;
		label.text = "0%";
	}

	void Update()
	{
		shown = Mathf.MoveTowards(shown, percentage, Time.deltaTime * 100f / countSeconds);
		label.text = Mathf.RoundToInt(shown) + "%";
	}
}
