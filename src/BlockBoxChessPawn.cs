/*
 * Pawn box linked by SetParent to a BlockBoxChessKing; when its duration reaches zero it asks that
 * king to drop it from its pawn list.
 */
using UnityEngine;

public class BlockBoxChessPawn : BlockBoxSpecial
{
	private BlockBoxChessKing m_parent;

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		m_effectDestroyType = Const.EffectType.BoxChessPawnDestroy;
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);
	}

	public void SetParent(BlockBoxChessKing parent)
	{
		Debug.LogWarning("[debug] BlockBoxChessPawn SetParent");
		m_parent = parent;
	}

	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero();
		Debug.LogWarning("[debug] BlockBoxChessPawn SetStatusDurationZero");

		// 부모에게 내가 파괴되었음을 알린다.
		if (m_parent != null)
		{
			m_parent.DeleteChessPawn(this);
		}
	}
}
