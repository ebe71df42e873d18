/*
 * An ice box that hides once its duration reaches zero, then at its next turn end freezes nearby
 * normal boxes. Csv params give the freeze turns passed to each ice flower, the cell range
 * searched, and the maximum target count. m_stateIceEnable limits the attack to once per Init.
 * IsEndTurnEnd waits for every ice flower on the board and for this box's attack effect. A hidden
 * box cannot be discounted.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockBoxIce : BlockBoxSpecial
{
	public GameObject m_goHideUI;

	bool m_hide;
	bool m_stateIceEnable = true;

	int m_paramIceTurnMax;
	int m_paramBlockRange;
	int m_paramTargetBlockCount;

	EffectParticle m_effectStartAttack;

	protected override void Awake()
	{
		base.Awake();

		// Set after base.Awake, so this hit sound stands whatever the base assigned.
		m_ballHitSound = Const.SoundType.BoxIceHit;
	}

	void OnEnable()
	{
		SetHide(false);
	}
	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		if(m_effectStartAttack == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxIceDestroy, m_effectParent, m_blockList.effectDepth, out m_effectStartAttack);
		}

		m_paramIceTurnMax = m_csvBlockInfo.param[0].Data;
		m_paramBlockRange = m_csvBlockInfo.param[1].Data;
		m_paramTargetBlockCount = m_csvBlockInfo.param[2].Data;

		m_stateIceEnable = true;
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
	public override void StartTurnEnd()
	{
		base.StartTurnEnd();
		// Clearing m_stateIceEnable first means a later turn end while still hidden does nothing.
		if(m_hide && m_stateIceEnable)
		{
			m_stateIceEnable = false;

			m_goHideUI.SetActive(false);

			// 파티클 호출 후,
			m_effectStartAttack.gameObject.SetActive(true);
			m_effectStartAttack.Play();
			SoundManager.Inst.PlaySfx(Const.SoundType.BoxIceDestroy);

			List<Vector2> posInBlockInfo;
			int iceCount = GetIceFlowerCount(out posInBlockInfo);

			Vector3 from = transform.localPosition;
			for(int i = 0; i < iceCount; i++)
			{
				int x = (int)posInBlockInfo[i].x;
				int y = (int)posInBlockInfo[i].y;

				// Same 122-unit grid-to-local mapping, with rows downward. Example: x=1, y=2 gives
				// (122, -244, 0).
				Vector3 to = new Vector3(122 * x, -122 * y, 0);
				m_blockList.ShowIceFlower(from, to, new Vector2(x, y), m_paramIceTurnMax);
			}
		}
	}
	public override bool IsEndTurnEnd()
	{
		// Not conditioned on m_hide: any ice box holds turn end while board-wide ice flowers play.
		if(m_blockList.IsPlayingIceFlower() || m_effectStartAttack.IsPlaying())
		{
			return false;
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

	/// <summary>
	/// Searches a square of m_paramBlockRange cells, clamped to columns 0–6 and rows 0–8. Example:
	/// box at (1,7), range 2 searches x 0–3, y 5–8. It skips null or already-frozen boxes, shuffles
	/// the rest, and returns at most m_paramTargetBlockCount positions.
	/// </summary>
	public int GetIceFlowerCount(out List<Vector2> posInBlockInfo)
	{
		posInBlockInfo = new List<Vector2>();

		int blockX = (int)m_posInBlockList.x;
		int blockY = (int)m_posInBlockList.y;

		int checkMinY = Mathf.Max(0, blockY - m_paramBlockRange);
		int checkMaxY = Mathf.Min(8, blockY + m_paramBlockRange);
		int checkMinX = Mathf.Max(0, blockX - m_paramBlockRange);
		int checkMaxX = Mathf.Min(6, blockX + m_paramBlockRange);

		List<BlockBoxNormal> enableIceBlock = new List<BlockBoxNormal>();
		List<BlockInfo> blockInfoList = m_blockList.GetBlockBoxNormalEnableList(checkMinX, checkMaxX, checkMinY, checkMaxY);
		for(int i = 0; i < blockInfoList.Count; i++)
		{
			BlockBoxNormal blockNormal = (BlockBoxNormal)blockInfoList[i].block;
			if(blockNormal == null || blockNormal.IsStateIce())
			{
				continue;
			}
			enableIceBlock.Add(blockNormal);
		}

		BaseShuffle.ShuffleList(enableIceBlock);
		// Caps targets by both the csv count and the candidates found. Example: count 4 with 2
		// candidates yields 2, and an empty area yields 0 flowers.
		int min = Mathf.Min(m_paramTargetBlockCount, enableIceBlock.Count);
		for(int i = 0; i < min; i++)
		{
			posInBlockInfo.Add(enableIceBlock[i].posInBlockList);
		}

		return posInBlockInfo.Count;
	}
}
