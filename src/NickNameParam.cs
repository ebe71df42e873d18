/*
 * Popup parameter carrying a nickname price alongside the popup type and an optional callback.
 */
using UnityEngine;

public class NickNameParam : PopupParam
{
	private int m_nickNamePrice;
	
	public int nickNamePrice { get { return m_nickNamePrice; } }
	
	public NickNameParam(PopupManager.PopupType popupType,int nickNamePrice, Popup.Callback func = null) : base(popupType,func)
	{
		m_nickNamePrice = nickNamePrice;
	}
}
