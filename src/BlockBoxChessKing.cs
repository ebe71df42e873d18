/*
 * Turns a special box into a king. On its first next-turn end after Init, it sends the block
 * list's chess king attack to up to a parameter count of randomly chosen non-frozen normal boxes,
 * passing itself as the source. Pawns register and unregister through AddChessPawn and
 * DeleteChessPawn. When the king's duration reaches zero, it discounts each remaining pawn by its
 * full duration. IsEndNextTurnEnd starts the attack coroutine itself and returns false until that
 * coroutine finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlockBoxChessKing : BlockBoxSpecial
{
	private bool m_isCompletedChangeChessPawn;
	private bool m_isWaitNextTurnEnd;
	/// <summary>
	/// Pawns currently linked to this king; cleared on disable.
	/// </summary>
	private List<BlockBoxChessPawn> m_chessPawnList = new List<BlockBoxChessPawn>();

	protected override void OnDisable()
	{
		base.OnDisable();
		m_isWaitNextTurnEnd = false;
		m_isCompletedChangeChessPawn = false;
		m_chessPawnList.Clear();
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		m_effectDestroyType = Const.EffectType.BoxChessKingDestroy;
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		m_isWaitNextTurnEnd = false;
		m_isCompletedChangeChessPawn = false;
	}

	public void AddChessPawn(BlockBoxChessPawn blockBoxChessPawn)
	{
		m_chessPawnList.Add(blockBoxChessPawn);
		Debug.LogWarning("[debug] BlockBoxChessKing List Count : " + m_chessPawnList.Count);
	}

	public void DeleteChessPawn(BlockBoxChessPawn blockBoxChessPawn)
	{
		for (int i = 0; i < m_chessPawnList.Count; i++)
		{
			if (m_chessPawnList[i] == blockBoxChessPawn)
			{
				m_chessPawnList.RemoveAt(i);
				return;
			}
		}

		Debug.LogWarning("[debug] BlockBoxChessKing List Count : " + m_chessPawnList.Count);
	}

	private IEnumerator ChangeChessPawn()
	{
		yield return new WaitForSeconds(0.33f);
		// Parameters: how many boxes to attack, a percent passed to each attack, and the block
		// info key handed on as the change target.
		int count = m_csvBlockInfo.param[0].Data;
		int percent = m_csvBlockInfo.param[1].Data;
		int csvKey = m_csvBlockInfo.param[2].Data;

		CSVBlockInfo csvChange = null;
		if (CSVManager.Inst.blockInfo.TryGetValue(csvKey, out csvChange) == false)
		{
			Debug.LogError(string.Format("[BlockBoxChessKing] Check CSVBlockInfo Key:{0}, Param02:{1}", m_csvBlockInfo.key, csvKey));
		}

		List<BlockBoxNormal> targetBox = new List<BlockBoxNormal>();
		{
			List<BlockInfo> listAll = m_blockList.GetBlockBoxNormalEnableList(0, Const.BLOCK_MAX_X - 1, 0, Const.BLOCK_MAX_Y - 1);
			for (int i = 0; i < listAll.Count; i++)
			{
				BlockBoxNormal iceBox = (BlockBoxNormal) listAll[i].block;
				if (iceBox)
				{
					// Frozen boxes are never chosen.
					if (iceBox.IsStateIce() == false)
					{
						targetBox.Add(iceBox);
					}
				}
			}
		}

		BaseShuffle.ShuffleList(targetBox);

		Vector3 from = this.transform.localPosition;
		// E.g. a count of 3 with only 2 eligible boxes attacks both.
		int targetCount = Mathf.Min(targetBox.Count, count);
		for (int i = 0; i < targetCount; i++)
		{
			int posX = (int) targetBox[i].posInBlockList.x;
			int posY = (int) targetBox[i].posInBlockList.y;

			// Converts grid to local position: columns grow right and rows grow downward.
			Vector3 to = new Vector3(Const.BLOCK_WIDTH_INTERVAL * posX, -Const.BLOCK_WIDTH_INTERVAL * posY, 0);
			m_blockList.ShowChessKingAttack(from, to, new Vector2(posX, posY), percent, csvChange, this);
		}

		yield return null;

		while (m_blockList.IsPlayingChessKingAttack())
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.2f);

		m_isWaitNextTurnEnd = false;
		m_isCompletedChangeChessPawn = true;
	}


	public override bool IsEndNextTurnEnd()
	{
		if (m_isWaitNextTurnEnd)
		{
			return false;
		}


		// The completion flag stays true until Init or OnDisable, so the attack runs once per
		// Init.
		if (m_isCompletedChangeChessPawn == false)
		{
			m_isWaitNextTurnEnd = true;
			StartCoroutine("ChangeChessPawn");
			return false;
		}

		return base.IsEndNextTurnEnd();
	}

	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero();

		SoundManager.Inst.PlaySfx(Const.SoundType.BoxDevilDestroy);

		// A pawn reaching zero calls DeleteChessPawn on this king, which would change
		// m_chessPawnList mid-loop, so the loop runs over a copy.
		List<BlockBoxChessPawn> list = new List<BlockBoxChessPawn>();

		for (int i = 0; i < m_chessPawnList.Count; i++)
		{
			list.Add(m_chessPawnList[i]);
		}

		for (int i = 0; i < list.Count; i++)
		{
			var chessPawn = list[i];
			if (chessPawn != null && chessPawn.duration > 0)
			{
				// A discount equal to the pawn's duration brings it to zero.
				chessPawn.Discount(chessPawn.duration, false);
			}
		}
	}

	public int GetAttackCount()
	{
		int count = m_csvBlockInfo.param[0].Data;
		return count;
	}
}
