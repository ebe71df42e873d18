using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Holds every data table. Each table is a plain CSV file, Resources/CSV/&lt;Name&gt;.csv, read with
/// BaseCSVHelper; lines whose first column is not a positive number (the header) are skipped.
/// </summary>
public class CSVManager
{
	/// <summary>
	/// One group per daily quest slot; UserEvent draws slot i's quest from group i.
	/// </summary>
	public const int QuestGroupCount = 7;

	/// <summary>
	/// Created on the first access to Inst. The constructor is private, so Inst is the only way to
	/// get an instance, and that instance holds no data until Load is called.
	/// </summary>
	static CSVManager m_inst = null;
	public static CSVManager Inst
	{
		get
		{
			if( m_inst == null ) m_inst = new CSVManager();
			return m_inst;
		}
	}

	/// <summary>
	/// Load assigns a new collection to every table. A caller that kept an old reference therefore
	/// keeps the old rows after a Reload.
	/// </summary>
	public Dictionary<int, CSVSkillInfo>				skillInfo;
	public Dictionary<int, CSVSkillLevelInfo>			skillLevelInfo;
	public Dictionary<int, CSVBlockInfo>				blockInfo;
	public Dictionary<Const.BlockType, List<CSVBlockInfo>>	blockGroup;
	public Dictionary<int, CSVBallInfo>					ballInfo;
	public Dictionary<int, CSVChapterInfo>				chapterInfo;
	public Dictionary<int, CSVStageTable>				stageTable;
	public Dictionary<int, List<CSVStageTable>>			stageTableGroup;
	/// <summary>
	/// The highest stageNum seen in StageTable, or 0 when the table has no rows.
	/// </summary>
	public int											stageNumMax;
	public Dictionary<int, CSVStageFixedTable>			stageFixedTable;
	/// <summary>
	/// Keyed by slot type (GameSlotType.SlotType, or the tutorial types 100 and 101).
	/// </summary>
	public Dictionary<int, List<CSVStagePVPTable>>		stagePVPTable;
	/// <summary>
	/// Indexed by (int)Const.EloGrade.
	/// </summary>
	public List<CSVGradeRewardInfo>						gradeRewardInfo;
	public Dictionary<int, CSVInAppPurchaseInfo>		inAppPurchaseInfo;
	/// <summary>
	/// The items of each package, keyed by its in-app purchase key.
	/// </summary>
	public Dictionary<int, List<CSVPackageInfo>>		packageInfo;
	public Dictionary<int, CSVQuestInfo>				questInfo;
	/// <summary>
	/// The array always has QuestGroupCount lists, so a quest row's groupIdx must lie from 0 to 6
	/// or Load throws.
	/// </summary>
	public List<CSVQuestInfo>[]							questInfoGroup;
	public List<CSVAchievementInfo>						achiInfo;
	/// <summary>
	/// The levels of each achievement type in table order; group i holds type i + 1.
	/// </summary>
	public List<List<CSVAchievementInfo>>				achiGroupInfo;
	public Dictionary<int, CSVSoundInfo>				soundInfo;

	private Dictionary<int, CSVSystemValue>				m_systemValue;
	private SkillGradeInfo[]							m_skillGradeInfo;
	private List<CSVComboBlockInfo>						m_comboBlockInfo;
	private List<CSVAILevelInfo>						m_aiLevelInfo;
	private List<CSVAIName>								m_aiName;
	private List<CSVAttendDate>							m_attendDate;
	/// <summary>
	/// Keyed by the reward key that CSVAttendDate.GetRewardIdx produces, not by day index.
	/// </summary>
	private Dictionary<int, CSVAttendReward>			m_attendReward;

	private CSVManager()
	{}

	public void Reload()
	{
		Load();
	}

	/// <summary>
	/// Reads every table again from the start, replacing the loaded rows.
	/// </summary>
	public void Load()
	{
		// Every table gets a fresh collection just before its rows are read. A row that fails to
		// parse throws out of Load, which leaves the earlier tables rebuilt and the later ones as
		// they were.
		m_systemValue = new Dictionary<int, CSVSystemValue>();
		foreach( string[] r in Read( "SystemValue" ) )
		{
			CSVSystemValue info = new CSVSystemValue();
			// Indexer assignment is used, so a repeated key lets the later row win.
			info.key = I( r[0] );
			info.value = F( r[1] );
			m_systemValue[info.key] = info;
		}

		// These are built from code, one per grade value below Max, and each is initialised with
		// its grade. This happens after m_systemValue is filled.
		m_skillGradeInfo = new SkillGradeInfo[( int )Const.SkillGrade.Max];
		for( int i = 0; i < m_skillGradeInfo.Length; ++i )
		{
			m_skillGradeInfo[i] = new SkillGradeInfo();
			m_skillGradeInfo[i].Init( ( Const.SkillGrade )i );
		}

		skillLevelInfo = new Dictionary<int, CSVSkillLevelInfo>();
		foreach( string[] r in Read( "SkillLevelInfo" ) )
		{
			CSVSkillLevelInfo info = new CSVSkillLevelInfo();
			info.skillType = I( r[1] );
			info.level = I( r[2] );
			// Column 0 is not read. The key combines skillType and level through GetKey.
			info.key = CSVSkillLevelInfo.GetKey( info.skillType, info.level );
			info.levelMax = I( r[3] );
			for( int i = 0; i < CSVSkillLevelInfo.ParamCount; ++i )
			{
				// The skill parameters take ParamCount consecutive columns, starting at column 4.
				info.param[i].Data = I( r[4 + i] );
			}
			skillLevelInfo[info.key] = info;
		}

		// SkillInfo is read after skillLevelInfo is complete, and each row calls LoadLevelInfo
		// before it is stored.
		skillInfo = new Dictionary<int, CSVSkillInfo>();
		foreach( string[] r in Read( "SkillInfo" ) )
		{
			CSVSkillInfo info = new CSVSkillInfo();
			info.skillType = I( r[0] );
			info.key = CSVSkillInfo.GetKey( info.skillType );
			info.shopOrder = I( r[1] );
			info.nameKey = I( r[2] );
			info.statKey = I( r[3] );
			info.grade = I( r[4] );
			info.specialType = I( r[5] );
			info.iconName = r[6];
			info.iconAtlasIdx = I( r[7] );
			info.previewURL = r[8];
			info.previewURLChina = r[9];
			info.LoadLevelInfo();
			skillInfo[info.key] = info;
		}

		blockInfo = new Dictionary<int, CSVBlockInfo>();
		blockGroup = new Dictionary<Const.BlockType, List<CSVBlockInfo>>();
		foreach( string[] r in Read( "BlockInfo" ) )
		{
			CSVBlockInfo info = new CSVBlockInfo();
			info.key = I( r[0] );
			info.blockType = I( r[1] );
			info.blockIndex = I( r[2] );
			info.blockTextKey = I( r[3] );
			info.demolitionManType = I( r[4] );
			for( int i = 0; i < CSVBlockInfo.ParamCount; ++i )
			{
				info.param[i].Data = I( r[5 + i] );
			}
			info.prefabName = r[9];
			info.specialBgName = r[10];
			info.specialIconName = r[11];
			blockInfo[info.key] = info;
			// Besides the key lookup, each block is appended to the list for its type in table
			// order. A type's list exists only once a row of that type has been added.
			GetList( blockGroup, ( Const.BlockType )info.blockType ).Add( info );
		}

		ballInfo = new Dictionary<int, CSVBallInfo>();
		foreach( string[] r in Read( "BallInfo" ) )
		{
			CSVBallInfo info = new CSVBallInfo();
			info.key = I( r[0] );
			info.speed = F( r[1] );
			info.size = I( r[2] );
			info.rotation = I( r[3] );
			info.ballSpriteName = r[4];
			ballInfo[info.key] = info;
		}

		chapterInfo = new Dictionary<int, CSVChapterInfo>();
		foreach( string[] r in Read( "ChapterInfo" ) )
		{
			CSVChapterInfo info = new CSVChapterInfo();
			info.chapterNum = I( r[0] );
			info.level = I( r[1] );
			info.chapterNo = I( r[2] );
			info.blockBg = r[3];
			info.blockIcon = r[4];
			info.blockIconTextKey = I( r[5] );
			info.blockTextKey = I( r[6] );
			info.gameBgAtlasIdx = I( r[7] );
			info.gameBgSpriteName = r[8];
			info.chapterBgCount = I( r[9] );
			chapterInfo[info.chapterNum] = info;
		}

		stageTable = new Dictionary<int, CSVStageTable>();
		stageTableGroup = new Dictionary<int, List<CSVStageTable>>();
		stageNumMax = 0;
		foreach( string[] r in Read( "StageTable" ) )
		{
			CSVStageTable info = new CSVStageTable();
			// c walks the columns in order. The two foreach loops read as many columns as
			// block_special and gamePointPercent hold, so the positions of gameTurnMin and the
			// columns after it depend on those sizes.
			int c = 0;
			info.stageNum = I( r[c++] );
			info.chapterNum = I( r[c++] );
			info.chapterStageNum = I( r[c++] );
			info.blackOut = I( r[c++] );
			info.combo = I( r[c++] );
			info.fixedTable = I( r[c++] );
			info.rowCnt = I( r[c++] );
			info.ballCnt = I( r[c++] );
			info.durationNum = I( r[c++] );
			info.box = I( r[c++] );
			info.blank = I( r[c++] );
			info.triangle = I( r[c++] );
			info.item = I( r[c++] );
			info.coin = I( r[c++] );
			info.boxDouble = I( r[c++] );
			info.boxDoublepointfive = I( r[c++] );
			info.boxHalf = I( r[c++] );
			info.firstRowCnt = I( r[c++] );
			info.turnRowCnt = I( r[c++] );
			info.durationOpt = I( r[c++] );
			info.guideBallCollisionCount = I( r[c++] );
			// These loops fill objects that already exist in the row, three columns per special
			// block.
			foreach( CSVStageTable.BlockSpecial special in info.block_special )
			{
				special.blockKey = I( r[c++] );
				special.blockDuration = I( r[c++] );
				special.blockCount = I( r[c++] );
			}
			foreach( SecInt percent in info.gamePointPercent )
			{
				percent.Data = I( r[c++] );
			}
			info.gameTurnMin = I( r[c++] );
			info.gameTurnMax = I( r[c++] );
			info.blockCount = I( r[c++] );
			stageTable[info.stageNum] = info;
			// Stages are grouped under their chapterNum in table order, alongside the lookup by
			// stageNum.
			GetList( stageTableGroup, info.chapterNum ).Add( info );
			stageNumMax = Mathf.Max( stageNumMax, info.stageNum );
		}

		// Each line is one row of a fixed stage: its row index, its breakable block count and
		// seven cells (drop column first) of block key and duration.
		stageFixedTable = new Dictionary<int, CSVStageFixedTable>();
		foreach( string[] r in Read( "StageFixedTable" ) )
		{
			CSVStageFixedTable info;
			// Column 0 is not read. Every line sharing a stage number adds to the same
			// CSVStageFixedTable, which is created when its first line appears.
			int stageNum = I( r[1] );
			if( !stageFixedTable.TryGetValue( stageNum, out info ) )
			{
				info = new CSVStageFixedTable();
				info.stageNum = stageNum;
				stageFixedTable.Add( stageNum, info );
			}
			// The count adds up over all of the stage's lines. For example, lines with 3, 0 and 5
			// give a blockCount of 8.
			info.blockCount += I( r[3] );
			// Cell i reads its block key from column 4 + 2i and its duration from column 5 + 2i.
			// Cell 2, for example, uses columns 8 and 9.
			CSVStageFixedTable.StageRow[] cells = new CSVStageFixedTable.StageRow[GameValue.BBTAN_BLOCK_COUNT_X];
			for( int i = 0; i < cells.Length; ++i )
			{
				cells[i] = new CSVStageFixedTable.StageRow();
				cells[i].blockKey = I( r[4 + i * 2] );
				cells[i].boxDuration = I( r[5 + i * 2] );
			}
			// The row index comes from column 2, so two lines with the same index leave only the
			// later one's cells.
			info.rows[I( r[2] )] = cells;
		}

		stagePVPTable = new Dictionary<int, List<CSVStagePVPTable>>();
		foreach( string[] r in Read( "StagePVPTable" ) )
		{
			CSVStagePVPTable info = new CSVStagePVPTable();
			int c = 0;
			info.key = I( r[c++] );
			info.slotType = I( r[c++] );
			info.rowCnt = I( r[c++] );
			info.ballCnt = I( r[c++] );
			info.durationNum = I( r[c++] );
			info.box = I( r[c++] );
			info.blank = I( r[c++] );
			info.triangle = I( r[c++] );
			info.item = I( r[c++] );
			info.coin = I( r[c++] );
			info.boxDouble = I( r[c++] );
			info.boxDoublepointfive = I( r[c++] );
			info.boxHalf = I( r[c++] );
			foreach( CSVStagePVPTable.BlockSpecial special in info.block_special )
			{
				special.blockKey = I( r[c++] );
				special.blockCount = I( r[c++] );
			}
			// PVP rows have no key lookup. They are only grouped by slotType, in table order.
			GetList( stagePVPTable, info.slotType ).Add( info );
		}

		gradeRewardInfo = new List<CSVGradeRewardInfo>();
		foreach( string[] r in Read( "GradeRewardInfo" ) )
		{
			CSVGradeRewardInfo info = new CSVGradeRewardInfo();
			info.key = I( r[0] );
			info.gradeIdx = I( r[1] );
			info.eloMin = I( r[2] );
			info.eloMax = I( r[3] );
			info.nameKey = r[4];
			info.nextNameKey = r[5];
			info.gradeIconName00 = r[6];
			info.gradeIconName01 = r[7];
			info.itemCategory = I( r[8] );
			info.itemIndex = I( r[9] );
			info.itemCount = I( r[10] );
			info.itemNameKey = I( r[11] );
			info.iconName = r[12];
			info.iconGlowName = r[13];
			// The list position is the table order, not gradeIdx. GetGrade-style indexing by
			// EloGrade therefore needs the rows sorted by grade.
			gradeRewardInfo.Add( info );
		}

		inAppPurchaseInfo = new Dictionary<int, CSVInAppPurchaseInfo>();
		foreach( string[] r in Read( "InAppPurchaseInfo" ) )
		{
			CSVInAppPurchaseInfo info = new CSVInAppPurchaseInfo();
			info.key = I( r[0] );
			info.shopOrder = I( r[1] );
			// Only the exact text "1" counts as true. Any other text counts as false.
			info.showShop = r[2] == "1";
			info.nameKey = I( r[3] );
			info.itemCategory = I( r[4] );
			info.count = I( r[5] );
			info.originCount = I( r[6] );
			info.salePlusPercent = I( r[7] );
			info.priceCash = I( r[8] );
			info.priceWon = I( r[9] );
			// Dollar prices are parsed as double with the invariant culture, so a value such as
			// 0.99 parses the same on every device locale.
			info.priceDollar = double.Parse( r[10], CultureInfo.InvariantCulture );
			info.priceChina = I( r[11] );
			info.originPriceWon = I( r[12] );
			info.originPriceDollar = double.Parse( r[13], CultureInfo.InvariantCulture );
			info.originPriceChina = I( r[14] );
			info.googleKey = r[15];
			info.spriteName = r[16];
			info.spriteGlowName = r[17];
			inAppPurchaseInfo[info.key] = info;
		}

		packageInfo = new Dictionary<int, List<CSVPackageInfo>>();
		foreach( string[] r in Read( "PackageInfo" ) )
		{
			CSVPackageInfo info = new CSVPackageInfo();
			info.key = I( r[0] );
			info.inAppPurchaseKey = I( r[1] );
			info.itemCategory = I( r[2] );
			info.itemIdx = I( r[3] );
			info.count = I( r[4] );
			// A package's items are appended in table order under its purchase key. A purchase key
			// with no package rows has no entry at all.
			GetList( packageInfo, info.inAppPurchaseKey ).Add( info );
		}

		questInfo = new Dictionary<int, CSVQuestInfo>();
		// All QuestGroupCount lists are created up front, so a group with no quests is an empty
		// list rather than a missing one.
		questInfoGroup = new List<CSVQuestInfo>[QuestGroupCount];
		for( int i = 0; i < QuestGroupCount; ++i )
		{
			questInfoGroup[i] = new List<CSVQuestInfo>();
		}
		foreach( string[] r in Read( "QuestInfo" ) )
		{
			CSVQuestInfo info = new CSVQuestInfo();
			info.key = I( r[0] );
			info.groupIdx = I( r[1] );
			info.isEnable = r[2] == "1";
			info.prob = I( r[3] );
			info.questType = I( r[4] );
			info.count = I( r[5] );
			info.param00 = I( r[6] );
			info.param01 = I( r[7] );
			info.param02 = I( r[8] );
			info.param03 = I( r[9] );
			info.textKey = I( r[10] );
			info.nameKey = I( r[11] );
			info.itemCategory = I( r[12] );
			info.itemIndex = I( r[13] );
			info.itemCount = I( r[14] );
			info.iconName = r[15];
			info.iconGlowName = r[16];
			questInfo[info.key] = info;
			questInfoGroup[info.groupIdx].Add( info );
		}

		achiInfo = new List<CSVAchievementInfo>();
		achiGroupInfo = new List<List<CSVAchievementInfo>>();
		foreach( string[] r in Read( "AchievementInfo" ) )
		{
			CSVAchievementInfo info = new CSVAchievementInfo();
			info.key = I( r[0] );
			info.achiType = I( r[1] );
			info.count = I( r[2] );
			info.param = I( r[3] );
			info.param00 = I( r[4] );
			info.param01 = I( r[5] );
			info.param02 = I( r[6] );
			info.param03 = I( r[7] );
			info.textKey = I( r[8] );
			info.nameKey = I( r[9] );
			info.itemCategory = I( r[10] );
			info.itemIndex = I( r[11] );
			info.itemCount = I( r[12] );
			info.iconName = r[13];
			info.iconGlowName = r[14];
			achiInfo.Add( info );
			// This pads the outer list up to the row's type. For example, if the first row has
			// type 3, three empty lists are added and the row goes into index 2, while indexes 0
			// and 1 stay empty until their rows arrive.
			while( achiGroupInfo.Count < info.achiType )
			{
				achiGroupInfo.Add( new List<CSVAchievementInfo>() );
			}
			achiGroupInfo[info.achiType - 1].Add( info );
		}

		soundInfo = new Dictionary<int, CSVSoundInfo>();
		foreach( string[] r in Read( "SoundInfo" ) )
		{
			CSVSoundInfo info = new CSVSoundInfo();
			info.key = I( r[0] );
			info.volumn = F( r[1] );
			info.loop = r[2] == "1";
			info.maxCount = I( r[3] );
			// The clip is loaded now, during Load, from Sound/ plus column 4. The as cast gives
			// null when the resource is not an AudioClip.
			info.clip = ResourceManager.Inst.LoadResource( "Sound/" + r[4], typeof( AudioClip ) ) as AudioClip;
			soundInfo[info.key] = info;
		}

		m_comboBlockInfo = new List<CSVComboBlockInfo>();
		foreach( string[] r in Read( "ComboBlockInfo" ) )
		{
			CSVComboBlockInfo info = new CSVComboBlockInfo();
			info.key = I( r[0] );
			info.type = I( r[1] );
			info.combo = I( r[2] );
			info.blockCount = I( r[3] );
			// The list is kept in table order and unsorted. GetComboToBlockCount scans all of it.
			m_comboBlockInfo.Add( info );
		}

		m_aiLevelInfo = new List<CSVAILevelInfo>();
		foreach( string[] r in Read( "AILevelInfo" ) )
		{
			CSVAILevelInfo info = new CSVAILevelInfo();
			info.key = I( r[0] );
			info.eloNumMin = I( r[1] );
			info.eloNumMax = I( r[2] );
			info.addBall = I( r[3] );
			info.selectBallPercent = I( r[4] );
			m_aiLevelInfo.Add( info );
		}

		m_aiName = new List<CSVAIName>();
		foreach( string[] r in Read( "AIName" ) )
		{
			CSVAIName info = new CSVAIName();
			info.key = I( r[0] );
			info.nickNameKey = I( r[1] );
			info.countryCode = r[2];
			m_aiName.Add( info );
		}

		m_attendDate = new List<CSVAttendDate>();
		foreach( string[] r in Read( "AttendDate" ) )
		{
			CSVAttendDate info = new CSVAttendDate();
			info.key = I( r[0] );
			info.startDate = I( r[1] );
			info.endDate = I( r[2] );
			info.groupIdx = I( r[3] );
			m_attendDate.Add( info );
		}

		m_attendReward = new Dictionary<int, CSVAttendReward>();
		foreach( string[] r in Read( "AttendReward" ) )
		{
			CSVAttendReward info = new CSVAttendReward();
			info.key = I( r[0] );
			info.idx = I( r[1] );
			info.itemCategory = I( r[2] );
			info.itemIndex = I( r[3] );
			info.itemCount = I( r[4] );
			info.nameKey = I( r[5] );
			info.iconName = r[6];
			info.iconGlowName = r[7];
			m_attendReward[info.key] = info;
		}
	}

	/// <summary>
	/// A missing key logs an error and returns 0 instead of throwing, so callers silently get 0.
	/// </summary>
	public float GetSystemValue( CSVSystemValue.Key key )
	{
		CSVSystemValue info;
		if( !m_systemValue.TryGetValue( ( int )key, out info ) )
		{
			Debug.LogError( "[CSV] Invalid SystemValue Key : " + key );
			return 0f;
		}
		return info.value;
	}

	/// <summary>
	/// Cards needed in total to reach the level.
	/// </summary>
	public int GetSkillCountForLevel( Const.SkillGrade grade, int level )
	{
		// The grade indexes m_skillGradeInfo, so it must be below SkillGrade.Max.
		return m_skillGradeInfo[( int )grade].GetSkillCountForLevel( level );
	}

	/// <summary>
	/// Coins to raise a card of the grade from level to level + 1, read from the ToLv(level + 1) key
	/// of the grade; the grades' key runs are 10 apart.
	/// </summary>
	public int GetSkillLevelUpPrice( Const.SkillGrade grade, int level )
	{
		// For example, grade 1 at level 2 reads the key 12 past
		// SkillCardLevelUpPrice_ToLv1_Normal: 10 for the grade plus 2, which is that grade's ToLv3
		// price. A key the table lacks yields 0 through GetSystemValue.
		return ( int )GetSystemValue( CSVSystemValue.Key.SkillCardLevelUpPrice_ToLv1_Normal + ( int )grade * 10 + level );
	}

	/// <summary>
	/// Any block of the type, each equally likely; null when the table has none.
	/// </summary>
	public CSVBlockInfo GetBlockInfoRandom( Const.BlockType type )
	{
		List<CSVBlockInfo> list;
		if( !blockGroup.TryGetValue( type, out list ) )
		{
			Debug.LogError( "[CSV] GetBlockInfoRandom, no block of type : " + type );
			return null;
		}
		// The integer Random.Range excludes its upper bound, giving an index from 0 to Count - 1.
		// A list in blockGroup always holds at least one block, because GetList is only called
		// just before an Add.
		return list[Random.Range( 0, list.Count )];
	}

	/// <summary>
	/// The attack blocks of the highest combo step of the slot type that the combo has reached, or
	/// 0 below the first step.
	/// </summary>
	public int GetComboToBlockCount( GameSlotType.SlotType slotType, int combo )
	{
		// The result does not depend on row order. With steps at combo 3, 6 and 10 giving 1, 2 and
		// 4 blocks, a combo of 7 gives 2 and a combo of 2 gives 0. stepCombo starts at -1 so that
		// a step at combo 0 still counts. When two rows share a combo value, the first one wins
		// because the test uses a strict >.
		int blockCount = 0;
		int stepCombo = -1;
		foreach( CSVComboBlockInfo info in m_comboBlockInfo )
		{
			if( info.type == ( int )slotType && info.combo <= combo && info.combo > stepCombo )
			{
				stepCombo = info.combo;
				blockCount = info.blockCount;
			}
		}
		return blockCount;
	}

	public CSVAILevelInfo GetAILevelInfo( CSVAILevelInfo.Key key )
	{
		// This is a linear search by key. It returns null after logging when no row matches.
		CSVAILevelInfo info = m_aiLevelInfo.Find( x => x.key == ( int )key );
		if( info == null )
		{
			Debug.LogError( "[CSV] Invalid AILevelInfo Key : " + key );
		}
		return info;
	}

	/// <summary>
	/// The first level in table order whose rating range, eloNumMin up to but not including
	/// eloNumMax, holds the rating. The rating levels come first in the table.
	/// </summary>
	public CSVAILevelInfo GetAILevelInfo( int eloNum )
	{
		// The range is half-open. With eloNumMin 1000 and eloNumMax 1200, a rating of 1199 matches
		// and 1200 does not.
		CSVAILevelInfo info = m_aiLevelInfo.Find( x => x.eloNumMin <= eloNum && eloNum < x.eloNumMax );
		if( info == null )
		{
			Debug.LogError( "[CSV] No AILevelInfo for EloNum : " + eloNum );
		}
		return info;
	}

	public CSVAIName[] GetAINameRandom( int count )
	{
		return GetAINameRandom( m_aiName, count );
	}

	public CSVAIName[] GetAINameRandomChina( int count )
	{
		// FindAll builds a new list of only the rows whose countryCode is "cn".
		return GetAINameRandom( m_aiName.FindAll( x => x.countryCode == "cn" ), count );
	}

	/// <summary>
	/// count different names; the list must hold at least that many.
	/// </summary>
	private static CSVAIName[] GetAINameRandom( List<CSVAIName> list, int count )
	{
		// The pool is a copy, so removing picks never changes m_aiName. Each pick is removed, so
		// no name repeats.
		List<CSVAIName> pool = new List<CSVAIName>( list );
		CSVAIName[] names = new CSVAIName[count];
		for( int i = 0; i < count; ++i )
		{
			int idx = Random.Range( 0, pool.Count );
			names[i] = pool[idx];
			pool.RemoveAt( idx );
		}
		return names;
	}

	/// <summary>
	/// True when the name equals an AI name in the current language.
	/// </summary>
	public bool IsSameAIName( string nickName )
	{
		// Each AI name is localised in the current language and compared exactly, so the answer
		// can change when the language changes.
		return m_aiName.Exists( x => ExLocalization.Instance.GetString( Const.StringKey( x.nickNameKey ) ) == nickName );
	}

	public CSVAttendDate GetAttendDate( int startDate, int endDate )
	{
		// Both dates must match exactly. The first matching period in table order is returned, or
		// null.
		return m_attendDate.Find( x => x.startDate == startDate && x.endDate == endDate );
	}

	/// <summary>
	/// The attendance period holding today's UTC date (yyyymmdd), or null.
	/// </summary>
	public CSVAttendDate GetAttendDateToday()
	{
		int today = Help.GetTodayDateUtc();
		// Both ends are inclusive. Because yyyymmdd integers sort in date order, a plain integer
		// comparison works.
		return m_attendDate.Find( x => x.startDate <= today && today <= x.endDate );
	}

	/// <summary>
	/// The reward of the period's day idx (0-based), or null.
	/// </summary>
	public CSVAttendReward GetAttendReward( int startDate, int endDate, int idx )
	{
		CSVAttendDate date = GetAttendDate( startDate, endDate );
		CSVAttendReward reward = null;
		if( date != null )
		{
			// When the period exists but the reward key is absent, TryGetValue leaves reward null.
			m_attendReward.TryGetValue( date.GetRewardIdx( idx ), out reward );
		}
		return reward;
	}

	/// <summary>
	/// Today's period's rewards from day 0 on, or null when no period holds today.
	/// </summary>
	public List<CSVAttendReward> GetAttendRewardToday()
	{
		CSVAttendDate date = GetAttendDateToday();
		if( date == null )
		{
			return null;
		}

		List<CSVAttendReward> list = new List<CSVAttendReward>();
		CSVAttendReward reward;
		// Day indexes are tried from 0 upward, and the loop stops at the first one with no reward.
		// A gap in the days ends the list early, and a missing day 0 gives an empty list.
		while( m_attendReward.TryGetValue( date.GetRewardIdx( list.Count ), out reward ) )
		{
			list.Add( reward );
		}
		return list;
	}

	/// <summary>
	/// A table file that cannot be loaded produces no rows, so that table is left empty without an
	/// error.
	/// </summary>
	private static List<string[]> Read( string name )
	{
		CSVFile csv = BaseCSVHelper.LoadInResource( "CSV/" + name );
		return ( csv == null ) ? new List<string[]>() : csv.Data;
	}

	/// <summary>
	/// Returns the list stored under the key, creating and storing an empty one first when the key
	/// is absent.
	/// </summary>
	private static List<V> GetList<K, V>( Dictionary<K, List<V>> dic, K key )
	{
		List<V> list;
		if( !dic.TryGetValue( key, out list ) )
		{
			list = new List<V>();
			dic.Add( key, list );
		}
		return list;
	}

	/// <summary>
	/// Uses the invariant culture. Text that is not an integer, such as "1.5", throws
	/// FormatException.
	/// </summary>
	private static int I( string s )
	{
		return int.Parse( s, CultureInfo.InvariantCulture );
	}

	/// <summary>
	/// The invariant culture makes "0.5" parse the same regardless of the device's decimal
	/// separator.
	/// </summary>
	private static float F( string s )
	{
		return float.Parse( s, CultureInfo.InvariantCulture );
	}
}
