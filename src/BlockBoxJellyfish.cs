/*
 * Runs a box that, once its duration reaches zero, swaps its normal UI for a hidden UI and starts
 * a timed coroutine. The coroutine plays a destroy sound and passes a blackout-disable turn count
 * to the game slot. That count is read from the first CSV parameter in Init. While the box is
 * hidden, IsEnableDiscount refuses further hits. IsEndTurnEnd also reports the turn end as
 * unfinished until the coroutine has waited out the destroy effect and set the step to End.
 */
using UnityEngine;
using System.Collections;

public class BlockBoxJellyfish : BlockBoxSpecial {

	public GameObject		m_goHideUI;

	//=========================================================================
	// Variable
	//=========================================================================
	private bool m_hide;
	private int m_paramTurn;
	/// <summary>
	/// None after Init, Doing from the moment duration hits zero, and End when the coroutine
	/// finishes. OnDisable forces End so a disabled block can never hold up turn end.
	/// </summary>
	private DiscountStep m_discountStep;
	private EffectParticle m_effectDefault;
	private EffectParticle m_effectHit;

	private enum DiscountStep {
		None = 0,
		Doing = 1,
		End = 2,
	}

	//=========================================================================
	// Function
	//=========================================================================
	protected override void OnDisable() {
		base.OnDisable();
		m_discountStep = DiscountStep.End;
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect) {
		// Set before base.Init, so the destroy effect type is already chosen when the base setup
		// runs.
		m_effectDestroyType = Const.EffectType.BoxJellyfishStartAttack;
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);
		// Effects are loaded only on the first Init of this object; later Inits on the same object
		// reuse them.
		if(m_effectHit == null) {
			Const.Inst.LoadEffect(Const.EffectType.BoxJellyfishHit, m_effectParent, m_blockList.effectDepth, out m_effectHit);
		}
		if(m_effectDefault == null) {
			Const.Inst.LoadEffect(Const.EffectType.BoxJellyfishDefault, m_effectParent, m_blockList.effectDepth, out m_effectDefault);
		}
		m_paramTurn = m_csvBlockInfo.param[0].Data;
		m_effectDefault.gameObject.SetActive(true);
		m_effectDefault.Play();
		m_effectHit.Stop();
		m_effectHit.gameObject.SetActive(false);
		m_discountStep = DiscountStep.None;
		SetHide(false);
	}

	void SetHide(bool hide) {
		m_hide = hide;
		if(m_hide) {
			m_goShowUI.SetActive(false);
			m_goHideUI.SetActive(true);
			m_effectDefault.Stop();
			m_effectDefault.gameObject.SetActive(false);
		}
		else {
			m_goShowUI.SetActive(true);
			m_goHideUI.SetActive(false);
			m_effectDefault.gameObject.SetActive(true);
			m_effectDefault.Play();
		}
	}

	public override void Discount(int discount, bool ballHit, bool sharePair, bool electric) {
		base.Discount(discount, ballHit, sharePair, electric);

		// The hit effect plays only for a ball hit that leaves duration above zero, and it is not
		// restarted while it is still playing.
		if(ballHit && (m_duration > 0) && (!m_effectHit.IsPlaying())) {
			m_effectHit.gameObject.SetActive(true);
			m_effectHit.Play();
		}
	}

	public override void SetStatusDurationZero() {
		base.SetStatusDurationZero();
		SetHide(true);
		m_discountStep = DiscountStep.Doing;
		// Started by name, so this string must match the coroutine method's name.
		StartCoroutine("DiscountBlockBlackOutDisable");
	}

	public override bool IsEndTurnEnd() {
		// While hidden, turn end stays open until DiscountBlockBlackOutDisable sets the step to
		// End.
		if(m_hide && m_discountStep != DiscountStep.End) return false;
		return base.IsEndTurnEnd();
	}

	public override bool IsEnableDiscount() {
		if(m_hide) return false;
		return base.IsEnableDiscount();
	}

	public void EndEffect() {
		m_goHideUI.SetActive(false);
	}

	/// <summary>
	/// Timeline: sound at 0.4 s, hidden UI off at 0.6 s, blackout turns applied at 0.8 s, then from
	/// 0.9 s it polls each frame until the destroy effect stops.
	/// </summary>
	IEnumerator DiscountBlockBlackOutDisable() {
		yield return new WaitForSeconds(0.4f);
		SoundManager.Inst.PlaySfx(Const.SoundType.BoxJellyfishDestroy);
		yield return new WaitForSeconds(0.2f);
		m_goHideUI.SetActive(false);
        yield return new WaitForSeconds(0.2f);
		m_blockList.gameSlot.SetBlackOutDisableTurn(m_paramTurn);
		yield return new WaitForSeconds(0.1f);
		while(m_effectDestory.IsPlaying()) {
			yield return null;
		}
		m_discountStep = BlockBoxJellyfish.DiscountStep.End;
	}
}
