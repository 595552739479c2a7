/*
 * Opens the Privaren screen from the main menu and checks the variant texts on its labels. It
 * checks that the first button plays a video behind a dim layer that clears within 0.1 s. It
 * checks that the second button posts a click record naming the variant before opening the store
 * page.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The Privaren screen
public class PrivarenTests
{
	[Fact]
	public void ABTextsReplaceTheLabelsTheVideoOpensAndClosesTheStoreLinkOpens()
	{
		TestEngine.Fresh();
		PlayerPrefs.SetInt("sessionCount", 5);
		ShellTests.StartApp();
		Engine.Run(0.5f);
		UICamera.Click(ShellTests.At("MainMenu/Privaren"));
		Engine.Step();
		Assert.Equal("Play real songs", ShellTests.At("Privaren/Headline").GetComponent<UILabel>().text);
		Assert.Equal("Get it on the App Store", ShellTests.At("Privaren/Second/Label").GetComponent<UILabel>().text);
		Assert.Equal("Play along with real songs", ShellTests.At("Privaren/Item1").GetComponent<UILabel>().text);
		Assert.False(ShellTests.At("MainMenu/Privaren/Badge").activeSelf);

		UniWebViewPlugin.PlayedVideos.Clear();
		UICamera.Click(ShellTests.At("Privaren/First"));
		Assert.True(ShellTests.At("Privaren/Dim").activeSelf);
		Assert.StartsWith("https://www.youtube.com/embed/xFnB0uK7PcQ", UniWebViewPlugin.PlayedVideos.Single());
		Engine.Run(0.1f);
		Assert.False(ShellTests.At("Privaren/Dim").activeSelf);
		// The movie player UI object must be gone once the video has closed.
		Assert.Null(ShellTests.At("Privaren").transform.Find("UniWebViewMoviePlayerUI"));

		WWW.Requests.Clear();
		Application.OpenedURLs.Clear();
		UICamera.Click(ShellTests.At("Privaren/Second"));
		Engine.Run(0.5f);
		Assert.Equal("https://api.musicapp.example/tuner/click", WWW.Requests.Single().url);
		// The request body is decoded as UTF-8 and must carry the b variant's id.
		Assert.Contains("\"id\":\"privaren-b\"", System.Text.Encoding.UTF8.GetString(WWW.Requests.Single().body));
		Assert.Equal("https://itunes.apple.com/gb/app/id959883039", Application.OpenedURLs.Single());
		TestEngine.Assert.NoErrors();
	}
}
