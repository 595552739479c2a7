using UnityEngine;

// A heart (a life) of the song screen: shown while it is held, fading out when it is lost and back in when won.
public class LoseHeartAnimation : MonoBehaviour
{
	public float fadeSeconds = 0.3f;

	private UIWidget heart;
	private float targetAlpha = 1f;

	void Awake()
	{
		heart = GetComponent<UIWidget>();
	}

	public void ResetHeart()
	{
		targetAlpha = 1f;
		heart.alpha = 1f;
	}

	public void PlayLoseHeart()
	{
		targetAlpha = 0f;
	}

	public void PlayGetHeart()
	{
		targetAlpha = 1f;
	}

	void Update()
	{
		heart.alpha = Mathf.MoveTowards(heart.alpha, targetAlpha, Time.deltaTime / fadeSeconds);
	}
}
