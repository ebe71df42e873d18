// The start: does the engine's part for the game's first (and only) scene, then runs the frame loop.
// Usage: dotnet run --project start [-- seconds]   (runs until closed, or for the given seconds)
using System;
using System.IO;
using System.Text.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args)
	{
		JsonElement settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json"))).RootElement;
		FirstScene.ApiUrl = settings.GetProperty("ApiUrl").GetString();
		FirstScene.LogUrl = settings.GetProperty("LogUrl").GetString();
		FirstScene.ServerType = Enum.Parse<NetworkManager.GameServerType>(settings.GetProperty("ServerType").GetString());

		FirstScene.Register();
		SceneManager.LoadScene(0);
		FrameLoop.pace = true;
		double seconds = args.Length > 0 ? double.Parse(args[0]) : double.MaxValue;
		DateTime end = DateTime.Now.AddSeconds(Math.Min(seconds, 1e9));
		while (DateTime.Now < end)
			FrameLoop.Step();
		FrameLoop.Quit();
		return 0;
	}
}
