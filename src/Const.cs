using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Game constants, the nested enums and the shared helpers reached through Const.Inst. Enums that
/// data tables or the servers store keep explicit, stable numbers.
/// </summary>
public class Const
{
	static Const m_inst = null;
	public static Const Inst
	{
		get
		{
			if (m_inst == null) m_inst = new Const();
			return m_inst;
		}
	}

	// Board: 7 columns x 9 rows, 122 units per cell.
	public const int BLOCK_MAX_X = GameValue.BBTAN_BLOCK_COUNT_X;
	public const int BLOCK_MAX_Y = GameValue.BBTAN_BLOCK_COUNT_Y;
	public const int BlockListWidth = BLOCK_MAX_X;
	public const int BlockListHeight = BLOCK_MAX_Y;
	public const int BlockListX = BLOCK_MAX_X;
	public const int BlockListY = BLOCK_MAX_Y - 1;		// index of the last row
	public const int BLOCK_WIDTH_INTERVAL = GameValue.BBTAN_BLOCK_WIDTH;
	public const float BlockBoxWidthHalf = BLOCK_WIDTH_INTERVAL / 2f;
	public const float BlockBoxHeightHalf = BLOCK_WIDTH_INTERVAL / 2f;
	public const float RevisedWidth = BLOCK_WIDTH_INTERVAL * BLOCK_MAX_X;
	public const float BlockDropSpeed = 1220f;			// units per second
	public const int AttackedLimitCount = 12;			// two rows of 6 attacked boxes

	public const int PlayerSlotMax = 4;
	public const int MaxOppSlotMax = PlayerSlotMax - 1;
	public const int SkillSlotCount = 3;
	public const int SkillSlotMax = SkillSlotCount;
	public const int MultiSkillMax = SkillSlotCount;
	public const int StageStarMax = 3;

	public const int BUTTON_OK = 0;		// Popup.Return.Ok
	public const int DAY_SEC = 24 * 60 * 60;

	public static string[] LogCoinTag = System.Enum.GetNames(typeof(LogCoin));
	public static string[] LogCashTag = System.Enum.GetNames(typeof(LogCash));
	public static string[] SkillPackIconName = { "cardpack_free", "cardpack_coin", "cardpack_premium" };

	/// <summary>
	/// The key of a string table entry: the tables are keyed by the number as text ("98").
	/// </summary>
	public static string StringKey(int key)
	{
		return key.ToString();
	}

	//-------------------------------------------------------
	// Instance

	public int[] InitSkillId = { 1, 2, 3 };
	public bool reloadCSV = false;
	public bool testTutorial = false;
	public TutorialStep tutorialStartStep = TutorialStep.GamePlay01;
	public bool tutorialBarUpdate = false;
	public float tutorialBarAngle;
	public float tutorialBarLength;

	public int CardPackCoinCountMax { get { return (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.DateInitCoinPackLeftCount); } }

	// Effect rows by type; the prefab of a type is Prefabs/Effect/<type>.
	private Dictionary<EffectType, CSVEffectInfo> m_effectInfo = new Dictionary<EffectType, CSVEffectInfo>();

	/// <summary>
	/// Instantiates the effect prefab of the type under parent; depth is the widget its particles
	/// draw against. Callers keep the effect and reuse it.
	/// </summary>
	public void LoadEffect(EffectType type, GameObject parent, GameObject depth, out EffectParticle effect)
	{
		CSVEffectInfo info;
		if (!m_effectInfo.TryGetValue(type, out info))
		{
			info = new CSVEffectInfo();
			info.key = (int)type;
			info.prefabName = "Effect/" + type;
			m_effectInfo.Add(type, info);
		}

		effect = null;
		if (info.prefab == null) return;	// logged by CSVEffectInfo

		effect = NGUITools.AddChild(parent, info.prefab).GetComponent<EffectParticle>();
		effect.goInitTarget = depth;
		effect.InitRenderQ();
	}

	/// <summary>
	/// The grade whose eloMin the number reaches; below the first grade gives grade 0.
	/// </summary>
	public EloGrade GetEloGrade(int eloNum)
	{
		for (int i = CSVManager.Inst.gradeRewardInfo.Count - 1; i > 0; i--)
		{
			if (eloNum >= CSVManager.Inst.gradeRewardInfo[i].eloMin) return (EloGrade)i;
		}
		return (EloGrade)0;
	}

	public string GetUserNickName(int memberNo)
	{
		return "Player" + memberNo;
	}

	public string GetAINickName(int idx)
	{
		return GetUserNickName(Random.Range(100000, 1000000));
	}

	public string GetTutorialAINickName(int idx)
	{
		return GetUserNickName(idx + 1);
	}

	public void UpdateTimeScale()
	{
		Time.timeScale = CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.BallTimeScale);
	}

	public bool IsBlockBlank(BlockType blockType) { return blockType == BlockType.Blank; }
	public bool IsBlockBox(BlockType blockType) { return blockType >= BlockType.Box && blockType <= BlockType.BoxOtherSpecial; }
	public bool IsBlockBoxNormal(BlockType blockType) { return blockType >= BlockType.Box && blockType <= BlockType.BoxAttackedDouble; }
	public bool IsBlockBoxNormal(int blockType) { return IsBlockBoxNormal((BlockType)blockType); }
	// Only the other-special box is a BlockBoxSpecialOther, which callers cast to.
	public bool IsBlockBoxSpecial(BlockType blockType) { return blockType == BlockType.BoxOtherSpecial; }

	public bool IsEnableBoxCount(CSVBlockInfo csv, Block block) { return csv != null && IsBlockBox((BlockType)csv.blockType); }
	public bool IsEnableCountItemHammerTarget(CSVBlockInfo csv) { return csv != null && IsBlockBox((BlockType)csv.blockType); }
	public bool IsEnableCountItemGrinder(CSVBlockInfo csv) { return csv != null && IsBlockBox((BlockType)csv.blockType); }
	public bool IsEnableCountItemDemolitionTarget(CSVBlockInfo csv) { return csv != null && csv.demolitionManType != (int)BoxDemolitionManType.None; }
	public bool IsSameCountItemDemolitionTarget(CSVBlockInfo csv, BoxDemolitionManType type)
	{
		return IsEnableCountItemDemolitionTarget(csv) && (BoxDemolitionManType)csv.demolitionManType == type;
	}

	//-------------------------------------------------------
	// Ids passed where an int is taken

	public static class Index
	{
		public const int FFA2 = 601, TEAM4 = 602, DIA_CHALLENGES = 603, PVP_INVITE_TYPE2 = 604;
	}

	public static class StringIndex
	{
		public const int AlertAlreadyHaveItem = 611, Next = 612, Previous = 613;
	}

	public static class UserProgressLog
	{
		public const int TutorialEnd = 3;		// after the steps 0-2 of the tutorial; PVP play logs 4-8
	}

	//-------------------------------------------------------
	// Enums

	public enum BlockType
	{
		Blank = 0, Item = 1, Coin = 2,
		Box = 3, BoxTriangle = 4, BoxDouble = 5, BoxDoublePointFive = 6, BoxHalf = 7, BoxAttacked = 8, BoxAttackedDouble = 9,
		BoxSpecial = 10, BoxOtherSpecial = 11, ItemSpecial = 12,
	}

	public enum BoxColorType { Normal, Double, DoublePointFive, Half, Attacked, AttackedDouble }
	public enum BoxDemolitionManType { None = 0, Square, Triangle }
	public enum BoxSpecialType { CandyJelly, Blackhole, Whitehole, Sword, Shield }

	// Item blocks cast their blockIndex to this; Max sizes the per-type arrays.
	public enum ItemType { None = -1, Line_UD = 0, Line_LR, PowerBooster, TurnChange, RandomBounce, RandomBounceLooping, Max }

	public enum ComboGaugeStep { Max = GameValue.ComboGaugeStepMax }

	// Runs reached by offset keep their room.
	public enum EffectType
	{
		None = 0,
		SkillIronBallBomb, SkillBeyondFlash, SkillBladeAttack, SkillGravityTarget, SkillTargetAttackedBlocks, SkillWallCreate, SkillWallHit, SkillWallDestroy,
		BoxElectricHit, BoxElectricShock, BoxAngelDevilDestroy, BoxAngleMiniCreate, BoxAngelDefault, BoxBombDestroy, BoxBombDefault, BoxNavalMineDefault,
		BoxCandy_Red_Group, BoxCandy_Red_Destroy = BoxCandy_Red_Group + 4,		// one per candy colour: red, yellow, green, purple
		BoxCharDestroy = BoxCandy_Red_Destroy + 4, BoxCharIconChange, BoxCharHit, BoxCharDamage, BoxChessKingDestroy, BoxChessPawnDestroy, BoxClaymoreDestroy,
		BoxDevilMiniCreate, BoxDevilDefault, BoxDragonStartAttack, BoxDragonIconChange, BoxDrillDestroy, BoxDrillHit, BoxFireDestroy, BoxFireDefault, BoxFireHit,
		BoxDestroy, BoxSpecialDestroyByGrinder, BoxGuardDestroy, BoxGuardCreate, BoxGuardHit, BoxHiddenShow, BoxHiveStartAttack, BoxHoleBlackDefault,
		BoxHoleWhiteDefault, BoxHoleCreate, BoxIceDestroy, BoxJellyfishStartAttack, BoxJellyfishHit, BoxJellyfishDefault, BoxNormalHit, BoxNormalDefault,
		BoxDestroyIced, FireBallAttack, BoxPlusMinusDestroy, BoxPlusMinusHitPlus, BoxPlusMinusHitMinus, BoxPlusMinusChange, BoxRandomPirateChange,
		BoxSoundDestroy, BoxSwordDefault, BoxSwordHit, BoxSwordReady, BoxShieldDefault, BoxShieldHit, BoxShieldReady, BoxVolcanoDestroy, BoxVortexDie,
		BoxVortex, BoxZombieDestroy, BoxZombieRecovery, BoxZombieHit, ItemPowerBoosterDestroy, ItemDestroy, ItemPowerBoosterCreate, ItemCreate,
		ItemDestory_Start,		// + (int)ItemType
		ChessKingAttackCreate = ItemDestory_Start + (int)ItemType.Max, ChessKingAttackDefault, ChessKingAttackAttack,
		Arrow0Step,				// + combo gauge step index
		ComboBlockCreateArrowDefault = Arrow0Step + (int)ComboGaugeStep.Max, CountItemDemolitionManTargeting, CountItemDemolitionManSelected,
		DraonFireDefault, DraonFireAttack, BoxDrillMissileStart, BoxDrillMissileDefault, SkillAttackedBlockEnergy, FireBallDefault, ComboGaugeCharge,
		ComboGaugeChange, ComboGaugeCombine, SkillLockDestroy, SkillAttackArrowMy, SkillAttackArrowOpp, BoxHiveBeeAttack, BoxIceFlowerDefault,
		BoxIceFlowerAttack, SkillMineSoldierAttack, BoxAngelMiniAttack, BoxDevilMiniAttack, BoxDevilMiniDurationInc, BoxPairGoldenBeetleAttack, GradeUp,
		SkillRPGMissileTail, BoxCannonAttack, SkillAttackArrowIcon, BoxSwordStart, BoxSwordStop, BoxShieldStart, BoxShieldStop, BoxVolcanoFireDefault,
		BoxVolcanoFireAttack, AttackedDiscount, AttackedDiscountByCreateBlock, BoxPoisonFogCreate,
	}

	// Keys of the sound table.
	public enum SoundType
	{
		None = 0,
		SkillIronBallBomb, SkillBeyond, SkillBladeCut, BoxHit, BoxAngelCreate, BoxAngelDestroy, BoxBombDestroy, BoxCandyMix, BoxPirateDestroy,
		BoxCharacterRoll, BoxDevilDestroy, BoxClaymoreDestroy, BoxDevilCreate, BoxDragonHit, BoxDragonChange, BoxDragonDestroy, BoxFireDestroy,
		BoxGhostChange, SkillVortex, BoxHiveDestroy, BoxHoleCreate, BoxIceHit, BoxIceDestroy, BoxJellyfishDestroy, BoxDestroyIced, BoxDestroy,
		BoxPlusChange, BoxPlusDestroy, BoxPirateChange, BoxSlimeMove, BoxSoundHit, BoxSwordHit, BoxSwordStart, BoxSwordRemove, BoxShieldHit,
		BoxShieldStart, BoxShieldRemove, BoxVolcanoHit, BoxVolcanoDestroy, BoxZombieRestore, ItemLine, ItemRandomBounce, SkillcardPackOpen,
		BoxComboStoneRoll, BoxDevilAttack, BoxDevilFly, BoxDragonFire, BoxDrillShoot, BoxDrillMove, BoxDrillExplosion, MatchingSlide, GameEndShutter,
		OffenseGaugeAdd, OffenseGaugeCombine, SkillcardUse, SkillcardTouch, BoxPoisonFogCreate, SkillAttackArrowFly, SkillBlackOut, SkillChain,
		SkillMirror, OffenseOffset, OffenseCreateBlockBoxAttacked, OffenseWaitingRoom, PVPResultWin, PVPResultLose, DailyRewardsCard, BoxHiveBee,
		PageChange, SkillMineSoldierSet, SkillMineSoldierExplosion, BoxAngelAttack, SkillCreateRandom, SkillCreateLineUD, SkillCreateLineLR,
		BoxAngelFly, MainFrameSlide, BoxPairChange, BoxPairBeetle, EmblemDown, EmblemUP, DailyRewardsCoin, SkillRpgFly, SkillRpgHit, SkillcardFilp,
		SkillcardGauge, SkillcardMaxCoin, SkillcardCutscene, SkillcardLevelUp, SkillWaveStart, GameResultStarAdd, GameStart, BgmLobbyMain,
		BgmGameMain, BoxSwordFly, BoxShieldFly, BoxSwordChange, BoxShieldChange, SkillUfo, SkillIronBallShot, BoxVolcanoFireAttack,
	}

	// The skill table's skillType column.
	public enum SkillType
	{
		None = 0,
		Gravity, Angry, Wall, Electric, ClaymoreBall, DemolitionMan, TapBlock, GrenadeLaunch, Grinder, CopySkill, PlusBall, Summoner, ComboBomb,
		ComboSideAttack, Mirror, Beyond, PoisonFog, BlackOut, SkillLock, MultiShot, DoubleBall, GuardBlock, Shrink, Berserker, CreateItemLineUD,
		CreateItemLineLR, JumpBall, Blade, MineSoldier, DestroyLineUD, EnhancePower, IronBall, RPG, DestroyLineLR, UFO, TimeTraveller, Wave, Aligner,
		Drill, CreateItemPowerBooster, Dynamite, CannonBall, Festival, Vortex, Division,
	}

	public enum SkillGrade { Normal = 0, Rare = 1, Epic = 2, Max }

	// The skill table's specialType column: SkillSpecial for cards, SpecialType for AI jackpot cards. The
	// game reads 2 (timer), 3 (count), 4 (passive), 6 (timer) and 7 (turn) as the kinds of the cards'
	// icons, so the kinds a copy card and an AI jackpot card take come after those.
	public enum SkillSpecial { None = 0, Add = 1, Damage_All = 10, Damage_Target, Break_Target_All, Drop_Item_Plus, Break_Black }
	public enum SpecialType { Jackpot = 15, BigJackpot, Shield }

	public enum InvenSkillStatus { NoPurchased, Empty, LevelUpAndUnequip, LevelMaxAndUnequip, LevelUpAndEquip, LevelMaxAndEquip }

	// Index of CSVManager.gradeRewardInfo: 13 grades, 0 to Master3.
	public enum EloGrade { None = -1, Master3 = 12, Max }

	// Tutorial progress, in order.
	public enum TutorialStep
	{
		None = 0, Begin, GamePlay01, LobbyRewardWait01, LobbyRewardOk_NoticeMoveSkill, LobbyRewardOk_MoveSkill, LobbySkillLevelUp,
		LobbySkillLevelUpOk_MoveTutorial, GamePlay02, LobbyRewardWait02, Complete,
	}

	// Keys of CSVManager.stagePVPTable beside the slot types.
	public enum GameMode { Tutorial = 100, PVPBeginner = 101 }

	public enum StageInfoStatus { Locked, Open, Clear }
	public enum StageLevel { Invalid = -1, Normal = 0, Hard = 1 }

	// Table and server numbers.
	public enum ItemCategory { None = 0, Coin = 1, Cash = 2, Skill = 3, PremiumPack = 4, Package = 5, CardPack = 6, Item = 7 }

	public enum SkillPackType
	{
		None = 0, PurchaseByCoin = 2, Free = PurchaseByCoin, PurchaseByCash = 3, PurchaseByFreePremiumPack = 4,
		RewardByStage = 5, RewardByAttend = 6, RewardByQuest = 7, RewardByGradeUp = 8, Tutorial01 = 9, Tutorial02 = 10,
	}

	// Indexes SkillPackIconName.
	public enum SkillPackIcon { None = -1, Free = 0, Coin, Premium, Max }

	public enum RewardType
	{
		Reward_None = 0, Reward_Attend = 1, Reward_Quest = 2, Reward_Achieve = 3, Reward_GradeUp = 4,
		ATTEND = Reward_Attend, QUEST = Reward_Quest, ACHIEVEMENT = Reward_Achieve, GRADEUP = Reward_GradeUp,
	}

	public enum QuestType
	{
		Login = 1, PVPPlay, PVPPlayResult, PVPPlayWin, PVPPlayCombo, SkillCardUse, SkillCardGet, PurchaseShopItem, SkillCardPackGacha, StageClear,
		SkillCardMaxCount, SkillCardCount, PVPPlayWithFriend, ShowAd, PVPRankPointAdd, QuestAllClear,
	}

	// The achievement groups are types 1..N in table order.
	public enum AchievementType
	{
		None = 0,
		EloGrade = 1, Grade = EloGrade, PVPWinCountFFA2, PVPWinCountFFA4, PVPWinCountTeam4, SkillMaxLevelNormal, SkillMaxLevelRare, SkillMaxLevelEpic,
		PVPComboCount, PVPComboPerfect, EloNumAdd, FriendCount, StageChapterClear, MostDistant = StageChapterClear, SkillCardPackCoin,
		SkillCardPackCash, CoinAdd,
		PVPWinCount, PVPPlayCount, SkillCount, Coin, SkillMaxLevel,
	}

	// Action log codes are a LogType base plus a reason.
	public enum LogType { Coin = 100, Cash = 200, Tutorial = 300, Purchase = 400, GameResult = 500, Play = 600, ShowAd = 700, Connect = 800 }

	public enum LogCoin
	{
		None = 0, GetPVPModeReward, GetStageModeReward, GetShowAd, GetBuyCoin, GetAttendReward, GetQuestReward, GetGradeUpReward, GetChangeCard,
		UseSkillUpgrade, UseBuyCardPack, GetServerReward, GetPurchaseInApp,
	}

	public enum LogCash
	{
		None = 0, UseBuyCoin, GetAttendReward, GetQuestReward, GetGradeUpReward, UseBuyCardPack, GetServerReward, GetPurchaseInApp, ChangeNickName,
	}

	public enum LogConnect { ConnectOK = 0, ConnectFail = 1 }

	public enum HttpResponseState { Normal = 0 }
}
