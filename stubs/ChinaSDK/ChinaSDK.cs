// Stand-in for the market SDK behind ChinaSDKManager (platform sign-in and video ads): it signs
// nobody in and has no ad ready; only a test's own call (Ads.SetReadyForTest) may make one ready.
using System;

namespace ChinaSDK
{
	public static class Platform
	{
		public static void Signin(Action<bool, string> callback)
		{
			callback(false, string.Empty);
		}
	}

	public static class Ads
	{
		private static bool m_ready = false;
		private static bool m_completes = false;

		public static bool isReady { get { return m_ready; } }

		public static void Load() { }

		/// <summary>Test hook: an ad is ready, and it is watched to the end or not.</summary>
		public static void SetReadyForTest(bool completes)
		{
			m_ready = true;
			m_completes = completes;
		}

		public static void Show(Action<bool> onFinished)
		{
			bool completed = m_ready && m_completes;
			m_ready = false;
			onFinished(completed);
		}
	}
}
