/*
 * Builds stage-mode block maps from the stage table row that Init looks up by stage number, and
 * exposes that row's settings (stage, chapter, balls, duration, special modes, turn limits).
 * AddBlockMap can generate rows at random from the row's block counts, like the PVP creator but
 * with box durations that grow row by row. Otherwise it copies a fixed layout keyed by stage
 * number. Either way it then appends nine blank rows. Every member reads m_csvStageTable, so Init
 * has to succeed first.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockMapCreatorStage : BlockMapCreator
{
	private CSVStageTable m_csvStageTable = null;



	public override int stageNum { get { return m_csvStageTable.stageNum; } }
	public override int stageNo { get { return m_csvStageTable.chapterStageNum; } }
	public override int chapterNum { get { return m_csvStageTable.chapterNum; } }
	/// <summary>
	/// Only a value of exactly 1 counts as fixed here, while AddBlockMap takes the fixed branch for
	/// any nonzero value.
	/// </summary>
	public override bool isFixedTable { get { return (m_csvStageTable.fixedTable == 1 ? true : false); } }
	/// <summary>
	/// Turns remaining against the table's limit. For example, gameTurnMax 30 at gameTurn 12 gives
	/// 18.
	/// </summary>
	public override int leftTurn { get { return m_csvStageTable.gameTurnMax - GameStage.Inst.gameTurn; } }



	public override int GetGameStarCount(int currGamePoint)
	{
		return m_csvStageTable.GetGameStarCount(currGamePoint);
	}

	public override void InitSpecialStage(out bool isBlackOut, out bool isComboAttack)
	{
		// The base call sets both flags to false, then the table overwrites each one, treating
		// only 1 as on.
		base.InitSpecialStage(out isBlackOut, out isComboAttack);
		isBlackOut = (m_csvStageTable.blackOut == 1 ? true : false);
		isComboAttack = (m_csvStageTable.combo == 1 ? true : false);
	}

	public override int GetInitBallCount()
	{
		return m_csvStageTable.ballCnt;
	}

	public override int GetInitDuration()
	{
		return m_csvStageTable.durationNum;
	}

	public override int GetBlockNextTurnLineCount(bool isFirstTime)
	{
		// The first fill of the board uses firstRowCnt lines, and every later turn uses
		// turnRowCnt.
		return (isFirstTime ? m_csvStageTable.firstRowCnt : m_csvStageTable.turnRowCnt);
	}


	




	public override void Init(GameSlotType.SlotType slotType, int stageNum)
	{
		// A missing stage number is only logged.
		if (!CSVManager.Inst.stageTable.TryGetValue(stageNum, out m_csvStageTable))
		{
			Debug.LogError("[GameStrategyStage] DoPlayStage Invalid StageNum : "+stageNum);
		}
	}


	public override void AddBlockMap(List<BlockInfo[]> blockMap)
	{
		// Zero means random generation; any other value reads the fixed layout.
		if (m_csvStageTable.fixedTable == 0)
		{
			int COLUMNS = 6;
			int ROW_COUNTS = m_csvStageTable.rowCnt;
			BlockInfo[] blockInfoList = new BlockInfo[ROW_COUNTS * COLUMNS];

			Debug.Log("[GameStage] InitBlockMap StageTable : "+ m_csvStageTable.ToString());

			int duration = m_csvStageTable.durationNum;
			int blockCounter = 0;

			for (int i = 0; i < m_csvStageTable.box; ++i)
			{
				blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.Box), duration);
				++blockCounter;
			}
			for (int i = 0; i < m_csvStageTable.triangle; ++i)
			{
				blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.BoxTriangle), duration);
				++blockCounter;
			}
			for (int i = 0; i < m_csvStageTable.item; ++i)
			{
				blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.Item), 0);
				++blockCounter;
			}
			for (int i = 0; i < m_csvStageTable.coin; ++i)
			{
				blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.Coin), 0);
				++blockCounter;
			}
			for (int i = 0; i < m_csvStageTable.boxDouble; ++i)
			{
				blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.BoxDouble), duration * 2);
				++blockCounter;
			}
			for (int i = 0; i < m_csvStageTable.boxDoublepointfive; ++i)
			{
				blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.BoxDoublePointFive), duration * 5 / 2);
				++blockCounter;
			}
			for (int i = 0; i < m_csvStageTable.boxHalf; ++i)
			{
				blockInfoList[blockCounter].Init(CSVManager.Inst.GetBlockInfoRandom(Const.BlockType.BoxHalf), Mathf.Max(1, duration / 2));
				++blockCounter;
			}

			for (int i = 0; i < m_csvStageTable.block_special.Length; ++i)
			{
				CSVStageTable.BlockSpecial block_special = m_csvStageTable.block_special[i];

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
						// Special blocks use their own blockDuration from the table rather than
						// the stage duration.
						blockInfoList[blockCounter].Init(csv, block_special.blockDuration);
						++blockCounter;
					}
				}
			}



			// Emtpy (Blank Block)
			for (int i = blockCounter; i < ROW_COUNTS * COLUMNS; ++i)
				blockInfoList[i].Init(null, 0);

			

			BaseShuffle.ShuffleArray(blockInfoList);


			ApplyBlockInfoListByBoxSpecial(blockInfoList);

			int boxDuration = m_csvStageTable.durationNum;

			int sortIndex = 0;
			for (int rowCounter = 0; rowCounter < ROW_COUNTS; ++rowCounter)
			{
				BlockInfo[] setBlockInfoList = new BlockInfo[COLUMNS + 1/*DropBlock*/];
				for (int columnCounter = 0; columnCounter < COLUMNS + 1; ++columnCounter)
				{
					setBlockInfoList[columnCounter].Reset();

					if (columnCounter == 0)
					{
						setBlockInfoList[columnCounter].Init(null, 0);
					}
					else
					{
						// Copies the block and its first-pass duration. The switch below
						// overwrites the duration for plain box types, while the first group keeps
						// the copied value, such as a special block's blockDuration.
						setBlockInfoList[columnCounter].Init(blockInfoList[sortIndex].csvBlockInfo, blockInfoList[sortIndex].initDuration);
						sortIndex++;
					}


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
						setBlockInfoList[columnCounter].initDuration = boxDuration;
						break;

					case Const.BlockType.BoxDouble:
					case Const.BlockType.BoxAttackedDouble:
						setBlockInfoList[columnCounter].initDuration = boxDuration * 2;
						break;

					case Const.BlockType.BoxDoublePointFive:
						setBlockInfoList[columnCounter].initDuration = (int)(boxDuration * 2.5f);
						break;

					default:
						Debug.LogError("[GameStage] Invalid BlockType : "+setBlockInfoList[columnCounter].blockType);
						break;
					}
				}
				BaseShuffle.ShuffleArray(setBlockInfoList);
				blockMap.Add(setBlockInfoList);

				// Box durations rise per row. With durationNum 10 and durationOpt 2, Box gets 10,
				// 12, 14 and BoxDouble gets 20, 24, 28.
				boxDuration += m_csvStageTable.durationOpt;
			}
		}
		else
		{
			CSVStageFixedTable csvFixedTable = null;
			// Fixed layouts are keyed by stage number. If none exists, the method returns before
			// the blank rows below are added.
			if (!CSVManager.Inst.stageFixedTable.TryGetValue(m_csvStageTable.stageNum, out csvFixedTable))
			{
				Debug.LogError("[GameStage] InitBlockMap, Invalid CSVStageFixedTable : "+m_csvStageTable.ToString());
				return;
			}

			for (int i = 0; i < csvFixedTable.rows.Count; ++i)
			{
				CSVStageFixedTable.StageRow[] dataRows = csvFixedTable.rows[i];
				BlockInfo[] setRows = new BlockInfo[7];
				// Each fixed row must hold exactly seven cells, the same width as generated rows.
				// A wrong length or an unknown block key returns at once, which keeps the rows
				// already added and skips the trailing blank rows.
				if (dataRows.Length != 7)
				{
					Debug.LogError("[GameStage] CSVStageFixedTable row lenght error! "+dataRows.Length + "/" + 7);
					return;
				}

				for (int j = 0; j < 7; ++j)
				{
					CSVBlockInfo csv = null;
					if (!CSVManager.Inst.blockInfo.TryGetValue(dataRows[j].blockKey, out csv))
					{
						Debug.LogError("[GameStage] Invalid CSVBlockInfo : "+dataRows[j].blockKey);
						return;
					}

					setRows[j].Reset();
					// Fixed rows are not shuffled, so the table's cell order is kept, and each
					// duration comes straight from the row data.
					setRows[j].SetBlockInfo(csv);
					setRows[j].initDuration = dataRows[j].boxDuration;
				}

				ApplyBlockInfoListByBoxRandom(setRows);
				blockMap.Add(setRows);

			}
		}



		// Blank 
		for (int i = 0; i < 9; ++i)
		{
			// Nine all-blank rows of seven cells are appended after the generated or fixed rows.
			BlockInfo[] setBlockInfoList = new BlockInfo[7/*DropBlock*/];
			for (int columnCounter = 0; columnCounter < 7; ++columnCounter)
			{
				setBlockInfoList[columnCounter].Reset();
				setBlockInfoList[columnCounter].Init(null, 0);
			}
			blockMap.Add(setBlockInfoList);
		}
	}

	
}
