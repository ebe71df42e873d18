/*
 * Turns a special box into a cannon that fires after its duration reaches zero.
 * SetStatusDurationZero hides the icon. The next StartTurnEnd runs DiscountBlockByCannon, which
 * asks the game slot to show the cannon and waits for it, and IsEndTurnEnd holds the turn end
 * until that coroutine marks the step End. While hidden, the box refuses discounts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlockBoxCannon : BlockBoxSpecial
{
	/// <summary>
	/// True once duration reaches zero; OnEnable clears it, so a re-enabled box starts shown.
	/// </summary>
	private bool m_hide;
	/// <summary>
	/// None until the attack starts, Doing while it runs, End afterwards; OnDisable sets End so a
	/// disabled box does not hold the turn end.
	/// </summary>
	private DiscountStep m_discountStep;

	public BoxIcon m_icon;

	private void OnEnable()
	{
		SetHide(false);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		m_discountStep = DiscountStep.End;
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);
		m_icon.Init(blockList);
		m_discountStep = DiscountStep.None;
	}

	private void SetHide(bool hide)
	{
		m_hide = hide;

		if (m_hide)
		{
			m_icon.SetHide();
		}
		else
		{
			m_icon.SetShow();
		}
	}

	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero();

		SetHide(true);
	}

	private IEnumerator DiscountBlockByCannon(CSVBlockInfo csvTarget)
	{
		int targetDiscountPercent = csvTarget.param[0].Data;
		int targetBlockPercent = csvTarget.param[1].Data;

		m_icon.SetStartAttack();

		SoundManager.Inst.PlaySfx(Const.SoundType.BoxPirateDestroy);
		m_blockList.gameSlot.ShowCannon(csvTarget);
		// Polls every 0.2 s until the cannon display ends, then waits 1.3 s more before releasing
		// the turn end.
		while (m_blockList.gameSlot.IsShowCannon())
		{
			yield return new WaitForSeconds(0.2f);
		}

		yield return new WaitForSeconds(1.3f);

		m_discountStep = DiscountStep.End;
	}

	public override void StartTurnEnd()
	{
		base.StartTurnEnd();

		if (m_hide)
		{
			// The attack starts only from None, so it fires at most once per Init.
			if (m_discountStep == DiscountStep.None)
			{
				m_discountStep = DiscountStep.Doing;
				StartCoroutine("DiscountBlockByCannon", m_csvBlockInfo);
			}
		}
	}

	public override bool IsEndTurnEnd()
	{
		if (m_hide)
		{
			if (m_discountStep != DiscountStep.End)
			{
				return false;
			}
		}

		return base.IsEndTurnEnd();
	}

	public override bool IsEnableDiscount()
	{
		if (m_hide)
		{
			return false;
		}

		return base.IsEnableDiscount();
	}

	public override Block.TurnEndStep GetTurnEndStep()
	{
		return Block.TurnEndStep.StepCannon;
	}

	public int GetAttackCountMax()
	{
		// 활성화된 노말 블럭 리스트
		List<BlockInfo> listAll = m_blockList.GetBlockBoxNormalEnableList(0, Const.BLOCK_MAX_X - 1, 0, Const.BLOCK_MAX_Y - 1);

		CSVBlockInfo csvTarget = m_csvBlockInfo;
		int targetBlockPercent = csvTarget.param[1].Data;

		// E.g. 13 enabled normal boxes at 30 percent gives ceil(3.9) = 4.
		return Mathf.CeilToInt(listAll.Count * targetBlockPercent / 100f);
	}

	private enum DiscountStep
	{
		None,
		Doing,
		End
	}
}
