using UnityEngine;

/// <summary>
/// Saved settings and player data, kept through PlayerPrefs.
/// </summary>
public class SecurityPlayerPrefs
{
	public static int GetInt(string key, int defaultValue) { return PlayerPrefs.GetInt(key, defaultValue); }
	public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
	public static string GetString(string key, string defaultValue) { return PlayerPrefs.GetString(key, defaultValue); }
	public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }
	public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
	public static void Save() { PlayerPrefs.Save(); }

	/// <summary>
	/// No decoder by design: the tables ship as plain CSV (BaseCSVHelper.LoadInResource), so the
	/// bytes are returned unchanged.
	/// </summary>
	public static byte[] Decrypt(byte[] data) { return data; }
}
