/*
 * Fades currentColor toward a color chosen from the score multiplier, practice mode or the
 * no-feedback setting. Each handler ends in BeginFade, which records the present color as the
 * start, resets currentFade and enables the component. Update then advances the fade and disables
 * the component once it finishes, so Update runs only while a fade is in progress. The multiplier
 * listener is attached by a coroutine that waits for the ScoringHandler singleton, and OnDestroy
 * detaches all three handlers.
 */
using UnityEngine;
using System.Collections;

public class ScoreMultiplierColorChanger : MonoBehaviour
{
	public Color poorColor = Color.red;
	public Color badColor = Color.magenta;
	public Color okColor = Color.yellow;
	public Color goodColor = Color.green;
	public Color onFireColor = Color.gray;
	public Color practiceModeColor = Color.cyan;
	public Color noFeedbackToUserColor = Color.gray;
	private Color targetColor;
	public Color currentColor;
	private Color fadeStartColor;
	public float fadeSpeed = 2f;
	public float currentFade = 1f;
	
	/// <summary>
	/// Remembered so that leaving practice mode can restore the multiplier's color.
	/// </summary>
	private int lastSetMultiplier;
	
	private void Start()
	{
		// currentFade starts at 1, so the first Update clamps it, sets currentColor straight to
		// goodColor and disables the component.
		targetColor = goodColor;
		
		MainGameplayController.OnPracticeModeEnabled += HandleOnPracticeModeEnabled;
		MainGameplayController.OnNoUserFeedbackChanged += HandleOnNoUserFeedbackChanged;
		
		// The ScoringHandler singleton is far away in the hierarchy, and we can't expect it to exist on enable/start.
		SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(HookUpScoreMultiplierChangeListener());
	}
	
	private IEnumerator HookUpScoreMultiplierChangeListener()
	{
		yield return null;
		
		// Polls once per frame until the singleton exists.
		while(SingletonBehaviour<ScoringHandler>.Instance == null)
		{
			yield return null;
		}
		
		// Unity's overloaded comparison reports a destroyed component as null, so no handler is
		// attached after this object is gone.
		if(this != null)
		{
			SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator.OnScoreMultiplierChanged += HandleOnScoreMultiplierChanged;
		}
	}
	
	private void HandleOnNoUserFeedbackChanged(bool parameter)
	{
		// The flag argument is ignored; the handler re-runs the same priority check used for
		// practice mode.
		HandleOnPracticeModeEnabled(SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode);
	}
	
	private void HandleOnPracticeModeEnabled(bool inPracticeMode)
	{
		// No-feedback takes priority over practice mode, which takes priority over the multiplier
		// color.
		if(SingletonBehaviour<MainGameplayController>.Instance.NoFeedbackToUser)
		{
			BeginFade(currentColor, noFeedbackToUserColor);
		}
		else if(inPracticeMode)
		{
			BeginFade(currentColor, practiceModeColor);
		}
		else
		{
			HandleOnScoreMultiplierChanged(lastSetMultiplier);
		}
	}
	
	private void BeginFade(Color startColor, Color targetColor)
	{
		fadeStartColor = startColor;
		this.targetColor = targetColor;
		currentFade = 0;
		this.enabled = true;
	}
	
	private void HandleOnScoreMultiplierChanged(int currentMultiplier)
	{
		// Multiplier changes arriving in practice mode are neither shown nor stored in
		// lastSetMultiplier.
		if(SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode)
		{
			return;
		}
		
		lastSetMultiplier = currentMultiplier;
		
		// Multipliers above 5 have no branch and fade to black.
		Color multiplierColor = Color.black;
		if(currentMultiplier <= 1)
		{
			multiplierColor = poorColor;
		}
		else if(currentMultiplier == 2)
		{
			multiplierColor = badColor;
		}
		else if(currentMultiplier == 3)
		{
			multiplierColor = okColor;
		}
		else if(currentMultiplier == 4)
		{
			multiplierColor = goodColor;
		}
		else if(currentMultiplier == 5)
		{
			multiplierColor = onFireColor;
		}
		
		if(SingletonBehaviour<MainGameplayController>.Instance.NoFeedbackToUser)
		{
			multiplierColor = noFeedbackToUserColor;
		}
		
		BeginFade(currentColor, multiplierColor);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// With fadeSpeed 2 a fade lasts about half a second.
		currentFade += fadeSpeed * Time.deltaTime;
		bool reachedTarget = currentFade > 1f;
		if(reachedTarget)
		{
			currentFade = 1;
			this.enabled = false;
		}
		
		this.currentColor = Color.Lerp(fadeStartColor, targetColor, currentFade);
	}
	
	void OnDestroy()
	{
		// Both checks guard against the scoring objects being destroyed first.
		if(SingletonBehaviour<ScoringHandler>.Instance != null)
		{
			if(SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator != null)
			{
				SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator.OnScoreMultiplierChanged -= HandleOnScoreMultiplierChanged;
			}
		}
		
		MainGameplayController.OnPracticeModeEnabled -= HandleOnPracticeModeEnabled;
		MainGameplayController.OnNoUserFeedbackChanged -= HandleOnNoUserFeedbackChanged;
	}
}
