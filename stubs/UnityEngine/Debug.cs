// Stand-in for the Unity engine API: Debug logging to the console.
using System;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message) => Write(message, LogType.Log);
		public static void LogWarning(object message) => Write(message, LogType.Warning);
		public static void LogError(object message) => Write(message, LogType.Error);
		public static void LogException(Exception exception) => Write(exception, LogType.Exception, exception.StackTrace);

		static void Write(object message, LogType type, string stackTrace = null)
		{
			string text = message?.ToString() ?? "Null";
			// Only Log goes to standard output, and other types go to standard error behind their
			// LogType.
			if (type == LogType.Log) Console.WriteLine(text);
			else Console.Error.WriteLine(type + ": " + text);
			Application.RaiseLog(text, stackTrace ?? (type == LogType.Log ? "" : Environment.StackTrace), type);
		}
	}
}
