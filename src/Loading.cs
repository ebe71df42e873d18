using UnityEngine;

/// <summary>
/// Loading screen that the Android back button cannot close.
/// </summary>
public class Loading : Popup
{
	public override void Awake ()
	{
		base.Awake ();
		
		// 로딩 이동 부분이라 실패해서 팝업이 닫히면 안됨
		m_isAndroidBackButtonClose = false;
	}
	
	public override void Init (int panelDepth, PopupParam param)
	{
		base.Init (panelDepth, param);
		
		m_blurType = StageManager.BlurType.Weak;
	}
}
