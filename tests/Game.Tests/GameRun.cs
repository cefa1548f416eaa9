using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the Player does, on a fresh engine and a temporary persistent folder (or the given one,
/// to start again), in UTC: the server stand-in's days (its "Midnight" log-in) turn at midnight UTC, on any machine.</summary>
public static class GameRun
{
	public static void Start(string scene = Scenes.First, string persistentDataPath = null)
	{
		Environment.SetEnvironmentVariable("TZ", "UTC");
		TimeZoneInfo.ClearCachedData();
		Host.Reset();
		Host.PersistentDataPath = persistentDataPath ?? Path.Combine(Path.GetTempPath(), "as-tests-" + Guid.NewGuid().ToString("N"));
		Scenes.Register();
		Host.LoadScene(scene);
	}

	public static string Show() { return Program.Show(); }
}
