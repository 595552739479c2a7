using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// A/B texts from the server stand-in, clicks posted
public class ABTestsTests
{
	static void ClearTexts()
	{
		// The keys are copied with ToList before the loop writes back into the same dictionary.
		// Every text becomes the empty string, so any text found afterwards came from the reply.
		foreach (var key in ABTests.listABText.Keys.ToList()) ABTests.listABText[key] = string.Empty;
	}

	[Fact]
	public void ServerTextsReplaceTheDefaultsAndClicksArePosted()
	{
		TestEngine.Fresh();
		ClearTexts();
		new GameObject("ABTests").AddComponent<ABTests>();
		Engine.Run(0.1f);
		Assert.Equal("Play real songs", ABTests.listABText[ABText.PRIVAREN_HEADLINE]);
		Assert.Equal("Skill test", ABTests.listABText[ABText.GUITAR_TUNED_LINK]);
		Assert.Equal(string.Empty, ABTests.listABText[ABText.INTRO]);

		WWW.Requests.Clear();
		Application.OpenedURLs.Clear();
		ABTests.GetInstance().SendClick(ABText.PRIVAREN_HEADLINE, "https://store.example/app", false);
		Engine.Run(0.1f);
		var click = WWW.Requests.Single();
		// The click body is JSON whose id is the current text for the key, not the key's name.
		Assert.EndsWith("/tuner/click", click.url);
		Assert.Equal("{\"id\":\"Play real songs\"}", Encoding.UTF8.GetString(click.body));
		Assert.Equal("https://store.example/app", Application.OpenedURLs.Single());
		TestEngine.Assert.NoErrors();
	}

	[Fact]
	public void ReplyWithoutStatus200ChangesNothing()
	{
		TestEngine.Fresh();
		ClearTexts();
		var root = Path.Combine(Path.GetTempPath(), "guitar-app-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(root, "api.musicapp.example", "tuner"));
		File.WriteAllText(Path.Combine(root, "api.musicapp.example", "tuner", "ab"), "{\"status\": 500, \"PRIVAREN_HEADLINE\": \"x\"}");
		Environment.SetEnvironmentVariable("UNITY_WWW_ROOT", root);
		try
		{
			new GameObject("ABTests").AddComponent<ABTests>();
			Engine.Run(0.1f);
			Assert.Equal(string.Empty, ABTests.listABText[ABText.PRIVAREN_HEADLINE]);
			// a text that is not set: the click goes straight to the link
			WWW.Requests.Clear();
			ABTests.GetInstance().SendClick(ABText.INTRO, "https://store.example/intro", false);
			Assert.Empty(WWW.Requests);
		}
		finally { TestEngine.Fresh(); }
	}
}
