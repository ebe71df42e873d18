/*
 * Special box that, on reaching zero duration, asks the game slot to add balls at a point on the
 * box, with count, power and ball info key taken from the block parameters.
 */
using UnityEngine;

public class BlockBoxClaymore : BlockBoxSpecial
{
	private int m_paramBallCountPercent;
	private int m_paramBallPower;
	private int m_paramBallInfoKey;

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		m_effectDestroyType = Const.EffectType.BoxClaymoreDestroy;
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		m_paramBallCountPercent = m_csvBlockInfo.param[0].Data;
		m_paramBallPower = m_csvBlockInfo.param[1].Data;
		m_paramBallInfoKey = m_csvBlockInfo.param[2].Data;
	}

	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero();

		int createBallMax = GetCreateBallCount();
		int createBallPower = m_paramBallPower;
		Vector3 posTarget = new Vector3(57f, -57f, 0); // 박스 오른쪽 하단
		Vector3 posEffect = transform.TransformPoint(posTarget);

		m_blockList.gameSlot.AddBallBySpecial(posEffect, m_paramBallInfoKey, createBallMax, createBallPower);

		SoundManager.Inst.PlaySfx(Const.SoundType.BoxClaymoreDestroy);
	}

	public override int GetCreateBallCount()
	{
		// Integer division truncates: initial duration 25 at 30 percent gives 750 / 100 = 7.
		return m_initDuration * m_paramBallCountPercent / 100;
	}
}
