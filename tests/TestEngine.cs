using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine stand-in for a test: no objects, time at zero, its own PlayerPrefs folder.</summary>
static class TestEngine
{
	/// <summary>
	/// Tests share static engine state, which is why the assembly runs them one at a time.
	/// </summary>
	public static string Fresh()
	{
		UnityEngine.Debug.Verbose = false;
		// A new GUID folder for each test gives each test its own PlayerPrefs.
		var folder = Path.Combine(Path.GetTempPath(), "guitar-app-tests", Guid.NewGuid().ToString("N"));
		Application.SetDataPath(folder);
		// Tests that point UNITY_WWW_ROOT elsewhere get the stubs back here.
		Environment.SetEnvironmentVariable("UNITY_WWW_ROOT", Path.Combine(RepoRoot, "stubs", "www"));
		Engine.Reset();
		Assert.NoErrors();
		return folder;
	}

	/// <summary>The project's root folder (where the solution is).</summary>
	public static string RepoRoot
	{
		get
		{
			// This walks up from the test binaries to the folder that holds the solution file.
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(dir.FullName, "GuitarApp.slnx"))) dir = dir.Parent;
			return dir.FullName;
		}
	}

	public static class Assert
	{
		/// <summary>Fails with the first exception the app's messages threw.</summary>
		public static void NoErrors()
		{
			// Only the first exception is attached; the rest stay in Engine.Exceptions.
			if (Engine.Exceptions.Count > 0) throw new Exception("the app threw", Engine.Exceptions[0]);
		}
	}
}
