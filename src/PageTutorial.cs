/*
 * Drives the tutorial lobby page from UserData's tutorialStep. InitTutorialUI picks which pack and
 * play buttons are clickable, which highlight effect plays, and how full the two-step progress
 * gauge is. Clicking a pack requests a gacha through a UserData coroutine. Its callback advances
 * the step, saves locally and to the server, and shows the result popup or skips straight to the
 * follow-up callback. Those callbacks hand the refresh back to LobbyStage. The last one ends the
 * tutorial and opens the PVP page.
 */
using System.Collections;

using UnityEngine;

public class PageTutorial : PageListPage
{
    public GameObject m_goCardPackTutorial;
    public GameObject m_goCardPackTutorialDisable;
    public GameObject m_goCardPackPremium;
    public GameObject m_goCardPackPremiumDisable;
    public GameObject m_goPlay;
    public GameObject m_goPlayDisable;

    public TweenController m_goTweenCardRewardEnable;
    public GameObject m_goEffectCardPack;
    public GameObject m_goEffectCardPackArrow;
    public TweenController[] m_goTweenCardPack;

    public GameObject m_goEffectPlay;
    public TweenController[] m_goTweenPlay;

    public UISprite m_goCountGauge;
    public UILabel m_goCountNum;

    /// <summary>
    /// Number of reward packs on the progress gauge; the gauge shows count divided by this.
    /// </summary>
    private const int TutorialCountMax = 2;

    public override void SetPageMyself(bool myself)
    {
        base.SetPageMyself(myself);

        // Refreshes the buttons and gauge whenever this page becomes the current one.
        if (myself)
        {
            UpdateTutorialStep();
        }
    }

    /// <summary>
    /// Clears every highlight effect, snaps the reward tween to its finished state and resets the
    /// card pack tweens.
    /// </summary>
    private void ShowEffectNone()
    {
        m_goEffectCardPack.SetActive(false);
        m_goEffectCardPackArrow.SetActive(false);
        m_goEffectPlay.SetActive(false);

        m_goTweenCardRewardEnable.SetEndOpenAnim();

        for (int i = 0; i < m_goTweenCardPack.Length; ++i)
        {
            m_goTweenCardPack[i].ResetTweenOpenAnim();
        }
    }

    private void ShowEffectPlay()
    {
        m_goEffectCardPack.SetActive(false);
        m_goEffectCardPackArrow.SetActive(false);
        m_goEffectPlay.SetActive(true);

        m_goTweenCardRewardEnable.SetEndOpenAnim();

        for (int i = 0; i < m_goTweenCardPack.Length; ++i)
        {
            m_goTweenCardPack[i].ResetTweenOpenAnim();
        }

        for (int i = 0; i < m_goTweenPlay.Length; ++i)
        {
            m_goTweenPlay[i].PlayTweenOpenAnim();
        }
    }

    /// <summary>
    /// Highlights the card pack button and turns the play effect off.
    /// </summary>
    private void ShowEffectCardPack()
    {
        m_goEffectCardPack.SetActive(true);
        m_goEffectCardPackArrow.SetActive(true);
        m_goEffectPlay.SetActive(false);

        for (int i = 0; i < m_goTweenCardPack.Length; ++i)
        {
            m_goTweenCardPack[i].PlayTweenOpenAnim();
        }
    }

    private void InitTutorialUI()
    {
        Const.TutorialStep tutorialStep = UserData.Inst.dynamic.tutorialStep;

        switch (tutorialStep)
        {
            case Const.TutorialStep.GamePlay01:
                m_goCardPackTutorial.SetActive(false);
                m_goCardPackTutorialDisable.SetActive(true);
                m_goCardPackPremium.SetActive(false);
                m_goCardPackPremiumDisable.SetActive(false);
                m_goPlay.SetActive(true);
                m_goPlayDisable.SetActive(false);

                ShowEffectPlay();
                break;
            case Const.TutorialStep.LobbyRewardWait01:
                m_goCardPackTutorial.SetActive(true);
                m_goCardPackTutorialDisable.SetActive(false);
                m_goCardPackPremium.SetActive(false);
                m_goCardPackPremiumDisable.SetActive(false);
                m_goPlay.SetActive(false);
                m_goPlayDisable.SetActive(true);

                // The wait steps animate the gauge in CoUpdateReward, which ends by highlighting
                // the pack. The string must match the coroutine's name, and the coroutine is
                // skipped while the page is inactive.
                if (this.isActiveAndEnabled)
                {
                    StartCoroutine("CoUpdateReward", tutorialStep);
                }
                break;
            case Const.TutorialStep.LobbyRewardOk_NoticeMoveSkill:
            case Const.TutorialStep.LobbyRewardOk_MoveSkill:
            case Const.TutorialStep.LobbySkillLevelUp:
                m_goCardPackTutorial.SetActive(false);
                m_goCardPackTutorialDisable.SetActive(false);
                m_goCardPackPremium.SetActive(false);
                m_goCardPackPremiumDisable.SetActive(true);
                m_goPlay.SetActive(false);
                m_goPlayDisable.SetActive(true);

                ShowEffectNone();

                // Only the notice step shows this popup; its callback moves on to the MoveSkill
                // step, so the notice appears once.
                if (tutorialStep == Const.TutorialStep.LobbyRewardOk_NoticeMoveSkill)
                {
                    PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok,
                                                    Const.StringKey(116), // 카드가 많이 있으면 덱을 변경해 봅시다..
                                                    OnCallbackTutorialNoticeMoveSkill);
                }
                break;
            case Const.TutorialStep.LobbySkillLevelUpOk_MoveTutorial:
            case Const.TutorialStep.GamePlay02:
                m_goCardPackTutorial.SetActive(false);
                m_goCardPackTutorialDisable.SetActive(false);
                m_goCardPackPremium.SetActive(false);
                m_goCardPackPremiumDisable.SetActive(true);
                m_goPlay.SetActive(true);
                m_goPlayDisable.SetActive(false);

                ShowEffectPlay();
                break;
            case Const.TutorialStep.LobbyRewardWait02:
                m_goCardPackTutorial.SetActive(false);
                m_goCardPackTutorialDisable.SetActive(false);
                m_goCardPackPremium.SetActive(true);
                m_goCardPackPremiumDisable.SetActive(false);
                m_goPlay.SetActive(false);
                m_goPlayDisable.SetActive(true);

                if (this.isActiveAndEnabled)
                {
                    StartCoroutine("CoUpdateReward", tutorialStep);
                }
                break;
            case Const.TutorialStep.Complete:
                m_goCardPackTutorial.SetActive(false);
                m_goCardPackTutorialDisable.SetActive(false);
                m_goCardPackPremium.SetActive(false);
                m_goCardPackPremiumDisable.SetActive(true);
                m_goPlay.SetActive(false);
                m_goPlayDisable.SetActive(true);

                ShowEffectNone();
                break;
            default:
                Debug.LogError("[PageTutorial] Invalid TutorialStep : " + tutorialStep);
                break;
        }

        // The reward wait steps are left out because CoUpdateReward animates the gauge itself.
        if (tutorialStep != Const.TutorialStep.LobbyRewardWait01 &&
            tutorialStep != Const.TutorialStep.LobbyRewardWait02)
        {
            int count = 0;

            // Relies on the enum order of the steps: up to GamePlay01 counts 0, up to GamePlay02
            // counts 1, and later steps count 2. With count 1 the gauge is half filled and the
            // label gets 1 and 2.
            if (tutorialStep <= Const.TutorialStep.GamePlay01)
            {
                count = 0;
            }
            else if (tutorialStep <= Const.TutorialStep.GamePlay02)
            {
                count = 1;
            }
            else
            {
                count = 2;
            }

            m_goCountGauge.fillAmount = 1.0f * count / TutorialCountMax;
            m_goCountNum.SetParam(count, TutorialCountMax);
        }
    }

    public void PlayAniLobbyFromLogin()
    {

    }

    //---------------------------------------------------
    // Callback Function
    //---------------------------------------------------
    public void OnClickedPlay()
    {
        // Play is only valid in the two game steps; any other step logs and does nothing.
        if (UserData.Inst.dynamic.tutorialStep != Const.TutorialStep.GamePlay01 &&
            UserData.Inst.dynamic.tutorialStep != Const.TutorialStep.GamePlay02)
        {
            Debug.LogError("[PageTutorial] Error TutorialStep : " + UserData.Inst.dynamic.tutorialStep);
            return;
        }

        ShowEffectNone();

        // Ai Setting
        GameStage.Inst.isPVPAI = true; // AI 전
        // The AI flag is set on GameStage before the game is created.
        PagePVP.CreateGamePVPAI(GameMode.PVPAI, GameSlotType.SlotType.FFA2);
    }

    public void OnClickedCardPackTutorial()
    {
        if (UserData.Inst.dynamic.tutorialStep != Const.TutorialStep.LobbyRewardWait01)
        {
            Debug.LogError("[PageTutorial] Error TutorialStep : " + UserData.Inst.dynamic.tutorialStep);
            return;
        }

        // Bit 0x01 of tutorialReward marks the first pack as already granted; in that case the
        // server request is skipped and the success path runs directly.
        if ((UserData.Inst.dynamic.tutorialReward & 0x01) > 0)
        {
            Debug.LogError(string.Format("[PageTutorial] Error TutorialReward Already Reward : Reward({0})", UserData.Inst.dynamic.tutorialReward));
            OnCallbackReqRewardTutorial01(true);
            return;
        }

        // The gacha request runs as a coroutine on this page and reports back through the callback
        // with a success flag.
        StartCoroutine(UserData.Inst.SaveUserDataAndReqSkillPackGacha(Const.SkillPackType.Tutorial01, 0, OnCallbackReqRewardTutorial01));
    }

    private void OnCallbackReqRewardTutorial01(bool success)
    {
        if (success)
        {
            ShowEffectNone();

            // The configured skill from the first pack decides the next step. If it can be
            // levelled up and the player holds enough cards for the next level, the tutorial
            // detours through the deck notice; otherwise it goes straight to the second game.
            int skillId = (int) CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.TutorialCardPack01_SkillType00);
            SkillData skillData;
            Const.InvenSkillStatus invenType = UserData.Inst.GetInvenSkillStatus(skillId, out skillData);

            bool isMoveDeck = false;

            if (invenType == Const.InvenSkillStatus.LevelUpAndEquip ||
                invenType == Const.InvenSkillStatus.LevelUpAndUnequip)
            {
                if (skillData.count >= skillData.GetSkillCountForNextLevel())
                {
                    isMoveDeck = true;
                }
            }

            if (isMoveDeck)
            {
                UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.LobbyRewardOk_NoticeMoveSkill;
            }
            else
            {
                UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.GamePlay02;
            }

            // The new step is saved locally and to the server before any popup is shown.
            UserData.Inst.Save();
            UserData.Inst.SaveToServer();

            // With no gacha this session (the pack was rewarded before) or no results there is no
            // popup, so the follow-up callback is called directly.
            if (GameServerReqSkillPackGacha.Inst != null && GameServerReqSkillPackGacha.Inst.resultList.Count > 0)
            {
                // The shop page is fetched by its Page index and cast, so that slot must hold a
                // PageShop.
                PageShop page = (PageShop) LobbyStage.Inst.pageList.pageList[(int) LobbyStage.Page.Shop];

                PopupManager.Inst.AddPopup(new CardPackResultParam(
                    PopupManager.PopupType.CardPackResult,
                    GameServerReqSkillPackGacha.Inst.resultList,
                    Const.SkillPackType.Tutorial01,
                    Const.SkillPackIcon.Free,
                    page,
                    OnCallbackCardPackTutorialReward01));
            }
            else
            {
                OnCallbackCardPackTutorialReward01(0);
            }
        }
    }

    private void OnCallbackCardPackTutorialReward01(int ret)
    {
        // Hands the refresh to LobbyStage once the result popup closes or is skipped.
        LobbyStage.Inst.UpdateTutorialStep();
    }

    private void OnCallbackTutorialNoticeMoveSkill(int ret)
    {
        // Runs when the deck notice is confirmed; after the move to MoveSkill, InitTutorialUI no
        // longer shows the notice.
        UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.LobbyRewardOk_MoveSkill;
        LobbyStage.Inst.UpdateTutorialStep();
    }

    public void OnClickedCardPackPremium()
    {
        if (UserData.Inst.dynamic.tutorialStep != Const.TutorialStep.LobbyRewardWait02)
        {
            Debug.LogError("[PageTutorial] Error TutorialStep : " + UserData.Inst.dynamic.tutorialStep);
            return;
        }

        // Bit 0x02 marks the premium pack as granted; in that case the request is skipped, as for
        // the first pack.
        if ((UserData.Inst.dynamic.tutorialReward & 0x02) > 0)
        {
            Debug.LogError(string.Format("[PageTutorial] Error TutorialReward Already Reward : Reward({0})", UserData.Inst.dynamic.tutorialReward));
            OnCallbackReqRewardTutorial02(true);
            return;
        }        

        StartCoroutine(UserData.Inst.SaveUserDataAndReqSkillPackGacha(Const.SkillPackType.Tutorial02, 0, OnCallbackReqRewardTutorial02));
    }

    private void OnCallbackReqRewardTutorial02(bool success)
    {
        if (success)
        {
            // The tutorial is marked complete and logged before saving, so both saves carry the
            // final step.
            UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;

            UserData.Inst.AddProgressLog(Const.UserProgressLog.TutorialEnd);

            UserData.Inst.Save();
            UserData.Inst.SaveToServer();

            ShowEffectNone();

            if (GameServerReqSkillPackGacha.Inst != null && GameServerReqSkillPackGacha.Inst.resultList.Count > 0)
            {
                PageShop page = (PageShop)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.Shop];

                PopupManager.Inst.AddPopup(new CardPackResultParam(
                    PopupManager.PopupType.CardPackResult,
                    GameServerReqSkillPackGacha.Inst.resultList,
                    Const.SkillPackType.Tutorial02,
                    Const.SkillPackIcon.Premium,
                    page,
                    OnCallbackCardPackTutorialReward02));
            }
            else
            {
                OnCallbackCardPackTutorialReward02(0);
            }
        }
    }

    private void OnCallbackCardPackTutorialReward02(int ret)
    {
        // Redraws this page in the Complete state before the completion notice is shown.
        UpdateTutorialStep();

        PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, 
                                            Const.StringKey(115), // 튜토리얼이 모두 완료되었습니다.\n대전을 통해 레벨업 해봅시다.\n각각의 레이스 특징을 잘 이해해야 승리에 필요한 전략을 수립할 수 있습니다.
                                            OnCallbackTutorialComplete);
    }

    private void OnCallbackTutorialComplete(int ret)
    {
        // After the completion notice, the lobby is reinitialised and the PVP page is opened.
        LobbyStage.Inst.UpdateTutorialStep();
        LobbyStage.Inst.InitLobbyFromLogin(0.0f);
        LobbyStage.Inst.SetPage(LobbyStage.Page.PVP, true);
    }

    //---------------------------------------------------
    // Update TutorialStep
    //---------------------------------------------------
    public override void UpdateTutorialStep()
    {
        base.UpdateTutorialStep();
        InitTutorialUI();
    }

    /// <summary>
    /// Step 01 animates the gauge from 0 to 1 of 2 and step 02 from 1 to 2; any other value falls
    /// back to 0 to 2.
    /// </summary>
    IEnumerator CoUpdateReward(Const.TutorialStep step)
    {
        ShowEffectNone();

        int fromCount = 0;
        int toCount = 2;

        if (step == Const.TutorialStep.LobbyRewardWait01)
        {
            fromCount = 0;
            toCount = 1;
        }
        else if (step == Const.TutorialStep.LobbyRewardWait02)
        {
            fromCount = 1;
            toCount = 2;
        }

        float from = 1.0f * fromCount / TutorialCountMax;
        float to = 1.0f * toCount / TutorialCountMax;

        m_goCountGauge.fillAmount = from;
        m_goCountNum.SetParam(fromCount, TutorialCountMax);

        m_goTweenCardRewardEnable.SetStartOpenAni();

        // A half-second pause after the reward tween is set to its start, before the gauge moves.
        yield return new WaitForSeconds(0.5f);

        float diff = to - from;

        m_goTweenCardRewardEnable.PlayTweenOpenAnim();

        float startTime = Time.time;
        float curr = from;

        // The fill rises linearly by (to - from) per second, so the animation takes one second.
        // For step 01, at 0.4 s the fill is 0.2 and the label shows (int)(0.2 * 2) = 0; at 1 s it
        // reaches 0.5 and shows 1.
        while (curr < to)
        {
            yield return null;

            float diffTime = Time.time - startTime;

            curr = from + (to - from) * diffTime;

            if (curr > to)
            {
                curr = to;
            }

            m_goCountGauge.fillAmount = curr;
            // Multiplying by 2.0 turns the fill back into a count, matching TutorialCountMax.
            m_goCountNum.SetParam((int)(curr * 2.0f), TutorialCountMax);
        }
        
        // Ends by highlighting the pack button, which is now clickable.
        ShowEffectCardPack();
    }

    public void InitLobbyFromLoginNoAni()
    {

    }
}
