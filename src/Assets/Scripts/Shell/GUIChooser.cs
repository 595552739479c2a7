/*
 * Acts as the app's root and switcher between screens. Awake reads the calibration and convention
 * settings, adds the service components to its own object, hides every screen, then shows the
 * intro on the first run or the tuner otherwise. Every Open method goes through Open. Open
 * detaches the tuner history's signal sink when another tool is chosen, records the tool, shows
 * only the given screen and disables the main menu. The library and shop are loaded from Resources
 * on first use. The static fields carry settings that other screens read.
 */
using System.Collections;
using UnityEngine;
using Drasaren.WelEvaluator;
using LanleTor;

// The app's root: brings up the services the screens use, shows the intro on the first run and the tuner after,
// and opens one tool at a time from the main menu.
public class GUIChooser : SingletonBehaviour<GUIChooser>
{
    /// <summary>
    /// Songs covers both the skill test and game play, so CloseGamePlay can return to the skill
    /// test.
    /// </summary>
    public enum ToolType { Tuner, Games, Privaren, Songs, Shop, Metronome, Library }

    /// <summary>
    /// SaveShop.Bought reads this to decide whether purchase tokens are checked.
    /// </summary>
    public static bool protectedVersion = true;
    public static string version = "3.1";
    public static string platform = "iOS";
    public static Tuner.Convention conventionLanguage = Tuner.Convention.English;
    public static bool conventionSharp = true;
    public static int indexOfSong;
    public static int calibrateHz = 440;

    public TunerGUI root;
    public MainLibrary lib;
    public MainMetronome metro;
    public GameObject games;
    public GameObject privaren;
    public GameObject skillTest;
    public GameObject gamePlay;
    public GameObject intro;
    public MainMenu mainMenu;

    // The in-tune window and the window a pitch is still taken for the chosen string, in semitones.
    public float accuracyHelp = 0.07f;
    public float accuracy = 2f;

    private ToolType pressedTool = ToolType.Tuner;
    private GameObject shop;

    void Awake()
    {
        RegisterSingleton();
        // Defaults to 440 when nothing is stored.
        calibrateHz = PlayerPrefs.GetInt("CalibrateHz", 440);
        conventionLanguage = (Tuner.Convention)PlayerPrefs.GetInt("Convention", 0);
        HotSpotChecker.FirstTime();
        // Adding these here keeps one of each on the root object; ShopWindow is added after
        // SaveShop.
        gameObject.AddComponent<CoroutineRunner>();
        gameObject.AddComponent<FlurryStuff>();
        gameObject.AddComponent<ABTests>();
        gameObject.AddComponent<InternetChecker>();
        gameObject.AddComponent<SaveShop>();
        gameObject.AddComponent<ShopWindow>();
        // A missing sessionCount also counts as the first run; this class never writes it.
        bool firstRun = PlayerPrefs.GetInt("sessionCount", 0) == 0;
        // Hides every screen, intro included, before one is chosen.
        ShowOnly(null);
        // Without an intro assigned, the first run opens the tuner too.
        if (firstRun && intro != null)
        {
            intro.SetActive(true);
        }
        else
        {
            OpenTuner();
        }
    }

    public ToolType GetPressedTool()
    {
        return pressedTool;
    }

    public Object GetLibrary()
    {
        return lib != null ? lib.gameObject : null;
    }

    public void OnSliderChangeConvention(int convention)
    {
        conventionLanguage = (Tuner.Convention)convention;
        PlayerPrefs.SetInt("Convention", convention);
        PlayerPrefs.Save();
    }

    public void OpenTuner()
    {
        Open(ToolType.Tuner, root != null ? root.gameObject : null);
        if (root != null)
        {
            // Open only removes the sink for other tools, so returning to the tuner re-adds it
            // here.
            root.tunerHistory.SignalSinkAdd();
        }
    }

    public void OpenGames()
    {
        Open(ToolType.Games, games);
        HotSpotChecker.Recalculate(RedDots.Games);
    }

    // The library is made again when it is gone (the tuner drops it when the hand changes).
    public void OpenLibrary()
    {
        if (lib == null)
        {
            // The anchor path must exist in the scene for the library to be created.
            lib = NGUITools.AddChild(GameObject.Find("UI Root (2D)/Camera/Anchor"), Resources.Load("Prefabs/Menu/Library") as GameObject).GetComponent<MainLibrary>();
        }
        Open(ToolType.Library, lib != null ? lib.gameObject : null);
        HotSpotChecker.Recalculate(RedDots.Library);
    }

    public void OpenMetronome()
    {
        Open(ToolType.Metronome, metro != null ? metro.gameObject : null);
        HotSpotChecker.Recalculate(RedDots.Metronome);
    }

    public void OpenPrivaren()
    {
        Open(ToolType.Privaren, privaren);
        HotSpotChecker.Recalculate(RedDots.Privaren);
    }

    public void OpenSkillTest()
    {
        Open(ToolType.Songs, skillTest);
        HotSpotChecker.Recalculate(RedDots.SkillTest);
    }

    public void OpenShopTab(int tab)
    {
        // Passing no screen hides everything, an existing shop included; the shop is shown again
        // below.
        Open(ToolType.Shop, null);
        if (shop == null)
        {
            Object prefab = Resources.Load("Prefabs/Menu/Shop");
            if (prefab == null)
            {
                // If the prefab cannot be loaded, every screen stays hidden.
                return;
            }
            shop = NGUITools.AddChild(GameObject.Find("UI Root (2D)/Camera/Anchor"), prefab as GameObject);
            shop.name = "Shop(Clone)";
        }
        shop.SetActive(true);
        // The ShopWindow is the one added in Awake.
        GetComponent<ShopWindow>().ShowShopWindow(tab);
    }

    // A song from the songs screen: indexOfSong 0..2, 3 = the skill test. The play-along starts first (its song
    // clock runs from the next frame); the loading screen shows while the song downloads, then the main screen,
    // or the songs again when the song cannot be had.
    public void OpenGamePlay(int songIndex)
    {
        indexOfSong = songIndex;
        StartCoroutine(PlaySong(songIndex));
    }

    private IEnumerator PlaySong(int songIndex)
    {
        ExerciseAPI.initializeMicAudioProcessing();
        // Waits one frame after starting mic processing before the screen is shown.
        yield return null;
        Open(ToolType.Songs, gamePlay);
        YSMainGamePlay mainGamePlay = gamePlay.GetComponent<YSMainGamePlay>();
        YSMainScreen mainScreen = gamePlay.GetComponentInChildren<YSMainScreen>(true);
        YSPauseMenu pauseMenu = gamePlay.GetComponentInChildren<YSPauseMenu>(true);
        YSEndScreen endScreen = gamePlay.GetComponentInChildren<YSEndScreen>(true);
        // Passing true also finds the children that are inactive.
        GameObject loading = gamePlay.GetComponentInChildren<YSLoadingScreen>(true).gameObject;
        mainScreen.Init(mainGamePlay, pauseMenu, endScreen);
        pauseMenu.Init(mainScreen);
        endScreen.Init(mainScreen);
        loading.SetActive(true);
        mainGamePlay.Init(SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[songIndex]);
        // Polls every frame until the song has finished loading, whether it succeeded or not.
        while (mainGamePlay.loadingSong)
        {
            yield return null;
        }
        loading.SetActive(false);
        if (mainGamePlay.LoadingSongFailed)
        {
            CloseGamePlay(ToolType.Songs);
            yield break;
        }
        mainScreen.gameObject.SetActive(true);
    }

    public void CloseGamePlay(ToolType tool)
    {
        // Songs returns to the skill test screen; any other tool returns to the tuner.
        if (tool == ToolType.Songs)
        {
            OpenSkillTest();
        }
        else
        {
            OpenTuner();
        }
    }

    private void Open(ToolType tool, GameObject screen)
    {
        // Leaving for any tool but the tuner detaches the tuner history's signal sink.
        if (root != null && tool != ToolType.Tuner)
        {
            root.tunerHistory.SignalSinkRemove();
        }
        pressedTool = tool;
        ShowOnly(screen);
        if (mainMenu != null)
        {
            mainMenu.Disable();
        }
    }

    private void ShowOnly(GameObject screen)
    {
        // Screens that are unset or destroyed are skipped; with a null screen, every listed screen
        // is hidden.
        foreach (GameObject go in new[] { root != null ? root.gameObject : null, lib != null ? lib.gameObject : null, metro != null ? metro.gameObject : null, games, privaren, skillTest, gamePlay, intro, shop })
        {
            if (go != null)
            {
                go.SetActive(go == screen);
            }
        }
    }
}
