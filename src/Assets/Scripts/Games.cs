/*
 * Runs the in-game flow of a chord game: it starts a level from the packs menu, moves through the
 * ready, counter, present, pause, times-up and win screens, and returns to the menu. Time is
 * driven through TimeScript and gameplay through Diagrams; each screen that interrupts play pauses
 * the timer, and the step that closes it resumes the timer. The static fields hold state that
 * other scripts read directly, such as ReadyScreen using levelNumber and packNumber for its
 * labels. SetPackScript has to run before StartLevel, ToMainMenuHiden or IsLock, which all use
 * packsMenu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Games : MonoBehaviour 
{
    /// <summary>
    /// Set while the pause or win screen is up, and cleared when play resumes or a level starts
    /// again.
    /// </summary>
    public static bool activePause = false;
    public static bool inGame = false;
    /// <summary>
    /// Selects the round flow in StartRound: types 1 to 3 ask Diagrams to present a chord, types 4
    /// to 6 show the counter screen first, and other values start neither.
    /// </summary>
    public static int gameType = 0;
    /// <summary>
    /// Values of 100 and above mark a custom chord list; lower values are pack levels that go
    /// through the lock check in StartLevel.
    /// </summary>
    public static int levelNumber = 0;
    public static int packNumber = 0;
    public Diagrams diagrams;
    public static bool inPacksMenu = false;
    private PacksMenu packsMenu;
    public GameObject gameScreen;
    public GameObject presentScreenGO;
    public GameObject winScreenGO;
    public GameObject pauseScreenGO;
    public GameObject readyScreenGO;
    public GameObject counterScreenGO;
    public GameObject timesUpScreenGO;    
    public TimeScript timeScript;
    public PresentWindow presentScript;
	public SoundController soundController;
    private GameObject rootGO;

    void Start()
    {
        // Root holds the game UI; it is switched off when returning to the menu and on when a
        // level starts.
        rootGO = transform.Find("Root").gameObject;
    }

    public void SetPackScript(PacksMenu packsM)
    {
        packsMenu = packsM;
    }

    public void RestartTime()
    {
        timeScript.Reset();
    }

    public void PlayTime()
    {
        timeScript.Play();
    }

    public void StopTime()
    {
        timeScript.Stop();
    }

    public void PauseTime()
    {
        timeScript.Pause();
    }

    public void ResumeTime()
    {
        timeScript.Resume();
    }

    public void PlusTime(int sec)
    {
        timeScript.PlusTime(sec);
    }

    public void MinusTime(int sec)
    {
        timeScript.MinusTime(sec);
    }
	
	/// <summary>
	/// Records in Pause whether sound was playing, so Continue resumes sound only in that case.
	/// </summary>
	bool isSound = false;

    //PAUSE BUTTONS
    public void Restart()
    {
        activePause = false;
		
		soundController.Stop();

		// Cancels a pending CloseTimesup and any NewChord coroutine started by this component
		// before the level starts again.
		StopAllCoroutines();
		diagrams.StopGame(true);
		
        ClosePause();
        gameScreen.GetComponent<UIPanel>().enabled = false;
        gameScreen.transform.Find("UpPanel").GetComponent<UIPanel>().enabled = false;
        
        // Replays the same level number, so for pack levels the lock check runs again.
        StartLevel(levelNumber);
    }

    public void ToMainMenu()
    {
        ToMainMenuHiden(true);
    }
	
	public void ToMainMenuHiden(bool disableMic)
	{
		activePause = false;
        inPacksMenu = true;
        inGame = false;
		
		soundController.Stop();

		StopAllCoroutines();
		// ToMainMenu always passes true here; other callers decide whether Diagrams stops the
		// microphone.
		diagrams.StopGame(disableMic);
		
        ClosePause();
        gameScreen.GetComponent<UIPanel>().enabled = false;
        gameScreen.transform.Find("UpPanel").GetComponent<UIPanel>().enabled = false;
        
        rootGO.SetActive(false);
        packsMenu.transform.parent.gameObject.SetActive(true);
	}
    
    public void Continue() //CONTINUE BUTTON
    {
        // While the present screen is showing, time stays paused and activePause stays set,
        // because ClosePresentScreen resumes the timer itself.
        if(!presentScreenGO.activeSelf)
        {
            ResumeTime();
            inGame = true;
            activePause = false;
        }
		else
		{
			inGame = true;
		}
        	
        pauseScreenGO.SetActive(false);
		
		if(isSound)
			soundController.Play();
    }

    public void Pause()
    {
        PauseTime(); 
		
		isSound = false;
        inGame = false;
        activePause = true;
        pauseScreenGO.SetActive(true);
        pauseScreenGO.animation.Play("BouncePauseItems", PlayMode.StopAll);
		
		// Sound is paused only when it was playing, and isSound remembers that for Continue.
		if(soundController.IsPlaying())
		{
			isSound = true;
			soundController.Pause();
		}
    }

    void ClosePause()
    {
        pauseScreenGO.SetActive(false);
    }
    //END PAUSE BUTTONS
    
    public void ShowTimesUp()
    {
        timesUpScreenGO.SetActive(true);
        timesUpScreenGO.animation.Play("TimesUp");
        diagrams.StopGame(true);

        // Reports the final chord count, keyed by game type and level number.
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Game" + gameType + "_Pack" + levelNumber, "Score", "" + diagrams.chordCount);
        StartCoroutine(CloseTimesup());
    }


	/// <summary>
	/// Keeps the times-up screen up for one second before switching to the win screen.
	/// </summary>
	IEnumerator CloseTimesup()
	{
		yield return new WaitForSeconds(1);
		CloseTimesUpScreen();
	}

    public void CloseTimesUpScreen()
    {
        timesUpScreenGO.SetActive(false);
        ShowWinScreen();        
    }

    public void ShowReadyScreen()
    {
        SingletonBehaviour<GUIChooser>.Instance.root.tunerHistory.SignalSinkRemove();

		PauseTime(); 
		
        readyScreenGO.SetActive(true);
		soundController.PlayOneShot(SoundController.Sounds.Ready);
    }

    public void CloseReadyScreen()
    {
		readyScreenGO.SetActive(false);
		ResumeTime();
		// The microphone is initialised only once the ready screen closes, just before the round
		// begins.
		diagrams.InitMic();
		
		StartRound();
    }
	
	void StartRound()
	{
		inGame = true;
		if(gameType == 1 || gameType == 2 || gameType == 3)
		{
            diagrams.IsPresentChord();
		}
        else if(gameType == 4 || gameType == 5 || gameType == 6)
		{
			ShowCounterScreen();
		}
	}
	
	public void PlayReadySound()
	{
		soundController.PlayOneShot(SoundController.Sounds.Ready);
		CloseReadyScreen();
	}

    /// <summary>
    /// Time stays paused while the counter text for game types 4 to 6 is shown; CloseCounterScreen
    /// resumes it and requests the first chord.
    /// </summary>
    void ShowCounterScreen()
    {
		PauseTime(); 
		
        if(gameType == 4)
            counterScreenGO.transform.Find("Text").GetComponent<UILabel>().text = Localization.Get("CounterScreen4");
        else if(gameType == 5)
            counterScreenGO.transform.Find("Text").GetComponent<UILabel>().text = Localization.Get("CounterScreen5");
        else if(gameType == 6)
            counterScreenGO.transform.Find("Text").GetComponent<UILabel>().text = Localization.Get("CounterScreen6");
		
        counterScreenGO.SetActive(true);
    }
	
    public void CloseCounterScreen()
    {       
        counterScreenGO.SetActive(false);
        
        if (!gameScreen.activeSelf)
        {
            gameScreen.SetActive(true);
        }
        
        gameScreen.GetComponent<UIPanel>().enabled = true;
        gameScreen.transform.Find("UpPanel").GetComponent<UIPanel>().enabled = true;
        
        ResumeTime();
		StartCoroutine(diagrams.NewChord());
        diagrams.transform.Find("Game").animation.Play("InGameBounceIn");
    }

    /// <summary>
    /// pause defaults to true, so the timer stops while a chord is shown; passing false keeps it
    /// running. The game panels are disabled only if the game screen is already active.
    /// </summary>
    public void ShowPresentScreen(Diagrams.Chords chordToPresent, bool pause = true)
    {
		presentScreenGO.SetActive(true);
		
        if (gameScreen.activeSelf)
        {
            gameScreen.GetComponent<UIPanel>().enabled = false;
            gameScreen.transform.Find("UpPanel").GetComponent<UIPanel>().enabled = false;
        }
        
        if(pause)
        	PauseTime();        

        presentScript.Present(chordToPresent);
		diagrams.PlayChord(chordToPresent, 0.1f);
    }

    /// <summary>
    /// Reactivates and enables the game panels, resumes time and starts the next chord coroutine,
    /// in the same way as CloseCounterScreen.
    /// </summary>
    public void ClosePresentScreen()
    {
        presentScreenGO.SetActive(false);
        
        if (!gameScreen.activeSelf)
        {
            gameScreen.SetActive(true);
        }
        
        gameScreen.GetComponent<UIPanel>().enabled = true;
        gameScreen.transform.Find("UpPanel").GetComponent<UIPanel>().enabled = true;

        ResumeTime();
		
		StartCoroutine(diagrams.NewChord());
        diagrams.transform.Find("Game").animation.Play("InGameBounceIn");
    }

    public void ShowWinScreen()
    {
        // Sets activePause while results are shown; ToNextLevel and Restart clear it again.
        activePause = true;

        timesUpScreenGO.SetActive(false);
        gameScreen.GetComponent<UIPanel>().enabled = false;
        gameScreen.transform.Find("UpPanel").GetComponent<UIPanel>().enabled = false;
        WinUI win = winScreenGO.GetComponent<WinUI>();
        
        win.Show(diagrams.chordCount);
    }

    public void CloseWinScreen()
	{
	}

    public void ToNextLevel()
    {
		activePause = false;
		
		diagrams.StopGame(true);
		
        // Maps the next level to its pack: levels 0 to 6 use the same number, 7 shares pack 6, 8
        // and 9 use pack 7, and 10 and 11 use pack 8. For any other level packNumber keeps its
        // previous value. Example: from level 7, newLevel is 8 and packNumber becomes 7.
        int newLevel = levelNumber + 1;
        
        switch(newLevel)
        {
            case 0: packNumber = 0; break;
            case 1: packNumber = 1; break;
            case 2: packNumber = 2; break;
            case 3: packNumber = 3; break;
            case 4: packNumber = 4; break;
            case 5: packNumber = 5; break;
            case 6: packNumber = 6; break;
            case 7: packNumber = 6; break;
            case 8: packNumber = 7; break;
            case 9: packNumber = 7; break;
            case 10: packNumber = 8; break;
            case 11: packNumber = 8; break;
        }

        StartLevel(newLevel);
    }

    public void StartLevel(int index)
    {
        levelNumber = index;
        
        // Pack levels below 100 check the lock for the current packNumber and open the store
        // instead of starting. packNumber is not changed here, so the value set earlier is the one
        // checked, and levelNumber is already updated even when the start is refused.
        if(index < 100)
        {
            if(packsMenu.isLocked(packNumber))
            {
                packsMenu.OpenStore();
                return;
            }
            
            SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Pack_" + levelNumber + "_Clicked");
        }
        
        // Hides every overlay screen so a level starts from the bare game view, then hands control
        // to Diagrams.
        rootGO.SetActive(true);
        inPacksMenu = false;
        RestartTime();
        packsMenu.transform.parent.gameObject.SetActive(false);
        readyScreenGO.SetActive(false);
        presentScreenGO.SetActive(false);
        pauseScreenGO.SetActive(false);
        timesUpScreenGO.SetActive(false);
        winScreenGO.SetActive(false);
        diagrams.StartGame();
    }

    public void StartLevel(List<Diagrams.Chords> chords)
    {
        // Custom lists always use level number 100, which skips the lock check and makes
        // ReadyScreen show the custom pack label.
        levelNumber = 100;
        
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Pack_" + levelNumber + "_Clicked");

        rootGO.SetActive(true);
        inPacksMenu = false;
        RestartTime();
        packsMenu.transform.parent.gameObject.SetActive(false);
        readyScreenGO.SetActive(false);
        presentScreenGO.SetActive(false);
        pauseScreenGO.SetActive(false);
        timesUpScreenGO.SetActive(false);
        winScreenGO.SetActive(false);
        diagrams.StartGameCustom(chords);
    }

    public void SignalSinkRemove()
    {
        diagrams.guitarSignalProcessor.SignalSinkRemove();
    }

    public bool IsLock(int pack)
    {
        return packsMenu.isLocked(pack);
    }
}
