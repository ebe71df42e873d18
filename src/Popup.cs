/*
 * Base popup component. Init takes a depth and a PopupParam; it first completes any earlier use
 * that still holds a callback, then resets the alpha, callback and return code and restarts the
 * optional intro tween. Closing fades the panel alpha to zero over CloseDuration, deactivates the
 * object, and then DoClose unregisters it from PopupManager and invokes the stored callback once
 * with the return code captured when the close began.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Popup : MonoBehaviour
{
	public delegate void Callback(int ret);
	public enum Return
	{
		None = -1,
		Ok = 0,
	}

	///////////////////////////////////////////////////////////////////////////////
	//	Member

	// For Init
	protected UIPanel m_panel;
	private Popup.Callback m_onCallback;
	protected PopupManager.PopupType m_popupType;

	public UITweener m_tweenInit;
	/// <summary>
	/// Real-time deadline at which the intro tween ends. Update marks the panel dirty once at that
	/// moment and then zeroes the field; 0 means no deadline is pending.
	/// </summary>
	private float m_initTime = 0;
	private const float CloseDuration = 0.1f;
	private bool m_isClosing = false;

	// For Close
	protected int m_return = (int)Return.None;
	protected bool m_isAndroidBackButtonClose = true;
	private int m_closeRet = (int)Return.None;

	protected StageManager.BlurType m_blurType = StageManager.BlurType.Strong;

	public int panelDepth { get { return m_panel.depth; } }
	public int ret { get { return m_return; } set { m_return = value; } }
	public bool IsAndroidBackButtonClose { get { return m_isAndroidBackButtonClose; } }
	public PopupManager.PopupType popupType { get { return m_popupType; } }
	public bool isClosing { get { return m_isClosing; } }
	public virtual StageManager.BlurType blurType { get { return m_blurType; } }

	///////////////////////////////////////////////////////////////////////////////
	//	Function

	// Init

	public virtual void Awake()
	{
		m_panel = GetComponent<UIPanel>();
	}

	public virtual void Init(int panelDepth, PopupParam param)
	{
		// StartCoroutine runs CoClosePopup up to its first yield, which sets m_isClosing and
		// m_closeRet. The block below then stops the coroutine and calls DoClose, so the old
		// callback fires with its value before the new one is stored.
		if (m_onCallback != null && false == m_isClosing)
		{
			ClosePopup();
		}

		if (m_isClosing)
		{
			StopCoroutine("CoClosePopup");
			DoClose();
		}

		m_panel.alpha = 1f;
		m_panel.depth = panelDepth;
		m_onCallback = param.onCallback;
		m_popupType = param.popupType;
		m_return = (int)Return.None;

		if (m_tweenInit)
		{
			m_tweenInit.enabled = true;
			m_tweenInit.ResetToBeginning();
			m_initTime = RealTime.time + m_tweenInit.duration;
		}
	}

	private void Update()
	{
		if (m_initTime != 0 && m_initTime <= RealTime.time)
		{
			m_initTime = 0;
			m_panel.SetDirty();
		}
	}
	// Close

	public virtual void ClosePopup()
	{
		StopCoroutine("CoClosePopup");
		StartCoroutine("CoClosePopup", m_return);
	}

	public virtual void OnClickedOk()
	{
		m_return = (int)Return.Ok;
		ClosePopup();
	}

	public virtual void OnClickedEmptySpace()
	{
		ClosePopup();
	}

	private IEnumerator CoClosePopup(int ret)
	{
		m_isClosing = true;
		m_closeRet = ret;

		float alpha = 1f;
		m_panel.alpha = alpha;
		while (alpha > 0f)
		{
			yield return null;
			// For example, at 60 fps deltaTime is about 0.0167, so each frame removes about 0.167
			// of alpha and the 0.1 s fade finishes in about six frames.
			alpha -= RealTime.deltaTime / CloseDuration;
			if (alpha < 0f)
			{
				alpha = 0f;
			}
			m_panel.alpha = alpha;
		}
		gameObject.SetActive(false);
		m_isClosing = false;
		DoClose();
	}

	public void DoClose()
	{
		PopupManager.Inst.ClosePopup(this);

		// Copies and clears the callback and return code before invoking, so the old callback
		// cannot fire twice and a callback that reopens this popup finds the fields reset.
		Popup.Callback onCallback = m_onCallback;
		int closeRet = m_closeRet;
		m_onCallback = null;
		m_closeRet = (int)Return.None;
		if (onCallback != null)
		{
			onCallback(closeRet);
		}
	}
}
