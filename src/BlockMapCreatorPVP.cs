/*
 * Builds PVP block maps from a list of table rows chosen by tutorial progress, beginner status or
 * slot type. Each AddBlockMap call uses the row at m_csvIdx, spreads its block counts over rowCnt
 * rows of six, adds a blank extra cell per row, shuffles, and then advances the index.
 * GetInitBallCount and GetInitDuration read whichever row the index points at, so their result
 * depends on how many maps were already added. Init must run first, since it picks the list and
 * resets the index.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockMapCreatorPVP : BlockMapCreator
{
	private List<CSVStagePVPTable> m_stageTableList = null;
	/// <summary>
	/// Index of the table row the next AddBlockMap uses. It stops at the last row, so once the list
	/// is used up that row repeats on every later call.
	/// </summary>
	private int m_csvIdx = 0;



	public override int GetInitBallCount()
	{
		return m_stageTableList[m_csvIdx].ballCnt;
	}


	public override int GetInitDuration()
	{
		return m_stageTableList[m_csvIdx].durationNum;
	}


	/// <summary>
	/// Tutorial step None selects the tutorial table, and step GamePlay02 or a beginner user
	/// selects the beginner table. Only otherwise is the slot type cast to a table index. An empty
	/// list is only logged.
	/// </summary>
	public override void Init(GameSlotType.SlotType slotType, int stageNum)
	{
		m_csvIdx = 0;

		if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.None)
		{
			m_stageTableList = CSVManager.Inst.stagePVPTable[(int)Const.GameMode.Tutorial];
		}
		else if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.GamePlay02)
		{
			m_stageTableList = CSVManager.Inst.stagePVPTable[(int)Const.GameMode.PVPBeginner];
		}
		else if (UserData.Inst.userStuff.beginnerUser)
		{
			m_stageTableList = CSVManager.Inst.stagePVPTable[(int)Const.GameMode.PVPBeginner];
		}
		else
		{
			m_stageTableList = CSVManager.Inst.stagePVPTable[(int)slotType];
		}

		if (m_stageTableList.Count == 0)
		{
			Debug.LogError("[GameStrategyPVP] Invalid StagePVPTable SlotType : "+slotType);
		}
	}

	public override void AddBlockMap(List<BlockInfo[]> blockMap)
	{
		CSVStagePVPTable stageTable = m_stageTableList[m_csvIdx];

		int COLUMNS = 6;
		int ROW_COUNTS = stageTable.rowCnt;
		// Flat pool of every cell for the whole batch. The counts below fill it from the front,
		// the rest become blanks, and then it is shuffled so each kind lands at random positions.
		BlockInfo[] blockInfoList = new BlockInfo[ROW_COUNTS * COLUMNS];

		Debug.Log("[GameStage] InitBlockMap StageTable : "+ stageTable.ToString());

		int duration = stageTable.durationNum;
		int blockCounter = 0;

		for (int i = 0; i < stageTable.box; ++i)
		{
			blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.Box), duration);
			++blockCounter;
		}
		for (int i = 0; i < stageTable.triangle; ++i)
		{
			blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.BoxTriangle), duration);
			++blockCounter;
		}
		for (int i = 0; i < stageTable.item; ++i)
		{
			blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.Item), 0);
			++blockCounter;
		}
		for (int i = 0; i < stageTable.coin; ++i)
		{
			blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.Coin), 0);
			++blockCounter;
		}
		for (int i = 0; i < stageTable.boxDouble; ++i)
		{
			blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.BoxDouble), duration * 2);
			++blockCounter;
		}
		for (int i = 0; i < stageTable.boxDoublepointfive; ++i)
		{
			// Integer math, so duration 3 gives 15 / 2 = 7.
			blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.BoxDoublePointFive), duration * 5 / 2);
			++blockCounter;
		}
		for (int i = 0; i < stageTable.boxHalf; ++i)
		{
			// Never below 1: duration 1 gives 1 / 2 = 0, which is raised to 1.
			blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.BoxHalf), Mathf.Max(1, duration / 2));
			++blockCounter;
		}


		for (int i = 0; i < stageTable.block_special.Length; ++i)
		{
			CSVStagePVPTable.BlockSpecial block_special = stageTable.block_special[i];

			if (block_special.blockKey > 0)
			{
				CSVBlockInfo csv;
				if (!CSVManager.Inst.blockInfo.TryGetValue(block_special.blockKey, out csv))
				{
					Debug.LogError("[GameStage] InitBlockMap, Invalid CSVBlockInfo : "+block_special.blockKey);
					continue;
				}

				for (int b = 0; b < block_special.blockCount; ++b)
				{
					blockInfoList[blockCounter].Init(csv, duration);
					++blockCounter;
				}
			}
		}


		// Emtpy (Blank Block)
		for (int i = blockCounter; i < ROW_COUNTS * COLUMNS; ++i)
			blockInfoList[i].Init(null, 0);

		BaseShuffle.ShuffleArray(blockInfoList);

		// Runs after the shuffle so each random box is resolved in its final cell.
		ApplyBlockInfoListByBoxSpecial(blockInfoList);

		int sortIndex = 0;
		for (int rowCounter = 0; rowCounter < ROW_COUNTS; ++rowCounter)
		{
			// Seven cells per row. The extra cell, column 0, starts blank, and the other six take
			// the next shuffled cells in order.
			BlockInfo[] setBlockInfoList = new BlockInfo[COLUMNS + 1/*DropBlock*/];
			for (int columnCounter = 0; columnCounter < COLUMNS + 1; ++columnCounter)
			{
				int durationNum = stageTable.durationNum;
				setBlockInfoList[columnCounter].Reset();

				if (columnCounter == 0)
				{
					setBlockInfoList[columnCounter].Init(null, 0);
				}
				else
				{
					setBlockInfoList[columnCounter].Init(blockInfoList[sortIndex].csvBlockInfo, durationNum);
					sortIndex++;
				}


				// Durations are recomputed per type from the table, replacing those set in the
				// first pass. For example, durationNum 10 gives Box 10, BoxDouble 20,
				// BoxDoublePointFive 25 and BoxHalf 5. Types in the first group keep whatever Init
				// was given.
				switch (setBlockInfoList[columnCounter].blockType)
				{
				case Const.BlockType.Blank:
				case Const.BlockType.Item:
				case Const.BlockType.Coin:
				case Const.BlockType.BoxSpecial:
				case Const.BlockType.ItemSpecial:
				case Const.BlockType.BoxOtherSpecial:
					continue;//아이템은 생성할때 이미 셋팅 됨.

				case Const.BlockType.Box:
				case Const.BlockType.BoxTriangle:
				case Const.BlockType.BoxAttacked:
					setBlockInfoList[columnCounter].initDuration = durationNum;
					break;

				case Const.BlockType.BoxDouble:
				case Const.BlockType.BoxAttackedDouble:
					setBlockInfoList[columnCounter].initDuration = durationNum * 2;
					break;

				case Const.BlockType.BoxDoublePointFive:
					setBlockInfoList[columnCounter].initDuration = (int)(durationNum * 2.5f);
					break;

				case Const.BlockType.BoxHalf:
					setBlockInfoList[columnCounter].initDuration = Mathf.Max(1, durationNum / 2);
					break;

				default:
					Debug.LogError("[GameStage] Invalid BlockType : "+setBlockInfoList[columnCounter].blockType);
					break;
				}
			}
			// Shuffling all seven cells moves the blank extra cell to a random column.
			BaseShuffle.ShuffleArray(setBlockInfoList);
			blockMap.Add(setBlockInfoList);
		}

		++m_csvIdx;
		if (m_csvIdx >= m_stageTableList.Count)
		{
			m_csvIdx = m_stageTableList.Count - 1;
		}
	}
}
