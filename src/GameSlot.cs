/*
 * Runs one player's board in a match: the shot ball and its shot position, the block grid, the
 * three skill cards, the combo count and an attacked count that other slots raise and lower. Awake
 * builds pooled icons, arrows and screen effects once, Init clears every per-game value, and
 * LateUpdate pushes the attacked count to the UI each frame and expires timed skills. Slots reach
 * each other through GameStage.Inst.gameSlots: combo attacks and skill attacks fly as arrows to
 * slots of other teams, and a per-source send index drops repeated attack packets. Many methods
 * are empty virtual hooks here, and isMySelf is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The empty virtual hooks below (ChangeBlock, AddBlock, MoveBlock, AddGameEvent, UseSkillMySelf
/// and others) do nothing in this class, so board edits and sync events requested here take effect
/// only where a derived class overrides them.
/// </summary>
public class GameSlot : MonoBehaviour {
	
	#region Var

	/// <summary>
	/// -1 means no seat is assigned; Reset returns it to -1 and SetSlotIdx sets it.
	/// </summary>
	protected int m_slotIdx = -1;
	/// <summary>
	/// Slots with the same team index are never targets of this slot's combo or skill attacks. Two
	/// slots both left at -1 count as one team.
	/// </summary>
	protected int m_teamIdx = -1;
		
	/// <summary>
	/// InitGameBg always points this at atlas 0 with a fixed sprite name.
	/// </summary>
	public UISprite m_goGameBg;	
	
	/// <summary>
	/// The grid is indexed [y, x], with y growing downward on screen (GetPosInBlockList negates
	/// local y to get the row).
	/// </summary>
	public BlockList m_blockList;
	/// <summary>
	/// May be left unassigned: every use below checks it for null first.
	/// </summary>
	public UserBallShotPos m_goUserBallShotPos;
	/// <summary>
	/// Set by InitBallInfo from the ball table; ShotBall reads its key, so InitBallInfo has to run
	/// before the first shot.
	/// </summary>
	protected CSVBallInfo m_csvBallInfo;
	public UserBall m_goUserBall;
	/// <summary>
	/// Captured in Awake before anything moves the ball, and restored by InitUserBall through
	/// ResetUserBallPos.
	/// </summary>
	private Vector3 m_userBallInitPos = new Vector3();

	/// <summary>
	/// Both rows are cached on first use by LoadCSVBlockAttack and stay null if the block table has
	/// no such group.
	/// </summary>
	protected CSVBlockInfo m_csvBlockAttackNormal;
	protected CSVBlockInfo m_csvBlockAttackDouble;

	public GameSkillList m_goGameSkillList;
	/// <summary>
	/// Kept in step with m_useSkillIdx: entry i of each list describes the same card use.
	/// AddUseSkillList appends to both and ResetSkillInfo clears both.
	/// </summary>
	protected List<SkillData> m_useSkillData = new List<SkillData>();
	protected List<int> m_useSkillIdx = new List<int>();

	public GameObject m_parentSkillEffect;
	public GameObject m_effectDepth;
	public GameObject m_effectDepthTop;
	
	// 공격 수치 
	private int m_attackedCount = 0;		
	/// <summary>
	/// The last accepted send index for each source slot; AddAttacked and DiscountAttacked drop a
	/// non-mirror packet unless its index is greater than the stored one.
	/// </summary>
	protected int[] m_attackedCountSendIdx = new int[Const.PlayerSlotMax];
	/// <summary>
	/// Raw combo; GetCombo applies the Division percentage before anything reads it.
	/// </summary>
	protected int m_comboCount = 0;
	/// <summary>
	/// Percentage taken off the combo. Only SetSkillAttackTurn sets it, on slots that are not
	/// isMySelf, and disabling the Division icon sets it back to 0.
	/// </summary>
	protected int m_skillComboDiscount = 0;

	public const int EffectAttackedByOtherCountMin = 7;		// Effect보기위한 최소 공격 보옥
	/// <summary>
	/// AddAttacked restarts this tween only when a single add reaches
	/// EffectAttackedByOtherCountMin.
	/// </summary>
	public TweenPosition m_goEffectAttackedByOther = null;
	
	// 스킬카드 
	public GameObject m_prefabSkillTurnIcon;
	/// <summary>
	/// LoadSkillAttackList picks the prefab by csv.specialType: 2 uses the timer icon, 3 the count
	/// icon and 7 the turn icon. The timer prefab also backs passive icons.
	/// </summary>
	public GameObject m_prefabSkillCountIcon;
	public GameObject m_prefabSkillTimerIcon;
	
	// UI
	public GameSlotUI m_gameSlotUI = null;
	/// <summary>
	/// Parent of the poison fog object and its creation effect.
	/// </summary>
	public GameObject m_parentScreenEffect;

	// 맹독
	public GameObject m_prefabPoisonFog;		// 프리팹
	/// <summary>
	/// Fog can run by turns, by time, or both; a zero turn count or a zero end time means that side
	/// is off.
	/// </summary>
	protected PoisonFog m_poisonFog = null;			// 연출용 컴포넌트
	protected EffectParticle m_effectBoxPoisonFogCreate;
	protected int m_poisonFogLeftTurn = 0;		// 남은 수
	/// <summary>
	/// Absolute RealTime.time in seconds when the fog ends, or 0.
	/// </summary>
	protected float m_poisonFogEndTime = 0f;
	
	// 암전
	public GameObject m_prefabBlackOutBubl;
	/// <summary>
	/// Created once by LoadBlackOutCreate and shown for 1.6 s when a timed blackout starts.
	/// </summary>
	private TweenController m_blackOutBubl;
	/// <summary>
	/// With m_blackOutDisableTurn this gives a turn-based blackout; m_blackOutEndTime gives a timed
	/// one. isBlackOut is true when either is active.
	/// </summary>
	protected bool m_isBlackOutStage = false;
	protected int m_blackOutDisableTurn = 0;
	/// <summary>
	/// Absolute RealTime.time when the timed blackout ends, or 0; a new blackout adds to it while
	/// it runs.
	/// </summary>
	protected float m_blackOutEndTime = 0f;
	
	// 스킬 봉인
	protected float m_skillLockEndTime = 0;
	
	// 반사
	public TweenController m_goSkillMirrorEffect;					
	/// <summary>
	/// Absolute RealTime.time when the mirror ends, or 0; isMirror compares it with the clock and
	/// UpdateMirror clears it once passed.
	/// </summary>
	protected float m_mirrorEndTime = 0;

	// 초월
	public GameObject m_prefabBeyond;			// 프리팹
	protected Beyond m_beyond = null;

	/// <summary>
	/// Pooled by LoadSkillAttack at a fixed size.
	/// </summary>
	public GameObject m_prefabSkillAttackArrow;
	public Blade m_goSkillBlade;
	public UFO m_goSkillUFO;
	public SkillWave m_goSkillWave;
	/// <summary>
	/// Instantiated on demand by ShowComboBlockAttackArrow and reused once idle.
	/// </summary>
	public GameObject m_prefabComboBlockAttackArrow;

	// 결과
	protected int m_gamePlayRankByServer;
	/// <summary>
	/// Stored by SetGameResult as given; nothing here derives them.
	/// </summary>
	protected int m_gameResultRankByServer;
	protected int m_gameResultFromEloNum;
	protected int m_gameResultToEloNum;
	protected int m_gameResultFromCoin;
	protected int m_gameResultToCoin;

	/// <summary>
	/// Inspector switch. LateUpdate resets it to false and toggles the skill list once.
	/// </summary>
	public bool testShowGameSkillList;

	// Sequence number of the next session data packet this slot sends.
	public int sendIdx = 1;

	private string m_id = string.Empty;

	#endregion

	#region Get & Set
	
	public int				slotIdx					{ get { return m_slotIdx; } }
	public int				teamIdx					{ get { return m_teamIdx; } }
	/// <summary>
	/// Always false here, so the quest count, sounds, the Beyond effect and the isMySelf check
	/// around the Division combo discount all follow this value.
	/// </summary>
	public virtual bool 					isMySelf				{ get { return false; } }
		
	protected State m_state = State.Wait;
	public State			state					{ get { return m_state; } }		

	/// <summary>
	/// Disconnect counts as playing, so disconnected slots still receive attacks and arrows.
	/// </summary>
	public bool				isPlaying				{ get { return ( m_state == State.Play || m_state == State.Disconnect ); } }
		
	/// <summary>
	/// Static caches shared by every slot: -1 means not yet read from the system value table, and
	/// the first getter fills all four at once.
	/// </summary>
	private static float m_durationAttackDirect = -1f;
	private static float m_durationDiscount = -1f;
	private static float m_durationAttack = -1f;
	private static float m_durationMirror = -1f;
	/// <summary>
	/// Loads only the caches that are still -1, so calling it again costs nothing after the first
	/// load.
	/// </summary>
	private static void InitDuration()
	{
		if( -1f == m_durationAttackDirect )
		{
			m_durationAttackDirect	= CSVManager.Inst.GetSystemValue( CSVSystemValue.Key.ComboGaugeDurationAttackDirect );
		}
		if( -1f == m_durationDiscount )
		{
			m_durationDiscount		= CSVManager.Inst.GetSystemValue( CSVSystemValue.Key.ComboGaugeDurationDiscount );
		}
		if( -1f == m_durationAttack )
		{
			m_durationAttack		= CSVManager.Inst.GetSystemValue( CSVSystemValue.Key.ComboGaugeDurationAttack );
		}
		if( -1f == m_durationMirror )
		{
			m_durationMirror		= CSVManager.Inst.GetSystemValue( CSVSystemValue.Key.ComboGaugeDurationMirror );
		}
	}
	/// <summary>
	/// Each getter loads the caches lazily on first read, so the CSV tables must be loaded before
	/// any of them is read.
	/// </summary>
	protected float DurationAttackDirect
	{
		get
		{
			if( -1f == m_durationAttackDirect )
			{
				InitDuration();
			}
			return m_durationAttackDirect;
		}
	}
	protected float DurationDiscount
	{
		get
		{
			if( -1f == m_durationDiscount )
			{
				InitDuration();
			}
			return m_durationDiscount;
		}
	}
	protected float DurationAttack
	{
		get
		{
			if( -1f == m_durationAttack )
			{
				InitDuration();
			}
			return m_durationAttack;
		}
	}
	protected float DurationMirror
	{
		get
		{
			if( -1f == m_durationMirror )
			{
				InitDuration();
			}
			return m_durationMirror;
		}
	}

	public UserBall 		userBall				{ get { return m_goUserBall; } }
	public GameSkillList 	gameSkillList			{ get { return m_goGameSkillList; } }

	public GameObject 		parentSkillEffect		{ get { return m_parentSkillEffect; } }
	public GameObject 		effectDepth				{ get { return m_effectDepth; } }
	public GameObject 		effectDepthTop			{ get { return m_effectDepthTop; } }

	/// <summary>
	/// The skill arrow pool holds at least this many arrows: enough for one per opposing slot or
	/// for MultiSkillMax, whichever is larger.
	/// </summary>
	private static int SkillAttackArrowMax = Mathf.Max( ( Const.MaxOppSlotMax ), Const.MultiSkillMax );
	
	public int 				currAttackedCount		{ get { return m_attackedCount; } }
	public CSVBallInfo		csvBallInfo				{ get { return m_csvBallInfo; } }

	/// <summary>
	/// The most recent card use, or null when nothing has been used since ResetSkillInfo.
	/// </summary>
	public SkillData		lastUseSkillData		{ get { if( m_useSkillData.Count > 0 ) { return m_useSkillData[ m_useSkillData.Count - 1 ]; } else { return null; } } }
	/// <summary>
	/// The card index of the most recent use, or -1 when nothing has been used.
	/// </summary>
	public int				lastUseSkillIdx			{ get { if( m_useSkillIdx.Count > 0  ) { return m_useSkillIdx[ m_useSkillIdx.Count - 1 ]; }   else { return -1; } } }

	public BlockList blockList { get { return this.m_blockList; } }
	public UserBallShotPos userBallShotPos { get { return this.m_goUserBallShotPos; } }

	public string id
	{
		get
			{
			return this.m_id;
		}
		set
			{
			this.m_id = value;
		}
	}

	/// <summary>
	/// Both pass through to the slot UI, so m_gameSlotUI must be assigned before they are read.
	/// </summary>
	public GameObject effectDepthUI				{ get { return m_gameSlotUI.effectDepthUI; } }
	public GameObject goAttackedBlockListCenter { get { return m_gameSlotUI.goAttackedBlockListCenter; } }
	
	public Beyond		beyond					{ get { return m_beyond; } }
	
	public int				gamePlayRankByServer	{ get { return m_gamePlayRankByServer; } }
	public int				gameResultRankByServer	{ get { return m_gameResultRankByServer; } }
	public int				gameResultFromEloNum	{ get { return m_gameResultFromEloNum; } }
	public int				gameResultToEloNum		{ get { return m_gameResultToEloNum; } }
	public int				gameResultFromCoin		{ get { return m_gameResultFromCoin; } }
	public int				gameResultToCoin		{ get { return m_gameResultToCoin; } }
	
	/// <summary>
	/// True only while an end time is set and not yet reached. For example, a 5 s mirror set at
	/// RealTime 100 reads true until 105, after which UpdateMirror sets the end time back to 0.
	/// </summary>
	public bool 			isMirror
	{
		get
		{
			if ( m_mirrorEndTime > 0 && RealTime.time < m_mirrorEndTime )
				return true;
			else
				return false;
		}
	}
	
	#endregion

	#region Unity CallBack	
	
	/// <summary>
	/// The initial ball position is read before InitGameSlot or any loader can move the ball. Each
	/// loader returns at once if its pool already exists, so repeated Awake-time loading builds
	/// nothing twice.
	/// </summary>
	protected virtual void Awake()
	{
		// 플레이어 볼 초기화
		m_userBallInitPos = m_goUserBall.transform.localPosition;
		
		this.m_blockList.InitGameSlot( this );
 		this.m_goUserBall.InitGameSlot( this );

		LoadSkillAttack();
		LoadSkillAttackList();
		LoadPoisonFogCreate();
		LoadBlackOutCreate();
	}	
	
	/// <summary>
	/// Runs after every Update, so the attacked count shown is the value left after the frame's
	/// packets were applied.
	/// </summary>
	protected virtual void LateUpdate()
	{		
		m_gameSlotUI.SetAttackedBlockCount( m_attackedCount );
		
		if ( testShowGameSkillList )
        {
			testShowGameSkillList = false;

			m_goGameSkillList.ChangeGameSkillOnOff();
        }
		
		// Timed skills are expired in a fixed order: passive icons, then attack icons, then
		// blackout, skill lock and mirror times.
		UpdateSkillPassive();
		UpdateSkillAttack();
		UpdateBlackOut();
		UpdateSkillLock();
		UpdateMirror();
	}
	
	#endregion
	
	#region Method - Init

	/// <summary>
	/// Every state is stored, but only Win and Lose also record the server's play rank and tear
	/// down skill visuals; Empty, sent by Reset, skips that cleanup.
	/// </summary>
	public virtual void SetState( State state, int rank )
	{
		this.m_state = state;
		if( m_state == State.Lose || m_state == State.Win )
		{
			m_gamePlayRankByServer = rank;

			// StopAttackSkill disables each attack icon through SetDisableSkillAttack, so fog,
			// skill lock and the Division discount end too; the two reset calls after it only hide
			// icons and arrows.
			StopAttackSkill();
			ResetSkillPassive ();
			ResetSkillAttack ();
			ResetSkillAttackList ();
		}
	}

	public void SetGameResult( int rank, int fromEloNum, int toEloNum, int fromCoin, int toCoin )
	{
		m_gameResultRankByServer = rank;
		m_gameResultFromEloNum = fromEloNum;
		m_gameResultToEloNum = toEloNum;
		m_gameResultFromCoin = fromCoin;
		m_gameResultToCoin = toCoin;
	}

	/// <summary>
	/// Drops seat and team, then sets Empty with rank 0, which clears no skill state.
	/// </summary>
	public void Reset()
	{
		m_slotIdx = -1;
		m_teamIdx = -1;

		SetState( State.Empty, 0 );
	}
	
	public void SetSlotIdx( int slotIdx )
	{
		m_slotIdx = slotIdx;
	}

	public virtual void SetUserId( string userId, string countryCode )
	{		
	}

	/// <summary>
	/// Prepares the slot for a new game; it does not change the seat or team, and leaves the ball
	/// hidden until InitUserBall.
	/// </summary>
	public virtual void Init()
	{
		m_gamePlayRankByServer = 0;
		m_gameResultRankByServer = 0;

		InitGameBg();
		SetShowGameOver();
		// The UI is given the two discount effect types that it shows for ShowAttackedDiscount.
		m_gameSlotUI.Init( this, Const.EffectType.AttackedDiscount, Const.EffectType.AttackedDiscountByCreateBlock );

		// 스킬 초기화 
		ResetSkillInfo();

		// 블럭동기화
		blockList.InitList();

		// 볼위치 초기화 
		InitBallShotPos( Vector2.zero );

		// 콤보 초기화 
		ResetCombo();

		// 공격횟수 초기화 
		ResetAttacked();

		// 스킬 초기화 
		ResetSkillPassive();
		ResetSkillAttack();
		ResetSkillAttackList();

		StopEffect ();


		if( m_goUserBallShotPos!= null)
		{
			m_goUserBallShotPos.Init();
		}
		// Hidden here; InitUserBall shows it again.
		m_goUserBall.gameObject.SetActive( false );

		// The send index starts at 1, and a packet is accepted only when its index is greater than
		// the stored one, so zeroing lets each source's first packet (index 1) through.
		for ( int i = 0; i < Const.PlayerSlotMax; i++ )
		{
			m_attackedCountSendIdx[i] = 0;
		}
		
		// 독
		if ( m_poisonFog != null )
		{
			m_poisonFog.gameObject.SetActive( false );
		}
		if ( m_effectBoxPoisonFogCreate != null )
		{
			m_effectBoxPoisonFogCreate.gameObject.SetActive( false );
		}
		m_poisonFogLeftTurn = 0;
		m_poisonFogEndTime = 0f;
		
		// 암전
		m_isBlackOutStage = false;
		m_blackOutDisableTurn = 0;
		m_blackOutEndTime = 0f;
		
		// 스킬 봉인
		m_skillLockEndTime = 0f;
		
		// 반사 
		m_mirrorEndTime = 0f;
		// The mirror time is cleared above, so this just hides a mirror effect that may still be
		// showing.
		m_goSkillMirrorEffect.gameObject.SetActive( false );

		// Runs last so every attack icon's effect is ended with the per-game values already
		// cleared.
		StopAttackSkill ();
	}
	
	public virtual void InitGameFrame( GameSlotType.SlotType slotType, bool isTeamMySelf )
	{	

	}

	public void SetShowGameOver( bool showGameOver = false, bool immediate = true )
	{
		m_gameSlotUI.SetShowGameOver( showGameOver, immediate );
	}

	public void SetShowShutter( GameCloseShutter.ShutterState state, int rank )
	{
		m_gameSlotUI.SetShowShutter( state, rank );
	}

	public GameCloseShutter.ShutterState GetShutterState()
	{
		return m_gameSlotUI.GetShutterState();
	}

	public float GetShutterCloseTime()
	{
		return m_gameSlotUI.GetShutterCloseTime();
	}

	/// <summary>
	/// Always uses atlas 0; the index is never chosen from anything.
	/// </summary>
	public void InitGameBg()
	{		
		int index = 0;
		m_goGameBg.atlas = AtlasManager.Inst.gameBgs[ index ];
		m_goGameBg.spriteName = "ingame_play_bg";
	}
		
	/// <summary>
	/// Empties both used-card lists together so the parallel indexes stay aligned, and takes the
	/// skill list out of its waiting state.
	/// </summary>
	public virtual void ResetSkillInfo()
	{
		this.m_useSkillIdx.Clear();
		this.m_useSkillData.Clear();
		this.m_goGameSkillList.SetWaiting( false );
	}

	public void InitSkillInfo( SkillData[] skillData, bool[] isEnabled )
	{
		m_goGameSkillList.Init( this, skillData, isEnabled );
	}

	/// <summary>
	/// The base only marks the skill list as waiting; the cards themselves act through
	/// ActUseSkillList.
	/// </summary>
	public virtual void UseSkillList()
	{
		m_goGameSkillList.SetWaiting( true );
	}

	/// <summary>
	/// Appends to both lists in step and marks that card slot used in the skill list.
	/// </summary>
	public void AddUseSkillList( int skillIdx, SkillData skillData )
	{
		m_useSkillIdx.Add( skillIdx );
		m_useSkillData.Add( skillData );

		// 스킬사용할때 슬롯스킬카드 모두 비활성
		m_goGameSkillList.UseGameSkillSlot( skillIdx, true );
	}

	/// <summary>
	/// The cards used act by their kind: ball skills on the next shot (UserBall reads
	/// lastUseSkillData), a board skill on this board (the UFO's beams on random columns, the wave up the ball's column; a targeting
	/// card, Time Traveller, RPG missiles from the ball to random boxes and a mine soldier that attacks at a later turn end on the
	/// player's), attack skills fly to the other slots' boards
	/// and passives to their card cells. The player's card uses count for the quests.
	/// </summary>
	protected void ActUseSkillList()
	{
		foreach( SkillData skillData in m_useSkillData )
		{
			// Passive cards only send an arrow to this slot's own passive card cell; they skip the
			// quest count and the switch below.
			if( skillData.csv.specialType == 4 )	// 패시브형 스킬
			{
				ShowSkillPassiveArrow( skillData );
				continue;
			}

			// Only the local player's slot counts card uses toward quests.
			if( isMySelf )
			{
				UserData.Inst.AddQuest( Const.QuestType.SkillCardUse, 1, skillData.skillId, skillData.grade );
			}
			switch( skillData.skillType )
			{
			case Const.SkillType.Blade:
				m_goSkillBlade.gameObject.SetActive( true );
				m_goSkillBlade.Init( m_blockList, skillData.GetParam( 0 ), skillData.GetParam( 1 ) );
				break;
			case Const.SkillType.UFO:
				// Every column index is listed, shuffled and cut to the first min(param 0, column
				// count). With 7 columns and param 3 the UFO gets three distinct random columns;
				// with param 10 it gets all 7.
				List<int> attackLineX = new List<int>();
				for( int x = 0; x < Const.BlockListX; x++ )
				{
					attackLineX.Add( x );
				}
				attackLineX.ShuffleList();
				m_goSkillUFO.gameObject.SetActive( true );
				m_goSkillUFO.Init( m_blockList, Vector3.zero, attackLineX.GetRange( 0, Mathf.Min( skillData.GetParam( 0 ), attackLineX.Count ) ), skillData.GetParam( 1 ) );
				break;
			case Const.SkillType.Wave:
				// The wave starts at the ball's world position and works on the column
				// GetPosInBlockList finds under the ball.
				m_goSkillWave.transform.position = m_goUserBall.transform.position;
				m_goSkillWave.gameObject.SetActive( true );
				m_goSkillWave.Init( m_blockList, ( int )GetPosInBlockList( m_goUserBall.transform.position ).x, skillData.GetParam( 0 ), skillData.GetParam( 1 ) );
				m_goSkillWave.ShowWave();
				break;
			case Const.SkillType.MineSoldier:
			case Const.SkillType.RPG:
			case Const.SkillType.DemolitionMan:
			case Const.SkillType.GrenadeLaunch:
			case Const.SkillType.Grinder:
			case Const.SkillType.TimeTraveller:
				// Empty in this class, so these cards have no effect unless overridden.
				UseSkillMySelf( skillData );
				break;
			case Const.SkillType.PoisonFog:
			case Const.SkillType.BlackOut:
			case Const.SkillType.SkillLock:
			case Const.SkillType.Vortex:
			case Const.SkillType.Gravity:
			case Const.SkillType.Wall:
			case Const.SkillType.Division:
				// Sends one arrow to every playing slot of another team. Card types not named in
				// this switch do nothing here.
				ShowSkillAttackArrow( skillData );
				break;
			}
		}
	}

	// The board's cell under a world position (cells are centred on multiples of the block size), kept on the board.
	protected Vector2 GetPosInBlockList( Vector3 worldPos )
	{
		// Example: a local x of 2.4 block widths rounds to column 2; a local y of -3.6 block
		// heights negates and rounds to row 4. Columns are clamped to 0..BlockListX-1 and rows to
		// 0..BlockListY.
		Vector3 pos = m_blockList.transform.InverseTransformPoint( worldPos );
		return new Vector2( Mathf.Clamp( Mathf.RoundToInt( pos.x / GameValue.BBTAN_BLOCK_WIDTH ), 0, Const.BlockListX - 1 ), Mathf.Clamp( Mathf.RoundToInt( -pos.y / GameValue.BBTAN_BLOCK_HEIGHT ), 0, Const.BlockListY ) );
	}

	// The cards that act on the player's own board only: a targeting card (the player picks its cell), Time Traveller, RPG and Mine Soldier.
	protected virtual void UseSkillMySelf( SkillData skillData ) {}

	/// <summary>
	/// The base always allows skill use.
	/// </summary>
	public virtual bool IsEnableUseSkill()
	{
		return true;
	}

	public void InitTeam( int idx )
	{
		m_teamIdx = idx;
	}

	/// <summary>
	/// An unknown id logs an error and falls back to ball 1; if that row is missing too,
	/// TryGetValue leaves m_csvBallInfo null.
	/// </summary>
	public void InitBallInfo( int ballId )
	{
		if( !CSVManager.Inst.ballInfo.TryGetValue( ballId, out m_csvBallInfo ) )
		{
			Debug.LogError( "[Ball] Init Invalid CSVBallInfo Key : " + ballId );
			ballId = 1;
			CSVManager.Inst.ballInfo.TryGetValue( ballId, out m_csvBallInfo );
		}
	}
	
	/// <summary>
	/// The base only sets speed 1, shows the ball and returns it to the position captured in Awake.
	/// </summary>
	public virtual void InitUserBall( int ballId, int initBallCount )
	{
		this.m_goUserBall.InitBallSpeed( 1f );
		this.m_goUserBall.gameObject.SetActive( true );

		ResetUserBallPos();
	}

	private void ResetUserBallPos()
	{
		SetUserBallPos(m_userBallInitPos);
	}

	/// <summary>
	/// The ball object count is ballObjectMax plus GetSpecialBlockBallCount, which is 0 in this
	/// class.
	/// </summary>
	public void InitBallUI( int ballId, int ballCount, int ballObjectMax )
	{
		if( m_goUserBallShotPos != null)
		{
			m_goUserBallShotPos.SetBallAndWaitShot( ballId );
		}

		// less weapon count display-bug 
		int specialBlockBallCount = GetSpecialBlockBallCount();
		int bakUserBallObjectCount = ballObjectMax + specialBlockBallCount;
		
		m_goUserBall.InitBall( ballId, ballCount, bakUserBallObjectCount );
		
	}
	
	protected virtual int GetSpecialBlockBallCount()
	{
		return 0;
	}

	/// <summary>
	/// Moves the ball to where the shot position says the next shot starts, then reloads it; both
	/// steps are skipped when there is no shot position.
	/// </summary>
	public void SetUserBallNextPos()
	{		
		if( m_goUserBallShotPos != null)
		{
			SetUserBallPos( m_goUserBallShotPos.GetBallShotPos() );
			m_goUserBallShotPos.ReloadBall();
		}
	}
	
	public void SetUserBallPos( Vector3 pos )
	{
		m_goUserBall.transform.localPosition = pos;
	}

	// 처음세팅
	public void InitBallShotPos( Vector2 pos )
	{
		if( m_goUserBallShotPos != null)
		{
			m_goUserBallShotPos.SetNextPos( pos );
		}
	}

	// 볼흔들리는 움직임에서 세팅할때호출하기
	public virtual void SetNextBallShotPos( Vector2 pos )
	{
		if( m_goUserBallShotPos != null)
		{
			m_goUserBallShotPos.SetNextPos( pos );
		}
	}

	/// <summary>
	/// Reads m_csvBallInfo.key, so InitBallInfo must have found a row first.
	/// </summary>
	public void ShotBall( int initBallCount )
	{
		if( m_goUserBallShotPos != null)
		{
			m_goUserBallShotPos.StartShotBall();
		}

		m_goUserBall.ShotBall( m_csvBallInfo.key, initBallCount );
	}

	public virtual void ResetCombo()
	{
		m_comboCount = 0;		
		m_gameSlotUI.ResetCombo();
	}
	
	/// <summary>
	/// The discount percentage is applied with truncation. Example: combo 15 with a 30 % discount
	/// gives (int)(450 / 100) = 4 taken off, so 11. A discount over 100 would give a negative
	/// result, which returns 0.
	/// </summary>
	public int GetCombo()
	{	
		int delCombo = ( int )( ( ( float )m_comboCount * ( float )m_skillComboDiscount ) / 100f );
		int effectiveCombo = m_comboCount - delCombo;
		
		if ( effectiveCombo < 0 )
			return 0;
		else
			return effectiveCombo;
	}

	/// <summary>
	/// Stores the raw combo but shows the discounted value.
	/// </summary>
	public virtual void SetCombo( int combo )
	{
		m_comboCount = combo;
		m_gameSlotUI.SetCombo( GetCombo() );
	}
	
	/// <summary>
	/// Clears only the count; the per-source send indexes are kept, so stale packets are still
	/// refused.
	/// </summary>
	public void ResetAttacked()
	{
		m_attackedCount = 0;
		
		Debug.Log( String.Format( "[GameSlot] SlotIdx:{0} attackedCount:0 Reset", m_slotIdx ) );
	}

	/// <summary>
	/// Lowers the attacked count on behalf of a source slot. Example: with 3 stored for that
	/// source, send index 3 is logged and dropped, and 4 is applied and stored. Mirror packets skip
	/// this check.
	/// </summary>
	public void DiscountAttacked( int slotIdx, int sendIdx, int discount, bool byCreated, bool isMirror )
	{
		if ( slotIdx < 0 || slotIdx >= Const.PlayerSlotMax )
		{
			Debug.LogError( "[GameSlot] Invalid SlotIdx : " + slotIdx );
			return;
		}

		if ( m_attackedCountSendIdx[ slotIdx ] >= sendIdx && !isMirror )
		{
			Debug.LogError( String.Format( "[GameSlot] DiscountAttacked SlotIdx:{0} FromSlotIdx:{1} CurrSendIdx:{2} SendIdx:{3} Return!!", m_slotIdx, slotIdx, m_attackedCountSendIdx[ slotIdx], sendIdx ) );
			return;
		}
		else
		{
			Debug.LogWarning( String.Format( "[GameSlot] DiscountAttacked SlotIdx:{0} FromSlotIdx:{1} CurrSendIdx:{2} SendIdx:{3}", m_slotIdx, slotIdx, m_attackedCountSendIdx[ slotIdx], sendIdx ) );
		}

		Debug.LogWarning( String.Format( "[GameSlot] DiscountAttacked {0}-{1}={2}", m_attackedCount, discount, m_attackedCount - discount ) );
		m_attackedCountSendIdx[ slotIdx ] = sendIdx;
		// No lower bound is applied to the count here.
		m_attackedCount -= discount;

		m_gameSlotUI.ShowAttackedDiscount( byCreated );
	}
	
	/// <summary>
	/// Same ordering rule as DiscountAttacked, but adds to the count and plays the hit tween for
	/// large single attacks.
	/// </summary>
	public void AddAttacked( int slotIdx, int sendIdx, int add, bool isMirror )
	{ 
		if ( slotIdx < 0 || slotIdx >= Const.PlayerSlotMax )
		{
			Debug.LogError( "[GameSlot] Invalid SlotIdx : " + slotIdx );
			return;
		}

		if ( m_attackedCountSendIdx[ slotIdx ] >= sendIdx && !isMirror )
		{
			Debug.LogError( String.Format( "[GameSlot] AddAttacked SlotIdx:{0} FromSlotIdx:{1} CurrSendIdx:{2} SendIdx:{3} Return!!", m_slotIdx, slotIdx, m_attackedCountSendIdx[ slotIdx], sendIdx ) );
			return;
		}
		else
		{
			Debug.LogWarning( String.Format( "[GameSlot] AddAttacked SlotIdx:{0} FromSlotIdx:{1} CurrSendIdx:{2} SendIdx:{3}", m_slotIdx, slotIdx, m_attackedCountSendIdx[ slotIdx], sendIdx ) );
		}
		
		Debug.LogWarning( String.Format( "[GameSlot] AddAttacked {0}+{1}={2}", m_attackedCount, add, m_attackedCount + add) );
		m_attackedCountSendIdx[ slotIdx ] = sendIdx;
		m_attackedCount += add;

		// With EffectAttackedByOtherCountMin of 7, an add of 7 or more restarts the tween; smaller
		// adds change only the count.
		if ( add >= EffectAttackedByOtherCountMin )
		{
			m_goEffectAttackedByOther.enabled = true;			
			m_goEffectAttackedByOther.ResetToBeginning();
		}
	}

	public virtual void AddReceivePacket( ReceivePacket packet ) {}

	public virtual void ReceiveLosePacket( int rank ) {}

	public virtual void ReceiveDisconnectPacket( bool isDisconnect ) {}

	/// <summary>
	/// Overwrites both the count and that source's send index with no ordering check, so a lower
	/// index is taken as given.
	/// </summary>
	public void SyncAttackedCount( int slotIdx, int sendIdx, int attackedCount )
	{
		if ( slotIdx < 0 || slotIdx >= Const.PlayerSlotMax )
		{
			Debug.LogError( "[GameSlot] Invalid SlotIdx : " + slotIdx );
			return;
		}

		m_attackedCountSendIdx[ slotIdx ] = sendIdx;
		m_attackedCount = attackedCount;
	}

	// 공격 횟수 생성
	private void LoadCSVBlockAttack()
	{
		List<CSVBlockInfo> listCSVBlock;
		if ( m_csvBlockAttackNormal == null && CSVManager.Inst.blockGroup.TryGetValue( Const.BlockType.BoxAttacked, out listCSVBlock ) )
		{
			if ( listCSVBlock.Count > 0 )
				m_csvBlockAttackNormal = listCSVBlock[ 0 ];
		}
		if ( m_csvBlockAttackDouble == null && CSVManager.Inst.blockGroup.TryGetValue( Const.BlockType.BoxAttackedDouble, out listCSVBlock ) )
		{
			if ( listCSVBlock.Count > 0 )
				m_csvBlockAttackDouble = listCSVBlock[ 0 ];
		}
	}

	// 상대편에게 보낼 상자정보
	public List<GameEventBlockData> GetCreateBlockByAttackedCombo( out int attackedDiscount )
	{
		attackedDiscount = 0;

		List<GameEventBlockData> eventBlockList = new List<GameEventBlockData>();	
		if ( currAttackedCount == 0 )
		{
			return eventBlockList;
		}		
		if ( currAttackedCount > Const.AttackedLimitCount )
		{			
			attackedDiscount = Const.AttackedLimitCount;
		}
		else
		{
			attackedDiscount = currAttackedCount;
		}
		if ( attackedDiscount == 0 )
		{			
			return eventBlockList;
		}

		// Blocks are loaded only when there is something to place. A missing row is only logged;
		// the method carries on.
		LoadCSVBlockAttack();
		if ( m_csvBlockAttackNormal == null || m_csvBlockAttackDouble == null )
		{
			Debug.LogError( "[GameSlot] Error csvBlockNormal, Double" );
		}

		// Integer math: a duration of 40 at 50 % gives 20. GetInitDuration returns 0 in this
		// class, so boxes get 0 here.
		int initDuration = GetInitDuration() * GameSlotType.Inst.GetAttackedBlockInitDurationPercent() / 100;
		
		// 공격 
		int[] attackedDiscountCount = new int[ 12 ];
		for ( int i = 0; i < 12; i++ )
		{
			attackedDiscountCount[ i ] = 0;
		}		
		for ( int i = 0; i < attackedDiscount; i++ )
		{
			int buttonIndex = i % 12;
			attackedDiscountCount[ buttonIndex ]++;
		}

		int delNum = 0;

		if ( attackedDiscount <= 6 )
		{ 
			// 공격1줄
			int[] resultAttackStateList = new int[ 7 ];
			for ( int i = 0; i < 7; i++ )
			{
				if ( i < 6 )
				{
					resultAttackStateList[ i ] = attackedDiscountCount[ i ];
				}
				else
				{
					resultAttackStateList[ i ] = 0;
				}
			}

			// The seventh slot is always 0 before shuffling, so one random column of the seven
			// stays empty.
			Help.ShuffleArray( resultAttackStateList );

			List<AttackedBlock.BlockType> blockLastLine = new List<AttackedBlock.BlockType>();
			for ( int line = 0; line < 7; line++ )
			{
				if ( resultAttackStateList[ line ]  > 0 )
				{
					int blockTopBlankPosY = m_blockList.GetBlockListTopBlankPos( line );
					if ( blockTopBlankPosY < 0 || blockTopBlankPosY > Const.BlockListY )
					{
						continue;
					}
					
					// A column whose top blank row equals BlockListY gets nothing in place; its
					// box is queued for another column.
					if ( blockTopBlankPosY == Const.BlockListY )
					{
						blockLastLine.Add( AttackedBlock.BlockType.Normal );
					}
					else
					{
						ChangeBlock( line, blockTopBlankPosY, m_csvBlockAttackNormal, initDuration, initDuration, true );
						
						// Each box placed directly is also returned so the caller can send it to
						// other slots.
						eventBlockList.Add( new GameEventBlockData( line, blockTopBlankPosY, m_csvBlockAttackNormal, initDuration, initDuration ) );
					}
				}
			}
			
			// Queued boxes are placed by AddAttackedBlockEmptyPos, which does not add them to
			// eventBlockList.
			delNum = AddAttackedBlockEmptyPos( blockLastLine, m_csvBlockAttackNormal, m_csvBlockAttackDouble, initDuration );
		}
		else
		{
			//공격2줄
			for ( int line = 0; line < 2; line++ )
			{
				// Row 0 takes buckets 0 to 5 and row 1 takes buckets 6 to 11.
				int[] usedAttackStateListEachLine = new int[ 6 ];
				for ( int i = 0; i < 6; i++ )
				{
					 int index = line * 6 + i;
					 usedAttackStateListEachLine[ i ] = attackedDiscountCount[ index ];
				}

				int[] resultAttackStateList = new int[ 7 ];
				for ( int i = 0; i < 7; i++ )
				{
					if ( i < 6 )
					{
						resultAttackStateList[ i ] = usedAttackStateListEachLine[ i ];
					}
					else
					{
						resultAttackStateList[ i ] = 0;
					}
				}
				
				Help.ShuffleArray( resultAttackStateList );
				
				List<AttackedBlock.BlockType> blockLastLine = new List<AttackedBlock.BlockType>();
				for ( int lineX = 0; lineX < 7; lineX++ )
				{
					if ( resultAttackStateList[ lineX ]  > 0 )
					{
						int blockTopBlankPosY = m_blockList.GetBlockListTopBlankPos( lineX );
						if ( blockTopBlankPosY < 0 || blockTopBlankPosY > Const.BlockListY )
						{
							continue;
						}					
						
						if ( blockTopBlankPosY == Const.BlockListY )
						{
							// The bucket value itself is cast to AttackedBlock.BlockType and
							// queued as the box type.
							blockLastLine.Add( ( AttackedBlock.BlockType )resultAttackStateList[ lineX ] );
						}
						else if ( resultAttackStateList[ lineX ]  == ( int )AttackedBlock.BlockType.Normal )
						{
							ChangeBlock( lineX, blockTopBlankPosY, m_csvBlockAttackNormal, initDuration, initDuration, true );
							
							eventBlockList.Add( new GameEventBlockData( lineX, blockTopBlankPosY, m_csvBlockAttackNormal, initDuration, initDuration ) );
						}
						else if ( resultAttackStateList[ lineX ]  == ( int )AttackedBlock.BlockType.Double )
						{
							// A Double box gets twice the duration of a Normal one.
							ChangeBlock( lineX, blockTopBlankPosY, m_csvBlockAttackDouble, initDuration * 2, initDuration * 2, true );

							eventBlockList.Add( new GameEventBlockData( lineX, blockTopBlankPosY, m_csvBlockAttackDouble, initDuration * 2, initDuration * 2 ) );
						}
					}
				}
				
				// Undelivered counts from both rows are summed before being taken off the out
				// value.
				delNum += AddAttackedBlockEmptyPos( blockLastLine, m_csvBlockAttackNormal, m_csvBlockAttackDouble, initDuration );
			}
		}

		// Columns skipped by the range check are not subtracted here.
		attackedDiscount = attackedDiscount - delNum;
		
		return eventBlockList;
	}
	
	/// <summary>
	/// Places each queued box in a random column whose top blank row is in range and below
	/// BlockListY, rescanning the columns for every box. When no column qualifies, the box is
	/// counted instead: 1 for Normal, 2 for Double. For example, two Doubles with no column left
	/// return 4.
	/// </summary>
	private int AddAttackedBlockEmptyPos( List<AttackedBlock.BlockType> blockLastLine, CSVBlockInfo csvBlockAttackNormal, CSVBlockInfo csvBlockAttackDouble, int initDuration )
	{
		int leftBallStack = 0;
		
		List<Vector2> leftAttackBlock = new List<Vector2>();
		for ( int i = 0; i < blockLastLine.Count; i++ )
		{
			leftAttackBlock.Clear();
			for ( int x = 0; x < Const.BlockListX; x++ )
			{
				int blockTopBlankPosY = m_blockList.GetBlockListTopBlankPos( x );
				if ( blockTopBlankPosY < 0 || blockTopBlankPosY > Const.BlockListY )
				{
					continue;
				}					
				
				if ( blockTopBlankPosY == Const.BlockListY )
				{
					continue;
				}
				
				leftAttackBlock.Add( new Vector2( x, blockTopBlankPosY ) );
			}
			
			if ( leftAttackBlock.Count == 0 )
			{
				if ( blockLastLine[ i ] == AttackedBlock.BlockType.Normal )
				{
					leftBallStack++;
				}
				else if ( blockLastLine[ i ] == AttackedBlock.BlockType.Double )
				{
					leftBallStack += 2;
				}
			}
			else
			{
				int index = UnityEngine.Random.Range( 0, leftAttackBlock.Count );
				Vector2 newPos = leftAttackBlock[ index ];
				
				if ( blockLastLine[ i ] == AttackedBlock.BlockType.Normal )
				{
					ChangeBlock( ( int )newPos.x, ( int )newPos.y, csvBlockAttackNormal, initDuration, initDuration, true );
					// AddBlock is an empty hook here, like ChangeBlock.
					AddBlock( newPos,  csvBlockAttackNormal, initDuration );
				}
				else if ( blockLastLine[ i ] == AttackedBlock.BlockType.Double )
				{
					ChangeBlock( ( int )newPos.x, ( int )newPos.y, csvBlockAttackDouble, initDuration * 2, initDuration * 2, true );
					AddBlock( newPos,  csvBlockAttackDouble, initDuration * 2 );
				}
			}
		}
		
		return leftBallStack;
	}
	
	/// <summary>
	/// Sets a card slot's used look from saved state without queuing any skill.
	/// </summary>
	public void LoadSkillUsed( int idx, bool used )
	{
		// True : 보유하지 않는 스킬 슬롯
		if ( used )
		{
			m_goGameSkillList.ResetGameSkillSlot( idx );
		}
		// False : 보유하고 있는 스킬 슬롯
		else
		{
			bool state = false;
			
			// 스킬을 사용한 상태를 미리 연출
			m_goGameSkillList.UseGameSkillSlot( idx, state );
		}
	}

	/// <summary>
	/// An empty card slot reports id -1 and used true; otherwise used mirrors IsUsedGameSkillSlot.
	/// </summary>
	public void GetSkillState( int idx, out int skillId, out bool skillUsed )
	{
		bool isEmpty = true;
		

		SkillData skillData = m_goGameSkillList.GetSkillData( idx );
		if (skillData == null)
			{

			skillId = -1;
			skillUsed = true;
		}
		else
			{
			skillId = skillData.skillId;		
			skillUsed = m_goGameSkillList.IsUsedGameSkillSlot( idx ) == isEmpty;
		}
	}
	
	#endregion

	#region Method - Virtual	
	
	public virtual void PreloadBlock(){ m_blockList.LoadEffect(); }

	// 스킬차단으로 인해 현재 사용스킬 취소처리
	public virtual void DestroyBox( BlockBox block ) {}
	
	/// <summary>
	/// Takes the landed ball's x with the user ball's y, converts it into the shot position's local
	/// space and clamps it on screen. Example: RevisedWidth 720 and radius 10 give a range of -350
	/// to 350, so a local x of 400 becomes 350. Nothing happens unless the shot position is waiting
	/// for a next position.
	/// </summary>
	public virtual void OnSetNextBallShotPos( Ball ball ){
		
		if(!userBallShotPos.isWaitNextBallShotPos)
		{
			return;
		}

		Vector2 pos = userBall.transform.position;
		pos.x = ball.transform.position.x;
		Vector2 localPos = userBallShotPos.transform.InverseTransformPoint (pos);
		
		
		// 화면 밖이면 보정 
		float xMin = -0.5f * Const.RevisedWidth + ball.radius;
		float xMax = 0.5f * Const.RevisedWidth - ball.radius;

		if ( localPos.x < xMin )
		{
			localPos.x = xMin; 
		}
		else if ( localPos.x > xMax )
		{ 
			localPos.x = xMax;
		}

		SetNextBallShotPos( localPos );
	}

	public virtual void CreateItemRandomBounceLooping( Vector3 worldPos ) {}
	
	
	public virtual void EndShotBall() {}
	public virtual void ReleaseBlock( Vector2 posInBlockList ) {}	
	public virtual void AddBlock( Vector2 posInBlockList, CSVBlockInfo csv, int initDuration ) {}
	
	// 아이니용
	public virtual void AddBallBySpecial( Vector3 worldPos, int ballId, int ballCount, int ballPower )
	{
		m_goUserBall.AddBallBySpecial( worldPos, ballId, ballCount, ballPower );
	}
	
	// AI 처리를 위해 캐논상자 BlockListAI에서 블럭관리하도록 되어있었지만, 게임에서는 GameslotOther에서 추가삭제하여 현재위치 BlockList에서 삭제되지 않도록 수정 ( 수정 향후에도 GameslotOther용으로 사용되는지 확인필요 )
	public virtual void ShowCannon( CSVBlockInfo csv ) {}
	
	public virtual bool IsShowCannon() { return false; }
	
	public virtual void ShowDragon( CSVBlockInfo csv ) {}
	
	public virtual bool IsShowDragon() { return false; }

	/// <summary>
	/// When no fog is running, non-zero turns and time are stored and the creation coroutine is
	/// restarted. When fog is running, turns are set only if none remain (never added), and time is
	/// extended. Example: running until 110, a further 5 s makes 115.
	/// </summary>
	public void ShowPoisonFog( int turn, float duration )
	{
		if ( m_poisonFogLeftTurn == 0 && m_poisonFogEndTime == 0 )
		{
			if ( turn > 0 )
			{
				m_poisonFogLeftTurn = turn;
			}
			if ( duration > 0f )
			{
				m_poisonFogEndTime = RealTime.time + duration;
			}

			StopCoroutine ("ShowPoisonFogAttack");
			StartCoroutine ("ShowPoisonFogAttack");
		}
		else
		{
			if ( m_poisonFogLeftTurn == 0 )
			{
				m_poisonFogLeftTurn = turn;
			}
			
			if ( m_poisonFogEndTime > 0f )
			{
				m_poisonFogEndTime += duration;
			}
			else
			{
				m_poisonFogEndTime = RealTime.time + duration;
			}
		}		
	}
	
	/// <summary>
	/// Reports only the turn-based fog; a fog running on time alone reads false here.
	/// </summary>
	public bool IsShowPoisonFog()
	{
		if ( m_poisonFogLeftTurn == 0 )
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Each effect is created once under the screen effect parent and stays hidden until used; the
	/// prefab's local transform is copied onto the child.
	/// </summary>
	public virtual void LoadPoisonFogCreate()
	{		
		if ( m_poisonFog == null )
		{			
			GameObject go = NGUITools.AddChild( m_parentScreenEffect, m_prefabPoisonFog );
			go.transform.localPosition = m_prefabPoisonFog.transform.localPosition;
			go.transform.localRotation = m_prefabPoisonFog.transform.localRotation;
			go.transform.localScale = m_prefabPoisonFog.transform.localScale;
			m_poisonFog = go.GetComponent< PoisonFog >();
			m_poisonFog.gameObject.SetActive( false );
		}
		if ( m_effectBoxPoisonFogCreate == null )
		{
			Const.Inst.LoadEffect( Const.EffectType.BoxPoisonFogCreate, m_parentScreenEffect, m_effectDepthTop, out m_effectBoxPoisonFogCreate );
			m_effectBoxPoisonFogCreate.gameObject.SetActive( false );
		}
	}
	
	/// <summary>
	/// Timeline: wait 1 s, play the creation effect and sound, wait 0.5 s, show the fog, then hide
	/// the creation effect 2 s later.
	/// </summary>
	private IEnumerator ShowPoisonFogAttack()
	{						
		yield return new WaitForSeconds( 1f );
		m_effectBoxPoisonFogCreate.gameObject.SetActive( true );
		m_effectBoxPoisonFogCreate.Play();
		SoundManager.Inst.PlaySfx( Const.SoundType.BoxPoisonFogCreate );
		
		yield return new WaitForSeconds( 0.5f);
		SetShowPoisonFog( true );
		yield return new WaitForSeconds( 2f );
		m_effectBoxPoisonFogCreate.gameObject.SetActive( false );
	}

	/// <summary>
	/// Disables every pooled attack icon, running the end-of-effect work for each, whether or not
	/// it was active.
	/// </summary>
	public void StopAttackSkill()
	{
		for (int i = 0; i < m_attackSkillIcon.Count; i++) {
			SetDisableSkillAttack(i);
		}
	}
		
	/// <summary>
	/// Disabling also stops a pending creation coroutine and clears both counters, so
	/// UpdateShowPoisonFogTurn has nothing left to count.
	/// </summary>
	public void SetShowPoisonFog( bool enable )
	{
		if ( m_poisonFog == null )
			return;
		
		if ( enable )
		{
			m_poisonFog.gameObject.SetActive( true );
			m_poisonFog.SetEnable();
		}
		else
		{
			StopCoroutine ("ShowPoisonFogAttack");
			m_poisonFogLeftTurn = 0;
			m_poisonFogEndTime = 0f;
			m_poisonFog.SetDisable();
		}
	}

	/// <summary>
	/// Each call uses up one turn; the fog ends when turns reach 0 or the time passes. Example: 2
	/// turns end on the second call.
	/// </summary>
	public void UpdateShowPoisonFogTurn()
	{
		if ( m_poisonFogLeftTurn > 0 )
		{
			m_poisonFogLeftTurn--;
			
			if ( m_poisonFogLeftTurn == 0 )
			{
				SetShowPoisonFog( false );
			}
		}

		if ( m_poisonFogEndTime > 0f && RealTime.time > m_poisonFogEndTime )
		{
			SetShowPoisonFog( false );
			m_poisonFogEndTime = 0f;
		}
	}
	
	public virtual bool isPressed { get { return false; } }
	public virtual float waitBallTime { get { return 0f; } }
	
	public virtual void AddGamePointEvent( GameStage.GamePointEvent gameEvent ){}
	
	// 멀티탭
	public virtual void ShowSkillWaveAttackEffect( int x, int y ) {}

	// 브레스
	public virtual void LoadDragonFire(){}
	
	public virtual void ShowSkillEffectClaymoreBallDestroy( Vector3 worldPos ) {}	
	
	public virtual void LoadCannonAttack( int count ) {}
	
	// ball
	public virtual int GetInitBallCount() { return 0; }
	
	// block
	public virtual int GetInitDuration() { return 0; }
	
	protected virtual void DiscountAttackedByCreateBlockMyself( int attackedDiscount ) {}
	
	protected virtual void ChangeBlock( int x, int y, CSVBlockInfo csvBlockInfo, int initDuration, int duration, bool showCreateEffect ) {}
	
	protected virtual void MoveBlock( Vector2 from, Vector2 to, Block block ) {}

	public virtual void SetSkillLock( int turn ) {}

	public virtual void SetComboGauge( int comboGaugeCount, bool showEffect = true ) {}
	
	// layer
	public virtual int GetLayerBall() { return -1; }
	public virtual int GetLayerBlock() { return -1; }
	public virtual int GetLayerWall() { return -1; }

	public virtual void CreateBlockByAttackedCombo() {}
	
	public virtual void AddGameEvent( GameEvent gameEvent ) {}
	
	#endregion

	#region Combo - Attack

	/// <summary>
	/// Grows only when no arrow is idle, and arrows are never removed.
	/// </summary>
	List<ComboBlockAttackArrow> m_comboBlockAttackArrow = new List<ComboBlockAttackArrow>();

	/// <summary>
	/// The turn end's combo attack: the combo's attack blocks (the slot type's table) first take off
	/// this slot's own attacked count, and what is left flies to every playing slot of another team;
	/// a slot under Mirror sends it back. The combo then starts again.
	/// </summary>
	public void AttackByCombo()
	{
		// The attack size comes from the slot type's table for the discounted combo, so Division
		// lowers the attack.
		int attack = GameSlotType.Inst.GetAttackedBlockCountByCombo( GameStage.Inst.slotType, GetCombo() );
		if ( attack > 0 )
		{
			// GameSlotType splits the attack: x is taken off this slot's own attacked count and y
			// off what is sent out.
			Vector2 discount = GameSlotType.Inst.GetDiscountForDestroyAttackedBlock( m_attackedCount, attack );
			if ( discount.x > 0 )
			{
				// Uses this slot's own index and sendIdx, so the discount passes the send index
				// check only while sendIdx is above the index stored for itself.
				DiscountAttacked( m_slotIdx, sendIdx, ( int )discount.x, false, false );
			}
			attack -= ( int )discount.y;

			// One entry per slot index, true only for targets under mirror, sent in the sync event
			// so other clients see the same bounces.
			List<bool> isMirror = new List<bool>();
			for ( int i = 0; i < Const.PlayerSlotMax; i++ )
			{
				GameSlot gameSlot = GameStage.Inst.gameSlots[ i ];
				bool isTarget = attack > 0 && gameSlot != null && m_teamIdx != gameSlot.teamIdx && gameSlot.isPlaying;
				isMirror.Add( isTarget && gameSlot.isMirror );
				if ( !isTarget )
				{
					continue;
				}

				if ( gameSlot.isMirror )
				{
					gameSlot.ShowMirrorEffect();
					// A mirrored attack flies back from the target to this slot, carrying the send
					// index last stored for that target.
					ShowComboBlockAttackArrow( gameSlot, this, m_attackedCountSendIdx[ gameSlot.slotIdx ], attack, true );
				}
				else
				{
					ShowComboBlockAttackArrow( this, gameSlot, sendIdx, attack, false );
				}
			}
			AddGameEvent( new GameEvent( GameEventType.SyncGameData, new GameEventSyncComboAttack( GameDataType.GameDataType_ComboAttack, attack, 0, 0, 0, isMirror ) ) );
		}
		// The combo resets even when no attack was sent.
		ResetCombo();
	}

	/// <summary>
	/// The arrow flies from the sender's combo gauge to the target's attacked block list, and the
	/// target counts the attack when it lands. Arrows are pooled and reused once landed.
	/// </summary>
	private void ShowComboBlockAttackArrow( GameSlot from, GameSlot to, int arrowSendIdx, int attack, bool isMirror )
	{
		// Reuses the first idle arrow; a new one is made only when all are flying.
		ComboBlockAttackArrow arrow = m_comboBlockAttackArrow.Find( a => !a.isPlaying );
		if ( arrow == null )
		{
			arrow = NGUITools.AddChild( m_gameSlotUI.parentComboBlockEffect, m_prefabComboBlockAttackArrow ).GetComponent< ComboBlockAttackArrow >();
			m_comboBlockAttackArrow.Add( arrow );
		}
		arrow.gameObject.SetActive( true );

		Vector3 localPosFrom = m_gameSlotUI.GetComboBlockEffectFromWorldPosToLocalPos( from.m_gameSlotUI.goComboUI.goCenter.transform.position );
		Vector3 localPosTo = m_gameSlotUI.GetComboBlockEffectFromWorldPosToLocalPos( to.m_gameSlotUI.worldPosAttackedBlockListCenter );
		// Mirrored arrows fly for DurationMirror and direct ones for DurationAttack; the gauge
		// step is read from this slot's UI.
		arrow.Init( from, to, localPosFrom, localPosTo, isMirror ? DurationMirror : DurationAttack, arrowSendIdx, attack, GameValue.GetComboGaugeStep( m_gameSlotUI.comboGaugeCount ), isMirror );
	}

	#endregion

	#region Skill - Passive
	
	/// <summary>
	/// Sorted by descending shop order after each add, so lookups below find the highest-ordered
	/// match first; the same skill can appear more than once.
	/// </summary>
	protected List<SkillData> m_passiveSkillList = new List< SkillData >();			// 패시브 스킬 데이터 리스트 
	protected List<SkillIcon> m_passiveSkillIcon = new List< SkillIcon >();			// 패시브 스킬 아이콘 리스트 ( 활성 )
	
	/// <summary>
	/// Empties the data list but keeps the icons, hidden and zeroed, for reuse by
	/// AddPassiveSkillTimer.
	/// </summary>
	public void ResetSkillPassive()
	{
		this.m_passiveSkillList.Clear();
		
		for ( int i = 0; i < this.m_passiveSkillIcon.Count; ++i )
		{
			this.m_passiveSkillIcon[ i ].param = 0f;
			this.m_passiveSkillIcon[ i ].gameObject.SetActive( false );
		}
	}

	private static int SortByShopOrderDesc( SkillData a, SkillData b )
	{
		if( a.csv.shopOrder > b.csv.shopOrder )	return -1;
		if( a.csv.shopOrder < b.csv.shopOrder )	return 1;
		
		return 0;
	}
	
	/// <summary>
	/// Queues every passive card (specialType 4) among the three card slots, then enters the
	/// waiting state if anything is queued, including entries left from earlier.
	/// </summary>
	public void UseSkillPassive()
	{
		ResetSkillPassive();
		
		// 사용할 스킬패시브 배열	
		for ( int i = 0; i < 3; ++i )
		{
			SkillData skillData = m_goGameSkillList.GetSkillData( i );
			if( skillData != null && skillData.csv.specialType == 4 )	// 패시브형 스킬
			{
				AddUseSkillList( i, skillData );
			}
		}
		
		if ( m_useSkillData.Count > 0 )
		{
			UseSkillList();
		}
	}
	
	/// <summary>
	/// First icon with that skill id, or null; icons exist only for rows built by
	/// LoadSkillAttackList.
	/// </summary>
	protected SkillIcon GetSkillAttackIcon( int skillId )
	{
		for ( int i = 0; i < this.m_attackSkillIcon.Count; ++i )
		{
			if ( m_attackSkillIcon[ i ].skillData.skillId == skillId)
			{
				return this.m_attackSkillIcon[ i ];
			}
		}
		return null;
	}
	
	protected SkillIcon GetSkillAttackIcon( Const.SkillType skillType )
	{
		for ( int i = 0; i < this.m_attackSkillIcon.Count; ++i )
		{
			if ( m_attackSkillIcon[ i ].skillData.skillType == skillType)
			{
				return this.m_attackSkillIcon[ i ];
			}
		}
		return null;
	}
	
	protected SkillIcon GetSkillPassiveIcon( Const.SkillType skillType )
	{
		for ( int i = 0; i < this.m_passiveSkillIcon.Count; ++i )
		{
			if ( m_passiveSkillIcon[ i ].skillData.skillType == skillType)
			{
				return this.m_passiveSkillIcon[ i ];
			}
		}
		return null;
	}
	
	/// <summary>
	/// One icon per skill type: an existing one is shown and restarted, otherwise a timer icon is
	/// made and the grid laid out again. A duration of 0 gives an icon that UpdateSkillPassive
	/// never expires.
	/// </summary>
	private void AddPassiveSkillTimer( SkillData skillData, float duration )
	{
		SkillIcon skillIcon = GetSkillPassiveIcon( skillData.skillType );
		if ( skillIcon != null )
		{
			if ( !skillIcon.gameObject.activeSelf )
			{
				skillIcon.gameObject.SetActive( true );				
			}
			skillIcon.Init( skillData, duration );
		}
		else
		{		
			GameObject skillCard = NGUITools.AddChild( m_gameSlotUI.parentSkillPassiveCard, m_prefabSkillTimerIcon );
			skillCard.SetActive( false );
			m_passiveSkillIcon.Add( skillCard.GetComponent< SkillIcon >() );
			
			m_passiveSkillIcon[ m_passiveSkillIcon.Count - 1 ].gameObject.SetActive( true );		
			m_passiveSkillIcon[ m_passiveSkillIcon.Count - 1 ].Init( skillData, duration );
			
			m_gameSlotUI.gridSkillPassiveCard.Reposition();
		}
	}
	
	public virtual void ShowPassiveSkillActive( Const.SkillType skillType )
	{
		SkillIcon skillIcon = GetSkillPassiveIcon( skillType );
		if ( skillIcon != null )
		{
			skillIcon.ShowSkillActiveEffect( false );
		}
	}
	
	
	public SkillData GetPassiveSkillData( Const.SkillType skillType )
	{
		for ( int i = 0; i < m_passiveSkillList.Count; i++ )
		{
			if ( m_passiveSkillList[ i ].skillType == skillType )
			{
				return m_passiveSkillList[ i ];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Reads param 1 only while the Angry icon is shown and on; otherwise 0.
	/// </summary>
	public int GetAngryBallCountPercent()
	{
		SkillIcon skillIcon = GetSkillPassiveIcon( Const.SkillType.Angry );
		if ( skillIcon != null && skillIcon.gameObject.activeSelf && skillIcon.IsOn() )
		{
			return skillIcon.skillData.GetParam( 1 );
		}
		return 0;
	}
	
	public int GetPlusBallCountPercent()
	{
		for ( int i = 0; i < m_passiveSkillList.Count; i++ )
		{
			if ( m_passiveSkillList[ i ].skillType == Const.SkillType.PlusBall )
			{
				return m_passiveSkillList[ i ].GetParam()[ 0 ].Data;
			}			
		}
		return 0;
	}
	
	/// <summary>
	/// Returns comboStart, summonCount, line and scale in that order for the first Summoner, with
	/// summonCount set to 0 while the combo is below comboStart; the list is empty with no
	/// Summoner.
	/// </summary>
	public List< int > GetTurnEndSummonerParam()
	{
		List< int > listData = new List< int >();	
		for ( int i = 0; i < m_passiveSkillList.Count; i++ )
		{
			if ( m_passiveSkillList[ i ].skillType == Const.SkillType.Summoner )
			{
				int comboStartCount = m_passiveSkillList[ i ].GetParam()[ 0 ].Data;
				int summonCount = m_passiveSkillList[ i ].GetParam()[ 1 ].Data;
				int line = m_passiveSkillList[ i ].GetParam()[ 2 ].Data;
				int scale = m_passiveSkillList[ i ].GetParam()[ 3 ].Data;				
				
				if ( GetCombo() < comboStartCount )
				{
					summonCount = 0;
				}
				
				listData.Add( comboStartCount );
				listData.Add( summonCount );
				listData.Add( line );
				listData.Add( scale );
				
				break;
			}
		}
		return listData;
	}
	
	/// <summary>
	/// The threshold checks GetCombo but the damage uses the comboCount argument. Example: unit 5
	/// and count 8 give 40, capped to 30 if the maximum is 30; below the start combo it is 0.
	/// </summary>
	public int GetTurnEndComboBombPercent( int comboCount )
	{
		int damagePercent = 0;
		for ( int i = 0; i < m_passiveSkillList.Count; i++ )
		{
			if ( m_passiveSkillList[ i ].skillType == Const.SkillType.ComboBomb )
			{
				int comboStartCount = m_passiveSkillList[ i ].GetParam()[ 0 ].Data;
				int damageUnit = m_passiveSkillList[ i ].GetParam()[ 1 ].Data;
				int bombSumPercentMax = m_passiveSkillList[ i ].GetParam()[ 2 ].Data;
				
				if ( GetCombo() >= comboStartCount )
				{
					damagePercent = damageUnit * comboCount;
					if ( damagePercent > bombSumPercentMax )
					{
						damagePercent = bombSumPercentMax;
					}
				}
				break;
			}
		}
		return damagePercent;
	}

	public int GetTurnEndComboSideAttackPercent( int comboCount )
	{
		int damagePercent = 0;
		for ( int i = 0; i < m_passiveSkillList.Count; i++ )
		{
			if ( m_passiveSkillList[ i ].skillType == Const.SkillType.ComboSideAttack )
			{
				int comboStartCount = m_passiveSkillList[ i ].GetParam()[ 0 ].Data;
				int damageUnit = m_passiveSkillList[ i ].GetParam()[ 1 ].Data;
				int bombSumPercentMax = m_passiveSkillList[ i ].GetParam()[ 2 ].Data;
				
				if ( GetCombo() >= comboStartCount )
				{
					damagePercent = damageUnit * comboCount;
					if ( damagePercent > bombSumPercentMax )
					{
						damagePercent = bombSumPercentMax;
					}
				}				
				break;
			}
		}
		return damagePercent;
	}
	
	/// <summary>
	/// These three hooks allow every turn-end passive in the base class.
	/// </summary>
	public virtual bool IsTurnEndComboBomb()
	{
		return true;
	}
	
	public virtual bool IsTurnEndComboSideAttack()
	{
		return true;
	}
	
	public virtual bool IsTurnEndSummoner()
	{
		return true;
	}

	#endregion

	#region Skill - Attack	

	/// <summary>
	/// One icon for every skill row of specialType 2, 3 or 7, built once in Awake and hidden until
	/// used.
	/// </summary>
	protected List<SkillIcon> m_attackSkillIcon = new List<SkillIcon>();		// 공격 스킬 아이콘 리스트 ( 전체 )


	/// <summary>
	/// Only hides and zeroes the icons; unlike SetDisableSkillAttack it does not end their effects.
	/// </summary>
	private void ResetSkillAttackList()
	{
		for ( int i = 0; i < m_attackSkillIcon.Count; ++i )
		{
			m_attackSkillIcon[ i ].param = 0f;
			m_attackSkillIcon[ i ].gameObject.SetActive( false );
		}
	}

	private static int SortByShopOrder( CSVSkillInfo a, CSVSkillInfo b )
	{
		if( a.shopOrder < b.shopOrder )		return -1;
		if( a.shopOrder > b.shopOrder )		return 1;
		
		return 0;
	}

	/// <summary>
	/// Icons are built in ascending shop order. Rows of other special types get no icon, so
	/// GetSkillAttackIcon returns null for them and the attack setters do nothing.
	/// </summary>
	private void LoadSkillAttackList()
	{

		if ( m_attackSkillIcon.Count > 0 )
		{
			return;
		}
		List<CSVSkillInfo> list = new List<CSVSkillInfo>();
		foreach( KeyValuePair< int, CSVSkillInfo > kvp in CSVManager.Inst.skillInfo )
		{
			list.Add( kvp.Value );

		}
		list.Sort( ( System.Comparison< CSVSkillInfo > )SortByShopOrder );
		
		for ( int i = 0; i < list.Count; ++i )
		{

			CSVSkillInfo csv = list[ i ];
			GameObject skillCard = null;
			if ( csv.specialType == 2 )
			{				
				skillCard = NGUITools.AddChild( GetSkillAttackParent(), m_prefabSkillTimerIcon );

			}
			else if ( csv.specialType == 3 )
			{
				skillCard = NGUITools.AddChild( GetSkillAttackParent(), m_prefabSkillCountIcon );

			}
			else if ( csv.specialType == 7 )
			{
				skillCard = NGUITools.AddChild( GetSkillAttackParent(), m_prefabSkillTurnIcon );
			}

			if ( skillCard != null )
			{
				SkillIcon skillIcon = skillCard.GetComponent< SkillIcon >();
				SkillData skillData = new SkillData();
				skillData.Init( csv.key, 0, 1 );
				skillIcon.Init( skillData, 0 );
				skillIcon.gameObject.SetActive( false );
				m_attackSkillIcon.Add( skillIcon );
			}
		}	
	}

	/// <summary>
	/// Adds the passive and re-sorts the list each time. Mirror time stacks: 5 s used while running
	/// until 110 moves the end to 115. Beyond shows its effect only on the local player's slot, and
	/// other passives get an icon with no timer.
	/// </summary>
	private void SetSkillPassive( SkillData skillData )
	{
		ShowPassiveSkillActive ( skillData.skillType );
		
		this.m_passiveSkillList.Add ( skillData );
		this.m_passiveSkillList.Sort( ( System.Comparison<SkillData> )SortByShopOrderDesc );

		if ( skillData.skillType == Const.SkillType.Mirror )
		{
			float duration = skillData.GetParam( 0 );
			if ( m_mirrorEndTime > 0 )
			{
				m_mirrorEndTime += duration;
			}
			else
			{
				m_mirrorEndTime = RealTime.time + duration;
			}
			AddPassiveSkillTimer( skillData, duration );
		}
		else if ( skillData.skillType == Const.SkillType.Beyond )
		{
			float duration = skillData.GetParam( 0 );
			if ( isMySelf )
			{
				m_beyond.gameObject.SetActive( true );
				m_beyond.Init( duration, m_effectDepthTop );
			}

			AddPassiveSkillTimer( skillData, duration );
		}
		else
		{
			AddPassiveSkillTimer( skillData, 0 );
		}
	}
	
	/// <summary>
	/// Applies the mirror from the first Mirror card among the three slots, then overwrites the
	/// stacked end time with now plus duration. Without a Mirror card nothing happens.
	/// </summary>
	public void SetMirrorTime( float duration )
	{
		SkillData mirrorSkillData = null;
		for ( int i = 0; i < 3; i++ )
		{
			SkillData skillData = m_goGameSkillList.GetSkillData( i );
			if ( skillData != null && skillData.skillType == Const.SkillType.Mirror )
			{
				mirrorSkillData = skillData;
				break;
			}
		}
		if ( mirrorSkillData == null )	return;

		SetSkillPassive( mirrorSkillData );		
		m_mirrorEndTime = RealTime.time + duration;
	}

	/// <summary>
	/// Param 0 is the duration. A running icon (param above 0) is only restarted; otherwise it is
	/// shown and the grid laid out again. Fog starts on time only, and blackout and skill lock add
	/// to any time already running.
	/// </summary>
	private void SetSkillAttack( SkillData skillData )
	{		
		SkillIcon skillIcon = GetSkillAttackIcon( skillData.skillType );
		if ( skillIcon != null )
		{
			float duration = skillData.GetParam( 0 );
			if ( skillIcon.param > 0 )
			{
				skillIcon.Init( skillData, duration );
			}
			else
			{
				skillIcon.gameObject.SetActive( true );
				skillIcon.Init( skillData, duration );
				m_gameSlotUI.gridSkillAttack.Reposition();
			}

			if ( skillData.skillType == Const.SkillType.PoisonFog )
			{
				ShowPoisonFog( 0, duration );
			}
			else if ( skillData.skillType == Const.SkillType.BlackOut )
			{
				ShowBlackOut( duration );
			}
			else if ( skillData.skillType == Const.SkillType.SkillLock )
			{
				ShowSkillLock( duration );
			}
		}
	}
	
	/// <summary>
	/// Applies a skill that arrived from an arrow. Cards in the first group change nothing here.
	/// </summary>
	public void SetSkillArrow( SkillData skillData )
	{
		switch ( skillData.skillType )
		{
		case Const.SkillType.MultiShot:			
		case Const.SkillType.DoubleBall:		
		case Const.SkillType.GuardBlock:		
		case Const.SkillType.Shrink:			
		case Const.SkillType.Berserker:		
		case Const.SkillType.ClaymoreBall:		
		case Const.SkillType.CreateItemLineUD:	
		case Const.SkillType.CreateItemLineLR:	
		case Const.SkillType.JumpBall:			
		case Const.SkillType.Blade:			
		case Const.SkillType.MineSoldier:		
		case Const.SkillType.DestroyLineUD:		
		case Const.SkillType.EnhancePower:		
		case Const.SkillType.Electric:			
		case Const.SkillType.IronBall:			
		case Const.SkillType.RPG:				
		case Const.SkillType.DestroyLineLR:		
		case Const.SkillType.UFO:	
		case Const.SkillType.TimeTraveller:
		case Const.SkillType.Wave:
		case Const.SkillType.TapBlock:
		case Const.SkillType.Aligner:
		case Const.SkillType.CopySkill:
		case Const.SkillType.DemolitionMan:
		case Const.SkillType.Drill:
		case Const.SkillType.GrenadeLaunch:

		case Const.SkillType.CreateItemPowerBooster:
		case Const.SkillType.Grinder:
		case Const.SkillType.Dynamite:
		case Const.SkillType.CannonBall:

			break;			

		case Const.SkillType.Mirror:			// 패시브 
		case Const.SkillType.PlusBall:		
		case Const.SkillType.ComboBomb:		
		case Const.SkillType.ComboSideAttack:	
		case Const.SkillType.Beyond:
		case Const.SkillType.Angry:
		case Const.SkillType.Summoner:
		case Const.SkillType.Festival:
			{
				SetSkillPassive( skillData );
			}
			break;
			
		case Const.SkillType.PoisonFog:		// 지속 액티브 
		case Const.SkillType.BlackOut:			
		case Const.SkillType.SkillLock:		
			{
				SetSkillAttack( skillData );
			}
			break;
			
		case Const.SkillType.Vortex:		// 상자 카운트
		case Const.SkillType.Gravity:			
		case Const.SkillType.Wall:					
			{
				SetSkillAttackCount( skillData );
			}
			break;
			
		case Const.SkillType.Division:
			{
				SetSkillAttackTurn( skillData );
			}
			break;
		}
	}

	/// <summary>
	/// Turns are set only when the icon is not already counting, so a second Division adds to the
	/// other value but does not reset turns.
	/// </summary>
	private void SetSkillAttackTurn( SkillData skillData )
	{
		SkillIcon skillIcon = GetSkillAttackIcon( skillData.skillType );
		if ( skillIcon != null )
		{
			int turnDiscount = skillData.GetParam( 0 );
			int turnCount = skillData.GetParam( 1 );

			if ( skillIcon.param <= 0 )
			{
				skillIcon.UpdateParam( turnCount + 1 );	// +1 : 한턴 먼저 차감되기때문에 
			}
			skillIcon.UpdateParamOther( turnDiscount );

			if ( !isMySelf )
			{
				m_skillComboDiscount = skillIcon.paramOther;
			}
			
			if ( skillIcon.param <= 0 )
			{
				skillIcon.gameObject.SetActive( false );
			}
			else
			{	
				skillIcon.gameObject.SetActive( true );
			}
			m_gameSlotUI.gridSkillAttack.Reposition();
		}
	}

	/// <summary>
	/// An icon whose count ends at 0 is hidden; any other count shows it.
	/// </summary>
	private void SetSkillAttackCount( SkillData skillData )
	{
		SkillIcon skillIcon = GetSkillAttackIcon( skillData.skillType );
		if ( skillIcon != null )
		{
			int param = skillData.GetParam( 0 );
			
			skillIcon.UpdateParam( param );
			if ( skillIcon.param == 0 )
			{
				skillIcon.gameObject.SetActive( false );
			}
			else
			{
				skillIcon.gameObject.SetActive( true );
			}
			m_gameSlotUI.gridSkillAttack.Reposition();
		}
	}

	/// <summary>
	/// Indexes into m_attackSkillIcon of shown turn and count icons (iconType 1 or 2).
	/// </summary>
	public List< int > GetOnTurnAndCountAttackSkillList()
	{
		List< int > list = new List< int >();
		for ( int i = 0; i < m_attackSkillIcon.Count; i++ )
		{
			if ( m_attackSkillIcon[ i ].iconType == 1 || m_attackSkillIcon[ i ].iconType == 2 )
			{
				if ( m_attackSkillIcon[ i ].gameObject.activeSelf )
				{
					list.Add( i );
				}
			}
		}
		return list;
	}

	/// <summary>
	/// At this slot's turn end the count attacks it took act on as many of its normal boxes, picked at
	/// random, and their icons go: Wall makes them walls, Gravity pulls each with a blank cell under it
	/// one row down. A turn attack (Division) counts a turn down. The others are told the counts left.
	/// </summary>
	public void UseSkillAttackCount()
	{
		foreach ( int idx in GetOnTurnAndCountAttackSkillList() )
		{
			Const.SkillType skillType = m_attackSkillIcon[ idx ].skillData.skillType;
			// Division loses one turn per call; it is hidden later by UpdateSkillAttack once the
			// count is at or below 0.
			if ( skillType == Const.SkillType.Division )
			{
				m_attackSkillIcon[ idx ].UpdateParam( -1 );
			}
			// Only Wall and Gravity act on the board; the others only report their count.
			if ( skillType != Const.SkillType.Wall && skillType != Const.SkillType.Gravity )
			{
				SendInteractiveTurnCount( idx );
				continue;
			}
			// Candidates are normal enabled boxes over the whole board, rows 0 to BlockListY-1.
			List<BlockInfo> boxes = m_blockList.GetBlockBoxNormalEnableList( 0, Const.BLOCK_MAX_X - 1, 0, Const.BlockListY - 1 );
			// For Gravity a box stays a candidate only if the cell one row below (y + 1) is blank.
			boxes.RemoveAll( b => skillType == Const.SkillType.Gravity && !Const.Inst.IsBlockBlank( m_blockList.list[ ( int )b.block.posInBlockList.y + 1, ( int )b.block.posInBlockList.x ].blockType ) );
			boxes.ShuffleList();
			// Acts on min(count, candidates) random boxes: a count of 3 with 5 candidates moves 3,
			// and with 2 candidates moves 2.
			for ( int i = 0; i < Mathf.Min( ( int )m_attackSkillIcon[ idx ].param, boxes.Count ); i++ )
			{
				BlockBox box = ( BlockBox )boxes[ i ].block;
				Vector2 from = box.posInBlockList, to = from + Vector2.up;
				if ( skillType == Const.SkillType.Wall )
				{
					SetWallBox( box, true );
					continue;
				}
				// The grid cell below gets the box's entry before the old cell is reset, then the
				// box's own position is updated and tweened down by one block height.
				m_blockList.list[ ( int )to.y, ( int )to.x ] = boxes[ i ];
				m_blockList.list[ ( int )from.y, ( int )from.x ].Reset();
				box.SetPosInBlockList( ( int )to.x, ( int )to.y );
				box.ShowTargetingEffect( skillType );
				box.PlayMoveTween( box.transform.localPosition + new Vector3( 0f, -GameValue.BBTAN_BLOCK_HEIGHT, 0f ), m_blockList.m_goTweenSkillGravityDummy.duration );
				MoveBlock( from, to, box );
			}
			// The count is used up in one turn, so the icon is disabled and the sent count is 0.
			SetDisableSkillAttack( idx );
			SendInteractiveTurnCount( idx );
		}
	}

	/// <summary>
	/// Sends the icon's skill id and its param cut to an int.
	/// </summary>
	private void SendInteractiveTurnCount( int idx )
	{
		AddGameEvent( new GameEvent( GameEventType.SyncGameData, new GameEventSync( GameDataType.GameDataType_InteractiveTurnCount, m_attackSkillIcon[ idx ].skillData.skillId, ( int )m_attackSkillIcon[ idx ].param ) ) );
	}

	// A box of this board becomes a wall or a box again, and the others are told.
	public void SetWallBox( BlockBox box, bool isOn )
	{
		// Both the box and the sync event take the same on or off value, so the other side mirrors
		// this board.
		box.SetStatus( isOn ? BlockBox.Status.Wall : BlockBox.Status.Enable );
		AddGameEvent( new GameEvent( GameEventType.SyncGameData, new GameEventSync( GameDataType.GameDataType_UpdateWallBox, ( int )box.posInBlockList.x, ( int )box.posInBlockList.y, isOn ? 1 : 0 ) ) );
	}

	/// <summary>
	/// Hiding an icon also ends its effect: fog off, blackout time cleared, skill lock released and
	/// Division's combo discount gone.
	/// </summary>
	private void SetDisableSkillAttack( int idx )
	{
		// Zeroing param marks the icon idle for SetSkillAttack and SetSkillAttackTurn.
		m_attackSkillIcon[ idx ].param = 0;
		m_attackSkillIcon[ idx ].gameObject.SetActive( false );
		m_gameSlotUI.gridSkillAttack.Reposition();		

		if ( m_attackSkillIcon[ idx ].skillData.skillType == Const.SkillType.PoisonFog )
		{			
			SetShowPoisonFog( false );
		}
		else if ( m_attackSkillIcon[ idx ].skillData.skillType == Const.SkillType.BlackOut )
		{
			m_blackOutEndTime = 0f;
		}
		else if ( m_attackSkillIcon[ idx ].skillData.skillType == Const.SkillType.SkillLock )
		{
			m_skillLockEndTime = 0f;
			m_goGameSkillList.SetLock( false );
		}
		else if ( m_attackSkillIcon[ idx ].skillData.skillType == Const.SkillType.Division )
		{
			m_skillComboDiscount = 0;
		}
	}

	// 지속스킬 시간 업데이트
	private void UpdateSkillPassive()
	{
		// 비활성
		bool isUpdated = false;
		for ( int i = 0; i < m_passiveSkillIcon.Count; i++ )
		{
			if ( m_passiveSkillIcon[ i ].param > 0 && RealTime.time > m_passiveSkillIcon[ i ].param )
			{
				m_passiveSkillIcon[ i ].param = 0;
				m_passiveSkillIcon[ i ].gameObject.SetActive( false );
				isUpdated = true;
			}
		}
		
		if ( isUpdated )
		{
			m_gameSlotUI.gridSkillPassiveCard.Reposition();
		}
	}
	
	// 지속스킬 시간 업데이트
	private void UpdateSkillAttack()
	{
		// 비활성
		bool isUpdated = false;
		for ( int i = 0; i < m_attackSkillIcon.Count; i++ )
		{
			if ( m_attackSkillIcon[ i ].iconType == 1 || m_attackSkillIcon[ i ].iconType == 2 )	// 1턴 카운트 스킬 아이콘, 2카운트 스킬 아이콘
			{
				if ( m_attackSkillIcon[ i ].IsOn() )	// 다른용도로 사용되어 onGhost가 true인 경우 턴 카운트 하지 않는다
				{
					return;
				}
				
				if ( m_attackSkillIcon[ i ].param <= 0 )
				{
					SetDisableSkillAttack( i );
					isUpdated = true;
				}
			}
			else
			{
				if ( m_attackSkillIcon[ i ].param > 0 && RealTime.time > m_attackSkillIcon[ i ].param )
				{
					SetDisableSkillAttack( i );
					isUpdated = true;
				}
			}
		}
		
		if ( isUpdated )
		{
			m_gameSlotUI.gridSkillAttack.Reposition();
		}
	}
	
	/// <summary>
	/// The base only turns off fog.
	/// </summary>
	protected virtual void StopEffect()
	{
		SetShowPoisonFog( false );
	}

	List< SkillAttackArrow > m_skillAttackArrow = new List<SkillAttackArrow>();

	/// <summary>
	/// A fixed pool made once; ShowSkillAttackArrow takes from it by position, starting at 0 each
	/// time.
	/// </summary>
	private void LoadSkillAttack()
	{
		if ( m_skillAttackArrow.Count > 0 )
		{
			return;
		}
		
		int maxNum = Mathf.Max( SkillAttackArrowMax, Const.MultiSkillMax );
		for ( int i = 0; i < maxNum; i++ )
		{
			GameObject go = NGUITools.AddChild( m_gameSlotUI.parentComboBlockEffect, m_prefabSkillAttackArrow );
			m_skillAttackArrow.Add( go.GetComponent< SkillAttackArrow >() );
		}
	}
	
	private void ResetSkillAttack()
	{
		for ( int i = 0; i < m_skillAttackArrow.Count; i++ )
		{
			m_skillAttackArrow[ i ].gameObject.SetActive( false );
		}
	}
	
	/// <summary>
	/// Starts one arrow per playing slot of another team, using pool entries from 0 upward whether
	/// or not they are idle. Each arrow flies from this slot's skill effect point to the target's
	/// skill attack parent.
	/// </summary>
	public void ShowSkillAttackArrow( SkillData skillData )
	{		
		SoundManager.Inst.PlaySfx( Const.SoundType.SkillAttackArrowFly );
		
		Vector3 localPosTo;
		Vector3 localPosFrom;

		Vector3 worldPosFrom = m_parentSkillEffect.transform.position;
		localPosFrom = m_gameSlotUI.GetComboBlockEffectFromWorldPosToLocalPos( worldPosFrom );

		int idx = 0;
		for ( int i = 0; i < Const.PlayerSlotMax; i++ )
		{
			GameSlot gameSlot = GameStage.Inst.gameSlots[ i ];
			if ( gameSlot == null || m_teamIdx == gameSlot.teamIdx )
			{
				continue;
			}
			
			if ( gameSlot.isPlaying )
			{
				Vector3 worldPosTo = gameSlot.GetSkillAttackParent().transform.position;
				localPosTo = m_gameSlotUI.GetComboBlockEffectFromWorldPosToLocalPos( worldPosTo );

				m_skillAttackArrow[ idx ].gameObject.SetActive( true );
				m_skillAttackArrow[ idx ].Init( isMySelf ? Const.EffectType.SkillAttackArrowMy : Const.EffectType.SkillAttackArrowOpp, gameSlot, localPosFrom, localPosTo, skillData );	
				idx++;
			}
		}
	}

	/// <summary>
	/// The arrow ends on this slot's passive card grid. Passive cards are ordered by skill id, and
	/// the card's position in that order picks the cell. Example: passives with ids 30 and 12 sort
	/// as 12, 30, so using 30 gives index 1, one cellWidth to the right.
	/// </summary>
	public void ShowSkillPassiveArrow( SkillData skillData )
	{
		SoundManager.Inst.PlaySfx( Const.SoundType.SkillAttackArrowFly );
		
		Vector3 localPosTo;
		Vector3 localPosFrom;

		Vector3 worldPosFrom = m_parentSkillEffect.transform.position;
		localPosFrom = m_gameSlotUI.GetComboBlockEffectFromWorldPosToLocalPos( worldPosFrom );

		int idx = 0;

		SortedList<int, SkillData> list = new SortedList<int, SkillData>();	

		// PassiveSkill 랑 ActiveSkill 을 같이쓰게 되어 이펙트 출력시 , PassiveSkill 만 이펙트가 출력되도록 구현하고 싶어하여 추가되었습니다. ( 과제보드 3.11.3.5 :스킬연출 개선 ( 시전주체이펙트 - gameSlot.GetSkillAttackParent()로 변경한 이유))
		
		//스킬카드이펙트 시작지점
		for ( int i = 0; i < 3; i++ )
		{
			SkillData skill = m_goGameSkillList.GetSkillData( i );
			if( skill != null && skill.csv.specialType == 4 )	// 패시브형 스킬
			{
				list.Add( skill.skillId , skill );
			}
		}
		
		foreach( KeyValuePair< int, SkillData > kvp in list )
		{
			if( skillData.skillId == kvp.Value.skillId )
			{
				break;
			}
			else
			{
				idx++;
			}
		}
		
		//패시브 아이카드 부분 1개 위치 이펙트( 특정 slot 을 가르키도록 하고 싶으면 여기 변경하시면 됩니다) 0 1 2 
		Vector3 localPos = m_gameSlotUI.parentSkillPassiveCard.transform.localPosition; 
		localPos.x += m_gameSlotUI.gridSkillPassiveCard.cellWidth * idx;  
		Vector3 worldPos = m_gameSlotUI.parentSkillPassiveCard.transform.parent.TransformPoint( localPos );
		localPosTo = m_gameSlotUI.GetComboBlockEffectFromWorldPosToLocalPos( worldPos );
		//스킬카드 이펙트 끝 

		//목표물이
		int target = -1;
		// Takes the first idle pooled arrow; when none is idle, no arrow is shown.
		for ( int i = 0; i < m_skillAttackArrow.Count; i++ )
		{
			if ( !m_skillAttackArrow[ i ].isPlaying )
			{
				target = i;
				break;
			}
		}
		if ( target != -1 )
		{
			m_skillAttackArrow[ target ].gameObject.SetActive( true );
			m_skillAttackArrow[ target ].Init( isMySelf ? Const.EffectType.SkillAttackArrowMy : Const.EffectType.SkillAttackArrowOpp, this, localPosFrom, localPosTo, skillData );
		}
	}
	#endregion

	#region Skill - Mirror ( 반사 ) 

	private void UpdateMirror()
	{		
		if ( m_mirrorEndTime > 0 )
		{
			if ( RealTime.time > m_mirrorEndTime )
			{
				m_mirrorEndTime = 0;
			}
		}
	}
	#endregion

	#region Skill - BlackOut ( 암전 ) 
	
	/// <summary>
	/// Counts down only on blackout stages, and stops at 0, where isBlackOut turns on.
	/// </summary>
	public void UpdateBlackOutTurn()
	{
		if ( m_isBlackOutStage )
		{
			if ( m_blackOutDisableTurn > 0 )
			{
				m_blackOutDisableTurn--;
			}
		}
	}
	
	public void UpdateBlackOut()
	{		
		if ( m_blackOutEndTime > 0 )
		{
			if ( RealTime.time > m_blackOutEndTime )
			{
				m_blackOutEndTime = 0;
			}
		}
	}
	
	/// <summary>
	/// A new value is ignored while a count is still running.
	/// </summary>
	public void SetBlackOutDisableTurn( int turn )
	{
		if ( m_blackOutDisableTurn > 0 )
		{
			return;
		}
				
		// 다음턴 차감안되기 때문에, 원하는 턴수 +1
		m_blackOutDisableTurn = turn + 1;
	}
	
	public bool isBlackOut
	{
		get
		{
			// && binds tighter than ||: a blackout stage is dark once its turn count is 0, and a
			// timed blackout is dark on any stage. A stage count of 2 with no time set reads
			// false.
			if ( m_isBlackOutStage && m_blackOutDisableTurn == 0 || m_blackOutEndTime > 0 )
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
	
	/// <summary>
	/// Running time is extended; the bubble effect plays only when a new blackout starts.
	/// </summary>
	private void ShowBlackOut( float duration )
	{
		if ( m_blackOutEndTime > 0 )
		{
			m_blackOutEndTime += duration;
		}
		else
		{
			m_blackOutEndTime = RealTime.time + duration;
			StartCoroutine( "CoShowBlackOut", duration );
		}
	}
	
	public void LoadBlackOutCreate()
	{		
		if ( m_blackOutBubl == null )
		{			
			GameObject go = NGUITools.AddChild( m_parentSkillEffect, m_prefabBlackOutBubl );
			go.transform.localPosition = m_prefabBlackOutBubl.transform.localPosition;
			go.transform.localRotation = m_prefabBlackOutBubl.transform.localRotation;
			go.transform.localScale = m_prefabBlackOutBubl.transform.localScale;
			m_blackOutBubl = go.GetComponent< TweenController >();
			m_blackOutBubl.gameObject.SetActive( false );
		}
	}
	
	private IEnumerator CoShowBlackOut( float duration )
	{						
		m_blackOutBubl.gameObject.SetActive( true );
		m_blackOutBubl.PlayTweenOpenAnim();
		
		if ( isMySelf )
		{
			SoundManager.Inst.PlaySfx( Const.SoundType.SkillBlackOut );
		}
		
		yield return new WaitForSeconds( 1.6f );
		m_blackOutBubl.gameObject.SetActive( false );
	}
	#endregion

	#region Skill - SkillLock ( 스킬 봉인 ) 
	
	/// <summary>
	/// True while an end time is set; UpdateSkillLock clears it and unlocks the cards once it
	/// passes.
	/// </summary>
	public bool IsSkillLock()
	{
		if ( m_skillLockEndTime == 0 )
			return false;
		else
			return true;
	}
	
	public void UpdateSkillLock()
	{		
		if ( m_skillLockEndTime > 0 )
		{
			if ( RealTime.time > m_skillLockEndTime )
			{
				m_skillLockEndTime = 0;
				m_goGameSkillList.SetLock( false );
			}
		}
	}
	
	/// <summary>
	/// Extends a running lock; only a new lock locks the cards and clears a pressed card.
	/// </summary>
	private void ShowSkillLock( float duration )
	{
		if ( m_skillLockEndTime > 0 )
		{
			m_skillLockEndTime += duration;
		}
		else
		{
			m_skillLockEndTime = RealTime.time + duration;
			m_goGameSkillList.SetLock( true );
			m_goGameSkillList.ResetPressSkillCard();
			
			if( isMySelf )
			{
				SoundManager.Inst.PlaySfx( Const.SoundType.SkillChain );
			}
		}
	}
	#endregion
	
	#region Skill - Mirror ( 반사 ) 
	
	/// <summary>
	/// Checks only the pooled skill arrows, not combo arrows.
	/// </summary>
	public virtual bool IsShowingEffect()
	{
		for ( int i = 0; i < this.m_skillAttackArrow.Count; ++i )
		{
			if ( this.m_skillAttackArrow[ i ].isPlaying ) 	return true;
		}
		
		return false;
	}

	/// <summary>
	/// Restarting the coroutine lets back-to-back mirrors show the full 2 s effect again.
	/// </summary>
	public void ShowMirrorEffect()
	{
		ShowPassiveSkillActive( Const.SkillType.Mirror );
		
		StopCoroutine ("UpdateMirrorEffect");
		StartCoroutine ("UpdateMirrorEffect");
	}
	
	private IEnumerator UpdateMirrorEffect()
	{					
		m_goSkillMirrorEffect.gameObject.SetActive( true );
		m_goSkillMirrorEffect.PlayTweenOpenAnim();
		
		if ( isMySelf )
		{
			SoundManager.Inst.PlaySfx( Const.SoundType.SkillMirror );
		}
		
		yield return new WaitForSeconds( 2f );
		m_goSkillMirrorEffect.gameObject.SetActive( false );
	}
	
	#endregion

	public GameObject GetSkillAttackParent()
	{
		return m_gameSlotUI.parentSkillAttack;
	}

	public virtual void SetEnableTutorialSkillUsing( bool isEnabled ){}
	public virtual void SetEnableTutorialSkillEffect( bool isEnabled ){}

	public virtual void SetShowLastLoseUI( bool show )
	{

	}

	public bool IsPlayingLoseUI()
	{
		return m_gameSlotUI.IsPlayingLoseUI();
	}	
	
	// 생성을 위해 사용하는 함수, House_DivisionBlocks 정리 될수 있는 여지있어 withBombRemove = false
	public List< Vector2 >  GetNormalBoxFromList( int targetPosYMin, int targetPosYMax, bool isAI )
	{
		
		List< Vector2 > list = new List< Vector2 >();		
		for ( int y = targetPosYMin; y <= targetPosYMax; y++ )
		{
			for ( int x = 0; x < Const.BlockListX; x++ )
			{
				if ( isAI )
				{
					if ( Const.Inst.IsBlockBoxSpecial( m_blockList.list[ y, x ].blockType ) )
					{
						BlockBoxSpecialOther blockBoxSpecialOther = ( BlockBoxSpecialOther )m_blockList.list[ y, x ].block;
						if ( blockBoxSpecialOther != null )
						{
							int targetBlockType = blockBoxSpecialOther.targetCSV.blockType;
							if ( Const.Inst.IsBlockBoxNormal( targetBlockType ) )	// 차원블럭 블럭생성은 가능하나 사용후 원상복구가 필요하다
							{
								list.Add( new Vector2( x, y ) );
							}
						}
					}
				}
				else
				{
					if ( Const.Inst.IsBlockBoxNormal( m_blockList.list[ y, x ].blockType ) )
					{
						list.Add( new Vector2( x, y ) );
					}
				}
			}
		}

		BaseShuffle.ShuffleList< Vector2 >(list);
		return list;
	}
	
	/// <summary>
	/// Blank cells of one row, shuffled; linePosY must be a valid row of the grid.
	/// </summary>
	public List< Vector2 > GetBlankBoxOneLineToList( int linePosY )
	{
		List< Vector2 > list = new List< Vector2 >();		
		for ( int x = 0; x < Const.BlockListX; x++ )
		{
			if ( Const.Inst.IsBlockBlank( m_blockList.list[ linePosY, x ].blockType ) )
			{
				list.Add( new Vector2( x, linePosY ) );
			}
		}

		BaseShuffle.ShuffleList< Vector2 >(list);
		return list;
	}

	/// <summary>
	/// Wait is the field default, Empty is what Reset sets, Play and Disconnect count as playing,
	/// and only Win and Lose trigger the skill cleanup in SetState.
	/// </summary>
	public enum State
	{
		Empty = 0,
		Wait,
		Ready,
		Play,
		Win,
		Lose,
		Disconnect,
		DELETED,
		Max		
	}
}
