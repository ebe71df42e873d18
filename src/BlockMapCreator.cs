/*
 * Base class for the block-map builders. Its virtual members return neutral defaults: zero stage
 * data, one ball, one duration, one line per turn and no special modes. The table-driven
 * subclasses override these. Callers call Init first and then AddBlockMap to append rows to a
 * shared list. The protected helpers resolve random boxes in place, so subclasses run them after
 * shuffling.
 */
using UnityEngine;
using System.Collections.Generic;


public class BlockMapCreator
{

	public virtual int stageNum { get { return 0; } }
	public virtual int stageNo { get { return 0; } }
	public virtual int chapterNum { get { return 0; } }
	public virtual bool isFixedTable { get { return false; } }
	public virtual int leftTurn { get { return 0; } }


	public virtual int GetGameStarCount(int currGamePoint)
	{
		return 0;
	}

	public virtual int GetGameGetCoin(int preStarCount, int currStarCount)
	{
		return 0;
	}

	public virtual void InitSpecialStage(out bool isBlackOut, out bool isComboAttack)
	{
		isBlackOut = false;
		isComboAttack = false;
	}

	public virtual int GetInitBallCount()
	{
		return 1;
	}

	public virtual int GetInitDuration()
	{
		return 1;
	}

	public virtual int GetBlockNextTurnLineCount(bool isFirstTime = false)
	{
		return 1;
	}




	public virtual void Init(GameSlotType.SlotType slotType, int stageNum)
	{
	}


	public virtual void AddBlockMap(List<BlockInfo[]> blockMap)
	{

	}

	protected void ApplyBlockInfoListByBoxSpecial(BlockInfo[] blockInfoList)
	{
		ApplyBlockInfoListByBoxRandom(blockInfoList);
	}

	/// <summary>
	/// For each random box, this collects the positive param values as candidate block keys and
	/// picks one uniformly. It then re-inits that cell with the chosen block's table entry and
	/// keeps the cell's original initDuration. With no candidates the cell is logged and left
	/// unchanged, and a key missing from blockInfo also leaves it unchanged.
	/// </summary>
	protected void ApplyBlockInfoListByBoxRandom(BlockInfo[] blockInfoList)
	{
		for (int i = 0; i < blockInfoList.Length; ++i)
		{
			if (blockInfoList[i].blockType == Const.BlockType.BoxSpecial && blockInfoList[i].csvBlockInfo.blockIndex == 9) // 9:RandomBox
			{
				int initDuration = blockInfoList[i].initDuration;
				List<int> blockKeyList = new List<int>();

				CSVBlockInfo csv = blockInfoList[i].csvBlockInfo;
				for (int j = 0; j < csv.param.Length; ++j)
				{
					if (csv.param[j].Data > 0)
						blockKeyList.Add(csv.param[j].Data);
				}

				if (blockKeyList.Count == 0)
				{
					Debug.LogError("[GameStage] ApplyBlockInfoListByBoxHole Param error");
					continue;
				}

				int rand = Random.Range(0, blockKeyList.Count);
				int blockKey = blockKeyList[rand];

				CSVBlockInfo applyCSVBlockInfo = null;
				if (CSVManager.Inst.blockInfo.TryGetValue(blockKey, out applyCSVBlockInfo))
					blockInfoList[i].Init(applyCSVBlockInfo, initDuration);
			}
		}

	}
}
