/*
 * Shows the fog by playing a scale tween and hides it by fading every added child-sprite alpha
 * tween before deactivating the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PoisonFog : MonoBehaviour
{
	public TweenScale m_tweenEnable;
	private UISprite[] m_sprites;
	private List<TweenAlpha> m_tweenDisable = new List<TweenAlpha>();

	private void Awake()
	{
		// setting 레이어가 Under되어 있어 크기 에니메이션중에 Over되어 백그라운드가 폭사이를 덮었다 불 수 없어 알파 에니메이션으로 처리
		m_sprites = gameObject.GetComponentsInChildren<UISprite>();
		for (int i = 0; i < m_sprites.Length; i++)
		{
			// Sprites that already carry a TweenAlpha are left out of m_tweenDisable, so only
			// fades added here run on disable.
			if (m_sprites[i].gameObject.GetComponent<TweenAlpha>() == null)
			{
				TweenAlpha tween = m_sprites[i].gameObject.AddComponent<TweenAlpha>();
				tween.from = 1.0f;
				tween.to = 0.0f;
				tween.duration = 0.5f;
				tween.style = UITweener.Style.Once;
				tween.ignoreTimeScale = false;
				tween.enabled = false;
				m_tweenDisable.Add(tween);
			}
		}
		m_tweenEnable.enabled = false;
		transform.localScale = m_tweenEnable.from;
	}

	public bool IsEnable()
	{
		return isActiveAndEnabled;
	}

	/// <summary>
	/// Stopping the fades and restoring alpha to 1 undoes a hide that is still in progress.
	/// </summary>
	public void SetEnable()
	{
		m_tweenEnable.enabled = true;
		m_tweenEnable.ResetToBeginning();
		for (int i = 0; i < m_tweenDisable.Count; i++)
		{
			m_tweenDisable[i].enabled = false;
		}
		for (int i = 0; i < m_sprites.Length; i++)
		{
			m_sprites[i].alpha = 1.0f;
		}
	}

	public void SetDisable()
	{
		// A coroutine cannot run on an inactive object, so in that case it is deactivated at once.
		if(!isActiveAndEnabled)
		{
			if(gameObject.activeSelf)
			{
				gameObject.SetActive(false);
			}
			return;
		}
		for (int i = 0; i < m_tweenDisable.Count; i++)
		{
			m_tweenDisable[i].enabled = true;
			m_tweenDisable[i].ResetToBeginning();
		}
		StartCoroutine("UpdateDisable");
	}

	private IEnumerator UpdateDisable()
	{
		// Waits for the first fade's duration (0.5 s), so the list must hold at least one tween.
		yield return new WaitForSeconds(m_tweenDisable[0].duration);
		gameObject.SetActive(false);
	}
}
