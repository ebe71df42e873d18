/*
 * Runs one realtime PvP matching round. Init marks the job waiting, gathers the user's equipped
 * skills and sends one of three matching requests chosen by param01. OnPacket then waits for one
 * of two replies. A session info packet builds the four player slots, starts the game mode's
 * loading and succeeds. A matching cancel packet may start an AI match instead and also succeeds.
 * Packets arriving while the job is not waiting are dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameServerMatch : GameServerJob
{
    /// <summary>
    /// Passed through Init as param01. Max is not handled by the switch, so no request is sent for
    /// it or for any value outside 0 to 2.
    /// </summary>
    public enum MatchType
    {
        Normal          = 0,
        CreateGroup     = 1,
        EnterGroup      = 2,
        Max             = 3,
    }

    //-<FUNCTION>--------
    public GameServerMatch()
    {
    }
    //-</FUNCTION>--------

    //-<INTERFACE>--------
    public override void Init(int param00 = 0, int param01 = 0, int param02 = 0, int param03 = 0)
    {
        // Must run first because it sets m_isWaiting, and OnPacket ignores every packet until
        // then.
        base.Init(param00, param01, param02, param03);
        //param00 = GameSlotType.SlotType, param01 = MatchType, param02 = GroupIdx
        List<SkillData> skillList = new List<SkillData>();
        // One entry per skill slot, in slot order. The inventory index stored in each slot is
        // looked up to get the skill's status, so the list always has UserData.MAX_SKILL_USE_COUNT
        // entries.
        for (int i = 0; i < UserData.MAX_SKILL_USE_COUNT; i++)
        {
            SkillData skillData;
            int invenIdx = UserData.Inst.GetSkillSlot(i);
            UserData.Inst.GetInvenSkillStatus(invenIdx, out skillData);
            skillList.Add(skillData);
        }

        GameSlotType.SlotType slotType = (GameSlotType.SlotType)param00;
        MatchType matchType = (MatchType)param01;
        switch (matchType)
        {
            case MatchType.Normal:
                GameServerManager.Inst.SendMatchingPacket(slotType, UserData.Inst.nickName, UserData.Inst.countryCode,
                    UserData.Inst.eloNum, UserData.Inst.coin, skillList);
                break;
            case MatchType.CreateGroup:
                // For a new group, param02 is sent as the only entry of the friend list.
                int groupIdx = param02;
                List<int> friendList = new List<int>() {groupIdx};
                GameServerManager.Inst.SendMatchingCreateGroupPacket(slotType, friendList, UserData.Inst.nickName, UserData.Inst.countryCode,
                    UserData.Inst.eloNum, UserData.Inst.coin, skillList); 
                break;
            case MatchType.EnterGroup:
                // When joining a group, the same param02 is sent as the group's public matching
                // id.
                int matchingPublicId = param02;
                GameServerManager.Inst.SendMatchingEnterGroupPacket(slotType, matchingPublicId, UserData.Inst.nickName, UserData.Inst.countryCode,
                    UserData.Inst.eloNum, UserData.Inst.coin, skillList); 
                break;
        }
    }

    public override void OnPacket(ReceivePacket packet)
    {
        if (m_isWaiting == false) return;

        switch (packet.packetType)
        {
            // Packet layout: game mode, slot type, a 2-byte session id and the player count, then
            // one block per player.
            case enGeneralServerPacket.ksSessionInfo:
                //interface PHMaSessionInfo ...........
                GameMode gameMode = (GameMode)packet.Decode1();
                GameSlotType.SlotType slotType = (GameSlotType.SlotType)packet.Decode1();
                uint sessionId = packet.Decode2();
                byte playerCount = packet.Decode1();

                //Check
                if (gameMode != GameMode.PVPUser && gameMode != GameMode.PVPUserFriendly)
                {
                    Debug.LogError(string.Format("[GameServerMatch] Invlaid GameMode {0}, Change To {1} ", gameMode, GameMode.PVPUser));
                    gameMode = GameMode.PVPUser;
                }

                // Valid counts are 1 to 4. Otherwise the player blocks are left unread and
                // SetSuccess is not called, so the job keeps waiting for another session info
                // packet.
                if (playerCount <= 0 || playerCount > 4)
                {
                    Debug.LogError(string.Format("[Socket] ksSessionInfo SlotCount Error ({0})", playerCount));
                }
                else
                {
                    // The PVP lobby page is taken from the page list by its index and cast, so
                    // that entry must be a PagePVP.
                    PagePVP page = (PagePVP)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.PVP];
                    page.SetMatchingSlotType(slotType, slotType);
                    GameStage.Inst.isPVPAI = false;
                    
                    // There are always four slots. Slots at or past the player count, and players
                    // whose connect byte is not 1, get an empty GameUserInfo holding only the
                    // index. For example, with playerCount 2, slots 2 and 3 are empty and read no
                    // bytes.
                    GameUserInfo[] userListArr = new GameUserInfo[4];
                    int mySlotIdx = -1;
                    for (int i = 0; i < 4; i++)
                    {
                        if (i < playerCount)
                        {
                            // A connected player's block follows only when this byte is 1;
                            // otherwise nothing more is read for the slot.
                            byte connectState = packet.Decode1();
                            if (connectState == 1)
                            {
                                int memberNo = (int)packet.Decode4();
                                int countryCode = packet.Decode1();
                                string nickName = new string(packet.DecodeWString());
                                nickName = FilterText.Instance.ChangeFillterText(nickName);
                                string countryName = new string(packet.DecodeString());
                                int eloNum = (int)packet.Decode4();
                                // Each skill takes three bytes, a 2-byte id and a 1-byte level, so
                                // a count of 3 consumes 9 bytes.
                                int levelSkillCount = packet.Decode1();
                                int[] skillId = new int[levelSkillCount];
                                int[] skillLevel = new int[levelSkillCount];
                                for (int j = 0; j < levelSkillCount; j++)
                                {
                                    skillId[j] = packet.Decode2();
                                    skillLevel[j] = packet.Decode1();
                                }

                                // The slot whose member number matches the logged-in account
                                // becomes mySlotIdx. If none matches, it stays -1 when passed to
                                // GameLoad.
                                bool isMySelf = false;
                                if (memberNo == UserData.Inst.account.memberNo)
                                {
                                    isMySelf = true;
                                    mySlotIdx = i;
                                }

                                userListArr[i] = new GameUserInfo(i, memberNo, countryCode, isMySelf, nickName, countryName, eloNum, skillId, skillLevel);
                            }
                            else
                            {
                                userListArr[i] = new GameUserInfo(i);
                            }
                        }
                        else
                        {
                            userListArr[i] = new GameUserInfo(i);
                        }
                    }

                    // The mode is initialised before loading, so the returned strategy receives
                    // the slot list, session id and own slot index.
                    GameStrategy gameStrategy = GameStage.Inst.InitMode(gameMode, slotType);
                    gameStrategy.Load(new GameLoad(gameMode, -1, mySlotIdx, slotType, (int)sessionId, userListArr));

                    //Realtime Matching Is Over
                    SetSuccess(true);
                }
                break;
            case enGeneralServerPacket.ksResMatchingCancel:
                // Three bytes: cancel flag, enter-success flag and slot type. Each flag is true
                // only when its byte is exactly 1.
                bool isMatchingCancel = packet.Decode1() == 1 ? true : false;
                bool isMatchingEnterSucess = packet.Decode1() == 1 ? true : false;
                GameSlotType.SlotType matchingSlotType = (GameSlotType.SlotType)packet.Decode1();

                //Realtime Matching Cancel(AI Call In some SlotType Group Creator)
                if (isMatchingCancel && isMatchingEnterSucess == false) //매칭에 실패할 경우 Error도 매칭캔슬 패킷과 함께 오기 때문에 체크 추가.
                {
                    GameStage.Inst.isPVPAI = true;
                    PagePVP.CreateGamePVPAI(GameMode.PVPUserAI, matchingSlotType);
                }

                SetSuccess(true);

                break;
        }
    }

    //-</INTERFACE>
}
