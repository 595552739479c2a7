/*
 * Drives the tuner's settings menu while a tone is already playing, checking what the tuner shows
 * or computes after each change, and then that the choices were saved to PlayerPrefs. The second
 * fact opens the rate window through StartRateCor. It checks that a window stopped early never
 * appears, that a low rating with text posts feedback JSON, that an untouched placeholder posts
 * nothing, and that a top rating opens the store. Each warning the app raises is dismissed through
 * its button before going on.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// Tuner settings; rate and feedback, links
public class SettingsTests
{
	const string Menus = "Tuner/Menus/";

	[Fact]
	public void EachSettingChangesWhatTheTunerShowsOrComputesAndPersists()
	{
		try
		{
			var tuner = TunerTests.StartTuner(112f, 8f);
			// 1.5 s gives the tuner time to settle on the input before its cents label is read.
			Engine.Run(1.5f);
			Assert.Equal("+4", tuner.needleCents.text);
			UICamera.Click(ShellTests.At("Tuner/UI/Top/Settings"));
			Engine.Run(0.3f);
			var settings = ShellTests.At(Menus + "Settings(Clone)").transform;

			// pro accuracy shows every cent
			settings.Find("Pro").GetComponent<UISlider>().value = 1;
			// Switching pro accuracy on raises a warning, which is dismissed here through its
			// button.
			UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));
			Engine.Run(1f);
			Assert.Equal("+31", tuner.needleCents.text);

			// the left hand mirrors the instrument
			settings.Find("Left").GetComponent<UISlider>().value = 1;
			Assert.Equal(UIBasicSprite.Flip.Horizontally, ShellTests.At("Tuner/UI/Instrument/Guitar(Clone)/Head").GetComponent<UITexture>().flip);

			// A4 at 432 Hz, taken with the next tuning applied (here a new convention: B is H in German)
			for (int i = 0; i < 8; i++) UICamera.Click(settings.Find("Calibrate/Minus").gameObject);
			Assert.Equal("432 Hz", settings.Find("Calibrate/Text").GetComponent<UILabel>().text);
			UICamera.Click(settings.Find("Convention").gameObject);
			Engine.Run(0.3f);
			UICamera.Click(ShellTests.At(Menus + "ConventionMenu(Clone)/3"));
			Engine.Run(1.5f);
			Assert.Equal("H", tuner.stringButtons[4].transform.Find("Icon").GetComponent<UILabel>().text);
			// The deviation is read after the convention change, so it reflects the 432 Hz
			// reference.
			Assert.InRange(tuner.tunerHistory.tunerObject.GetCentsDeviation(), 60f, 64f);

			// the electric headstock
			UICamera.Click(ShellTests.At(Menus + "Settings(Clone)/Headstock"));
			Engine.Run(0.3f);
			UICamera.Click(ShellTests.At(Menus + "HeadstockMenu(Clone)/Electric"));
			Engine.Step();
			Assert.NotNull(ShellTests.At("Tuner/UI/Instrument/GuitarElectric(Clone)"));

			// RightHand is 0 after the left hand was chosen, and AcousticGuitar is 0 after the
			// electric headstock was picked.
			Assert.Equal(new[] { 1, 0, 432, 2, 0 }, new[] { "ProAccuracy", "RightHand", "CalibrateHz", "Convention", "AcousticGuitar" }.Select(k => PlayerPrefs.GetInt(k)));
			TestEngine.Assert.NoErrors();
		}
		finally { Environment.SetEnvironmentVariable("UNITY_MICROPHONE", null); }
	}

	static Transform OpenRate(TunerGUI tuner)
	{
		// The window appears only after a delay, so 2 s of frames run before it is looked up.
		tuner.StartRateCor();
		Engine.Run(2f);
		return ShellTests.At(Menus + "Rate(Clone)/Window").transform;
	}

	[Fact]
	public void FeedbackIsPostedWithTheRatingAndAGoodRatingOpensTheStore()
	{
		var tuner = TunerTests.StartTuner(0f);
		WWW.Requests.Clear();
		// called off before it shows, the rate window does not show
		tuner.StartRateCor();
		// Stopping the coroutine before its delay ends must keep the window from being created.
		tuner.StopRateCor();
		Engine.Run(2f);
		Assert.Null(ShellTests.At("Tuner/Menus").transform.Find("Rate(Clone)"));
		var rate = OpenRate(tuner);
		UICamera.Click(rate.Find("First/Smile2").gameObject);
		// The feedback contains quotes, so reading the body back through a JSON parser shows they
		// were escaped.
		rate.Find("Bad/Feedback").GetComponent<UILabel>().text = "Too \"quiet\"";
		UICamera.Click(rate.Find("Bad/Submit").gameObject);
		Engine.Run(0.2f);
		var post = WWW.Requests.Single();
		Assert.Equal("https://api.feedback.example/tuner/feedback", post.url);
		var json = System.Text.Json.JsonDocument.Parse(Encoding.UTF8.GetString(post.body)).RootElement;
		Assert.Equal("2", json.GetProperty("rating").GetString());
		Assert.Equal("Too \"quiet\"", json.GetProperty("feedback").GetString());
		Assert.Equal("No email", json.GetProperty("email").GetString());
		Assert.Equal("Free", json.GetProperty("purchases").GetString());
		Assert.Equal(2, PlayerPrefs.GetInt("Rated"));
		UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));

		// the untouched placeholder sends nothing
		Application.OpenedURLs.Clear();
		// The old window is destroyed and a frame is run, so the next lookup finds the fresh
		// window.
		UnityEngine.Object.Destroy(ShellTests.At(Menus + "Rate(Clone)"));
		Engine.Step();
		rate = OpenRate(tuner);
		UICamera.Click(rate.Find("First/Smile1").gameObject);
		UICamera.Click(rate.Find("Bad/Submit").gameObject);
		Engine.Run(0.2f);
		// There is still one request, because the Smile1 submit with the untouched placeholder
		// added none.
		Assert.Single(WWW.Requests);
		UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));

		UnityEngine.Object.Destroy(ShellTests.At(Menus + "Rate(Clone)"));
		Engine.Step();
		rate = OpenRate(tuner);
		UICamera.Click(rate.Find("First/Smile5").gameObject);
		UICamera.Click(rate.Find("Good/Rate").gameObject);
		// Picking 5 and then Rate opens the store page and saves Rated as 1, unlike the 2 saved
		// after the feedback.
		Assert.Equal("https://itunes.apple.com/gb/app/guitartuna/id527588389", Application.OpenedURLs.Single());
		Assert.Equal(1, PlayerPrefs.GetInt("Rated"));
		TestEngine.Assert.NoErrors();
	}
}
