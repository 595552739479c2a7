/*
 * Covers several small services one at a time: the static message bus, parsing of web-view
 * messages and the insets' equality operators, the singleton guard on the camera rotator,
 * DestroyIt's delayed removal, the reachability check and the Privaren settings. Most facts start
 * from TestEngine.Fresh; the bus and parser facts need no engine.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Message bus and web-view message parsing
public class ServicesTests
{
	[Fact]
	public void MessagesReachTheirListenersUntilUnregistered()
	{
		var heard = new List<string>();
		MessageHandler.EventSignature listener = (sender, info) => heard.Add(info);
		MessageHandler.Register(MessageHandler.MessageType.SongStarted, listener);
		MessageHandler.Send(MessageHandler.MessageType.SongStarted, null, "one");
		// A message of another type must not reach the listener, and after Unregister a second
		// SongStarted doesn't either, so only "one" is recorded.
		MessageHandler.Send(MessageHandler.MessageType.SongPaused, null, "other type");
		MessageHandler.Unregister(MessageHandler.MessageType.SongStarted, listener);
		MessageHandler.Send(MessageHandler.MessageType.SongStarted, null, "two");
		// Dummy is never delivered
		MessageHandler.Register(MessageHandler.MessageType.Dummy, listener);
		MessageHandler.Send(MessageHandler.MessageType.Dummy, null, "dummy");
		Assert.Equal(new[] { "one" }, heard);
	}

	[Fact]
	public void WebViewMessageParsesSchemePathAndArguments()
	{
		// The scheme ends at "://", the path runs to "?", and the arguments are split on "&" and
		// percent-decoded, so %20 becomes a space.
		var message = new UniWebViewMessage("uniwebview://close?reason=video%20ended&x=1");
		Assert.Equal("uniwebview", message.scheme);
		Assert.Equal("close", message.path);
		Assert.Equal("video ended", message.args["reason"]);
		Assert.Equal("1", message.args["x"]);
		// Text without a scheme separator leaves both scheme and args null.
		var bad = new UniWebViewMessage("no scheme here");
		Assert.Null(bad.scheme);
		Assert.Null(bad.args);
		// an address in an argument keeps its own scheme separator
		Assert.Equal("https://example.org/a", new UniWebViewMessage("uniwebview://open?url=https://example.org/a").args["url"]);
		// the web view's insets compare with null
		UniWebViewEdgeInsets none = null;
		// Comparisons against a null instance must go through the operators without throwing.
		Assert.True(none == null);
		Assert.True(new UniWebViewEdgeInsets(1, 2, 3, 4) != none);
	}

	[Fact]
	public void ASecondSingletonIsDestroyedAndTheFirstStaysRegistered()
	{
		TestEngine.Fresh();
		var first = new GameObject("Camera").AddComponent<MGP3DCameraRotator>();
		// The duplicate is destroyed by the next frame, so Instance stays the first component.
		new GameObject("Another").AddComponent<MGP3DCameraRotator>();
		Engine.Step();
		Assert.Same(first, MGP3DCameraRotator.Instance);
		TestEngine.Assert.NoErrors();
	}

	[Fact]
	public void DestroyItRemovesItsParentAfterFiveSeconds()
	{
		TestEngine.Fresh();
		var popup = new GameObject("Popup");
		var closer = new GameObject("Closer");
		closer.transform.parent = popup.transform;
		closer.AddComponent<DestroyIt>().killItIn10Sec = true;
		// The popup, which is the parent of the object holding DestroyIt, must survive to 4.9 s
		// and be gone by 5.1 s, taking its child with it.
		Engine.Run(4.9f);
		Assert.True(popup != null);
		Engine.Run(0.2f);
		Assert.True(popup == null);
		Assert.True(closer == null);
		TestEngine.Assert.NoErrors();
	}

	[Fact]
	public void InternetCheckFollowsReachability()
	{
		TestEngine.Fresh();
		Application.internetReachability = NetworkReachability.NotReachable;
		// The flag is set true first, so that clearing it can be observed.
		InternetChecker.isConnection = true;
		new GameObject("Checker").AddComponent<InternetChecker>();
		Engine.Run(4f);
		Assert.False(InternetChecker.isConnection);

		TestEngine.Fresh();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		new GameObject("Checker").AddComponent<InternetChecker>();
		// With the network reachable, the flag is still false at 2 s and true by 3.5 s.
		Engine.Run(2f);
		Assert.False(InternetChecker.isConnection);
		Engine.Run(1.5f);
		Assert.True(InternetChecker.isConnection);
		TestEngine.Assert.NoErrors();
	}

	[Fact]
	public void PrivarenSettingsKeepTheSessionAndTheResolutionAndNameTheSiteOfTheApi()
	{
		TestEngine.Fresh();
		PrivarenSettings.SessionCookie = "abc";
		Assert.Equal("abc", PrivarenSettings.SessionCookie);
		PrivarenSettings.SessionCookie = null;
		Assert.Null(PrivarenSettings.SessionCookie);

		string api = PrivarenSettings.ApiAddress;
		try
		{
			PrivarenSettings.ApiAddress = "https://stagingapi.privaren.com";
			// The site address follows from the API address: the staging API maps to the staging
			// site, and the production one to the app site.
			Assert.Equal("https://staging.privaren.com", PrivarenSettings.WebSiteAddress);
			PrivarenSettings.ApiAddress = PrivarenSettings.ProdApiAddress;
			Assert.Equal("https://app.privaren.com", PrivarenSettings.WebSiteAddress);
		}
		finally { PrivarenSettings.ApiAddress = api; }

		PrivarenSettings.SetResolution("1024x768", true);
		Assert.Equal((1024, 768), (Screen.width, Screen.height));
		Assert.True(PrivarenSettings.SetUserDefaultResolution());
		Assert.Equal("1024x768", PrivarenSettings.CurrentResolution);
		// The screen is put back to 640 × 1136 so that later facts see the usual size.
		Screen.SetResolution(640, 1136, false);
	}
}
