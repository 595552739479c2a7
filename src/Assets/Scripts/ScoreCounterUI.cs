/*
 * Counts the displayed score up from zero to a target while a looping sound plays, then stops the
 * loop and plays a scale animation.
 */
using UnityEngine;
using System.Collections;

public class ScoreCounterUI : MonoBehaviour 
{
	public WinUI winUI;
	public UILabel scoreLabel;
	
	private int score = 0;
	private int addScore = 0;
	
    private void Start()
    {
        scoreLabel.text = "0";
    }

    public void SetValue(int value)
    {
        scoreLabel.text = string.Empty + value;
    }

    public void UpdateScore(int newScore)
    {
        audio.loop = true;
        score = 0;
        addScore = newScore;

        if(score == newScore)
            return;

        // After 0.2 s, Add runs every 0.04 s and adds one per tick, so a score of 50 takes about 2
        // s to reach.
        InvokeRepeating("Add", 0.2f, 0.04f);
        StartCoroutine(StartSound());
    }

    IEnumerator StartSound()
    {
        yield return new WaitForSeconds(0.2f);

        audio.Play();
    }
    
    void Add()
    {
        // Reaching the target turns off looping so the current clip ends, stops the repeat and
        // plays the scale animation.
        if(score >= addScore)
        {
            audio.loop = false;
            CancelInvoke("Add");
            ScaleScore();
        }
        else
        {
            score++;
            scoreLabel.text = string.Empty + score;
        }
    }

    void ScaleScore()
    {
        animation["ScaleScore"].speed = 1.5f;
        animation.Play("ScaleScore", PlayMode.StopAll);
    }
}
