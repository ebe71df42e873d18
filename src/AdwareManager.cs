/*
 * Scene singleton that brokers rewarded video ads and Tapjoy events. A caller passes a Callback to
 * OnClickedShowAd, which hands the show to ChinaSDKManager when an ad is ready; otherwise it fails
 * at once and starts a reload. Results come back through the static OnCallbackOnVideoAdPlayEnd,
 * which maps ShowAdResult to AdResult for the stored callback. Separately, InitAdware connects
 * Tapjoy, subscribes its events and preloads a reward placement. A Tapjoy video runs from
 * ShowTapjoyVideo until the dismiss event, where EndTapjoyVideo reports whether the complete event
 * fired, and game sound is paused for the whole show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public partial class AdwareManager : MonoBehaviour
{
	public enum AdResult : int
	{
		RewardFail = 0,
		RewardOk
	}
	/// <summary>
	/// Handler given to OnClickedShowAd; errMsg is passed through from OnCallbackOnVideoAdPlayEnd,
	/// or is "Loading Error" when no ad was ready.
	/// </summary>
	public delegate void Callback(AdResult ret, string errMsg);


	private static AdwareManager m_inst = null;

	/// <summary>
	/// Finds the scene object named AdwareManager on first access and caches its component, so such
	/// an object carrying this component must exist in the scene.
	/// </summary>
	public static AdwareManager Inst
	{
		get
		{
			if (m_inst == null)
			{
				GameObject obj = GameObject.Find("AdwareManager");
				m_inst = obj.GetComponent<AdwareManager>();
			}
			return m_inst;
		}
	}
	/// <summary>
	/// Removes exactly the handlers InitAdware adds, so the static Tapjoy events stop calling into
	/// a disabled manager.
	/// </summary>
	void OnDisable()
	{
		TapjoyUnity.Tapjoy.OnConnectSuccess -= HandleConnectSuccess;
		TapjoyUnity.Tapjoy.OnConnectFailure -= HandleConnectFailure;
		TapjoyUnity.Tapjoy.OnSetUserIDSuccess -= HandleSetUserIDSuccess;
		TapjoyUnity.Tapjoy.OnSetUserIDFailure -= HandleSetUserIDFailure;

		TapjoyUnity.TJPlacement.OnRequestSuccess -= HandlePlacementRequestSuccess;
		TapjoyUnity.TJPlacement.OnRequestFailure -= HandlePlacementRequestFailure;
		TapjoyUnity.TJPlacement.OnContentReady -= HandlePlacementContentReady;
		TapjoyUnity.TJPlacement.OnContentShow -= HandlePlacementContentShow;
		TapjoyUnity.TJPlacement.OnContentDismiss -= HandlePlacementContentDismiss;
		TapjoyUnity.TJPlacement.OnPurchaseRequest -= HandleOnPurchaseRequest;
		TapjoyUnity.TJPlacement.OnRewardRequest -= HandleOnRewardRequest;
		TapjoyUnity.TJPlacement.OnVideoStart -= HandleVideoStart;
		TapjoyUnity.TJPlacement.OnVideoError -= HandleVideoError;
		TapjoyUnity.TJPlacement.OnVideoComplete -= HandleVideoComplete;
	}

	string m_rewardVideoLoadFail = string.Empty;

	/// <summary>
	/// Set false by the video start event and true only by the video complete event; it is read
	/// when the placement is dismissed.
	/// </summary>
	bool m_TJvideoEndSuccessfully = false;

	private bool m_UnityAdsvideoEndSuccessfully = false;

	bool m_rewardBasedVideoInitialized = false;
	bool m_rewardVideoEnded = false;
	bool m_rewardVideoClosed = false;

	/// <summary>
	/// Static so the static OnCallbackOnVideoAdPlayEnd can reach it; OnClickedShowAd overwrites it
	/// on each request and nothing here clears it, so it stays pointed at the last caller.
	/// </summary>
	static Callback m_func = null;

	void Start()
	{
		StartCoroutine(InitAdware());
	}

	int m_ShowAdCount = 0;

	/// <summary>
	/// Clears the ended and closed flags on the frame after a close is flagged, and prints at most
	/// one queued AddLog message per frame, oldest first.
	/// </summary>
	void Update()
	{
		if (m_rewardVideoClosed == true)
		{
			m_rewardVideoEnded = false;
			m_rewardVideoClosed = false;
		}

		if (m_logs.Count > 0)
		{
			Debug.Log(string.Format("[ShowAd] Log:{0}", m_logs[0]));
			m_logs.RemoveAt(0);
		}
	}

	private List<string> m_logs = new List<string>();

	void AddLog(string log)
	{
		m_logs.Add(log);
	}

	void OnDestroy()
	{

	}


	/// <summary>
	/// Runs once from Start: waits for the end of the first frame, connects Tapjoy if needed,
	/// subscribes the same handlers OnDisable removes, then after one more second preloads the
	/// reward placement and asks ChinaSDKManager to load its ad.
	/// </summary>
	IEnumerator InitAdware()
	{
		yield return new WaitForEndOfFrame();

		// china version connect from startup.
		if (TapjoyUnity.Tapjoy.IsConnected == false)
		{
			Debug.Log("[debug] InitAdware 2");
			TapjoyUnity.Tapjoy.Connect();
		}

		#region admob
		string appId = "YOUR_ADMOB_APP_ID";

		TapjoyUnity.Tapjoy.OnConnectSuccess += HandleConnectSuccess;
		TapjoyUnity.Tapjoy.OnConnectFailure += HandleConnectFailure;
		TapjoyUnity.Tapjoy.OnSetUserIDSuccess += HandleSetUserIDSuccess;
		TapjoyUnity.Tapjoy.OnSetUserIDFailure += HandleSetUserIDFailure;

		TapjoyUnity.TJPlacement.OnRequestSuccess += HandlePlacementRequestSuccess;
		TapjoyUnity.TJPlacement.OnRequestFailure += HandlePlacementRequestFailure;
		TapjoyUnity.TJPlacement.OnContentReady += HandlePlacementContentReady;
		TapjoyUnity.TJPlacement.OnContentShow += HandlePlacementContentShow;
		TapjoyUnity.TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;
		TapjoyUnity.TJPlacement.OnPurchaseRequest += HandleOnPurchaseRequest;
		TapjoyUnity.TJPlacement.OnRewardRequest += HandleOnRewardRequest;
		TapjoyUnity.TJPlacement.OnVideoStart += HandleVideoStart;
		TapjoyUnity.TJPlacement.OnVideoError += HandleVideoError;
		TapjoyUnity.TJPlacement.OnVideoComplete += HandleVideoComplete;

		yield return new WaitForSeconds(1f);


		// Creates the placement only once; if CreatePlacement returns null the field stays null
		// and no content is requested.
		if (m_RewardVideoPlacement == null)
		{
			m_RewardVideoPlacement = TapjoyUnity.TJPlacement.CreatePlacement(m_VideoPlacementName);
			if (m_RewardVideoPlacement != null)
				m_RewardVideoPlacement.RequestContent();
		}

		#endregion

		ChinaSDKManager.Inst.LoadAd();
	}

	public TapjoyUnity.TJPlacement m_RewardVideoPlacement = null;
	public string m_VideoPlacementName;

	void RequestRewardBasedVideoAdmob()
	{
		string adUnitId = "YOUR_ADMOB_REWARDED_AD_UNIT_ID";
	}

	void RequestRewardBasedVideoUnityAds()
	{
		string gameId = "YOUR_UNITY_ADS_GAME_ID";
	}

	public void RequestBanner()
	{
	}

	/// <summary>
	/// ShowOk reaches m_func as RewardOk and ShowFail as RewardFail; Closed calls nothing, and a
	/// null m_func ignores every result.
	/// </summary>
	public static void OnCallbackOnVideoAdPlayEnd(ShowAdResult ret, string errMsg)
	{
		switch (ret)
		{
			case ShowAdResult.ShowOk:
				{
					if (m_func != null) m_func(AdResult.RewardOk, errMsg);
				}
				break;
			case ShowAdResult.ShowFail:
				{
					if (m_func != null) m_func(AdResult.RewardFail, errMsg);
				}
				break;
			case ShowAdResult.Closed:
				{
				}
				break;
		}
	}

	/// <summary>
	/// Stores func first, then either reports "Loading Error" immediately and starts a new load so
	/// a later click can succeed, or lets ChinaSDKManager show the ad.
	/// </summary>
	public void OnClickedShowAd(Callback func)
	{
		Debug.Log("[ShowAd] OnClickedShowAd");
		m_func = func;

		if (ChinaSDKManager.Inst.IsReadyShowAd() == false)
		{
			func(AdResult.RewardFail, "Loading Error");

			ChinaSDKManager.Inst.LoadAd();

			return;
		}

		ChinaSDKManager.Inst.OnClickedShowAd();
	}




	/// <summary>
	/// The body carries member number, UTC time, version, device and OS; spaces become %20 and
	/// newlines become %0D%0A in the whole URL before it is opened.
	/// </summary>
	public void SendEmail()
	{
		string mailto =
			string.Format("mailto:contact@gamestudio.example?subject=BlockBusters Support&body=Describe your issues below.\n\n\n\n\n\n\n\n---------- DO NOT DELETE ----------\nNID={0}\nUTC Time={1}\nVersion={2}\nDevice={3}\nOS={4}\n---------- DO NOT DELETE ----------"
				, UserData.Inst.memberNo
				, System.DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss")
				, Version.Inst.ShowVersion
				, SystemInfo.deviceModel
				, SystemInfo.operatingSystem).Replace(" ", "%20").Replace("\n", "%0D%0A");

		Application.OpenURL(mailto);
	}


	/// <summary>
	/// While m_ShowAdCount is below 2 it re-requests placement content that is not ready, so
	/// m_RewardVideoPlacement must exist; at exactly 2 it shows the Tapjoy video and returns true.
	/// </summary>
	bool ShowAdware()
	{
		if (m_ShowAdCount < 2)
		{
			if (m_RewardVideoPlacement.IsContentReady() == false)
			{
				if (m_ShowAdCount < 2)
					m_RewardVideoPlacement.RequestContent();
			}
		}

		if (m_ShowAdCount == 2)
		{
			ShowTapjoyVideo(tapjoyCallback);
			return true;
		}

		for (int i = 0; i < 2; i++)
		{
			// Rotates the starting index by the show count: with m_ShowAdCount 1 the loop visits
			// index 1, then 0.
			int idx = (m_ShowAdCount + i) % 2;

			switch ((AdwareCode)idx)
			{
				case AdwareCode.Admob:
					{

					}
					break;
				case AdwareCode.UnityAds:
					{

					}
					break;
			}
		}

		return false;
	}

	//callback functions for setUserID
	void HandleSetUserIDSuccess()
	{
	}

	void HandleSetUserIDFailure(string error)
	{

	}


	public void HandleConnectSuccess()
	{
	}

	public void HandleConnectFailure()
	{
	}

	public void HandlePlacementRequestSuccess(TapjoyUnity.TJPlacement placement)
	{
	}

	public void HandlePlacementRequestFailure(TapjoyUnity.TJPlacement placement, string error)
	{

	}

	public void HandlePlacementContentReady(TapjoyUnity.TJPlacement placement)
	{
	}

	public void HandlePlacementContentShow(TapjoyUnity.TJPlacement placement)
	{
	}

	/// <summary>
	/// Dismiss ends every Tapjoy show; closing before OnVideoComplete leaves the flag false, so the
	/// callback receives ShowFail.
	/// </summary>
	public void HandlePlacementContentDismiss(TapjoyUnity.TJPlacement placement)
	{
		EndTapjoyVideo(m_TJvideoEndSuccessfully);
	}

	/// <summary>
	/// Purchase and reward requests are acknowledged at once so the placement can continue; nothing
	/// is granted here.
	/// </summary>
	private void HandleOnPurchaseRequest(TapjoyUnity.TJPlacement placement, TapjoyUnity.TJActionRequest request, string productId)
	{
		request.Completed();
	}

	private void HandleOnRewardRequest(TapjoyUnity.TJPlacement placement, TapjoyUnity.TJActionRequest request, string itemId, int quantity)
	{
		request.Completed();
	}

	//callback functions for video events
	public void HandleVideoStart(TapjoyUnity.TJPlacement placement)
	{
		m_TJvideoEndSuccessfully = false;
	}

	public void HandleVideoError(TapjoyUnity.TJPlacement placement, string message)
	{
	}

	/// <summary>
	/// Requests new content right after completion so the next show has a video loaded.
	/// </summary>
	public void HandleVideoComplete(TapjoyUnity.TJPlacement placement)
	{
		m_TJvideoEndSuccessfully = true;
		placement.RequestContent();
	}

	/// <summary>
	/// Stores the callback that EndTapjoyVideo fires on dismiss; m_RewardVideoPlacement must
	/// already exist.
	/// </summary>
	public void ShowTapjoyVideo(OnVideoAdPlayEnd callback)
	{
		SoundManager.Inst.SetPause(true);

		tapjoyCallback = callback;

		m_RewardVideoPlacement.ShowContent();
	}

	/// <summary>
	/// Clears the callback after use so it fires at most once per show, and resumes sound even when
	/// no callback was waiting.
	/// </summary>
	public void EndTapjoyVideo(bool bEnd)
	{
		if (tapjoyCallback != null)
		{
			tapjoyCallback(bEnd ? ShowAdResult.ShowOk : ShowAdResult.ShowFail, string.Empty);
			tapjoyCallback = null;
		}

		SoundManager.Inst.SetPause(false);
	}

	public void ShowUnityAdsVideo()
	{
		SoundManager.Inst.SetPause(true);
	}
}
