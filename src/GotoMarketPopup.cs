using UnityEngine;

public class GotoMarketPopup : Popup
{
	public override void Awake()
	{
		base.Awake();
	
		// 구글마켓 이동 부분이라 실패해서 팝업이 닫히면 안됨
		// Notice에서 클릭해도 마찬가지
		m_isAndroidBackButtonClose = false;
	}
}
