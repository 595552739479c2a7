/*
 * Muffles the exercise audio with a low-pass filter that tracks the score multiplier. Start adds a
 * disabled filter, waits for the scoring singleton and its score calculator, then subscribes to
 * multiplier changes. The handler only sets a sweep rate in Hz per second, and Update applies it
 * to the cutoff while the source plays. Practice mode resets the filter every frame and ignores
 * multiplier changes.
 */
using UnityEngine;
using System.Collections;

public class ExerciseAudioMuffler : MonoBehaviour
{
	public float minCutoffFrequency = 1000;
	public float maxCutoffFrequency = 18000;

	AudioLowPassFilter audioLowPassFilter;
	float audioLowPassChange = 0;

	AudioSource audioSource;

	private IEnumerator Start()
	{
		if (audioLowPassFilter == null)
        {
			audioLowPassFilter = gameObject.AddComponent<AudioLowPassFilter>();
		}
		audioLowPassFilter.enabled = false;

        // The score calculator may not exist yet on the first frames, so the subscription waits
        // for it.
        while (SingletonBehaviour<ScoringHandler>.Instance == null || SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator == null)
            yield return null;
        
        audioSource = GetComponent<AudioSource>();
        SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator.OnScoreMultiplierChanged += HandleOnScoreMultiplierChanged;
	}

    void OnDestroy()
    {
        if (SingletonBehaviour<ScoringHandler>.Instance != null && SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator != null)
            SingletonBehaviour<ScoringHandler>.Instance.scoreCalculator.OnScoreMultiplierChanged -= HandleOnScoreMultiplierChanged;
    }

	void HandleOnScoreMultiplierChanged(int currentMultiplier)
    {
        if (SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode)
            return;

        // A multiplier above 2 opens the filter at 4000 Hz/s, and anything lower closes it at
        // 12000 Hz/s; for example, from 18000 Hz the cutoff reaches the 1000 Hz floor after about
        // 1.4 s.
        if(currentMultiplier > 2)
        {
            audioLowPassChange = 4000;
        }
        else
        {
            audioLowPassChange = -12000;
        }
	}

	void Update()
    {
		if(SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode)
        {
            ResetMuffling();
            return;
        }

		if (audioSource == null)
			return;
		
		if (!audioSource.isPlaying)
			return;

		// The rate is scaled by frame time, so the sweep speed does not depend on frame rate.
		float targetValue = audioLowPassFilter.cutoffFrequency + Time.deltaTime * audioLowPassChange;
		audioLowPassFilter.cutoffFrequency = Mathf.Clamp(targetValue, minCutoffFrequency, maxCutoffFrequency);

		// Near the top of the range the filter is switched off rather than left running at an
		// inaudible cutoff; with the defaults, it stays on below 17990 Hz.
		bool mustEnableFilter = audioLowPassFilter.cutoffFrequency < maxCutoffFrequency - 10;
		if (mustEnableFilter != audioLowPassFilter.enabled)
			audioLowPassFilter.enabled = mustEnableFilter;
	}

    private void ResetMuffling()
    {
        audioLowPassFilter.enabled = false;
        audioLowPassFilter.cutoffFrequency = maxCutoffFrequency;
        audioLowPassChange = 0;
    }
}
