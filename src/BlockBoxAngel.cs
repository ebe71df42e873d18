/*
 * An angel box that, at each turn end, sends mini angels carrying line items to blank cells.
 * StartNextTurnEnd sets a waiting flag and starts UpdateWaiting, and while the flag is set
 * IsEndNextTurnEnd reports false. The turn therefore cannot finish until the coroutine has found
 * the line-item definitions, launched the mini angels to shuffled blank cells and waited for their
 * animations. Disabling the object clears the flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlockBoxAngel : BlockBoxSpecial
{
	private bool m_isWaitNextTurnEnd;
	private EffectParticle m_effectDefault;
	private EffectParticle m_effectStartAttack;

	protected override void OnDisable()
	{
		base.OnDisable();
		m_isWaitNextTurnEnd = false;
	}

	public override void Init(BlockList blockList, int x , int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		m_effectDestroyType = Const.EffectType.BoxAngelDevilDestroy;

		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		m_isWaitNextTurnEnd = false;

		if(m_effectStartAttack==null)
		{
			Const.Inst.LoadEffect( Const.EffectType.BoxAngleMiniCreate, m_effectParent, m_blockList.effectDepth, out m_effectStartAttack );
		}

		if(m_effectDefault==null)
		{
			Const.Inst.LoadEffect( Const.EffectType.BoxAngelDefault, m_effectParent, m_blockList.effectDepth, out m_effectDefault );
		}
		if(m_effectDefault!=null)
		{
			m_effectDefault.gameObject.SetActive(true);
			m_effectDefault.Play();
		}
	}

	private IEnumerator UpdateWaiting()
	{
		yield return new WaitForSeconds(0.33f);

		// CSV parameters 1 and 2 bound the rows searched for blank cells; GetMiniAngelCount reads
		// parameter 0.
		int minY     = (int)m_csvBlockInfo.param[1].Data;
		int maxY     = (int)m_csvBlockInfo.param[2].Data;

		CSVBlockInfo[] csvList = null;
		{
			Const.ItemType[] itemTypes = new Const.ItemType[]{Const.ItemType.Line_UD, Const.ItemType.Line_LR};
			List<CSVBlockInfo> csvItemList;
			if(CSVManager.Inst.blockGroup.TryGetValue(Const.BlockType.Item, out csvItemList))
			{
				csvList = new CSVBlockInfo[itemTypes.Length];
				for(int i=0; i<itemTypes.Length; ++i)
				{
					Const.ItemType itemType = itemTypes[i];
					for(int j=0; j<csvItemList.Count; ++j)
					{
						if(itemType == (Const.ItemType)csvItemList[j].blockIndex)
						{
							csvList[i] = csvItemList[j];
							break;
						}
					}
				}
			}
		}

		SoundManager.Inst.PlaySfx(Const.SoundType.BoxAngelCreate);
		m_effectStartAttack.gameObject.SetActive(true);
		m_effectStartAttack.Play();

		if(csvList!=null)
		{
			List<Vector2> blankPos = m_blockList.GetBlockBlankPosList(0, 6, minY, maxY);
			BaseShuffle.ShuffleList(blankPos);

			Vector3 originPos = this.transform.localPosition;
			for(int i=0; i<Mathf.Min(csvList.Length, blankPos.Count); ++i)
			{
				int row = (int)blankPos[i].x;
				int col = (int)blankPos[i].y;
				// Cells are 122 units apart with y growing downward, so cell (2, 3) maps to (244,
				// -366).
				Vector3 toPos = new Vector3(122*row, -122*col, 0f);
				m_blockList.ShowMiniAngel(originPos, toPos, new Vector2(row, col), csvList[i].key);
			}
		}

		// 꼭 한 프레임 기다릴 것. 아니면 IsPlayingMiniAngel()로 확인 못함.
		yield return null;

		while(m_blockList.IsPlayingMiniAngel() || m_effectStartAttack.IsPlaying())
		{
			yield return null;
		}
		m_effectStartAttack.gameObject.SetActive(false);

		yield return new WaitForSeconds(0.2f);

		// Clearing the flag lets IsEndNextTurnEnd defer to the base again.
		m_isWaitNextTurnEnd = false;
	}

	/// <summary>
	/// The base is not called, so this replaces the inherited turn-end handling.
	/// </summary>
	public override void StartNextTurnEnd()
	{
		m_isWaitNextTurnEnd = true;
		StartCoroutine("UpdateWaiting");
	}

	public override bool IsEndNextTurnEnd()
	{
		if(m_isWaitNextTurnEnd)
		{
			return false;
		}

		return base.IsEndNextTurnEnd();
	}

	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero();

		SoundManager.Inst.PlaySfx(Const.SoundType.BoxAngelDestroy);
		m_effectDefault.Stop();		m_effectDefault.gameObject.SetActive(false);
	}

	public int GetMiniAngelCount()
	{
		int count = (int)m_csvBlockInfo.param[0].Data;
		return count;
	}
}
