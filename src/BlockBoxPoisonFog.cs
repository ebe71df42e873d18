/*
 * Runs a box that, when its duration reaches zero, hides its icon and refuses further discounts.
 * At the next turn end it starts a coroutine that switches the icon to its attack state and plays
 * a sound. If no poison fog is showing yet, it shows fog for the turn count in CSV param 0 and
 * waits 3 s. IsEndTurnEnd holds turn end until that coroutine sets the step to End.
 */
using UnityEngine;
using System.Collections;

public class BlockBoxPoisonFog : BlockBoxSpecial {
	//=========================================================================
	// Variable
	//=========================================================================
	private bool m_hide;
	private DiscountStep m_discountStep;

	public BoxIcon m_icon;

	private enum DiscountStep {
		None = 0,
		Doing = 1,
		End = 2,
	}

	//=========================================================================
	// Function
	//=========================================================================
	private void OnEnable() {
		// Every enable starts with the icon shown.
		SetHide(false);
	}

	protected override void OnDisable() {
		base.OnDisable();
		// A disabled block is marked End so it cannot hold turn end.
		m_discountStep = DiscountStep.End;
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect) {
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);
		m_icon.Init(blockList);
		m_discountStep = DiscountStep.None;
	}

	void SetHide(bool hide) {
		m_hide = hide;
		if(m_hide) {
			m_icon.SetHide();
		}
		else {
			m_icon.SetShow();
		}
	}

	public override void SetStatusDurationZero() {
		base.SetStatusDurationZero();
		SetHide(true);
	}

	IEnumerator ShowPoisonFog(CSVBlockInfo csv) {
		int turn = csv.param[0].Data;
		m_icon.SetStartAttack();
		SoundManager.Inst.PlaySfx(Const.SoundType.BoxPirateDestroy);
		// If fog is already showing, the step ends at once with no wait.
		if(!m_blockList.gameSlot.IsShowPoisonFog()) {
			m_blockList.gameSlot.ShowPoisonFog(turn, 0);
			yield return new WaitForSeconds(3f);
		}
		m_discountStep = DiscountStep.End;
	}

	//=========================================================================
	// 턴
	//=========================================================================
	public override void StartTurnEnd() {
		base.StartTurnEnd();
		// Starts only from None, so the fog coroutine runs at most once per Init.
		if(m_hide && m_discountStep == DiscountStep.None) {
			m_discountStep = DiscountStep.Doing;
			StartCoroutine("ShowPoisonFog", m_csvBlockInfo);
		}
	}

	public override bool IsEndTurnEnd() {
		if(m_hide && m_discountStep != DiscountStep.End) return false;
		return base.IsEndTurnEnd();
	}

	public override bool IsEnableDiscount() {
		if(m_hide) return false;
		return base.IsEnableDiscount();
	}

	public override Block.TurnEndStep GetTurnEndStep() {
		// This box always reports the poison fog turn end step.
		return TurnEndStep.StepPoisonFog;
	}
}
