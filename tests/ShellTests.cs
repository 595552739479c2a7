/*
 * Drives the app through its main scene by loading it, stepping the engine and clicking UI
 * objects, then checks what is shown, the menu badges and the keys kept in PlayerPrefs. At and
 * StartApp are shared with the other test classes: At resolves a path below the 2D UI root's
 * Camera/Anchor, and StartApp loads the scene and runs one frame. Each test starts from
 * TestEngine.Fresh, and a second StartApp after PlayerPrefs.Save and Engine.Reset plays the part
 * of a later run of the app.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// App start and tool switching; reminders, popups
public class ShellTests
{
	internal static GameObject At(string path)
	{
		// transform.Find gives null for a missing path, so reading .gameObject then throws instead
		// of returning null; checks that expect an object to be gone call transform.Find
		// themselves.
		return GameObject.Find("UI Root (2D)").transform.Find("Camera/Anchor/" + path).gameObject;
	}

	internal static void StartApp()
	{
		Application.LoadLevel("Main");
		// One frame lets the scene's start-up code run before any test looks at the UI.
		Engine.Step();
	}

	[Fact]
	public void FirstRunShowsTheIntroThenTheMenuSwitchesToolsAndBadgesPersist()
	{
		TestEngine.Fresh();
		StartApp();
		Assert.True(At("Intro").activeSelf);
		Assert.False(At("Tuner").activeSelf);

		UICamera.Click(At("Intro/Close"));
		// Half a second lets the switch from the intro to the tuner finish.
		Engine.Run(0.5f);
		Assert.True(At("Tuner").activeSelf);
		Assert.False(At("Intro").activeSelf);
		Assert.Equal("1", At("MainMenu/Tools/Metronome/Badge/Number").GetComponent<UILabel>().text);

		UICamera.Click(At("MainMenu/Tools/Metronome"));
		Engine.Step();
		Assert.Equal(GUIChooser.ToolType.Metronome, GUIChooser.Instance.GetPressedTool());
		Assert.False(At("Tuner").activeSelf);
		Assert.Equal((Color)new Color32(128, 201, 0, 255), At("MainMenu/Tools/Metronome/BG").GetComponent<UISprite>().color);
		Assert.Equal((Color)new Color32(36, 36, 36, 255), At("MainMenu/Tuner/BG").GetComponent<UISprite>().color);
		Assert.False(At("MainMenu/Tools/Metronome/Badge").activeSelf);
		// Opening a tool stores 1 under "Tools" plus the tool's name, which keeps its badge hidden
		// from then on.
		Assert.Equal(1, PlayerPrefs.GetInt("ToolsMetronome"));

		UICamera.Click(At("MainMenu/Tuner"));
		Engine.Step();
		Assert.True(At("Tuner").activeSelf);
		TestEngine.Assert.NoErrors();

		// a later run (Unity writes PlayerPrefs on quit) starts on the tuner, with the badge still counted
		PlayerPrefs.Save();
		// The saved PlayerPrefs outlive the reset, so the second start reads this run's intro and
		// badge state.
		Engine.Reset();
		StartApp();
		Assert.False(At("Intro").activeSelf);
		Assert.True(At("Tuner").activeSelf);
		Assert.False(At("MainMenu/Tools/Metronome/Badge").activeSelf);
		Assert.Equal("1", At("MainMenu/Tools/Badge/Number").GetComponent<UILabel>().text);
		TestEngine.Assert.NoErrors();
	}

	[Fact]
	public void Game6BadgeIsRecorded()
	{
		TestEngine.Fresh();
		StartApp();
		Assert.Equal("8", At("MainMenu/Games/Badge/Number").GetComponent<UILabel>().text);
		// Recalculate stores the Game6 click, and the Games count drops by one, from 8 to 7.
		HotSpotChecker.Recalculate(RedDots.Game6);
		Assert.Equal(1, PlayerPrefs.GetInt("Game6Click"));
		Assert.Equal("7", At("MainMenu/Games/Badge/Number").GetComponent<UILabel>().text);
	}

	[Fact]
	public void RemindersWarningsAndSelfClosingPopups()
	{
		TestEngine.Fresh();
		StartApp();
		UICamera.Click(At("Intro/Close"));
		Engine.Run(0.5f);
		var reminders = NotificationServices.scheduledLocalNotifications;
		// Round absorbs the seconds between scheduling and this check, so reminders due in 7 and 3
		// days, in that order, read as whole days.
		Assert.Equal(new[] { 7, 3 }, reminders.Select(n => (int)System.Math.Round((n.fireDate - System.DateTime.Now).TotalDays)));
		Assert.Equal("Time to tune your guitar", reminders[1].alertBody);

		// the first run's tutorial bubble goes by itself
		Assert.NotNull(At("Tuner/UI/Instrument/PlayTutorial(Clone)"));
		Engine.Run(5.5f);
		// At would throw on the missing bubble, so the lookup goes through transform.Find to get
		// null.
		Assert.Null(At("Tuner").transform.Find("UI/Instrument/PlayTutorial(Clone)"));

		WarningPopUp.ShowWarningWindow(true, "tooManyChoosedTitle", "maxCustom");
		var warning = At("Warnings/Warning(Clone)");
		// The keys are looked up to their text, and the title is wrapped in NGUI colour markup
		// closed by [-].
		Assert.Equal("[80C900]Too many chords[-]", warning.transform.Find("Title").GetComponent<UILabel>().text);
		Assert.Equal("You can keep at most 3 custom tunings. Delete one first.", warning.transform.Find("Text").GetComponent<UILabel>().text);
		UICamera.Click(warning.transform.Find("Button").gameObject);
		Assert.False(warning.activeSelf);
		Assert.False(WarningPopUp.warningActive);
		TestEngine.Assert.NoErrors();
	}
}
