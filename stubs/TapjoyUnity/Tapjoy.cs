// Stand-in for the TapjoyUnity ad SDK: it connects nowhere and has no ad content ready; only a
// test's own call (TJPlacement.SetContentReadyForTest) may make content ready.
using System;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public delegate void OnConnectSuccessHandler();
		public delegate void OnConnectFailureHandler();
		public delegate void OnSetUserIDSuccessHandler();
		public delegate void OnSetUserIDFailureHandler(string errorMessage);

		public static event OnConnectSuccessHandler OnConnectSuccess;
		public static event OnConnectFailureHandler OnConnectFailure;
		public static event OnSetUserIDSuccessHandler OnSetUserIDSuccess;
		public static event OnSetUserIDFailureHandler OnSetUserIDFailure;

		/// <summary>
		/// This is always false in this stub, since Connect never succeeds, while the SDK reports
		/// true once its connect has succeeded.
		/// </summary>
		public static bool IsConnected { get { return false; } }

		// No SDK service can be reached here, so a connect always fails.
		public static void Connect()
		{
			if (OnConnectFailure != null) OnConnectFailure();
		}

		/// <summary>
		/// The cohort and tracking calls do nothing here, while the SDK sends these values, events
		/// and purchases to the Tapjoy service.
		/// </summary>
		public static void SetUserCohortVariable(int index, string value) { }
		public static void TrackEvent(string category, string name, int value) { }
		public static void TrackEvent(string category, string name, string p1, string p2, int value) { }
		public static void TrackPurchase(string productId, string currencyCode, double price, string campaignId) { }
	}

	public class TJActionRequest
	{
		public void Completed() { }
	}

	public class TJPlacement
	{
		public delegate void OnRequestSuccessHandler(TJPlacement placement);
		public delegate void OnRequestFailureHandler(TJPlacement placement, string error);
		public delegate void OnContentReadyHandler(TJPlacement placement);
		public delegate void OnContentShowHandler(TJPlacement placement);
		public delegate void OnContentDismissHandler(TJPlacement placement);
		public delegate void OnPurchaseRequestHandler(TJPlacement placement, TJActionRequest request, string productId);
		public delegate void OnRewardRequestHandler(TJPlacement placement, TJActionRequest request, string itemId, int quantity);
		public delegate void OnVideoStartHandler(TJPlacement placement);
		public delegate void OnVideoErrorHandler(TJPlacement placement, string message);
		public delegate void OnVideoCompleteHandler(TJPlacement placement);

		public static event OnRequestSuccessHandler OnRequestSuccess;
		public static event OnRequestFailureHandler OnRequestFailure;
		public static event OnContentReadyHandler OnContentReady;
		public static event OnContentShowHandler OnContentShow;
		public static event OnContentDismissHandler OnContentDismiss;
		public static event OnPurchaseRequestHandler OnPurchaseRequest;
		public static event OnRewardRequestHandler OnRewardRequest;
		public static event OnVideoStartHandler OnVideoStart;
		public static event OnVideoErrorHandler OnVideoError;
		public static event OnVideoCompleteHandler OnVideoComplete;

		private bool m_contentReady = false;

		public static TJPlacement CreatePlacement(string name) { return new TJPlacement(); }

		public bool IsContentReady() { return m_contentReady; }

		public void RequestContent()
		{
			// Every request fails at once with this error and OnRequestSuccess never fires, while
			// the SDK asks its service for content and answers later.
			if (OnRequestFailure != null) OnRequestFailure(this, "no ad service");
		}

		/// <summary>Test hook: makes content ready, as the SDK would after a fill.</summary>
		public void SetContentReadyForTest()
		{
			m_contentReady = true;
			if (OnContentReady != null) OnContentReady(this);
		}

		public void ShowContent()
		{
			if (!m_contentReady)
			{
				if (OnVideoError != null) OnVideoError(this, "no content");
				return;
			}
			// Show, video start, video complete and dismiss all fire within this one call, where
			// the SDK fires them as the ad plays and closes.
			m_contentReady = false;
			if (OnContentShow != null) OnContentShow(this);
			if (OnVideoStart != null) OnVideoStart(this);
			if (OnVideoComplete != null) OnVideoComplete(this);
			if (OnContentDismiss != null) OnContentDismiss(this);
		}
	}
}

namespace TapjoyUnity.Internal.DisabledInLib { }

namespace TapjoyUnity.Internal.UnityCompat
{
	public struct SceneCompat
	{
		public readonly bool isValid;
		public readonly int buildIndex;
		public readonly string name;
		public readonly string path;

		public SceneCompat(object scene, bool isValid, int buildIndex, string name, string path)
		{
			this.isValid = isValid;
			this.buildIndex = buildIndex;
			this.name = name;
			this.path = path;
		}
	}
}

namespace TapjoyUnity.Internal
{
	using TapjoyUnity.Internal.UnityCompat;

	public static class UnityDependency
	{
		public static Func<int> sceneCount;
		public static Func<SceneCompat> GetActiveScene;
		public static Func<int, SceneCompat> GetSceneAt;
		public static Func<object, string> ToJson;

		public static void OnActiveSceneChanged(SceneCompat oldScene, SceneCompat newScene) { }
		public static void OnSceneLoaded(SceneCompat scene, int mode) { }
		public static void OnSceneUnloaded(SceneCompat scene) { }
	}

	public static class ApiBindingAndroid
	{
		public static void Install() { }
	}
}
