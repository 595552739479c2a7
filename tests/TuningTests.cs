/*
 * Works the tuning list that opens from the tuner's top bar. A locked row leads to the shop, and a
 * purchase made through ShopTests.Buy unlocks its rows, instrument and note targets. A custom
 * tuning is built in its own window, saved to PlayerPrefs slots, kept across a restart, and
 * deleted, and a fourth is refused. List is the path prefix of the rows, which are named by tuning
 * keys.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Choose instrument and tuning; custom tunings
public class TuningTests
{
	const string List = "Tuner/Menus/TuningList(Clone)/Main/ScrollList/ScrollList/Grid/";

	static TunerGUI StartTuner()
	{
		TestEngine.Fresh();
		PlayerPrefs.SetInt("sessionCount", 5);
		PlayerPrefs.SetInt("TutorialInstrument", 1);
		ShellTests.StartApp();
		// Same start as TunerTests.StartTuner but with no recording, so the tuner hears nothing.
		return GUIChooser.Instance.root;
	}

	static void OpenList()
	{
		UICamera.Click(ShellTests.At("Tuner/UI/Top/Tunings"));
		Engine.Run(0.3f);
	}

	static string Letters(TunerGUI tuner)
	{
		// Only as many buttons as the current instrument has strings, so a four-string ukulele
		// gives four letters.
		return string.Join(" ", tuner.stringButtons.Take(tuner.tuningsAndInstruments.HowManyStrings()).Select(b => b.transform.Find("Icon").GetComponent<UILabel>().text));
	}

	[Fact]
	public void ALockedGroupOpensTheShopABoughtOneChangesInstrumentLettersAndTargets()
	{
		var tuner = StartTuner();
		OpenList();
		Assert.True(ShellTests.At(List + "a0__stan0").activeSelf);
		// Rows of a group not yet bought stay hidden; only the group's locked row shows.
		Assert.False(ShellTests.At(List + "j0b_ukul1").activeSelf);
		UICamera.Click(ShellTests.At(List + "j0__ukul0/BG"));
		Engine.Step();
		// Clicking a locked row switches to the shop instead of applying a tuning.
		Assert.Equal(GUIChooser.ToolType.Shop, GUIChooser.Instance.GetPressedTool());

		ShopTests.Buy("com.drasaren.guitartuna.ukulele");
		GUIChooser.Instance.OpenTuner();
		OpenList();
		UICamera.Click(ShellTests.At(List + "j0b_ukul1/BG"));
		Engine.Run(0.3f);
		Assert.Equal(TuningsAndInstruments.Instrument.Ukulele, tuner.tuningsAndInstruments.instrument);
		Assert.NotNull(ShellTests.At("Tuner/UI/Instrument/Ukulele(Clone)"));
		Assert.Equal("G C E A", Letters(tuner));
		Assert.Equal("UKULELE STANDARD", tuner.displayTitle.text);
		// String 0 of standard ukulele is MIDI 67 (G4), and the fourth string is stored as Midi3 =
		// 69 (A4).
		Assert.Equal(67, tuner.tunerHistory.tunerObject.GetStringMidiNote(0));
		Assert.Equal("j0b_ukul1", PlayerPrefs.GetString("CurrentTuningSet"));
		Assert.Equal(69, PlayerPrefs.GetInt("Midi3"));
		// the first ukulele tuning explains itself once
		UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));
		TestEngine.Assert.NoErrors();
	}

	[Fact]
	public void ACustomTuningIsMadeSavedAppliedListedDeletedAndAFourthRefused()
	{
		var tuner = StartTuner();
		// The custom bundle is bought first, because it is what opens custom tunings.
		ShopTests.Buy("com.drasaren.guitartuna.custombundle");
		GUIChooser.Instance.OpenTuner();
		OpenList();
		UICamera.Click(ShellTests.At(List + "d0z_new/Button"));
		Engine.Run(0.3f);
		var window = ShellTests.At("Tuner/Menus/CustomGuitar(Clone)");
		// the instrument switched to electric and back while the window is shut: the acoustic guitar shows again
		foreach (bool acoustic in new[] { false, true })
		{
			// The flag is changed only while the window is inactive, so re-enabling it makes it
			// choose its instrument again.
			window.SetActive(false);
			tuner.tuningsAndInstruments.acousticGuitar = acoustic;
			window.SetActive(true);
			Engine.Step();
		}
		Assert.Equal(new[] { "Guitar(Clone)" }, window.transform.Find("Instrument").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
		// the low string down to D2 (MIDI 38, the sixth note of the list)
		UICamera.Click(window.transform.Find("Instrument/Guitar(Clone)/Buttons/0").gameObject);
		UICamera.Click(window.transform.Find("Notes/Grid/af").gameObject);
		// the name as NGUI's input leaves it in its label while the user types
		window.transform.Find("SavePopUp/Name").GetComponent<UILabel>().text = "Drop D";
		UICamera.Click(window.transform.Find("Back").gameObject);
		// Back opens the save popup, and Save stores the tuning in the first free custom slot and
		// applies it.
		UICamera.Click(window.transform.Find("SavePopUp/Save").gameObject);
		Engine.Run(0.3f);
		// The saved name carries the key prefix, here "d0b_", in front of the user's "Drop D".
		Assert.Equal("d0b_Drop D", PlayerPrefs.GetString("CurrentTuningSet"));
		Assert.Equal("d0b_Drop D", PlayerPrefs.GetString("CustomT_0_Name"));
		Assert.Equal(38, PlayerPrefs.GetInt("CustomT_0_Midi0"));
		Assert.Equal("D A D G B E", Letters(tuner));

		// a later run keeps it, applied and listed under its name
		PlayerPrefs.Save();
		Engine.Reset();
		ShellTests.StartApp();
		tuner = GUIChooser.Instance.root;
		Assert.Equal("D A D G B E", Letters(tuner));
		// The title is shown in capitals, built from the name after its prefix.
		Assert.Equal("DROP D", tuner.displayTitle.text);
		OpenList();
		var row = ShellTests.At(List + "d0b_Drop D");
		Assert.True(row.activeSelf);
		Assert.Equal("Drop D", row.transform.Find("Title").GetComponent<UILabel>().text);
		UICamera.Click(row.transform.Find("Delete").gameObject);
		UICamera.Click(ShellTests.At("Tuner/Menus/TuningList(Clone)/DeleteWindow/Yes"));
		// A deleted slot is marked "empty" rather than removed, so it can be filled again.
		Assert.Equal("empty", PlayerPrefs.GetString("CustomT_0_Name"));
		Assert.False(row.activeSelf);

		for (int i = 0; i < 3; i++)
		{
			// Fills all three slots with names keyed by alphabet[1] to alphabet[3], with no stored
			// notes, so the list is full.
			PlayerPrefs.SetString("CustomT_" + i + "_Name", "d0" + TuningWindowScript.alphabet[i + 1] + "_Mine" + i);
		}
		UICamera.Click(ShellTests.At(List + "d0z_new/Button"));
		// The limit is checked when the window would open, so a fourth tuning is refused before
		// any notes are chosen.
		Assert.Equal("You can keep at most 3 custom tunings. Delete one first.", ShellTests.At("Warnings/Warning(Clone)/Text").GetComponent<UILabel>().text);
		UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));
		TestEngine.Assert.NoErrors();
	}
}
