/*
 * Runs the in-game HUD: it shows the remaining lives as heart objects, opens the pause menu and
 * shows the end screen. Init supplies the 3D gameplay part, pause menu and end screen. Start
 * caches ScoringHandler, which Update then polls every frame.
 */
using UnityEngine;

public class YSMainScreen : MonoBehaviour
{
	private YSPauseMenu pauseMenu;

	private YSEndScreen endScreen;

	private YSMainGamePlay ys3dPart;

	private ScoringHandler scoringHandler;

	public UISprite handIcon;

	public GameObject[] hearts;

	public bool loadingSong;

	private int oldHearts;

	private int newHearts;

	public void Init(YSMainGamePlay ys3d, YSPauseMenu pause, YSEndScreen end)
	{
		pauseMenu = pause;
		endScreen = end;
		ys3dPart = ys3d;
	}

	private void Start()
	{
		SetHearts(ScoreCalculator.MaxLives);
		if (!TunerGUI.rightHand && handIcon != null)
		{
			handIcon.flip = UIBasicSprite.Flip.Horizontally;
		}
		scoringHandler = SingletonBehaviour<ScoringHandler>.Instance;
	}

	private void Update()
	{
		// Hearts are redrawn only when the life count changes; SetHearts stores the new count in
		// oldHearts.
		newHearts = scoringHandler.scoreCalculator.Lives;
		if (oldHearts != newHearts)
		{
			SetHearts(newHearts);
		}
		// This is called every frame while the end screen state lasts; ShowEndScreen's own guard
		// keeps it from reopening.
		if (SingletonBehaviour<MainGameplayController>.Instance.InSongEndScreen)
		{
			endScreen.ShowEndScreen(true);
		}
	}

	public void PausePressed()
	{
		if (!ys3dPart.loadingSong)
		{
			SingletonBehaviour<MainGameplayController>.Instance.Pause();
			pauseMenu.ShowPauseMenu(true);
		}
	}

	public void ResetHearts()
	{
		SetHearts(ScoreCalculator.MaxLives);
		// The loop runs up to MaxLives, so hearts must hold at least that many entries.
		for (int i = 0; i < ScoreCalculator.MaxLives; i++)
		{
			ResetHeartAnimation(hearts[i]);
		}
	}

	public void SetHearts(int amount)
	{
		oldHearts = amount;
		for (int i = 0; i < hearts.Length; i++)
		{
			// Hearts at or past amount play the lose animation and lower ones the get animation:
			// amount 2 with three hearts plays get on 0 and 1 and lose on 2.
			if (i >= amount)
			{
				PlayLoseHeartAnimation(hearts[i]);
			}
			else
			{
				PlayGetHeartAnimation(hearts[i]);
			}
		}
	}

	private void ResetHeartAnimation(GameObject heartGO)
	{
		heartGO.GetComponent<LoseHeartAnimation>().ResetHeart();
	}

	private void PlayLoseHeartAnimation(GameObject heartGO)
	{
		heartGO.GetComponent<LoseHeartAnimation>().PlayLoseHeart();
	}

	private void PlayGetHeartAnimation(GameObject heartGO)
	{
		heartGO.GetComponent<LoseHeartAnimation>().PlayGetHeart();
	}
}
