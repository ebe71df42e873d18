using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A slot's board: the grid list[y, x] (9 rows by 7 columns, row 0 on top) of block infos and their
/// block objects, which are children of this object at (122x, -122y). It also owns the pair,
/// candy jelly and character groups and the flying objects that special blocks send.
/// </summary>
public class BlockList : MonoBehaviour
{
	const int MaxX = GameValue.BBTAN_BLOCK_COUNT_X;
	const int MaxY = GameValue.BBTAN_BLOCK_COUNT_Y;

	public BlockInfo[,] list = new BlockInfo[MaxY, MaxX];
	public TweenPosition m_goTweenSkillGravityDummy;

	public GameObject m_prefabBee;
	public GameObject m_prefabChessKingAttack;
	public GameObject m_prefabDrillMissile;
	public GameObject m_prefabFireBall;
	public GameObject m_prefabIceFlower;
	public GameObject m_prefabMiniAngel;
	public GameObject m_prefabMiniDevil;
	public GameObject m_prefabPairGoldenBeetle;
	public GameObject m_prefabSwordShield;
	public GameObject m_prefabVolcanoFire;

	GameSlot m_gameSlot;
	BlockObjectPool m_blockObjectPool;
	bool m_isGameOver;
	Block.TurnEndStep m_turnEndStep = Block.TurnEndStep.Max;

	List<Vector2> m_pairList = new List<Vector2>();
	BlockBoxCharGroup[] m_charGroup = new BlockBoxCharGroup[(int)BlockBoxChar.Type.Max];

	List<HiveBee> m_bee = new List<HiveBee>();
	List<ChessKingAttack> m_chessKingAttack = new List<ChessKingAttack>();
	List<DrillMissile> m_drillMissile = new List<DrillMissile>();
	List<FireBall> m_fireBall = new List<FireBall>();
	List<IceFlower> m_iceFlower = new List<IceFlower>();
	List<MiniAngel> m_miniAngel = new List<MiniAngel>();
	List<MiniDevil> m_miniDevil = new List<MiniDevil>();
	List<PairGoldenBeetle> m_pairGoldenBeetle = new List<PairGoldenBeetle>();
	List<SwordShield> m_swordShield = new List<SwordShield>();
	List<VolcanoFire> m_volcanoFire = new List<VolcanoFire>();

	public GameSlot gameSlot { get { return m_gameSlot; } }
	public GameObject effectDepth { get { return m_gameSlot.effectDepth; } }
	public GameObject effectDepthTop { get { return m_gameSlot.effectDepthTop; } }
	public bool isPlayingPairGoldenBeetle { get { return m_pairGoldenBeetle.Exists(o => o.isPlaying); } }

	#region Init

	public void InitGameSlot(GameSlot gameSlot)
	{
		m_gameSlot = gameSlot;
		m_blockObjectPool = gameObject.AddComponent<BlockObjectPool>();
		m_blockObjectPool.Init(gameSlot);
	}

	public void InitList()
	{
		for (int y = 0; y < MaxY; y++)
		{
			for (int x = 0; x < MaxX; x++)
			{
				list[y, x].Release();
			}
		}
		m_pairList.Clear();
		for (int i = 0; i < m_charGroup.Length; i++)
		{
			m_charGroup[i] = null;
		}
		m_isGameOver = false;
	}

	/// <summary>
	/// Preloads one row of normal boxes into the block pool.
	/// </summary>
	public void LoadEffect()
	{
		List<CSVBlockInfo> csvList;
		if (CSVManager.Inst.blockGroup.TryGetValue(Const.BlockType.Box, out csvList))
		{
			foreach (CSVBlockInfo csv in csvList)
			{
				m_blockObjectPool.PreloadBlock(csv, gameObject, MaxX);
			}
		}
	}

	public int GetInitBallCount()
	{
		return m_gameSlot.GetInitBallCount();
	}

	/// <summary>
	/// The param of the skill this slot used last, when it is of the given type; otherwise the default.
	/// </summary>
	public int GetSkillParam(Const.SkillType skillType, int paramIdx, int defaultValue)
	{
		SkillData skillData = m_gameSlot.lastUseSkillData;
		if (skillData != null && skillData.skillType == skillType)
		{
			return skillData.GetParam(paramIdx);
		}
		return defaultValue;
	}

	#endregion

	#region Block

	/// <summary>
	/// Replaces the cell's block; a null csv leaves the cell blank. duration is the new box's
	/// current durability (initDuration its full one).
	/// </summary>
	public Block ChangeBlock(int x, int y, CSVBlockInfo csv, int initDuration, int duration, bool showCreateEffect)
	{
		list[y, x].Release();
		list[y, x].Init(csv, initDuration);
		if (csv == null || Const.Inst.IsBlockBlank(list[y, x].blockType))
		{
			return null;
		}

		GameObject go = m_blockObjectPool.CreateBlock(csv, gameObject);
		if (go == null)
		{
			return null;
		}
		Block block = go.GetComponent<Block>();
		go.transform.localPosition = GetBlockLocalPos(x, y);
		block.Init(this, x, y, csv, initDuration, showCreateEffect);
		BlockBox box = block as BlockBox;
		if (box != null && duration != initDuration)
		{
			box.SetDuration(duration);
		}
		list[y, x].block = block;
		return block;
	}

	/// <summary>
	/// The new box keeps the old one's durability.
	/// </summary>
	public BlockBox ChangeBlockBox(BlockBox box, CSVBlockInfo csv)
	{
		return ChangeBlock((int)box.posInBlockList.x, (int)box.posInBlockList.y, csv, box.initDuration, box.duration, false) as BlockBox;
	}

	/// <summary>
	/// Turns the normal box at 'to' into the volcano box at 'from'; false if 'to' holds no normal box.
	/// </summary>
	public bool ChangeBoxToBoxVolcano(int fromX, int fromY, int toX, int toY)
	{
		CSVBlockInfo csvVolcano = list[fromY, fromX].csvBlockInfo;
		BlockBox box = list[toY, toX].block as BlockBox;
		if (csvVolcano == null || box == null || !Const.Inst.IsBlockBoxNormal(list[toY, toX].blockType))
		{
			return false;
		}
		ChangeBlockBox(box, csvVolcano);
		return true;
	}

	public void ReleaseBlock(Block block)
	{
		m_blockObjectPool.ReleaseBlock(block);
	}

	/// <summary>
	/// A box reached durability 0: it stays on the board (playing its destroy) until the turn end.
	/// </summary>
	public void DestroyBox(BlockBox box)
	{
		m_gameSlot.DestroyBox(box);
		m_gameSlot.AddGamePointEvent(GameStage.GamePointEvent.BoxDestroy);
		m_gameSlot.AddGameEvent(new GameEvent(GameEventType.BlockDurationZero, new GameEventBlockPos((int)box.posInBlockList.x, (int)box.posInBlockList.y)));
	}

	static Vector3 GetBlockLocalPos(int x, int y)
	{
		return new Vector3(GameValue.BBTAN_BLOCK_WIDTH * x, -GameValue.BBTAN_BLOCK_HEIGHT * y, 0f);
	}

	#endregion

	#region Query

	public List<BlockInfo> GetBlockBoxEnableList(int xMin, int xMax, int yMin, int yMax)
	{
		return GetBoxList(xMin, xMax, yMin, yMax, false);
	}

	public List<BlockInfo> GetBlockBoxNormalEnableList(int xMin, int xMax, int yMin, int yMax)
	{
		return GetBoxList(xMin, xMax, yMin, yMax, true);
	}

	/// <summary>
	/// Boxes in the range (clamped to the board) that can still take damage.
	/// </summary>
	List<BlockInfo> GetBoxList(int xMin, int xMax, int yMin, int yMax, bool normalOnly)
	{
		List<BlockInfo> ret = new List<BlockInfo>();
		for (int y = Mathf.Max(0, yMin); y <= Mathf.Min(MaxY - 1, yMax); y++)
		{
			for (int x = Mathf.Max(0, xMin); x <= Mathf.Min(MaxX - 1, xMax); x++)
			{
				BlockBox box = list[y, x].block as BlockBox;
				if (box == null || !box.IsEnableDiscount()) continue;
				if (normalOnly && !Const.Inst.IsBlockBoxNormal(list[y, x].blockType)) continue;
				ret.Add(list[y, x]);
			}
		}
		return ret;
	}

	public List<Vector2> GetBlockBlankPosList(int xMin, int xMax, int yMin, int yMax)
	{
		List<Vector2> ret = new List<Vector2>();
		for (int y = Mathf.Max(0, yMin); y <= Mathf.Min(MaxY - 1, yMax); y++)
		{
			for (int x = Mathf.Max(0, xMin); x <= Mathf.Min(MaxX - 1, xMax); x++)
			{
				if (Const.Inst.IsBlockBlank(list[y, x].blockType))
				{
					ret.Add(new Vector2(x, y));
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Boxes that still count for winning (not yet destroyed).
	/// </summary>
	public int GetBlockEnableCount()
	{
		int count = 0;
		foreach (BlockInfo info in list)
		{
			if (Const.Inst.IsEnableBoxCount(info.csvBlockInfo, info.block)) count++;
		}
		return count;
	}

	/// <summary>
	/// The blank cell just under the lowest block of the column (0 for an empty column), or -1 when
	/// the column is full down to the last row.
	/// </summary>
	public int GetBlockListTopBlankPos(int x)
	{
		for (int y = MaxY - 1; y >= 0; y--)
		{
			if (!Const.Inst.IsBlockBlank(list[y, x].blockType))
			{
				return (y + 1 < MaxY) ? y + 1 : -1;
			}
		}
		return 0;
	}

	/// <summary>
	/// A box reached the last row, or was pushed off the board.
	/// </summary>
	public bool IsGameOver()
	{
		for (int x = 0; x < MaxX; x++)
		{
			if (Const.Inst.IsEnableBoxCount(list[MaxY - 1, x].csvBlockInfo, list[MaxY - 1, x].block)) return true;
		}
		return m_isGameOver;
	}

	#endregion

	#region Discount

	public void SetBlockDiscount(int x, int y, int discount, bool ballHit)
	{
		foreach (BlockInfo info in GetBlockBoxEnableList(x, x, y, y))
		{
			((BlockBox)info.block).Discount(discount, ballHit);
		}
	}

	/// <summary>
	/// A percent of the box's full durability, at least 1.
	/// </summary>
	public void SetBlockDiscountPercent(int x, int y, int percent, bool ballHit)
	{
		foreach (BlockInfo info in GetBlockBoxEnableList(x, x, y, y))
		{
			BlockBox box = (BlockBox)info.block;
			box.Discount(Mathf.Max(1, box.initDuration * percent / 100), ballHit);
		}
	}

	public void SetBlockDiscountPercentAll(int percent, bool ballHit)
	{
		for (int y = 0; y < MaxY; y++)
		{
			for (int x = 0; x < MaxX; x++)
			{
				SetBlockDiscountPercent(x, y, percent, ballHit);
			}
		}
	}

	/// <summary>
	/// The four neighbours of the hit box take percent of the hit's damage (at least 1).
	/// </summary>
	public void SetBlockElectric(Vector2 posInBlockList, int percent, int discount)
	{
		int d = Mathf.Max(1, discount * percent / 100);
		int px = (int)posInBlockList.x;
		int py = (int)posInBlockList.y;
		int[] dx = { -1, 1, 0, 0 };
		int[] dy = { 0, 0, -1, 1 };
		for (int i = 0; i < 4; i++)
		{
			foreach (BlockInfo info in GetBlockBoxEnableList(px + dx[i], px + dx[i], py + dy[i], py + dy[i]))
			{
				((BlockBox)info.block).Discount(d, false, true, true);
			}
		}
	}

	/// <summary>
	/// Every box within range cells of (x, y), the bomb itself excluded.
	/// </summary>
	public void SetCollisionBomb(int x, int y, int range, int percent)
	{
		for (int by = y - range; by <= y + range; by++)
		{
			for (int bx = x - range; bx <= x + range; bx++)
			{
				if (bx == x && by == y) continue;
				SetBlockDiscountPercent(bx, by, percent, false);
			}
		}
	}

	public void SetCollisionLineUD(int x)
	{
		for (int y = 0; y < MaxY; y++)
		{
			SetBlockDiscount(x, y, 1, false);
		}
	}

	public void SetCollisionLineLR(int y)
	{
		for (int x = 0; x < MaxX; x++)
		{
			SetBlockDiscount(x, y, 1, false);
		}
	}

	/// <summary>
	/// The claymore explodes where the ball is: boxes within range take power, and ballCount balls
	/// fly off from there.
	/// </summary>
	public void CollideClaymoreBall(Vector3 worldPos, int range, int power, int ballCount)
	{
		Vector3 localPos = transform.InverseTransformPoint(worldPos);
		int x = Mathf.FloorToInt(localPos.x / GameValue.BBTAN_BLOCK_WIDTH);
		int y = Mathf.FloorToInt(-localPos.y / GameValue.BBTAN_BLOCK_HEIGHT);
		foreach (BlockInfo info in GetBlockBoxEnableList(x - range, x + range, y - range, y + range))
		{
			((BlockBox)info.block).Discount(power, false);
		}
		m_gameSlot.ShowSkillEffectClaymoreBallDestroy(worldPos);
		if (ballCount > 0)
		{
			m_gameSlot.AddBallBySpecial(worldPos, m_gameSlot.csvBallInfo.key, ballCount, 1);
		}
	}

	#endregion

	#region Group

	public void AddBlockBoxPair(int x, int y)
	{
		Vector2 pos = new Vector2(x, y);
		if (!m_pairList.Contains(pos)) m_pairList.Add(pos);
	}

	public void RemoveBlockBoxPair(Vector2 posInBlockList)
	{
		m_pairList.Remove(posInBlockList);
	}

	/// <summary>
	/// The other pair boxes of the same kind take the same damage.
	/// </summary>
	public void DiscountBlockBoxPair(Vector2 posInBlockList, int discount)
	{
		CSVBlockInfo csv = list[(int)posInBlockList.y, (int)posInBlockList.x].csvBlockInfo;
		foreach (Vector2 pos in m_pairList.ToArray())
		{
			if (pos == posInBlockList) continue;
			BlockBox box = list[(int)pos.y, (int)pos.x].block as BlockBox;
			if (box != null && box.csvBlockInfo == csv)
			{
				box.Discount(discount, false, false, false);
			}
		}
	}

	/// <summary>
	/// Regroups the given jellies: destroyed ones leave, the rest join their connected neighbours.
	/// </summary>
	public void UpdateCandyJellyGroupList(List<BlockBoxCandyJelly> jellyList)
	{
		List<BlockBoxCandyJelly> jellies = new List<BlockBoxCandyJelly>(jellyList);
		foreach (BlockBoxCandyJelly jelly in jellies)
		{
			jelly.ResetGroup();
		}
		foreach (BlockBoxCandyJelly jelly in jellies)
		{
			if (jelly.HasGroup() || jelly.duration == 0) continue;
			CandyJellyGroup group = new CandyJellyGroup();
			group.Init(jelly.jellyIdx);
			jelly.InitGroup((int)jelly.posInBlockList.x, (int)jelly.posInBlockList.y, group);
		}
	}

	public void DeleteDurationZeroFromCharGroupList(int typeIdx)
	{
		BlockBoxCharGroup group = m_charGroup[typeIdx];
		if (group == null) return;
		foreach (BlockBoxChar box in group.list.FindAll(b => b.duration == 0))
		{
			box.ResetGroup();
			group.list.Remove(box);
		}
	}

	/// <summary>
	/// Rebuilds the jelly groups and the character groups (one per face) of the whole board.
	/// </summary>
	void UpdateGroups()
	{
		List<BlockBoxCandyJelly> jellies = new List<BlockBoxCandyJelly>();
		for (int i = 0; i < m_charGroup.Length; i++)
		{
			m_charGroup[i] = new BlockBoxCharGroup();
			m_charGroup[i].Init(i);
		}
		foreach (BlockInfo info in list)
		{
			if (info.block is BlockBoxCandyJelly)
			{
				jellies.Add((BlockBoxCandyJelly)info.block);
			}
			BlockBoxChar box = info.block as BlockBoxChar;
			if (box != null && box.duration > 0)
			{
				box.ResetGroup();
				m_charGroup[box.typeIdx].Add(box);
				box.InitGroup(m_charGroup[box.typeIdx]);
			}
		}
		UpdateCandyJellyGroupList(jellies);
	}

	#endregion

	#region Turn

	public void StartTurnEnd(Block.TurnEndStep step)
	{
		m_turnEndStep = step;
		foreach (BlockInfo info in list)
		{
			if (info.block != null && info.block.GetTurnEndStep() == step) info.block.StartTurnEnd();
		}
	}

	/// <summary>
	/// The blocks of the steps started so far have ended theirs; later steps (a broken cannon
	/// waiting to fire) are not waited for yet.
	/// </summary>
	public bool IsEndTurnEnd()
	{
		foreach (BlockInfo info in list)
		{
			if (info.block != null && info.block.GetTurnEndStep() <= m_turnEndStep && !info.block.IsEndTurnEnd()) return false;
		}
		return true;
	}

	public void StartNextTurnEnd()
	{
		foreach (BlockInfo info in list)
		{
			if (info.block != null) info.block.StartNextTurnEnd();
		}
	}

	public bool IsEndNextTurnEnd()
	{
		foreach (BlockInfo info in list)
		{
			if (info.block != null && !info.block.IsEndNextTurnEnd()) return false;
		}
		return true;
	}

	/// <summary>
	/// Clears the cells of blocks used up this turn (destroyed boxes, taken items).
	/// </summary>
	public void ReleaseUsedBlock()
	{
		for (int y = 0; y < MaxY; y++)
		{
			for (int x = 0; x < MaxX; x++)
			{
				if (list[y, x].block != null && list[y, x].block.IsUsed()) list[y, x].Release();
			}
		}
	}

	/// <summary>
	/// Moves the board down lineCount rows and fills the top rows from lines (lines[0] ends lowest).
	/// Blocks reaching their release row leave the board; a box pushed off means game over.
	/// </summary>
	public void AddNextTurnLine(List<BlockInfo[]> lines, int lineCount, bool firstTurn)
	{
		for (int y = MaxY - 1; y >= 0 && lineCount > 0; y--)
		{
			for (int x = 0; x < MaxX; x++)
			{
				int newY = y + lineCount;
				Block block = list[y, x].block;
				if (block != null && block.IsReleaseY(newY))
				{
					if (Const.Inst.IsEnableBoxCount(list[y, x].csvBlockInfo, block)) m_isGameOver = true;
					list[y, x].Release();
					block = null;
				}
				if (newY < MaxY)
				{
					list[newY, x] = list[y, x];
					if (block != null)
					{
						block.transform.localPosition = GetBlockLocalPos(x, newY);
						block.UpdateNextTurn(x, newY, firstTurn);
					}
				}
				list[y, x].Reset();
			}
		}
		for (int i = 0; i < m_pairList.Count; i++)
		{
			m_pairList[i] += new Vector2(0, lineCount);
		}
		for (int i = 0; i < lineCount && i < lines.Count; i++)
		{
			int y = lineCount - 1 - i;
			for (int x = 0; x < MaxX && x < lines[i].Length; x++)
			{
				BlockInfo info = lines[i][x];
				ChangeBlock(x, y, info.csvBlockInfo, info.initDuration, info.initDuration, true);
			}
		}
		UpdateGroups();
	}

	#endregion

	#region Flying

	T GetFlying<T>(List<T> pool, GameObject prefab) where T : MonoBehaviour
	{
		T obj = pool.Find(o => !o.gameObject.activeSelf);
		if (obj == null)
		{
			obj = NGUITools.AddChild(gameObject, prefab).GetComponent<T>();
			pool.Add(obj);
		}
		obj.gameObject.SetActive(true);
		return obj;
	}

	public void ShowBee(Vector3 from, Vector3 to, Vector2 posInBlockList, int percent)
	{
		GetFlying(m_bee, m_prefabBee).Init(this, from, to, posInBlockList, percent);
	}

	public void ShowChessKingAttack(Vector3 from, Vector3 to, Vector2 posInBlockList, int percent, CSVBlockInfo csvChange, BlockBoxChessKing parent)
	{
		GetFlying(m_chessKingAttack, m_prefabChessKingAttack).Init(this, from, to, posInBlockList, percent, csvChange, parent);
	}

	public void ShowDrillMissile(Vector3 from, Vector2 posInBlockList, BlockBoxDrill.Direction direction, int percent, int diffPercent)
	{
		GetFlying(m_drillMissile, m_prefabDrillMissile).Init(this, from, posInBlockList, direction, percent, diffPercent);
	}

	public void ShowFireBall(Vector3 from, Vector3 to, Vector2 posFrom, Vector2 posTo, int param)
	{
		GetFlying(m_fireBall, m_prefabFireBall).Init(this, from, to, posFrom, posTo, param);
	}

	public void ShowIceFlower(Vector3 from, Vector3 to, Vector2 posInBlockList, int iceTurnMax)
	{
		GetFlying(m_iceFlower, m_prefabIceFlower).Init(this, from, to, posInBlockList, iceTurnMax);
	}

	public void ShowMiniAngel(Vector3 from, Vector3 to, Vector2 posInBlockList, int csvBlockInfoKey)
	{
		GetFlying(m_miniAngel, m_prefabMiniAngel).Init(this, from, to, posInBlockList, csvBlockInfoKey);
	}

	public void ShowMiniDevil(Vector3 from, Vector3 to, Vector2 posInBlockList, int percent)
	{
		GetFlying(m_miniDevil, m_prefabMiniDevil).Init(this, from, to, posInBlockList, percent);
	}

	public void ShowPairGoldenBeetle(Vector3 from, Vector3 to, BlockBoxPair pair, BlockBox target)
	{
		GetFlying(m_pairGoldenBeetle, m_prefabPairGoldenBeetle).Init(this, from, to, pair, target);
	}

	public void ShowSwordShield(Vector3 from, Vector3 to, BlockBoxSwordShield box, Vector2 targetPos)
	{
		GetFlying(m_swordShield, m_prefabSwordShield).Init(this, from, to, box, targetPos);
	}

	public void ShowVolcanoFire(Vector3 from, Vector3 to, Vector2 posFrom, Vector2 posTo, int percent)
	{
		GetFlying(m_volcanoFire, m_prefabVolcanoFire).Init(this, from, to, posFrom, posTo, percent);
	}

	public bool IsPlayingChessKingAttack() { return m_chessKingAttack.Exists(o => o.isPlaying); }
	public bool IsPlayingDrillMissile() { return m_drillMissile.Exists(o => o.isPlaying); }
	public bool IsPlayingFireBall() { return m_fireBall.Exists(o => o.isPlaying); }
	public bool IsPlayingHiveBee() { return m_bee.Exists(o => o.isPlaying); }
	public bool IsPlayingIceFlower() { return m_iceFlower.Exists(o => o.isPlaying); }
	public bool IsPlayingMiniAngel() { return m_miniAngel.Exists(o => o.isPlaying); }
	public bool IsPlayingMiniDevil() { return m_miniDevil.Exists(o => o.isPlaying); }
	public bool IsPlayingVolcanoFire() { return m_volcanoFire.Exists(o => o.isPlaying); }

	#endregion
}
