using UnityEngine;

/// <summary>
/// Bridge to the market SDK for platform sign-in and video ads. The SDK can't be had here, so its
/// stand-in (stubs/ChinaSDK) signs nobody in and has no ad ready.
/// </summary>
public class ChinaSDKManager
{
	private static ChinaSDKManager m_inst = null;
	public static ChinaSDKManager Inst
	{
		get
		{
			if (m_inst == null)
				m_inst = new ChinaSDKManager();
			return m_inst;
		}
	}

	public void PlatformSignin()
	{
		ChinaSDK.Platform.Signin(OnSignin);
	}

	private void OnSignin(bool success, string platformID)
	{
		if (success)
			UserData.Inst.OnSuccessPlatformSignin(platformID);
		else
			UserData.Inst.OnFailPlatformSignin();
	}

	public void LoadAd()
	{
		ChinaSDK.Ads.Load();
	}

	public bool IsReadyShowAd()
	{
		return ChinaSDK.Ads.isReady;
	}

	public void OnClickedShowAd()
	{
		ChinaSDK.Ads.Show(OnAdFinished);
	}

	private void OnAdFinished(bool completed)
	{
		AdwareManager.OnCallbackOnVideoAdPlayEnd(completed ? ShowAdResult.ShowOk : ShowAdResult.ShowFail, completed ? string.Empty : "Not completed");
	}
}
