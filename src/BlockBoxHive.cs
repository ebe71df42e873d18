/*
 * A hive box that hides once its duration reaches zero, then at the next turn end sends bees at a
 * share of enabled normal boxes. The discount and target percentages come from csv params 0 and 1.
 * m_discountStep makes the attack run at most once per Init: StartTurnEnd moves it from None to
 * Doing, and the coroutine sets End when bees and effect finish. IsEndTurnEnd holds a hidden
 * hive's turn end until End. OnDisable also sets End.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlockBoxHive : BlockBoxSpecial
{
	public GameObject m_goHideUI;

	bool m_hide;
	BoxColor m_boxColor;

	int m_paramDiscountPercent;
	int m_paramTargetBlockPercent;

	DiscountStep m_discountStep = DiscountStep.None;

	EffectParticle m_effectStartAttack;

	void OnEnable()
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

		if(m_effectStartAttack == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxHiveStartAttack, m_effectParent, m_blockList.effectDepth, out m_effectStartAttack);
		}

		m_paramDiscountPercent = m_csvBlockInfo.param[0].Data;
		m_paramTargetBlockPercent = m_csvBlockInfo.param[1].Data;

		m_discountStep = DiscountStep.None;
	}
	void SetHide(bool hide)
	{
		m_hide = hide;
		if(m_hide)
		{
			m_goShowUI.SetActive(false);
			m_goHideUI.SetActive(true);
		}
		else
		{
			m_goShowUI.SetActive(true);
			m_goHideUI.SetActive(false);
		}
	}

	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero();
		SetHide(true);
	}

	enum DiscountStep
	{
		None,
		Doing,
		End,
	}
	/// <summary>
	/// Counts enabled normal boxes in columns 0–6 and rows 0–8, then takes the percentage rounded
	/// up. Example: 7 boxes at 30% gives 2.1, which becomes 3.
	/// </summary>
	public int GetHiveBeeCount(out List<BlockInfo> blockInfoList)
	{
		blockInfoList = m_blockList.GetBlockBoxNormalEnableList(0, 6, 0, 8);
		return Mathf.CeilToInt(((float)blockInfoList.Count * (float)m_paramTargetBlockPercent) / 100f);
	}
	IEnumerator DiscountBlockByHive()
	{
		m_goHideUI.SetActive(false);
		m_effectStartAttack.gameObject.SetActive(true);
		m_effectStartAttack.Play();
		SoundManager.Inst.PlaySfx(Const.SoundType.BoxHiveDestroy);

		List<BlockInfo> blockInfoList;
		int targetCount = GetHiveBeeCount(out blockInfoList);
		// Shuffled so that the first targetCount entries form a random pick of targets.
		BaseShuffle.ShuffleList(blockInfoList);

		int targetIdx = 0;

		List<Vector2> targetPosInBlockList = new List<Vector2>();
		for(int i = 0; i < targetCount; i++)
		{
			targetPosInBlockList.Add(blockInfoList[i].block.posInBlockList);
		}
		Vector3 from = transform.localPosition;
		while(targetIdx < targetPosInBlockList.Count)
		{
			int x = (int)targetPosInBlockList[targetIdx].x;
			int y = (int)targetPosInBlockList[targetIdx].y;
			// Grid to local position at 122 units per cell, with rows going down. Example: x=2,
			// y=3 gives (244, -366, 0).
			Vector3 to = new Vector3(122 * x, -122 * y, 0);
			m_blockList.ShowBee(from, to, new Vector2(x, y), m_paramDiscountPercent);
			targetIdx++;
		}
		// Leaves at least one frame between launching the bees and the first IsPlayingHiveBee
		// check.
		yield return null;

		while(m_blockList.IsPlayingHiveBee() || m_effectStartAttack.IsPlaying())
		{
			yield return null;
		}

		m_discountStep = DiscountStep.End;
	}

	public override void StartTurnEnd()
	{
		base.StartTurnEnd();
		// The None check stops a later turn end from starting a second attack.
		if(m_hide && m_discountStep == DiscountStep.None)
		{
			m_discountStep = DiscountStep.Doing;
			StartCoroutine("DiscountBlockByHive");
		}
	}
	public override bool IsEndTurnEnd()
	{
		// Only a hidden hive delays turn end; a visible one defers straight to the base.
		if(m_hide)
		{
			if(m_discountStep != DiscountStep.End)
			{
				return false;
			}
		}
		return base.IsEndTurnEnd();
	}
	public override bool IsEnableDiscount()
	{
		if(m_hide)
		{
			return false;
		}
		return base.IsEnableDiscount();
	}
	public void EndEffect()
	{
		m_goHideUI.SetActive(false);
	}
}
