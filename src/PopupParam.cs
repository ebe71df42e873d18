/*
 * Carries the popup type and an optional close callback into Popup.Init. Both values are set only
 * by the constructor and are read through getters.
 */
using UnityEngine;

public class PopupParam
{
	protected Popup.Callback m_onCallback;
	protected PopupManager.PopupType m_popupType = PopupManager.PopupType.None;

	public PopupParam(PopupManager.PopupType popupType, Popup.Callback func = null)
	{
		m_popupType = popupType;
		m_onCallback = func;
	}

	public PopupManager.PopupType popupType
	{
		get { return m_popupType; }
	}

	public Popup.Callback onCallback
	{
		get { return m_onCallback; }
	}
}
