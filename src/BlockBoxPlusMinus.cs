/*
 * Runs a box that alternates between plus and minus. In plus state, ball hits raise its duration
 * up to a cap. In minus state, ball hits lower it by a multiple. CSV params are 0 for the cap
 * multiplier, 1 for the plus multiplier, 2 for the minus multiplier and 3 for the start state.
 * UpdateNextTurn flips the logical state, then StartNextTurnEnd runs UpdateWaiting to animate the
 * sprite change, holding turn end meanwhile. The state is saved and loaded as one int.
 */
using UnityEngine;
using System.Collections;

public class BlockBoxPlusMinus : BlockBoxSpecial {

	private string IconPlusName = "block_plus";
	private string IconMinusName = "block_minus";

	public UISprite	m_goBgSprite;

	enum StartState {
		Random = 0,
		Plus = 1,
		Minus = 2,

		Max = 3,
	};

	//=========================================================================
	// Variable
	//=========================================================================
	private bool m_plus;
	private bool m_plusPre;
	private bool m_isWaitNextTurnEnd;

	private bool m_initPlus;

	/// <summary>
	/// Cached from system values on first Init. Zero means not yet loaded.
	/// </summary>
	private float m_plusIgnoreWaitTime;

	private EffectParticle m_effectHitPlus;
	private EffectParticle m_effectHitMinus;
	private EffectParticle m_effectChange;

	//=========================================================================
	// Function
	//=========================================================================
	protected override void OnDisable() {
		base.OnDisable();
		m_isWaitNextTurnEnd = false;
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect) {
		m_effectDestroyType = Const.EffectType.BoxPlusMinusDestroy;
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);
		switch((StartState)csv.param[3].Data) {
		case StartState.Random:
			// Range(0, 2) returns 0 or 1, so each start state is equally likely. Values matching
			// no case leave m_initPlus unchanged.
			m_initPlus = (UnityEngine.Random.Range(0, 2) == 0) ? true : false;
			break;
		case StartState.Plus:
			m_initPlus = true;
			break;
		case StartState.Minus:
			m_initPlus = false;
			break;
		}
		m_plus = m_initPlus;
		m_plusPre = !m_initPlus;

		if(m_effectHitPlus == null) {
			Const.Inst.LoadEffect(Const.EffectType.BoxPlusMinusHitPlus, m_effectParent, m_blockList.effectDepth, out m_effectHitPlus);
		}
		if(m_effectHitMinus == null) {
			Const.Inst.LoadEffect(Const.EffectType.BoxPlusMinusHitMinus, m_effectParent, m_blockList.effectDepth, out m_effectHitMinus);
		}
		if(m_effectChange == null) {
			Const.Inst.LoadEffect(Const.EffectType.BoxPlusMinusChange, m_effectParent, m_blockList.effectDepth, out m_effectChange);
		}
		m_effectHitPlus.gameObject.SetActive(false);
		m_effectHitMinus.gameObject.SetActive(false);
		m_effectChange.gameObject.SetActive(false);

		if(m_plusIgnoreWaitTime == 0) {
			m_plusIgnoreWaitTime = CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.BoxPlusIgnoreWaitTime);
		}
	}

	//=========================================================================
	// 세이브로드
	//=========================================================================
	public override void LoadFromParam(int[] param) {
		base.LoadFromParam(param);
		m_plus = (param[m_paramIdx] == 1) ? true : false; m_paramIdx++;
		SetPlus(m_plus);
	}

	public override void SaveToParam(int[] param) {
		base.SaveToParam(param);
		param[m_paramIdx] = m_plus ? 1 : 0; m_paramIdx++;
	}	

	public override void SetStatusEnable() {
		base.SetStatusEnable();
		// Enabling sets the logical state to the opposite of the initial state and shows it.
		m_plus = !m_initPlus;
		SetPlus(m_plus);
	}

	private void SetPlus(bool plus) {
		m_goBgSprite.spriteName = plus ? IconPlusName : IconMinusName;
	}

	public override void UpdateNextTurn(int x, int y, bool firstTurn) {
		base.UpdateNextTurn(x, y, firstTurn);
		// Row 7 forces minus and shows it immediately. Other rows flip the state but leave the
		// sprite to UpdateWaiting.
		if(y == 7) {
			m_plusPre = m_plus;
			m_plus = false;
			SetPlus(m_plus);
		}
		else {
			m_plusPre = m_plus;
			m_plus = !m_plus;
		}

		// On the first turn the sprite shows the opposite of the new state.
		if(firstTurn) {
			SetPlus(!m_plus);
		}
	}

	//=========================================================================
	// 턴
	//=========================================================================
	// 변신할때까지 기다렸다가 넘김.
	private IEnumerator UpdateWaiting() {
		// When the state changed, the old sprite shows for 0.33 s before the change effect, sound
		// and new sprite.
		if(m_plusPre != m_plus) {
			// 이전턴의 상태를 바꿈으로 리셋시킨다.
			SetPlus(!m_plus);
			yield return new WaitForSeconds(0.33f);
			m_effectChange.gameObject.SetActive(true);
			m_effectChange.Play();
			SoundManager.Inst.PlaySfx(Const.SoundType.BoxPlusChange);
			SetPlus(m_plus);
		}
		else {
			SetPlus(m_plus);
		}
		yield return new WaitForSeconds(0.2f);
		// Turn end is released 0.2 s after the sprite settles. The change effect keeps running
		// another 0.5 s after that.
		m_isWaitNextTurnEnd = false;
		yield return new WaitForSeconds(0.5f);
		m_effectChange.Stop();
		m_effectChange.gameObject.SetActive(false);
	}

	/// <summary>
	/// The base StartNextTurnEnd is not called here. Turn end is held until UpdateWaiting clears
	/// the flag.
	/// </summary>
	public override void StartNextTurnEnd() {
		m_isWaitNextTurnEnd = true;
		StartCoroutine("UpdateWaiting");
	}

	public override bool IsEndNextTurnEnd() {
		if(m_isWaitNextTurnEnd)	return false;
		return base.IsEndNextTurnEnd();
	}

	public override void Discount(int discount, bool ballHit, bool sharePair, bool electric) {
		if(ballHit) {
			if(m_plus) {
				// Plus passes the increase negated to base.Discount. Example: initDuration 10 and
				// param0 3 give a cap of 30. Discount 2 and param1 4 give 8. At duration 25, 33
				// exceeds 30, so the increase is cut to 5.
				int maxDuration = m_initDuration * m_csvBlockInfo.param[0].Data;
				int incDuration = discount * m_csvBlockInfo.param[1].Data;
				if((m_duration + incDuration) > maxDuration){
					incDuration = maxDuration - m_duration;
				}
				base.Discount(-incDuration, ballHit, sharePair, electric);
			}
			else {
				// Minus scales the hit by param2. Non-ball discounts pass through unchanged.
				int decDuration = discount * m_csvBlockInfo.param[2].Data;
				base.Discount(decDuration, ballHit, sharePair, electric);
			}
		}
		else {
			base.Discount(discount, ballHit, sharePair, electric);
		}
	}

	public override bool IsIgnoreBlock() {
		// A plus box counts as ignored once the slot's ball wait time reaches the configured
		// threshold.
		if(m_plus && m_blockList.gameSlot.waitBallTime >= m_plusIgnoreWaitTime) {
			return true;
		}
		return base.IsIgnoreBlock();
	}

	public override void CollisionBall(Ball ball) {
		base.CollisionBall(ball);

		// Plays the hit effect for the current state, without restarting one already playing.
		if(m_plus) {
			m_effectHitPlus.gameObject.SetActive(true);
			if(!m_effectHitPlus.IsPlaying()) {
				m_effectHitPlus.Play();
			}
		}
		else {
			m_effectHitMinus.gameObject.SetActive(true);
			if(!m_effectHitMinus.IsPlaying()) {
				m_effectHitMinus.Play();
			}
		}
	}

	public override void SetStatusDurationZero() {
		base.SetStatusDurationZero();
		SoundManager.Inst.PlaySfx(Const.SoundType.BoxPlusDestroy);
	}
}
