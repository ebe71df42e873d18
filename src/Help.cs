using UnityEngine;
using System;

/// <summary>
/// Time helpers (UTC dates as yyyymmdd ints, unix seconds), weighted random pick, shuffle and
/// animator state checks.
/// </summary>
public class Help
{
	public static int GetUnixTimeNow()
	{
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	public static int GetTodayDateUtc()
	{
		DateTime now = DateTime.UtcNow;
		return now.Year * 10000 + now.Month * 100 + now.Day;
	}

	public static int GetTomorrowLeftTimeUtc()
	{
		DateTime now = DateTime.UtcNow;
		return (int)(now.Date.AddDays(1) - now).TotalSeconds;
	}

	// "YYYY-MM-DD HH:II:SS" for the global logs.
	public static string GetTodayDateTime()
	{
		return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
	}

	/// <summary>
	/// An index picked with the weights in probs.
	/// </summary>
	public static int GetRandomProbIndex(int[] probs)
	{
		int total = 0;
		for (int i = 0; i < probs.Length; i++) total += probs[i];

		int rand = UnityEngine.Random.Range(0, total);
		for (int i = 0; i < probs.Length; i++)
		{
			if (rand < probs[i]) return i;
			rand -= probs[i];
		}
		return 0;
	}

	public static void ShuffleArray(int[] array)
	{
		BaseShuffle.ShuffleArray(array);
	}

	public static bool IsAnimatorPlaying(Animator animator)
	{
		return animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f;
	}

	public static bool IsAnimatorPlaying(Animator animator, string stateName)
	{
		AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
		return info.IsName(stateName) && info.normalizedTime < 1f;
	}
}
