/*
 * Drives an ongoing game session after matching. Init stores the slot type from param00 and sets
 * the job waiting. From then on, OnPacket prepares player slots, starts the game, or forwards game
 * data, loss, disconnect, reconnect and result packets to GameSession. No packet here calls
 * SetSuccess, so the job stays waiting until the session-destroyed notice is confirmed and
 * OnCallbackGotoLobby resets it.
 */
using UnityEngine;

public class GameServerPlayGame : GameServerJob
{
    //-<FUNCTION>--------
    public GameServerPlayGame()
    {
    }
    //-</FUNCTION>--------
    private GameSlotType.SlotType m_slotType = GameSlotType.SlotType.None;

    //-<INTERFACE>--------
    public override void Init(int param00 = 0, int param01 = 0, int param02 = 0, int param03 = 0)
    {
        base.Init(param00, param01, param02, param03);

        m_slotType = (GameSlotType.SlotType)param00;
    }

    public override void OnPacket(ReceivePacket packet)
    {
        if (m_isWaiting == false) return;

        switch (packet.packetType)
        {
            case enGeneralServerPacket.ksSessionDestroy:
                // The job is not reset here; that happens only when the player confirms the
                // notice.
                PopupManager.Inst.AddNoticeSimpleText(Notice.Type.Ok, "Session Destroy! Goto Lobby!", OnCallbackGotoLobby, false);
                break;
            case enGeneralServerPacket.ksSessionReady:
                // The slot index from the packet selects both the user info and the game slot, so
                // it must be within the strategy's user list.
                int slotIdx = packet.Decode1();

                // Skills are rebuilt from the ids and levels that the session info packet stored
                // for this slot, with 0 as the second Init argument.
                SkillData[] skillData = new SkillData[UserData.MAX_SKILL_USE_COUNT];
                for (int i = 0; i < UserData.MAX_SKILL_USE_COUNT; i++)
                {
                    skillData[i] = new SkillData();
                    int skillId = GameStage.Inst.gameStrategy.gameUserInfo[slotIdx].skillId[i];
                    int skillLevel= GameStage.Inst.gameStrategy.gameUserInfo[slotIdx].skillLevel[i];
                    skillData[i].Init(skillId, 0, skillLevel);
                }
                
                GameSlot gameSlotMain = GameStage.Inst.gameSlots[slotIdx];
                gameSlotMain.InitTeam(GameStage.Inst.gameStrategy.gameUserInfo[slotIdx].teamIdx);
                gameSlotMain.InitBallInfo(1);
                gameSlotMain.InitUserBall(1, gameSlotMain.GetInitBallCount());

                // Every skill flag is set to true before the array is handed to the slot.
                bool[] arrCheckUsedSkillMain = new bool[UserData.MAX_SKILL_USE_COUNT] { false, false, false };
                for (int i = 0; i < UserData.MAX_SKILL_USE_COUNT; i++)
                {
                    arrCheckUsedSkillMain[i] = true;
                }
                gameSlotMain.InitSkillInfo(skillData, arrCheckUsedSkillMain);

                // Only a slot still in Wait moves to Ready; slots already past Wait keep their
                // state.
                if (gameSlotMain.state == GameSlot.State.Wait)
                {
                    gameSlotMain.SetState(GameSlot.State.Ready, 0);
                }

                //임시로 1player의 경우 0 + 1 세팅.
                if (m_slotType == GameSlotType.SlotType.FFA1 && slotIdx == 0)
                {
                    slotIdx += 1;

                    GameSlot gameSlotTemp = GameStage.Inst.gameSlots[slotIdx];
                    gameSlotTemp.InitTeam(GameStage.Inst.gameStrategy.gameUserInfo[slotIdx].teamIdx);
                    gameSlotTemp.InitBallInfo(1);
                    gameSlotTemp.InitUserBall(1, gameSlotTemp.GetInitBallCount());

                    bool[] arrCheckUsedSkillTemp = new bool[UserData.MAX_SKILL_USE_COUNT] { false, false, false };
                    for (int i = 0; i < UserData.MAX_SKILL_USE_COUNT; i++)
                    {
                        arrCheckUsedSkillTemp[i] = true;
                    }
                    gameSlotTemp.InitSkillInfo(skillData, arrCheckUsedSkillTemp);

                    if (gameSlotTemp.state == GameSlot.State.Wait)
                    {
                        gameSlotTemp.SetState(GameSlot.State.Ready, 0);
                    }
                }
                break;
            case enGeneralServerPacket.ksSessionGameStart:
                // The start packet is honoured only while the stage is waiting for the server. In
                // any other status it is logged and ignored.
                if (GameStage.Inst.status == GameStage.Status.WaitStartByServer)
                {
                    GameStage.Inst.gameStrategy.StartGame();
                }
                else
                {
                    Debug.LogError("[GameServerJob] Check GameStage status : " + GameStage.Inst.status);
                }
                break;
            case enGeneralServerPacket.ksSessionData:
                GameSession.Inst.OnRecvGameDataPacket(packet);
                break;
            case enGeneralServerPacket.ksSessionLose:
                GameSession.Inst.OnRecvLosePacket(packet);
                break;
            case enGeneralServerPacket.ksSessionDisconnect:
                GameSession.Inst.OnRecvDisconnectPacket(packet);
                break;
            case enGeneralServerPacket.ksSessionReconnect:
                GameSession.Inst.OnRecvReconnectPacket(packet);
                break;
            case enGeneralServerPacket.ksSessionResult:
                GameSession.Inst.OnRecvGameResult(packet);
                break;
        }
    }
    public void OnCallbackGotoLobby(int ret)
    {
        // Only a return value of 0 acts. It resets the job, which clears the waiting flag so later
        // session packets are ignored, and then switches to the lobby.
        if (ret == 0)
        {
            Reset();
            StageManager.Inst.ChangeStage(StageManager.StageType.Lobby);
        }
    }
    //-</INTERFACE>
}
