/*
 * Implements a zombie box that regains part of its initial duration at each turn end and shows its
 * icon by state. StartNextTurnEnd sets a wait flag and runs UpdateWaiting, which restores duration
 * up to a percent of the initial value and then clears the flag that IsEndNextTurnEnd checks. Hits
 * and recovery switch the state, and LateUpdate returns it to Default once that state's time runs
 * out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 좀비
/// </summary>

public class BlockBoxZombie : BlockBoxSpecial
{
	enum State
	{
		Invalid = -1,
		Default = 0,
		Hit,
		Recovery,

		Max
	}
	private State m_state = State.Invalid;

	/// <summary>
	/// Seconds each state lasts before LateUpdate returns it to Default, indexed by State value:
	/// Default 0, Hit 0.7, Recovery 1.0.
	/// </summary>
	private float[] StateTimeToDefault = { 0f, 0.7f, 1.0f };

	private bool m_isWaitNextTurnEnd;

	/// <summary>
	/// Real time after which the next hit effect may play; 0 means none has been shown yet.
	/// </summary>
	private float m_effectHitTime;
	/// <summary>
	/// Indexed by State value, so it needs at least State.Max (3) entries; only the current state's
	/// icon is active.
	/// </summary>
	public GameObject[] m_goIconState;


	private float m_checkStateTimeToDefault;

	public TweenController m_goTweenDefault;
	public TweenController m_goTweenRecovery;

	private EffectParticle m_effectRecovery;
	private EffectParticle m_effectHit;

	private const float EffectHitTimeWait = 0.3f;

    protected override void OnDisable()
	{
		base.OnDisable();

		m_isWaitNextTurnEnd = false;
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
        m_effectDestroyType = Const.EffectType.BoxZombieDestroy;
        
        base.Init(blockList, x, y, csv, initDuration, showCreateEffect);
	
		//////// load effect
		if(m_effectRecovery == null){
			Const.Inst.LoadEffect(Const.EffectType.BoxZombieRecovery, m_effectParent, m_blockList.effectDepth, out m_effectRecovery);
		}
		if(m_effectHit == null){
			Const.Inst.LoadEffect(Const.EffectType.BoxZombieHit, m_effectParent, m_blockList.effectDepth, out m_effectHit);
		}

		/////////// hit
		m_isWaitNextTurnEnd = false;
		if(m_effectHit){
			m_effectHit.gameObject.SetActive(false);
		}
		if(m_effectRecovery){
			m_effectRecovery.gameObject.SetActive(false);
		}

		{
			SetState(State.Default);
		}
	}

	public override void ShowEffectHit()
	{
		base.ShowEffectHit();

		// 0.3s 마다 hit를 보여준다.
		if(m_effectHitTime == 0f || RealTime.time >= m_effectHitTime)
		{
			m_effectHit.gameObject.SetActive(true);
			m_effectHit.Play();

			m_effectHitTime = RealTime.time + EffectHitTimeWait;

			SetState(State.Hit);
		}
	}

	// restore
	private IEnumerator UpdateWaiting()
	{
		int percent = m_csvBlockInfo.param[0].Data;
		
		// Raises the duration to a percent of the initial value but never lowers it. Initial 50 at
		// 60 percent gives 30, so a box at 12 goes to 30 and one at 35 stays. Integer division
		// truncates.
		int duration = m_initDuration * percent / 100;
		int add = duration - m_duration;

		if(add > 0){
			SetDuration(duration);
            SoundManager.Inst.PlaySfx(Const.SoundType.BoxZombieRestore);
			m_effectRecovery.gameObject.SetActive(true);
			m_effectRecovery.Play();

			SetState(State.Recovery);

			yield return new WaitForSeconds(1.0f);
		}

		m_effectRecovery.Stop();
		m_effectRecovery.gameObject.SetActive(false);

		yield return new WaitForSeconds(0.2f);

		// Clearing the flag lets IsEndNextTurnEnd defer to the base class.
		m_isWaitNextTurnEnd = false;
	}

	public override void StartNextTurnEnd()
	{
		m_isWaitNextTurnEnd = true;
		StartCoroutine("UpdateWaiting");
	}

	public override bool IsEndNextTurnEnd()
	{
		if(m_isWaitNextTurnEnd){
			return false;
		}else{
			return base.IsEndNextTurnEnd();
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate ();

		if(m_state != State.Default)
		{
			if(Time.time >= m_checkStateTimeToDefault)
			{
				SetState(State.Default);
			}
		}
	}

	private void SetState(State state)
	{
		// The timer is refreshed even when the state does not change, so repeated hits keep Hit
		// showing; Invalid is out of range and sets no timer.
		if(0 <= (int)state && (int)state < StateTimeToDefault.Length)
		{
			m_checkStateTimeToDefault = Time.time + StateTimeToDefault[(int)state];
		}

		if(m_state == state)
		{
			return;
		}

		m_state = state;

		for(int i = 0; i < (int)State.Max; ++i)
		{
			m_goIconState[i].SetActive(i == (int)m_state);
		}

		switch(m_state)
		{
		case State.Default:
			m_goTweenDefault.PlayTweenOpenAnim();
			break;

		case State.Hit:
			m_goTweenRecovery.PlayTweenOpenAnim();
			break;

		case State.Recovery:
			break;
		}
	}
}
