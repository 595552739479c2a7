/*
 * Handles the pause menu's buttons and an embedded video player. The showVideo flag marks a
 * running video: while it is set, the Continue, Restart and Quit buttons do nothing. The player
 * object is created under this menu and destroyed when the video closes or the background is
 * pressed.
 */
using System;
using UnityEngine;

public class YSPauseMenu : MonoBehaviour
{
	private YSMainScreen mainScreen;

	private bool showVideo;

	private GameObject uniWebViewMoviePlayerUI;

	public void Init(YSMainScreen main)
	{
		mainScreen = main;
	}

	public void PlayVideo()
	{
		// The flag stops a second player from being created while one is open.
		if (!showVideo)
		{
			showVideo = true;
			uniWebViewMoviePlayerUI = new GameObject("UniWebViewMoviePlayerUI");
			uniWebViewMoviePlayerUI.transform.parent = base.transform;
			uniWebViewMoviePlayerUI.transform.localPosition = Vector3.zero;
			uniWebViewMoviePlayerUI.transform.localScale = Vector3.one;
			UniWebViewMoviePlayerUI moviePlayer = uniWebViewMoviePlayerUI.AddComponent<UniWebViewMoviePlayerUI>();
			moviePlayer.PlayVideoFromUrl("https://www.youtube.com/embed/9reC_7RZDlw?rel=0&autoplay=1&playsinline=0");
			// Closing the video clears the flag and destroys the holder object, which unblocks the
			// menu buttons.
			moviePlayer.OnVideoClosed += HandleOnVideoClosed;
		}
	}

	private void HandleOnVideoClosed(object sender, EventArgs e)
	{
		showVideo = false;
		UnityEngine.Object.Destroy(uniWebViewMoviePlayerUI);
	}

	public void BackgroundPressed()
	{
		// The flag is cleared even when no player exists, so this also works as a plain reset.
		showVideo = false;
		if (uniWebViewMoviePlayerUI != null)
		{
			UnityEngine.Object.Destroy(uniWebViewMoviePlayerUI);
		}
	}

	public void ContinuePressed()
	{
		if (!showVideo)
		{
			SingletonBehaviour<MainGameplayController>.Instance.Play();
			ShowPauseMenu(false);
		}
	}

	public void RestartPressed()
	{
		if (!showVideo)
		{
			SingletonBehaviour<MainGameplayController>.Instance.Restart();
			ShowPauseMenu(false);
		}
	}

	public void QuitPressed()
	{
		if (!showVideo)
		{
			SingletonBehaviour<MainGameplayController>.Instance.ExitMainGameplay();
			SingletonBehaviour<GUIChooser>.Instance.CloseGamePlay(GUIChooser.ToolType.Songs);
			mainScreen.gameObject.SetActive(false);
			ShowPauseMenu(false);
		}
	}

	public void ShowPauseMenu(bool show)
	{
		base.gameObject.SetActive(show);
	}
}
