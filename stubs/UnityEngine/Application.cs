// Stand-in for the Unity engine API: Application, Screen, SystemInfo, Input and their enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { ChineseSimplified = 40, English = 10, Korean = 23 }
	public enum KeyCode { Escape = 27 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

		static string dataPath;
		// Env var GAME_DATA_DIR or a test may point this elsewhere (not Unity API: the setter).
		public static string persistentDataPath
		{
			get
			{
				dataPath ??= Environment.GetEnvironmentVariable("GAME_DATA_DIR")
					?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityGameData");
				Directory.CreateDirectory(dataPath);
				return dataPath;
			}
			set { dataPath = value; }
		}

		public static int targetFrameRate { get; set; } = -1;
		// Settable for tests (not Unity API).
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static void OpenURL(string url) => Debug.Log("[Application] OpenURL " + url);
		public static void Quit() => FrameLoop.Quit();
	}

	public static class Screen
	{
		public static int width => 720;
		public static int height => 1280;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		public static string deviceModel => "PC";
		public static string operatingSystem => RuntimeInformation.OSDescription;

		// Kept in a file under persistentDataPath, so it is stable per data folder.
		public static string deviceUniqueIdentifier
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "device_id");
				if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file);
			}
		}
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

		// Not Unity API: presses the key for the next frame (the start or a test stands in for the device).
		public static void Press(KeyCode key) => pressed.Add(key);

		internal static void EndFrame() => pressed.Clear();
	}
}
