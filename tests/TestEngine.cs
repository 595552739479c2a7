using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine stand-in for a test: no objects, time at zero, its own PlayerPrefs folder.</summary>
static class TestEngine
{
	public static string Fresh()
	{
		UnityEngine.Debug.Verbose = false;
		var folder = Path.Combine(Path.GetTempPath(), "guitar-app-tests", Guid.NewGuid().ToString("N"));
		Application.SetDataPath(folder);
		Engine.Reset();
		Assert.NoErrors();
		return folder;
	}

	public static class Assert
	{
		/// <summary>Fails with the first exception the app's messages threw.</summary>
		public static void NoErrors()
		{
			if (Engine.Exceptions.Count > 0) throw new Exception("the app threw", Engine.Exceptions[0]);
		}
	}
}
