/*
 * Fills the ready screen labels from the static level state in Games each time the screen is
 * enabled, and plays its Ready animation; its two public methods forward to Games.
 */
using UnityEngine;

public class ReadyScreen : MonoBehaviour 
{
	public Games games;
	
	public UILabel levelLabel;
	public UILabel packLabel;
	
	void OnEnable()
	{
		Show();
	}
	
	void Show()
	{
		if(Games.levelNumber < 100)
		{
			packLabel.text = Localization.Get("chordPack" + Games.packNumber);
			// Levels are shown one-based: levelNumber 0 displays as level 1.
			levelLabel.text = Localization.Get("lvl") + " " + (Games.levelNumber + 1);
		}
		else
		{
			packLabel.text = Localization.Get("chordPackCustom");
			levelLabel.text = " ";
		}
		
        gameObject.SetActive(true);
        animation.Play("Ready", PlayMode.StopAll);
	}
	
	public void PlayReadySound()
	{
		games.PlayReadySound();
	}
	
	public void CloseReadyScreen() 
	{
    	games.CloseReadyScreen();
    }
}
