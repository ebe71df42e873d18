/*
 * A grinder special box that animates itself on when initialised, animates off when released, and
 * plays box-destruction effects on request. Init hides all three visual states, loads the two
 * destruction particles, stops and hides them, then starts CoOn. CoOn, CoOff and CoDestroyBox
 * share m_isPlaying, and IsPlayReleaseUsedBlock reports it so the release can be waited on. Each
 * coroutine is started by name, so a repeat call cancels the earlier run of the same coroutine
 * before restarting it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlockBoxGrinder : BlockBoxSpecial
{
	public GameObject m_goWork;
	public GameObject m_goOn;
	public GameObject m_goOff;

	public TweenController m_tweenOn;
	public TweenController m_tweenOff;

	EffectParticle m_goEffectNormalBox;
	EffectParticle m_goEffectSpecialBox;

	public EffectParticle m_goEffectWork;

	/// <summary>
	/// Set true at the start of CoOn, CoOff and CoDestroyBox and cleared at the end of each, so it
	/// reads true while any of them is mid-run.
	/// </summary>
	bool m_isPlaying = false;
	public bool isPlaying
	{
		get	{ return m_isPlaying; }
	}
	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		m_goWork.SetActive(false);
		m_goOn.SetActive(false);
		m_goOff.SetActive(false);

		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		// Loaded only when still null, so a re-initialised instance reuses its particle objects;
		// the stop-and-hide that follows clears any effect left running from earlier use.
		if(m_goEffectNormalBox == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxDestroy, m_effectParent, m_blockList.effectDepthTop, out m_goEffectNormalBox);
		}
		if(m_goEffectSpecialBox == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxSpecialDestroyByGrinder, m_effectParent, m_blockList.effectDepthTop, out m_goEffectSpecialBox);
		}
		m_goEffectNormalBox.Stop();
		m_goEffectNormalBox.gameObject.SetActive(false);
		m_goEffectSpecialBox.Stop();
		m_goEffectSpecialBox.gameObject.SetActive(false);

		if(m_goEffectWork != null)
		{ 
			m_goEffectWork.Stop();
			m_goEffectWork.gameObject.SetActive(false);
		}

		// Starting by string name is what lets StopCoroutine with the same name cancel a CoOn
		// still in progress; Unity's string overload only stops coroutines started by string.
		StopCoroutine("CoOn");
		StartCoroutine("CoOn");
	}

	IEnumerator CoOn()
	{
		m_isPlaying = true;

		SoundManager.Inst.PlaySfx(Const.SoundType.SkillVortex);

		m_goWork.SetActive(false);
		m_goOn.SetActive(true);
		m_goOff.SetActive(false);
		m_tweenOn.PlayTweenOpenAnim();
		// Holds for the open tween's length before swapping the on visual for the working visual
		// and starting the work effect.
		yield return new WaitForSeconds(m_tweenOn.GetPlayingTimeOpenAnim());
		m_goWork.SetActive(true);
		m_goOn.SetActive(false);
		if(m_goEffectWork != null)
		{ 
			m_goEffectWork.gameObject.SetActive(true);
			m_goEffectWork.Play();
		}

		m_isPlaying = false;
	}

	IEnumerator CoOff()
	{
		m_isPlaying = true;

		SoundManager.Inst.PlaySfx(Const.SoundType.SkillVortex);

		m_goWork.SetActive(false);
		m_goOn.SetActive(false);
		m_goOff.SetActive(true);
		m_tweenOff.PlayTweenOpenAnim();
		yield return new WaitForSeconds(m_tweenOff.GetPlayingTimeOpenAnim());
		m_goOff.SetActive(false);
		m_isPlaying = false;
	}

	public override void TriggerBall(Ball ball)
	{
		base.TriggerBall(ball);
	}
	public override bool IsUsed()
	{
		return false;
	}
	public override bool IsEnableDiscount()
	{
		return false;
	}

	public override bool IsPlayReleaseUsedBlock()
	{
		// Reports release as still playing while any grinder coroutine holds m_isPlaying,
		// including a running box-destroy effect.
		return isPlaying;
	}
	public override void PlayReleaseUsedBlock()
	{
		StopCoroutine("CoOff");
		StartCoroutine("CoOff");
	}
	public override bool IsPlayingReleaseBlockByPosY()
	{
		return false;
	}
	public override void ShowEffectGrinder()
	{

	}
	public override bool IsPlayingGrinder()
	{
		return false;
	}
	public override void StopEffectGrinder()
	{

	}
	/// <summary>
	/// A second call cancels the previous CoDestroyBox before its cleanup runs; the new run plays
	/// only the effect chosen by isNormal.
	/// </summary>
	public void PlayEffectDestroyBox(bool isNormal)
	{
		StopCoroutine("CoDestroyBox");
		StartCoroutine("CoDestroyBox", isNormal);
	}
	IEnumerator CoDestroyBox(bool isNormal)
	{
		m_isPlaying = true;
		if(isNormal)
		{
			if(m_goEffectNormalBox != null)
			{
				m_goEffectNormalBox.gameObject.SetActive(true);
				m_goEffectNormalBox.Play();
			}
		}
		else
		{
			if(m_goEffectSpecialBox != null)
			{
				m_goEffectSpecialBox.gameObject.SetActive(true);
				m_goEffectSpecialBox.Play();
			}
		}
		// Polls every frame until neither particle is playing, so an effect left running by a
		// cancelled earlier call is also waited out before both are stopped and hidden.
		while(m_goEffectNormalBox.IsPlaying() || m_goEffectSpecialBox.IsPlaying())
		{
			yield return null;
		}
		m_goEffectNormalBox.Stop();
		m_goEffectNormalBox.gameObject.SetActive(false);
		m_goEffectSpecialBox.Stop();
		m_goEffectSpecialBox.gameObject.SetActive(false);

		m_isPlaying = false;
	}
}
