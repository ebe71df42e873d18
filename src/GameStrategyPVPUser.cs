using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects local block changes and encodes them into session data packets for the PVP server;
/// block lists are buffered here and flushed as sync events.
/// </summary>
public class GameStrategyPVPUser : GameStrategyPVP
{
	private const float SendUpdateBlockTime = 2.0f;		// 블럭 정보 동기화를 신호를 보낸후 처리될때까지 대기시간
	private float m_sendUpdateBlockTime;				// 블럭 정보 동기화 신호를 보낸 시간
	private List<GameEventBlockData> m_createList = new List<GameEventBlockData>();		// BlockCreate 패킷으로 보낼 정보, 추가된 블럭들을 모음
	private List<GameEventBlockPos> m_durationZeroList = new List<GameEventBlockPos>();	// BlockDurationZero 패킷으로 보낼 정보, 폭파 카운트가 0이 된 블럭들을 모음
	private List<GameEventBlockPos> m_destroyList = new List<GameEventBlockPos>();		// BlockDestroy 패킷으로 보낼 정보, 상대가 조준해서 사라진 블럭들을 모음

	public override bool isReconnectingSession { get { return GameServerManager.Inst.isReconnectingSession; } }

	public override void Load(GameLoad param)
	{
		base.Load(param);
		m_createList.Clear();
		m_durationZeroList.Clear();
		m_destroyList.Clear();
		m_sendUpdateBlockTime = 0.0f;
	}

	public override void WaitGameStart()
	{
		if (GameSession.Inst.IsEnable())
		{
			GameServerManager.Inst.SendReadyPacket();
		}
	}

	public override void LateUpdate()
	{
		base.LateUpdate();

		// Flushes buffered block changes at most once every SendUpdateBlockTime seconds; any
		// flush, timed or event driven, restarts the interval.
		if (RealTime.time > m_sendUpdateBlockTime + SendUpdateBlockTime)
		{
			SendGameDataUpdateBlock();
		}
	}

	public override void UpdatePlay()
	{
		// Starts a reconnect only when disconnected and no reconnect is already running, so
		// repeated frames do not stack requests.
		if (!GameServerManager.Inst.isConnected && !isReconnectingSession)
		{
			Debug.LogWarning("[Debug] GameServerManager.Inst.OnReconnectAndSyncGame");
			GameServerManager.Inst.OnReconnectAndSyncGame(CallbackReconnectAndSync);
		}
	}
	
	public void CallbackReconnectAndSync(bool success)
	{
		if (success)
		{
		}
		else
		{
			// A failed reconnect cannot resume the session, so the only way out offered is back to
			// login.
			PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(179), StageManager.Inst.CallbackGotoLogin);
		}
	}

	public override void GotoLobby(LobbyStage.Page page = LobbyStage.Page.None, bool showInterstitial = false)
	{
		base.GotoLobby(page, showInterstitial);
		// The session is reset before leaving so later packets are not sent under the old session.
		GameSession.Inst.Reset();
		GameServerManager.Inst.OnGoOutGame();
	}

	// The player's blocks reached the bottom: the others learn it; the server's lose and result
	// packets follow (the lose UI, then the result).
	public override void SetGameLose(int slotIdx)
	{
		base.SetGameLose(slotIdx);
		GameStage.Inst.m_goGameSlotMySelf.SendGameData(GameDataType.GameDataType_Lose, GameStage.Inst.gameSlotMySelf.gamePlayRankByServer);
	}

	// The server's session is over: Retry goes back to the PVP page to match again.
	public override void Reload()
	{
		GotoLobby();
	}

	protected override void InitSlotType(GameSlotType.SlotType slotType)
	{
		base.InitSlotType(slotType);
		GameServerManager.Inst.OnPlayGame(slotType);
	}

	protected override void InitSession(int sessionIdx, int slotIdxMySelf, GameSlotType.SlotType slotType)
	{
		base.InitSession(sessionIdx, slotIdxMySelf, slotType);
		GameSession.Inst.InitSessionInfo(sessionIdx, slotIdxMySelf, slotType == GameSlotType.SlotType.FFA1);
	}
	
	protected override void ProcessGameEvent(GameEvent gameEvent)
	{
		switch (gameEvent.type)
		{
			case GameEventType.BlockCreate:
				// Block events are only buffered here; they go out when a matching SyncGameData
				// event is sent, which clears the list.
				m_createList.Add((GameEventBlockData)gameEvent.param);
				break;
			case GameEventType.BlockDurationZero:
				m_durationZeroList.Add((GameEventBlockPos)gameEvent.param);
				break;
			case GameEventType.BlockDestroy:
				m_destroyList.Add((GameEventBlockPos)gameEvent.param);
				break;
			case GameEventType.SyncGameData:
				{
					// Without an enabled session the packet is dropped and sendIdx is not
					// advanced.
					if (!GameSession.Inst.IsEnable())
					{
						return;
					}
					GameEventSync param = (GameEventSync)gameEvent.param;
					SendGameDataPacket(param);
				}
				break;
			case GameEventType.SyncBlockEvent:
				SendGameDataUpdateBlock();
				break;
		}
	}

	public void SendGameDataUpdateBlock()
	{
		// 전중턴이 시작되고 슛하기전까지 블럭 폭파 카운터가 변한 정보를 보낸다.
		if (m_durationZeroList.Count > 0)
		{
			AddGameEvent(new GameEvent(GameEventType.SyncGameData, new GameEventSync(GameDataType.GameDataType_BlockDurationZero, 0, 0, 0, 0)));
		}
		// 전중턴이 시작되고 슛하기전까지 상대방이 블럭을 조준해서 블럭이 폭파된 정보를 보낸다.
		if (m_destroyList.Count > 0)
		{
			AddGameEvent(new GameEvent(GameEventType.SyncGameData, new GameEventSync(GameDataType.GameDataType_BlockDestroy, 0, 0, 0, 0)));
		}
		// Reset even when nothing was queued, so the timer in LateUpdate restarts either way.
		m_sendUpdateBlockTime = RealTime.time;
	}

	public void SendGameDataPacket(GameEventSync param)
	{
		// sendIdx increases once per packet, including packets that hit the default case, so the
		// sequence stays gapless on the wire.
		int sendIdx = GameStage.Inst.gameSlotMySelf.sendIdx;
		GameStage.Inst.gameSlotMySelf.sendIdx++;

		GameDataType type = param.type;
		int param00 = param.param00;
		int param01 = param.param01;
		int param02 = param.param02;
		int param03 = param.param03;

		SendPacket send = new SendPacket(enGeneralClientPacket.kcSessionData);
		// Every packet starts with the sequence index and the data type as two ushorts; the body
		// layout depends on the type.
		send.Encode2((ushort)sendIdx);
		send.Encode2((ushort)type);

		switch (type)
		{
			case GameDataType.GameDataType_CharacterPos:
				{
					// 슛을 시작하기전 현재 슛을 시작할 캐릭터의 최종 위치를 보낸다. 
					Vector2 pos = GameStage.Inst.gameSlotMySelf.userBallShotPos.ballNextPos;
					send.EncodeFloat(pos.x);
					send.EncodeFloat(pos.y);
				}
				break;
			case GameDataType.GameDataType_ShotStart:
				{
					// 캐릭터의 최종 위치와 조준하고 있는 각도를 모두 보낸다. 
					Vector2 pos = GameStage.Inst.gameSlotMySelf.userBallShotPos.ballNextPos;
					send.EncodeFloat(pos.x);
					send.EncodeFloat(pos.y);
					List<float> shotAngles = GameStage.Inst.gameSlotMySelf.userBall.GetShotAngles();
					// Angle count is sent as a byte, so more than 255 angles would wrap.
					send.Encode1((byte)shotAngles.Count);
					for (int i = 0; i < shotAngles.Count; i++)
					{
						send.EncodeFloat(shotAngles[i]);
					}
				}
				break;
			case GameDataType.GameDataType_ShotEnd:
				{
					// 캐릭터가 슛을 끝마친 상태가 되면 최종 위치값을 보낸다. 
					Vector2 pos = GameStage.Inst.gameSlotMySelf.userBallShotPos.ballNextPos;
					send.EncodeFloat(pos.x);
					send.EncodeFloat(pos.y);
				}
				break;
			case GameDataType.GameDataType_BlockCreate:
				{
					if (m_createList.Count == 0)
					{
						// 컨텐츠 기획이 아직 완성되지 않음. GameDataType_BlockCreate 패킷은 무조건 블럭 정보가 있어야 보낼수 있음
						Debug.LogError("[GameSession] SendGameDataPacket Logic Error!! GameDataType_BlockCreate, m_createList.Count == 0");
					}
					// Each entry is col, row, csv key, initDuration, duration and a trailing zero
					// byte, nine bytes in all.
					send.Encode2((ushort)m_createList.Count);
					for (int i = 0; i < m_createList.Count; i++)
					{
						GameEventBlockData eventData = m_createList[i];
						int col = eventData.x;
						int row = eventData.y;
						CSVBlockInfo csv = eventData.csv;
						int initDuration = eventData.initDuration;
						int duration = eventData.duration;

						send.Encode1((byte)col);
						send.Encode1((byte)row);
						send.Encode4((uint)csv.key);
						send.Encode2((ushort)initDuration);
						send.Encode2((ushort)duration);
						send.Encode1(0);
					}
					// Cleared after encoding so the same blocks are never sent twice.
					m_createList.Clear();
				}
				break;
			case GameDataType.GameDataType_BlockDestroy:
				{
					if (m_destroyList.Count == 0)
					{
						// 컨텐츠 기획이 아직 완성되지 않음. GameDataType_BlockDestroy 패킷은 무조건 블럭 정보가 있어야 보낼수 있음
						Debug.LogError("[GameSession] SendGameDataPacket Logic Error!! GameDataType_BlockDestroy, m_destroyList.Count == 0");
					}

					// 상대돌이 슛을 시작하기전에 누적카운트가 변경되는 부분이 있다면 따로 정의한다. 캐릭터가 이동하며 상대의 블럭을 파괴할때 쓰임
					// 동기화안되는 정보가 있으면 슛하고 나서 성공정보로 카운트 차감 할때 차감량과 현재 정보량의 차이가 있을 수 있다.
					int boxDestroyCountInTurn = GameStage.Inst.boxDestroyCountInTurn;
					// The turn destroy count goes first so the receiver can match its own count
					// before applying the positions.
					send.Encode2((ushort)boxDestroyCountInTurn);
					send.Encode2((ushort)m_destroyList.Count);
					for (int i = 0; i < m_destroyList.Count; i++)
					{
						GameEventBlockPos eventData = m_destroyList[i];
						int col = eventData.x;
						int row = eventData.y;
						send.Encode1((byte)col);
						send.Encode1((byte)row);
					}
					m_destroyList.Clear();
				}
				break;
			case GameDataType.GameDataType_BlockDurationZero:
				{
					if (m_durationZeroList.Count == 0)
					{
						// 컨텐츠 기획이 아직 완성되지 않음. GameDataType_BlockDurationZero 패킷은 무조건 블럭 정보가 있어야 보낼수 있음
						Debug.LogError("[GameSession] SendGameDataPacket Logic Error!! GameDataType_BlockDurationZero, m_durationZeroList.Count == 0");
					}

					// 상대돌이 슛을 시작하기전에 누적카운트가 변경되는 부분이 있다면 따로 정의한다. 캐릭터가 이동하며 상대의 블럭을 파괴할때 쓰임
					// 동기화안되는 정보가 있으면 슛하고 나서 성공정보로 카운트 차감 할때 차감량과 현재 정보량의 차이가 있을 수 있다.
					int boxDestroyCountInTurn = GameStage.Inst.boxDestroyCountInTurn;
					send.Encode2((ushort)boxDestroyCountInTurn);
					send.Encode2((ushort)m_durationZeroList.Count);
					for (int i = 0; i < m_durationZeroList.Count; i++)
					{
						GameEventBlockPos eventData = m_durationZeroList[i];
						int col = eventData.x;
						int row = eventData.y;
						send.Encode1((byte)col);
						send.Encode1((byte)row);
					}
					m_durationZeroList.Clear();
				}
				break;
			case GameDataType.GameDataType_Map:
				{
					// 초기 맵 설정시 첫 슛전에 전체 블럭을 보낸다. 
					int boxDestroyCountInTurn = GameStage.Inst.boxDestroyCountInTurn;
					send.Encode2((ushort)boxDestroyCountInTurn);

					int infoCnt = 0;
					// Remembers where the count belongs; the count is only known after the loop
					// and is inserted at this offset.
					int figure = send.offset;
					// Scans the full 9 by 7 board and skips blanks; note this packet writes row
					// before column, unlike BlockCreate.
					for (int column = 0; column < 9; column++)
					{
						for (int row = 0; row < 7; row++)
						{
							BlockInfo info = GameStage.Inst.blockListMySelf.list[column, row];
							if(Const.Inst.IsBlockBlank(info.blockType))
							{
								continue;
							}

							send.Encode1((byte)row);
							send.Encode1((byte)column);
							send.Encode4((uint)info.csvBlockInfo.key);

							int initDuration = 0;
							int duration = 0;
							int wallTurnCount = 0;
							// Non box blocks, or a box with no block object, send zero durations
							// and wall turns.
							if (Const.Inst.IsBlockBox(info.blockType))
							{
								BlockBox block = (BlockBox)info.block;
								if (block != null)
								{
									initDuration = block.initDuration;
									duration = block.duration;
									wallTurnCount = block.wallTurnCount;
								}
							}
							send.Encode2((ushort)initDuration);
							send.Encode2((ushort)duration);
							send.Encode1((byte)wallTurnCount);
							infoCnt++;
						}
					}
					send.Insert2(figure, (ushort)infoCnt);
				}
				break;
			case GameDataType.GameDataType_AttackDiscountByCreateBlock:
				{
					// 스킬에 의해 블럭이 추가되어 뒷쪽이 현재도 맵에 개수가 지정개수보다 많아졌을때 공격량을 줄이는 코드
					int discountValue = param00;

					// sendIdx appears a second time in the body, after the header copy.
					send.Encode2((ushort)sendIdx);
					send.Encode2((ushort)discountValue);
				}
				break;
			case GameDataType.GameDataType_ComboAttack:
				{
					// 콤보 정보와 전차감 정보를 보낸다. 
					// 콤보정보는 특정 시점에 공격을 하기위해 필요한 정보다. 상대의 콤보정보가 불량하면 차감시 공격량을 잘못계산할 수 있다.
					int combo = GameStage.Inst.gameSlotMySelf.GetCombo();
					int attackedBlockCount = GameValue.GetAttackedBlockCountByCombo(GameStage.Inst.slotType, combo);

					send.Encode2((ushort)sendIdx);
					send.Encode2((ushort)combo);						// 콤보 카운트
					send.Encode2((ushort)attackedBlockCount);			// 콤보에 지정된 공격량
					send.Encode2((ushort)param00);						// 최종 공격량
					send.Encode2((ushort)param01);						// 공격력 스킬 증폭
					send.Encode2((ushort)param02);						// 방어력 스킬 증폭

					GameEventSyncComboAttack attack = (GameEventSyncComboAttack)param;
					// Assumes param is a GameEventSyncComboAttack with at least four mirror flags,
					// one byte each.
					for (int i = 0; i < 4; i++)
					{
						send.Encode1((byte)(attack.isMirror[i] ? 1 : 0));
					}
				}
				break;
			case GameDataType.GameDataType_UseSkill:
				{
					send.Encode1((byte)param00);
					send.Encode2((ushort)param01);
					send.Encode2((ushort)param02);
				}
				break;
			case GameDataType.GameDataType_Lose:
				{
					send.Encode1((byte)param00);
				}
				break;
			case GameDataType.GameDataType_InteractiveTurnCount:
				{
					send.Encode2((ushort)param00);
					send.Encode2((ushort)param01);
				}
				break;
			case GameDataType.GameDataType_BlockMove:
				send.Encode1((byte)param00);
				send.Encode1((byte)param01);
				send.Encode1((byte)param02);
				send.Encode1((byte)param03);
				break;
			case GameDataType.GameDataType_UpdateWallBox:
				send.Encode1((byte)param00);
				send.Encode1((byte)param01);
				send.Encode1((byte)param02);
				break;
			case GameDataType.GameDataType_TurnEnd:
				{
				}
				break;
			default:
				Debug.LogError("[GameSession] SendGameData Invalid GameDataType : " + type);
				break;
		}

		GameSession.Inst.OnSendGameDataPacket(send);
	}
}
