/*
 * A special box that explodes when destroyed. Init reads its blast range and damage percent from
 * the CSV row and starts an idle effect chosen by m_effectTypeDefault. SetStatusDurationZero runs
 * the base destruction, hides that effect and asks the block list to apply the bomb at this box's
 * row and column.
 */
using UnityEngine;

public class BlockBoxBomb : BlockBoxSpecial
{
	public enum EffectType
	{
		None = -1,
		Bomb,
		NavalMine,
	}

	private int m_paramBlockRange;
	private int m_paramDiscountPercent;

	public EffectType m_effectTypeDefault;
	public GameObject m_effectParentDefault;
	private EffectParticle m_goEffectDefault;

	public override void Init(BlockList blockList, int x , int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		m_effectDestroyType = Const.EffectType.BoxBombDestroy;

		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		m_paramBlockRange = m_csvBlockInfo.param[0].Data;
		m_paramDiscountPercent = m_csvBlockInfo.param[1].Data;

		// The idle effect is loaded once and reused when the box is initialised again.
		if(m_goEffectDefault==null)
		{
			switch(m_effectTypeDefault)
			{
			case EffectType.Bomb:		Const.Inst.LoadEffect( Const.EffectType.BoxBombDefault,     m_effectParentDefault, m_blockList.effectDepth, out m_goEffectDefault );		break;
			case EffectType.NavalMine:	Const.Inst.LoadEffect( Const.EffectType.BoxNavalMineDefault, m_effectParentDefault, m_blockList.effectDepth, out m_goEffectDefault );		break;
			default:					Debug.LogError("[BlockBoxBomb] Invalid EffectType : "+m_effectTypeDefault);												break;
			}
		}

		m_goEffectDefault.gameObject.SetActive(true);
		m_goEffectDefault.Play();
	}

	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero();
		if(m_goEffectDefault!=null) { m_goEffectDefault.gameObject.SetActive(false); }
		SetBombExplore();
	}

	private void SetBombExplore()
	{
		int bombRange = m_paramBlockRange;
		int discountPercent = m_paramDiscountPercent;
		// The position's x is used as the row and y as the column.
		int row = (int)m_posInBlockList.x;
		int col = (int)m_posInBlockList.y;

		m_blockList.SetCollisionBomb(row, col, bombRange, discountPercent);

		SoundManager.Inst.PlaySfx(Const.SoundType.BoxBombDestroy);
	}
}
