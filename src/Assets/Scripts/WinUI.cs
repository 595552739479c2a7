/*
 * Runs the end-of-level win panel. Show records the chord count, shows the saved best score for
 * levels below 100, hides the stars, high-score banner and buttons, plays the "Win" animation and
 * reveals the buttons two seconds later. ShowScore then counts up the score and starts ShowStars,
 * which reveals stars half a second apart and finally the high-score effect.
 */
using UnityEngine;
using System.Collections;

public class WinUI : MonoBehaviour 
{
    public ScoreCounterUI scoreCounter;
	public UILabel bestScore;
	public GameObject[] stars;
	public GameObject winButtons;
	public GameObject highScore;
	
	public AudioClip[] starSounds;
	public AudioClip blowSound;
	public AudioClip highScoreSound;
	public AudioSource audioSource;
	
	private int chordCount = 0;
	private int bestCount = 0;
	
	public GameObject[] starBlows;
	
	void Start()
	{
	}
	
	public void Show(int newChordAmount)
	{        
		if(Games.levelNumber < 100)
		{
	        // bestCount is read before CheckHighScore runs, so the later chordCount > bestCount
	        // test compares against the best saved before this result.
	        bestCount = PlayerPrefs.GetInt("High_Score_" + Games.levelNumber + "_0_game_" + Games.gameType, 0);
			bestScore.transform.parent.gameObject.SetActive(true);
			bestScore.text = string.Empty + bestCount;
			
			chordCount = newChordAmount;
			
	        HighScore.CheckHighScore(Games.levelNumber, chordCount);
		}
		else
		{
			chordCount = newChordAmount;
			// With a best of 0, any count that reaches ShowStars (above 1) triggers the high-score
			// effect.
			bestCount = 0;
			bestScore.transform.parent.gameObject.SetActive(false);
		}
		
		foreach(GameObject go in stars)
		{
			go.SetActive(false);
		}
		
		scoreCounter.SetValue(0);
		highScore.SetActive(false);
		winButtons.SetActive(false);

        gameObject.SetActive(true);
        animation.Play("Win", PlayMode.StopAll);
        
        StartCoroutine(ShowWinButtons());
	}

    public void ShowScore()
    {
		scoreCounter.UpdateScore(chordCount);
		
		// Counts of 0 or 1 show neither stars nor the high-score effect.
		if(chordCount > 1)
			StartCoroutine(ShowStars(chordCount));
    }


    void ShowHighScore()
    {
		highScore.SetActive(true);
		highScore.animation.Play("HighScore");

		StartCoroutine(PlayBlowSound());
		StartCoroutine(HighScoreSound());
    }
	
	IEnumerator HighScoreSound()
	{
		yield return new WaitForSeconds(0.35f);
		audioSource.PlayOneShot(highScoreSound);
	}
	
	IEnumerator PlayBlowSound()
	{
		yield return new WaitForSeconds(0.20f);
		
		audioSource.PlayOneShot(blowSound);
		
		Transform t = highScore.transform.Find("StarBlow");
		
		if(t != null)
			t.particleSystem.Play();
	}
	
	IEnumerator ShowWinButtons()
	{
		yield return new WaitForSeconds(2);
		
		winButtons.SetActive(true);
		// Levels 11 and above hide the Next button.
		if(Games.levelNumber >= 11)
			winButtons.transform.Find("Next").gameObject.SetActive(false);
		else	
	        winButtons.transform.Find("Next").gameObject.SetActive(true);
	}

    void ShowStar(int index)
    {
		// The stars, starBlows and starSounds arrays share one index, so each needs an entry for
		// every star shown.
		audioSource.PlayOneShot(starSounds[index]);
		
        stars[index].SetActive(true);
        stars[index].animation.Play("Star");
		starBlows[index].SetActive(true);
		starBlows[index].particleSystem.Play();
    }
	
    IEnumerator ShowStars(int chord)
    {             
		// A starCount of 3 shows star 0 at once, star 1 after 0.5s and star 2 after 1.0s. Values
		// of 0 or less show none, and values above 5 still show only five.
		int starCount = HighScore.HowManyStars(Games.gameType, chord);

		if (starCount - 1 >= 0)
		{
			if(starCount - 1 >= 0)
				ShowStar(0);

			if (starCount - 1 >= 1)
			{
				yield return new WaitForSeconds(0.5f);
				
				ShowStar(1);
			}
			
			if (starCount - 1 >= 2)
			{
				yield return new WaitForSeconds(0.5f);
				
				ShowStar(2);
			}
			
			if (starCount - 1 >= 3)
			{
				yield return new WaitForSeconds(0.5f);
				
				ShowStar(3);
			}
			
			if (starCount - 1 >= 4)
			{
				yield return new WaitForSeconds(0.5f);
				
				ShowStar(4);
			}
		}
		
		if(chordCount > bestCount)
		{
			yield return new WaitForSeconds(0.5f);
		
			ShowHighScore();
		}
    }
}
