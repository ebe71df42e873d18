/*
 * Handles server-pushed packets that are not tied to a request. These cover system command
 * results, friendly match requests and cancels, group matching invitations and cancels, post-game
 * user updates, AI game results, server shutdown and version errors. Unlike the request jobs, it
 * never checks or changes the waiting flag, so each packet is handled whenever it arrives.
 */
using UnityEngine;

public class GameServerPublicRecv : GameServerJob
{
    private static GameServerManager.Callback duplicateCallGuard;//중복호출 발생 방지

    public GameServerPublicRecv()
    {
    }

    public override void OnPacket(ReceivePacket packet)
    {
        switch (packet.packetType)
        {
            case enGeneralServerPacket.ksSystemCmd:
                // A string with one byte per character, then a status byte where only 1 means
                // success. The result is shown only if the option popup exists.
                string msg = new string(packet.DecodeString());
                bool isSuccess = packet.Decode1() == 1 ? true : false;

                OptionPopup optionPopup = (OptionPopup)PopupManager.Inst.GetPopup(PopupManager.PopupType.Option);
                if (optionPopup != null)
                {
                    optionPopup.SetSystemCmdResult(msg, isSuccess);
                }
                break;
            case enGeneralServerPacket.ksReqFriendlyMatch:
                int memberNo = (int)packet.Decode4();
                int languageCode = packet.Decode1();

                // Requests are taken only in the lobby outside the tutorial. Anywhere else, the
                // server is answered at once with a refusal.
                if (StageManager.Inst.currStage == StageManager.StageType.Lobby && UserData.Inst.@dynamic.isTutorial == false)
                {
                    LobbyStage.Inst.AddReqFriendlyMatch(memberNo, languageCode);
                }
                else 
                {
                    //DUMMY. 로비가 아닌 스테이지에서 Req 가 왔을 경우 Res False
                    GameServerManager.Inst.SendResFriendlyMatchPacket(memberNo, false);
                }
                break;
            case enGeneralServerPacket.ksReqFriendlyMatchCancel:
                int reqMemberNo = (int)packet.Decode4();
                
                // Outside the lobby, or during the tutorial, a cancel is dropped without a reply.
                if (StageManager.Inst.currStage == StageManager.StageType.Lobby && UserData.Inst.@dynamic.isTutorial == false)
                {
                    LobbyStage.Inst.AddReqFriendlyMatchCancel(reqMemberNo);
                }

                break;
            case enGeneralServerPacket.ksReqMatchingEnterGroup:
                // Every field is read in order so the offset follows the packet layout.
                int publicId = (int)packet.Decode4();
                int slotType = packet.Decode1();
                int countryCode = packet.Decode2();
                string serverIp = new string(packet.DecodeString());
                int serverPort = packet.Decode2();
                int serverType = packet.Decode1();
                // The group's game server is recorded as the GS target before matching is
                // requested through the coroutine, which receives PagePVP.CallbackMatchGame as its
                // callback.
                GameServerManager.Inst.SetMatchingServerType(GameServerManager.SocketServerType.GS, new SocketServerInfo(serverIp, serverPort, (ServerType)serverType));

                PagePVP page = (PagePVP)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.PVP];
                page.SetMatchingSlotType((GameSlotType.SlotType)slotType, (GameSlotType.SlotType)slotType);

                GameStage.Inst.isPVPAI = false;
                UserData.Inst.StartCoroutine(UserData.Inst.SaveUserDataAndReqMatching((GameSlotType.SlotType)slotType, GameServerMatch.MatchType.EnterGroup, countryCode, PagePVP.CallbackMatchGame));                

                break;
            case enGeneralServerPacket.ksReqMatchingGroupCancel:
                // Closes the friendly matching popup only if it is currently active.
                if (PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpFriendlyMatching))
                {
                    PVPFriendlyMatchingPopup popup = (PVPFriendlyMatchingPopup)PopupManager.Inst.GetPopup(PopupManager.PopupType.PvpFriendlyMatching);
                    // 친구대전 Matching이 5초 이내에 온 경우 닫히지 않는 경우 발생, popup을 닫는 화면 추가.
                    PopupManager.Inst.ClosePopup(PopupManager.PopupType.PvpFriendlyMatching);
                }

                break;
            case enGeneralServerPacket.ksUpdateUserInfoForGameResult:
                // Field order: a 4-byte interval, a signed Elo change, a signed coin value, then
                // the Elo total the server expects. The change is added first and the totals are
                // compared. With 1000 stored, a change of +15 and 1015 expected, they match, so
                // coin and timestamp are applied. Any mismatch shows a notice that resets to login
                // and skips both.
                uint interval = packet.Decode4();
                int eloNum = packet.Decode4Int();
                int coin = packet.Decode4Int();
                int reqEloNum = (int)packet.Decode4();

                // Only a positive change counts toward the rank point quest.
                if (eloNum > 0)
                {
                    UserData.Inst.AddQuest(Const.QuestType.PVPRankPointAdd, eloNum);
                }

                UserData.Inst.AddEloNum(eloNum);
                if (UserData.Inst.eloNum != reqEloNum)
                {
                    Debug.LogError(string.Format("[UserPVP] Update EloNum! But Difference ({0}/{1})", UserData.Inst.eloNum, reqEloNum));
                    PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(179), StageManager.Inst.CallbackResetAndGotoLogin, false);
                }
                else
                {
                    UserData.Inst.UpdateCoinByServer(coin, Const.LogCoin.GetPVPModeReward);
                    UserData.Inst.timestamp = (int)interval;
                }
                break;
            case enGeneralServerPacket.ksAISessionResult:
                // A ready flag, a key length and four 4-byte values are always read and stored on
                // the player's own slot. The strategy's result is set only when the ready flag is
                // 1.
                bool isReady = packet.Decode1() == 1 ? true : false;
                int byHashKeyLen = packet.Decode1();
                int secretRand01 = (int)packet.Decode4();
                int secretRand02 = (int)packet.Decode4();
                int secretRand03 = (int)packet.Decode4();
                int secretRand04 = (int)packet.Decode4();
                GameStage.Inst.gameSlotMySelf.SetGameResult(byHashKeyLen, secretRand01, secretRand02, secretRand03, secretRand04);

                if (isReady)
                {
                    GameStage.Inst.gameStrategy.SetGameResult();
                }

                break;
            case enGeneralServerPacket.ksServerOff:
                //꺼진 후 다시 Recv하지 못하도록 처리.
                if (!PopupManager.Inst.IsActivePopup(PopupManager.PopupType.NoticeSimple))
                {
                    PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(230), StageManager.Inst.CallbackGotoLogin, false);
                }
                break;

            //[SRVDT2-9901] 서버오프 패킷이 아닐경우 VERSION_ERR로 로그인 강제이동
            case enGeneralServerPacket.ksVersionError:
                // Always adds the notice, without the active-notice check used for server
                // shutdown.
                PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(179), StageManager.Inst.CallbackGotoLogin, false);
                break;
        }
    }
}
