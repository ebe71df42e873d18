/*
 * Turns a special box into a devil. At each next-turn end it sends mini devils from its own
 * position to up to a parameter count of randomly chosen non-frozen normal boxes, passing a
 * percent parameter along. StartNextTurnEnd starts the coroutine, and IsEndNextTurnEnd returns
 * false until the coroutine has waited for the mini devils and the launch particle. A default
 * particle plays from Init until duration reaches zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlockBoxDevil : BlockBoxSpecial
{
	private bool m_isWaitNextTurnEnd;
	private EffectParticle m_effectDefault;
	private EffectParticle m_effectStartAttack;

	protected override void OnDisable()
	{
		base.OnDisable();
		m_isWaitNextTurnEnd = false;
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		m_effectDestroyType = Const.EffectType.BoxAngelDevilDestroy;
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		m_isWaitNextTurnEnd = false;

		// Particles are loaded only on the first Init and reused afterwards.
		if (m_effectStartAttack == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxDevilMiniCreate, m_effectParent, m_blockList.effectDepth, out m_effectStartAttack);
		}

		if (m_effectDefault == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxDevilDefault, m_effectParent, m_blockList.effectDepth, out m_effectDefault);
		}

		if (m_effectDefault != null)
		{
			m_effectDefault.gameObject.SetActive(true);
			m_effectDefault.Play();
		}
	}

	private IEnumerator UpdateWaiting()
	{
		yield return new WaitForSeconds(0.33f);
		// The parameter order is percent then count, the reverse of the chess king.
		int percent = m_csvBlockInfo.param[0].Data;
		int count = m_csvBlockInfo.param[1].Data;

		List<BlockBoxNormal> targetBox = new List<BlockBoxNormal>();
		{
			List<BlockInfo> listAll = m_blockList.GetBlockBoxNormalEnableList(0, Const.BLOCK_MAX_X - 1, 0, Const.BLOCK_MAX_Y - 1);
			for (int i = 0; i < listAll.Count; i++)
			{
				BlockBoxNormal iceBox = (BlockBoxNormal) listAll[i].block;
				if (iceBox)
				{
					if (iceBox.IsStateIce() == false)
					{
						targetBox.Add(iceBox);
					}
				}
			}
		}

		BaseShuffle.ShuffleList(targetBox);

		SoundManager.Inst.PlaySfx(Const.SoundType.BoxDevilCreate);
		m_effectStartAttack.gameObject.SetActive(true);
		m_effectStartAttack.Play();

		Vector3 from = this.transform.localPosition;
		// E.g. a count of 4 with 3 eligible boxes sends three mini devils.
		int targetCount = Mathf.Min(targetBox.Count, count);
		for (int i = 0; i < targetCount; i++)
		{
			int posX = (int) targetBox[i].posInBlockList.x;
			int posY = (int) targetBox[i].posInBlockList.y;

			Vector3 to = new Vector3(Const.BLOCK_WIDTH_INTERVAL * posX, -Const.BLOCK_WIDTH_INTERVAL * posY, 0);
			m_blockList.ShowMiniDevil(from, to, new Vector2(posX, posY), percent);
		}

		yield return null;

		// Waits for both the mini devils and the launch particle before hiding the particle.
		while (m_blockList.IsPlayingMiniDevil() || m_effectStartAttack.IsPlaying())
		{
			yield return null;
		}

		m_effectStartAttack.gameObject.SetActive(false);

		yield return new WaitForSeconds(0.2f);

		m_isWaitNextTurnEnd = false;
	}

	public override void StartNextTurnEnd()
	{
		// Does not call the base; the coroutine stands in for it and clears the flag when done.
		m_isWaitNextTurnEnd = true;
		StartCoroutine("UpdateWaiting");
	}

	public override bool IsEndNextTurnEnd()
	{
		if (m_isWaitNextTurnEnd)
		{
			return false;
		}

		return base.IsEndNextTurnEnd();
	}

	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero();

		SoundManager.Inst.PlaySfx(Const.SoundType.BoxDevilDestroy);
		m_effectDefault.Stop();
		m_effectDefault.gameObject.SetActive(false);
	}

	public int GetMiniDevilCount()
	{
		// The same parameter that caps the targets in UpdateWaiting.
		int count = m_csvBlockInfo.param[1].Data;
		return count;
	}
}
