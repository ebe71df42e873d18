using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The in-game stage that StageManager creates from its prefab. It holds the four slots (the
/// player's own and three others), makes the game strategy of the mode and runs the player's turns:
/// aim and shoot, wait for the balls, then the turn end (blocks move down, a new line comes in) and
/// the win or lose check.
/// </summary>
public class GameStage : MonoBehaviour, IGamePlayInput
{
	public enum Status
	{
		None,
		Ready,						// 로드 완료, 다음 프레임에 시작 대기
		WaitStartByServer,			// 시작 대기 (PVP는 서버의 시작 신호)
		WaitInput,					// 조준 대기
		ShotBall,					// 발사중
		WaitBallEnd,				// 볼이 다 돌아올 때까지 대기
		WaitBallEndBySkill,
		WaitBallEndAfterTurnEnd,	// 턴 종료 처리 (블럭 이동, 새 줄)
		ShowGameResultMySelf,
	}

	public enum GamePointEvent
	{
		BoxHit,
		BoxDestroy,
	}

	public static GameStage Inst { get { return StageManager.Inst.gameStage; } }

	public GameSlotMySelf m_goGameSlotMySelf;
	public GameSlotOther[] m_goGameSlotOthers;
	public GamePlayInput m_goInput;

	public GameSlot[] gameSlots = new GameSlot[0];
	public GameSlot gameSlotMySelf;
	public GameSlotOther[] gameSlotOthers;
	public BlockList blockListMySelf;
	public GameMode gameMode = GameMode.None;
	public GameSlotType.SlotType slotType = GameSlotType.SlotType.None;
	public bool isPVPAI;
	public GameStrategy gameStrategy;
	public int gameTurn;
	public int gamePoint;
	public int boxDestroyCountInTurn;
	public Status status = Status.None;

	// Degrees between the directions of a card that shoots several (no table gives a spread).
	const float MultiShotAngle = 10f;

	bool m_isPressed;
	Vector2 m_pressPos;
	float m_waitInputTime;
	float m_waitInputBallShotTime;
	float m_timeScaleBeforePause;

	public bool isPressed { get { return m_isPressed; } }
	public List<Vector2> force { get { return gameSlotMySelf.userBall.force; } }
	// Seconds since the balls were shot (or a skill reset the wait).
	public float waitBallTime { get { return RealTime.time - m_waitInputBallShotTime; } }

	void Awake()
	{
		gameSlotMySelf = m_goGameSlotMySelf;
		gameSlotOthers = m_goGameSlotOthers;
		m_goInput.Init(this);
	}

	void Update()
	{
		// During play the back key closes the top popup, or else opens the pause popup, which stops
		// the game's time until it closes.
		if (Input.GetKeyDown(KeyCode.Escape) && status >= Status.WaitInput && status < Status.ShowGameResultMySelf && !PopupManager.Inst.TryClosePopupAtLast())
		{
			m_timeScaleBeforePause = Time.timeScale;
			Time.timeScale = 0f;
			PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.GamePause, OnCallbackGamePause), false);
		}

		switch (status)
		{
		case Status.Ready:
			SetStatus(Status.WaitStartByServer);
			gameStrategy.WaitGameStart();
			break;
		case Status.WaitInput:
			// Waiting the tooltip time without a shot shows a special block's tooltip.
			if (RealTime.time - m_waitInputTime > CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.SpecialBlockTooltipTime))
			{
				m_goGameSlotMySelf.ShowSpecialBlockTooltip();
			}
			// PVP: the turn may not wait for ever, the ball goes straight up.
			if (gameStrategy.isPVPStage && RealTime.time - m_waitInputTime > CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.PvpTurnEndWaitTime))
			{
				gameSlotMySelf.userBall.SetForce(new List<Vector2> { Vector2.up }, 1f);
				ShotBall();
			}
			break;
		case Status.ShotBall:
			if (!gameSlotMySelf.userBall.shotBall) SetStatus(Status.WaitBallEnd);
			break;
		case Status.WaitBallEnd:
			if (gameSlotMySelf.userBall.GetEnableBallCount() == 0) StartCoroutine("CoTurnEnd");
			break;
		}

		if (status >= Status.WaitInput && status < Status.ShowGameResultMySelf)
		{
			gameStrategy.UpdatePlay();
		}
	}

	void LateUpdate()
	{
		if (gameStrategy != null) gameStrategy.LateUpdate();
	}

	#region Load

	public GameStrategy InitMode(GameMode mode, GameSlotType.SlotType slotType)
	{
		gameMode = mode;
		this.slotType = slotType;
		switch (mode)
		{
		case GameMode.Stage:		gameStrategy = new GameStrategyStage();		break;
		case GameMode.PVPAI:
		case GameMode.PVPUserAI:	gameStrategy = new GameStrategyPVPAI();		break;
		default:					gameStrategy = new GameStrategyPVPUser();	break;
		}
		return gameStrategy;
	}

	/// <summary>
	/// gameSlots[slotIdxMySelf] is the player's slot; the others fill the other indexes in order.
	/// A slot without a user stays Empty and hidden.
	/// </summary>
	public void InitGameSlot(GameSlotType.SlotType slotType, int slotIdxMySelf, GameUserInfo[] gameUserInfo)
	{
		this.slotType = slotType;
		gameSlotMySelf = m_goGameSlotMySelf;
		gameSlotOthers = m_goGameSlotOthers;
		blockListMySelf = gameSlotMySelf.blockList;
		gameSlots = new GameSlot[gameUserInfo.Length];

		int otherIdx = 0;
		for (int i = 0; i < gameSlots.Length; i++)
		{
			GameSlot gameSlot = (i == slotIdxMySelf) ? gameSlotMySelf : gameSlotOthers[otherIdx++];
			gameSlots[i] = gameSlot;
			gameSlot.Reset();
			gameSlot.SetSlotIdx(i);

			bool isUsed = (i == slotIdxMySelf || !gameUserInfo[i].isEmpty);
			gameSlot.gameObject.SetActive(isUsed);
			if (isUsed)
			{
				gameSlot.InitTeam(gameUserInfo[i].teamIdx);
				gameSlot.SetState(GameSlot.State.Wait, 0);
				gameSlot.SetUserId(gameUserInfo[i].nickName, gameUserInfo[i].countryCode);
				gameSlot.InitGameFrame(slotType, gameUserInfo[i].teamIdx == gameUserInfo[slotIdxMySelf].teamIdx);
			}
		}
	}

	/// <summary>
	/// Called by StageManager before the stage shows: resets the used slots and the block map. The
	/// strategy's WaitGameStart follows on the next frame.
	/// </summary>
	public void LoadStage()
	{
		gameTurn = 0;
		gamePoint = 0;
		boxDestroyCountInTurn = 0;
		m_isPressed = false;
		StopCoroutine("CoTurnEnd");

		for (int i = 0; i < gameSlots.Length; i++)
		{
			if (gameSlots[i].state != GameSlot.State.Empty) gameSlots[i].Init();
		}
		bool isBlackOut, isComboAttack;
		gameStrategy.InitSpecialStage(out isBlackOut, out isComboAttack);
		m_goGameSlotMySelf.InitSpecialStage(isBlackOut);
		gameStrategy.InitBlockMap();
		status = Status.Ready;
	}

	public void StartGame()
	{
		for (int i = 0; i < gameSlots.Length; i++)
		{
			if (gameSlots[i].state != GameSlot.State.Empty) gameSlots[i].SetState(GameSlot.State.Play, 0);
		}
		gameSlotMySelf.sendIdx = 1;
		InitSkillInfo();

		int ballCount = gameStrategy.GetInitBallCount();
		gameSlotMySelf.InitBallInfo(UserData.Inst.ballId);
		gameSlotMySelf.InitUserBall(gameSlotMySelf.csvBallInfo.key, ballCount);
		gameSlotMySelf.InitBallUI(gameSlotMySelf.csvBallInfo.key, ballCount, ballCount);

		AddNextTurnLine(true);
		// The others get the whole first board before the first shot.
		m_goGameSlotMySelf.SendGameData(GameDataType.GameDataType_Map);
		StartWaitInput();

		// The first tutorial game shows once how to shoot.
		if (gameStrategy.isPVPStage && UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.GamePlay01 && !UserData.Inst.userStuff.tutorialGamePlay)
		{
			UserData.Inst.userStuff.tutorialGamePlay = true;
			PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.TutorialGamePlay, null), false);
		}
	}

	/// <summary>
	/// The player's equipped cards (a stage game disables those locked in stage mode); online PVP has
	/// every slot's from the server's session ready, an AI game deals the AIs' at its start. The
	/// passive cards of every slot start with the game.
	/// </summary>
	void InitSkillInfo()
	{
		if (!(gameStrategy is GameStrategyPVPUser))
		{
			GameUserInfo userInfo = gameStrategy.gameUserInfo[gameSlotMySelf.slotIdx];
			SkillData[] skillData = new SkillData[SkillData.MaxSkillCount];
			bool[] isEnabled = new bool[SkillData.MaxSkillCount];
			for (int i = 0; i < skillData.Length; i++)
			{
				skillData[i] = new SkillData();
				skillData[i].Init(userInfo.skillId[i], 0, userInfo.skillLevel[i]);
				isEnabled[i] = gameMode != GameMode.Stage || !skillData[i].csv.isLockedInStageMode;
			}
			gameSlotMySelf.InitSkillInfo(skillData, isEnabled);
		}

		for (int i = 0; i < gameSlots.Length; i++)
		{
			if (gameSlots[i].state == GameSlot.State.Empty) continue;
			gameSlots[i].UseSkillPassive();
			gameSlots[i].ResetSkillInfo();
		}
	}

	public void Replay()
	{
		gameStrategy.Reload();
	}

	void OnCallbackGamePause(int ret)
	{
		Time.timeScale = m_timeScaleBeforePause;
		switch ((GamePausePopup.ReturnGamePause)ret)
		{
		case GamePausePopup.ReturnGamePause.GotoLobby:	gameStrategy.GotoLobby();	break;
		case GamePausePopup.ReturnGamePause.Replay:		Replay();					break;
		}
	}

	// There is no interstitial ad to show here; the flag is kept for the strategies' calls.
	public void GotoLobby(bool showInterstitial)
	{
		StageManager.Inst.ChangeStage(StageManager.StageType.Lobby);
	}

	#endregion

	#region Turn

	public void StartWaitInput()
	{
		SetStatus(Status.WaitInput);
		ResetWaitInputTime();
		ResetWaitInputBallShotTime();
	}

	public void ResetWaitInputTime()
	{
		m_waitInputTime = RealTime.time;
	}

	public void ResetWaitInputBallShotTime()
	{
		m_waitInputBallShotTime = RealTime.time;
	}

	/// <summary>
	/// Press and drag back to aim (the ball flies away from the drag); release shoots.
	/// </summary>
	public void Press(bool pressOn, Vector2 worldPos, Vector2 dragPos)
	{
		if (status != Status.WaitInput) return;
		// A targeting card picks its cell on the board first.
		if (m_goGameSlotMySelf.isSelectSkillTarget)
		{
			m_goGameSlotMySelf.SelectSkillTarget(pressOn, worldPos);
			return;
		}
		if (pressOn)
		{
			m_isPressed = true;
			m_pressPos = dragPos;
			return;
		}
		if (!m_isPressed) return;
		m_isPressed = false;
		if (force.Count > 0) ShotBall();
	}

	public void Drag(Vector2 worldPos, Vector2 dragPos)
	{
		if (status == Status.WaitInput && m_goGameSlotMySelf.isSelectSkillTarget) m_goGameSlotMySelf.SelectSkillTarget(true, worldPos);
		if (status != Status.WaitInput || !m_isPressed) return;

		Vector2 delta = m_pressPos - dragPos;
		List<Vector2> shotForce = new List<Vector2>();
		if (delta.y > 0 && delta.magnitude >= CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.GuideBallEnableDragMin))
		{
			float angleMin = CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.DragAngleMin);
			// A card's several directions (Multi Shot, Iron Ball) fan out about the dragged one, MultiShotAngle apart.
			int count = gameSlotMySelf.userBall.shotDirectionCount;
			float dragged = Vector2.Angle(Vector2.right, delta);
			for (int i = 0; i < count; i++)
			{
				float angle = Mathf.Min(Mathf.Max(dragged + (i - (count - 1) / 2f) * MultiShotAngle, angleMin), 180f - angleMin) * Mathf.Deg2Rad;
				shotForce.Add(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)));
			}
		}
		((UserBallMySelf)gameSlotMySelf.userBall).SetGuideBallForce(shotForce, shotForce, delta.magnitude);
		if (gameSlotMySelf.lastUseSkillData != null) gameSlotMySelf.userBallShotPos.SetGuideBallForce(gameSlotMySelf.lastUseSkillData.skillType, shotForce);
	}

	void ShotBall()
	{
		m_goGameSlotMySelf.SaveTurnData();
		SetStatus(Status.ShotBall);
		boxDestroyCountInTurn = 0;
		ResetWaitInputBallShotTime();
		m_goGameSlotMySelf.SendGameData(GameDataType.GameDataType_CharacterPos);
		m_goGameSlotMySelf.SendGameData(GameDataType.GameDataType_ShotStart);
		int ballCount = gameStrategy.GetInitBallCount();
		gameSlotMySelf.ShotBall(ballCount + ballCount * (gameSlotMySelf.GetPlusBallCountPercent() + gameSlotMySelf.GetAngryBallCountPercent()) / 100);
	}

	/// <summary>
	/// The turn end after every ball is back: blocks end their turn (step by step), used blocks go,
	/// the board moves down for the next line(s), then win, lose or the next input.
	/// </summary>
	IEnumerator CoTurnEnd()
	{
		SetStatus(Status.WaitBallEndAfterTurnEnd);
		m_goGameSlotMySelf.SendGameData(GameDataType.GameDataType_ShotEnd);
		int combo = gameSlotMySelf.GetCombo();
		if (gameStrategy.isPVPStage && combo > 0)
		{
			UserData.Inst.AddQuest(Const.QuestType.PVPPlayCombo, 1, combo);
			UserData.Inst.AddAchievement(Const.AchievementType.PVPComboCount, combo);
			// The combo broke every box on the board.
			if (blockListMySelf.GetBlockEnableCount() == 0) UserData.Inst.AddAchievement(Const.AchievementType.PVPComboPerfect);
		}
		int comboBombPercent = gameSlotMySelf.GetTurnEndComboBombPercent(combo);
		if (comboBombPercent > 0 && gameSlotMySelf.IsTurnEndComboBomb()) blockListMySelf.SetBlockDiscountPercentAll(comboBombPercent, false);
		int comboSideAttackPercent = gameSlotMySelf.GetTurnEndComboSideAttackPercent(combo);
		if (comboSideAttackPercent > 0 && gameSlotMySelf.IsTurnEndComboSideAttack()) m_goGameSlotMySelf.ShowComboSideAttack(comboSideAttackPercent);
		gameSlotMySelf.AttackByCombo();
		for (Block.TurnEndStep step = Block.TurnEndStep.StepNormal; step < Block.TurnEndStep.Max; step++)
		{
			blockListMySelf.StartTurnEnd(step);
			while (!blockListMySelf.IsEndTurnEnd()) yield return null;
		}
		blockListMySelf.ReleaseUsedBlock();
		// The turn's ended boxes go out (on the next frame's events) before the turn end.
		gameSlotMySelf.AddGameEvent(new GameEvent(GameEventType.SyncBlockEvent, null));
		yield return null;

		gameTurn++;
		AddNextTurnLine(false);
		m_goGameSlotMySelf.SendTurnEnd();
		blockListMySelf.StartNextTurnEnd();
		while (!blockListMySelf.IsEndNextTurnEnd()) yield return null;

		gameSlotMySelf.SetUserBallNextPos();
		gameSlotMySelf.UpdateShowPoisonFogTurn();
		gameSlotMySelf.UpdateBlackOutTurn();
		gameSlotMySelf.UseSkillAttackCount();
		gameSlotMySelf.CreateBlockByAttackedCombo();
		gameSlotMySelf.ResetSkillInfo();

		// The other slots' losses may have ended the game during the turn end.
		if (!gameSlotMySelf.isPlaying) yield break;

		if (gameStrategy.CheckGameEndWinMySelf())
		{
			gameSlotMySelf.SetState(GameSlot.State.Win, GameValue.GameWinRank);
			gameStrategy.SetGameResult();
		}
		else if (gameStrategy.CheckGameEndLoseMySelf() || (!gameStrategy.isPVPStage && gameStrategy.leftTurn <= 0))
		{
			gameSlotMySelf.SetState(GameSlot.State.Lose, gameStrategy.GetPlayLoseRankGameSlotMySelf());
			gameStrategy.SetGameLose(gameSlotMySelf.slotIdx);
		}
		else if (status == Status.WaitBallEndAfterTurnEnd)	// the server's result may have ended the game meanwhile
		{
			// A mine soldier's attack gives the input back itself.
			if (m_goGameSlotMySelf.IsTurnEndMineSoldier()) SetStatus(Status.WaitBallEndBySkill);
			else StartWaitInput();
		}
	}

	void AddNextTurnLine(bool firstTurn)
	{
		List<BlockInfo[]> lines;
		int lineCount = gameStrategy.GetBlockNextTurn(out lines);
		blockListMySelf.AddNextTurnLine(lines, lineCount, firstTurn);
	}

	public void AddGamePointEvent(GamePointEvent gameEvent)
	{
		switch (gameEvent)
		{
		case GamePointEvent.BoxHit:
			gamePoint += (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.GamePointBoxHit);
			break;
		case GamePointEvent.BoxDestroy:
			boxDestroyCountInTurn++;
			gamePoint += (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.GamePointBoxDestroy);
			break;
		}
	}

	#endregion

	#region Result

	/// <summary>
	/// ShowGameResultMySelf hands the result to the strategy: a win adds the points of the turns
	/// left.
	/// </summary>
	public void SetStatus(Status status)
	{
		this.status = status;
		gameStrategy.CheckTimeNoSleep(status);

		if (status == Status.ShowGameResultMySelf)
		{
			if (gameSlotMySelf.state == GameSlot.State.Win)
			{
				gamePoint += Mathf.Max(0, gameStrategy.leftTurn) * (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.GamePointGameEndLeftTurn);
				gameStrategy.SetGameResultWin();
			}
			else
			{
				gameStrategy.SetGameResultLose();
			}
		}
	}

	public bool IsExistPlayingSlot()
	{
		for (int i = 0; i < gameSlots.Length; i++)
		{
			if (gameSlots[i].isPlaying) return true;
		}
		return false;
	}

	public void PlayGameResultWinAni()
	{
		StartCoroutine("CoPlayGameResultWinAni");
	}

	IEnumerator CoPlayGameResultWinAni()
	{
		yield return new WaitForSeconds(GameValue.GameWinLoseAfterCloseShutterWaitTime);
		gameStrategy.ShowGameResultWin();
	}

	// The connection to the server is gone: leave the game after a moment.
	IEnumerator CoWaitAndExit()
	{
		yield return new WaitForSeconds(GameValue.GameWinLoseAfterCloseShutterWaitTime);
		gameStrategy.GotoLobby();
	}

	public void AddLog(string log)
	{
		Debug.Log("[GameStage] " + log);
	}

	#endregion
}
