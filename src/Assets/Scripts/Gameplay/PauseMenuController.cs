/*
 * Keeps the pause menu's open flag for MainGameplayController and forwards menu actions to it.
 */
using UnityEngine;

public class PauseMenuController
{
	private bool _opened;
	private MainGameplayController _gameController;

	public PauseMenuController(MainGameplayController gameController) {
		this._gameController = gameController;
	}

	public void SetUI(GameObject ui)
	{
	}

	public bool IsOpened()
	{
		return _opened;
	}

	public bool IsReallyOpened()
	{
		return false;
	}

	public bool IsOpeningOrClosing()
	{
		// As IsReallyOpened returns false, this is true whenever the menu is flagged open.
		return _opened != IsReallyOpened();
	}

	public void Open()
	{
		_opened = true;
	}

	public void Close()
	{
		_opened = false;
	}

	public void EnablePlayMode()
	{
		// Both mode buttons call the same toggle, so each one flips the current mode.
		_gameController.TogglePracticeMode();
	}

	public void EnablePracticeMode()
	{
		_gameController.TogglePracticeMode();
	}

	public void Restart()
	{
		_gameController.UserRequestedRestart();
	}

	public void OpenTuner()
	{
		_gameController.OpenTuner ();
	}

	public void BackToMission()
	{
		SingletonBehaviour<MainGameplayController>.Instance.ExitMainGameplay();
	}
}
