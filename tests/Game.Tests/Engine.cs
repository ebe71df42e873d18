using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Puts the engine stand-in back to nothing, with a fresh data folder, and records the errors it logs.
/// </summary>
public static class Engine
{
	public static readonly List<string> Errors = new List<string>();

	static Engine()
	{
		Application.logMessageReceived += (condition, stack, type) =>
		{
			if (type == LogType.Error || type == LogType.Exception)
				Errors.Add(condition);
		};
	}

	public static string Reset()
	{
		FrameLoop.Reset();
		FrameLoop.pace = false;
		Errors.Clear();
		string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Application.persistentDataPath = dir;
		return dir;
	}
}
