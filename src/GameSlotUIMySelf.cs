/*
 * Extends the slot overlay for the local player with the lose panel and exit flow, the last-lose
 * arrow animation, a timed special-block tooltip, a pressed skill-card tooltip and a combo-attack
 * tutorial marker. Init calls the base setup and then forces every one of these elements into its
 * hidden or reset state. The game-over display can be applied at once, or after the shutter
 * finishes through the CoShowGameLoseUI coroutine; m_showGameOver is the state both paths read.
 * OnClickedExit ends the game differently for each game mode: the user-versus-user modes wait for
 * a server reply, and the others write the result locally.
 */
using UnityEngine;
using System.Collections;


[System.Serializable]
public class GameSlotUIMySelf : GameSlotUI
{
    public GameObject                   m_parentActionUI;

    public GameObject                   m_goGameLoseUI;
    public TweenScale                   m_goGameLoseUIEnable;

    public Animator                     m_goTutorialSkillUsing;

    public Animator                     m_goLastLoseArrow;

    public TweenAlpha m_tweenAlphaTooltip;
    public TweenAlpha m_tweenAlphaTooltipGlow;
    public TweenScale m_tweenScaleTooltip;

    public Transform                    m_goSpecialBlockTooltipGlow;
    public UILabel                      m_goSpecialBlockTooltipText;
    public GameObject                   m_goSpecialBlockTooltip;
    /// <summary>
    /// Block the special-block tooltip describes; callers set it through specialBlockInfo before
    /// calling PlaySpecialBlockTooltip.
    /// </summary>
    BlockInfo                           m_specialBlockInfo;

    public GameObject                   m_goTooltipSkillCard;
    public GameObject                   m_goTooltipSkillCardPos;
    Transform                           m_transTooltipSkillCardPos;
    public UILabel                      m_goTooltipSkillCardName;
    public UILabel                      m_goTooltipSkillCardText;
    /// <summary>
    /// Skill id whose name and text the tooltip labels already show, so re-pressing the same card
    /// skips the label refresh.
    /// </summary>
    int                                 m_tooltipSkillCardSkillId;

    public GameObject                   m_goTutorialComboAttack;

    /// <summary>
    /// Pending game-over flag, read both by the immediate path of SetShowGameOver and, after its
    /// waits, by CoShowGameLoseUI.
    /// </summary>
    private bool m_showGameOver;

    /// <summary>
    /// Animator state names chosen by the stateIdx given to ShowLastLoseArrowAni.
    /// </summary>
    private string[] LastLoseAniState =
        { "Ani_win_light_after_shutter", "Ani_win_light_after_shutter_01", "Ani_win_light_after_shutter_02" };

    public GameObject parentActionUI
    {
        get { return m_parentActionUI; }
    }
    public Animator goTutorialSkillUsing
    {
        get { return m_goTutorialSkillUsing; }
    }
    public BlockInfo specialBlockInfo
    {
        get { return m_specialBlockInfo; }
        set { m_specialBlockInfo = value; }
    }

    public override void Init(GameSlot gameSlot, Const.EffectType attackedDiscount, Const.EffectType attackedDiscountByCreateBlock)
	{
		base.Init (gameSlot, attackedDiscount, attackedDiscountByCreateBlock);

        m_goFrameOpen.gameObject.SetActive(false);

        // None on the local slot, unlike GameSlotUIOther, which starts its shutter at Empty.
        SetShowShutter( GameCloseShutter.ShutterState.None, 0 );

        SetShowGameOver(false, true);

        StopTooltipTween();
        // The transform is cached only once. It must be set before any non-null
        // SetPressedSkillCardTooltip call, which reads its parent.
        if(null == m_transTooltipSkillCardPos)
            m_transTooltipSkillCardPos = m_goTooltipSkillCardPos.transform;
        // null hides the skill card tooltip.
        SetPressedSkillCardTooltip(null);

        m_goTutorialComboAttack.SetActive( false );
    }

    public override void SetShowGameOver(bool showGameOver, bool immediate)
    {
        base.SetShowGameOver(showGameOver, immediate);
        // The flag is stored even when immediate is false, so a CoShowGameLoseUI that is already
        // waiting picks up the latest value.
        m_showGameOver = showGameOver;
        if (immediate)
        {
            // If the panel is already on and should stay on, the method returns, so the scale
            // tween is not restarted.
            if (m_goGameLoseUI.activeSelf && m_showGameOver)
                return;

            m_goGameLoseUI.SetActive(m_showGameOver);
            if (m_showGameOver)
            {
                // Re-enabling the tween and resetting it to the start makes the panel replay its
                // pop-in each time it is shown.
                m_goGameLoseUIEnable.enabled = true;
                m_goGameLoseUIEnable.ResetToBeginning();
            }
        }
    }

    public override void SetShowShutter(GameCloseShutter.ShutterState state, int rankNum)
    {
        base.SetShowShutter(state, rankNum);
    }

    public override void ShowGameCloseShutterAndGameOver(int rankNum)
    {
        base.ShowGameCloseShutterAndGameOver(rankNum);

        // Sets only the flag here; the panel appears later from the coroutine, after the shutter.
        SetShowGameOver(true, false);
        StartCoroutine("CoShowGameLoseUI", rankNum );
    }

    /// <summary>
    /// Runs in three steps: the rank shutter is shown unless a Win or Lose shutter is already set,
    /// the coroutine waits for the shutter animation to stop, and then it pauses 0.5 seconds before
    /// applying m_showGameOver exactly as the immediate path does.
    /// </summary>
    IEnumerator CoShowGameLoseUI( int rankNum )
    {

        // Leaves a Win or Lose shutter in place instead of replacing it with the rank shutter.
        if (m_gameCloseShutter.state != GameCloseShutter.ShutterState.Win && m_gameCloseShutter.state != GameCloseShutter.ShutterState.Lose)
            m_gameCloseShutter.SetState( GameCloseShutter.ShutterState.Rank, rankNum );

        // Polls once per frame until the shutter reports it is no longer playing.
        while (m_gameCloseShutter.isPlaying)
            yield return null;

        yield return new WaitForSeconds(0.5f);

        if (m_goGameLoseUI.activeSelf && m_showGameOver)
            yield break;

        m_goGameLoseUI.SetActive(m_showGameOver);
        if (m_showGameOver)
        {
            m_goGameLoseUIEnable.enabled = true;
            m_goGameLoseUIEnable.ResetToBeginning();
        }
    }

    /// <summary>
    /// Leaves the result screen in a way that depends on the current game mode. Every case except
    /// the server-backed PVP modes hides the lose panel at once and hands the result to the game
    /// strategy.
    /// </summary>
    public void OnClickedExit()
    {
        switch (GameStage.Inst.gameMode)
        {
            case GameMode.Stage:
                {
                    m_goGameLoseUI.SetActive(false);
                    GameStage.Inst.gameStrategy.GotoLobby(LobbyStage.Page.Stage, true);
					break;
                }
            case GameMode.PVPUserAI:
                {
                    m_goGameLoseUI.SetActive(false);
                    // Copies the rank, elo and coin values already held on the player's slot into
                    // its final result.
                    GameStage.Inst.gameSlotMySelf.SetGameResult(GameStage.Inst.gameSlotMySelf.gamePlayRankByServer,
                                                                GameStage.Inst.gameSlotMySelf.gameResultFromEloNum,
                                                                GameStage.Inst.gameSlotMySelf.gameResultToEloNum,
                                                                GameStage.Inst.gameSlotMySelf.gameResultFromCoin,
                                                                GameStage.Inst.gameSlotMySelf.gameResultToCoin);
                    GameStage.Inst.gameStrategy.SetGameResult();
					break;
                }

            case GameMode.PVPAI:
                {
                    m_goGameLoseUI.SetActive(false);
                    // In the Team4 layout the rank is fixed at 2; otherwise the server rank is
                    // used. Elo from and to are both the current value, and both coin values are
                    // 0, so nothing changes.
                    int rank = GameStage.Inst.slotType == GameSlotType.SlotType.Team4 ? 2 : GameStage.Inst.gameSlotMySelf.gamePlayRankByServer;
                    GameStage.Inst.gameSlotMySelf.SetGameResult(rank, UserData.Inst.eloNum, UserData.Inst.eloNum, 0, 0);
                    GameStage.Inst.gameStrategy.SetGameResult();
					break;
                }
            case GameMode.PVPUser:
            case GameMode.PVPUserFriendly:
                {
                    // The exit must be confirmed by the server first; the work continues in
                    // OnCallbackReqExitResultGame.
                    GameServerManager.Inst.OnReqExitResultGame(new GameServerManager.Callback(OnCallbackReqExitResultGame));
                    break;
                }
            default:
                {
                    Debug.LogError("[GameSlot] Exit GameStage! Invalid GameMode : " + GameStage.Inst.gameMode);
					break;
                }
        }
    }
    
	/// <summary>
	/// On success, this does what the PVPUserAI case does. On failure, it shows a notice that leads
	/// back to login, but only while the lose panel is still open.
	/// </summary>
	private void OnCallbackReqExitResultGame(bool success)
    {
        if (success)
        {
            m_goGameLoseUI.SetActive(false);
            GameStage.Inst.gameSlotMySelf.SetGameResult(GameStage.Inst.gameSlotMySelf.gamePlayRankByServer,
                                                        GameStage.Inst.gameSlotMySelf.gameResultFromEloNum,
                                                        GameStage.Inst.gameSlotMySelf.gameResultToEloNum,
                                                        GameStage.Inst.gameSlotMySelf.gameResultFromCoin,
                                                        GameStage.Inst.gameSlotMySelf.gameResultToCoin);
            GameStage.Inst.gameStrategy.SetGameResult();
        }
        else if (m_goGameLoseUI.activeSelf)
		{
            PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(179), new Popup.Callback(StageManager.Inst.CallbackGotoLogin), false);
		}
    }

    public override void InitGameFrame(GameSlotType.SlotType slotType, bool isTeamMySelf)
    {
        // The true first argument marks this shutter as the local player's, unlike
        // GameSlotUIOther, which passes false.
        m_gameCloseShutter.Init(true, isTeamMySelf);
    }

    public override void ShowLastLoseArrowAni(bool show, int stateIdx = 0)
    {
        if (show)
        { 
            // The object is activated before the index check, so an out-of-range index leaves the
            // arrow visible without starting a state.
            m_goLastLoseArrow.gameObject.SetActive(true);
            if (stateIdx < 0 || stateIdx >= LastLoseAniState.Length)
            {
                return;
            }
            // Layer -1 with normalised time 0 restarts the named state from its beginning, even if
            // it is already playing.
            m_goLastLoseArrow.Play(LastLoseAniState[stateIdx], -1, 0.0f);
        }
        else
        { 
            m_goLastLoseArrow.gameObject.SetActive(false);
        }
    }

    public override bool IsPlayingLastLoseArrowAni()
    {
        // Reports playing only while the arrow object is active and the animator helper says its
        // animation is still running.
        if (m_goLastLoseArrow.gameObject.activeSelf && Help.IsAnimatorPlaying(m_goLastLoseArrow))
            return true;

        return false;
    }

    #region SpecialBlockTooltip

    /// <summary>
    /// The alpha tween's delay is set to the tooltip time minus 3 seconds, so the fade begins 3
    /// seconds before the stop that PlaySpecialBlockTooltip schedules. For example, a time of 5
    /// gives a delay of 2.
    /// </summary>
    void PlayTooltipTween()
    {
        m_tweenAlphaTooltip.delay = CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.SpecialBlockTooltipTime) - 3.0f;
        m_tweenAlphaTooltip.enabled = true;
        m_tweenAlphaTooltipGlow.enabled = true;
        m_tweenScaleTooltip.enabled = true;
        m_goSpecialBlockTooltipGlow.gameObject.SetActive(true);
        m_goSpecialBlockTooltip.SetActive(true);
    }

    void StopTooltipTween()
    {
        // The glow is moved back under the tooltip before the tooltip is hidden, because
        // PlaySpecialBlockTooltip reparents it onto a board block.
        m_goSpecialBlockTooltipGlow.parent = m_goSpecialBlockTooltip.transform;
        m_goSpecialBlockTooltip.SetActive(false);

        // Each tween is rewound and then disabled, so the next PlayTooltipTween starts it from the
        // first frame.
        m_tweenAlphaTooltip.ResetToBeginning();
        m_tweenAlphaTooltipGlow.ResetToBeginning();
        m_tweenScaleTooltip.ResetToBeginning();

        m_tweenAlphaTooltip.enabled = false;
        m_tweenAlphaTooltipGlow.enabled = false;
        m_tweenScaleTooltip.enabled = false;
    }


    public void PlaySpecialBlockTooltip()
    {
        // Skipped at the tutorial start, on the first turn of the GamePlay02 tutorial step, in
        // Test mode, when the block info is incomplete, and while a tooltip is already showing.
        if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.Begin)
            return;
        if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.GamePlay02 && GameStage.Inst.gameTurn == 0)
            return;
        if (GameStage.Inst.gameMode == GameMode.Test)
            return;
        if (m_specialBlockInfo.csvBlockInfo == null)
            return;
        if (m_specialBlockInfo.block == null)
            return;
        if (m_goSpecialBlockTooltip.activeSelf)
            return;

        int blockIndex = m_specialBlockInfo.csvBlockInfo.blockIndex;

        // Index 11 is handled as a paired hole: the block is cast to BlockBoxHole, and the tooltip
        // switches to the block found at its pair's position on the local board.
        if (blockIndex == 11)
        {
            BlockBoxHole blockBoxHole = (BlockBoxHole)(m_specialBlockInfo.block);
            if (null != blockBoxHole)
            {
                Vector2 pos = blockBoxHole.pairHole.posInBlockList;
                int x = (int)pos.x;
                int y = (int)pos.y;

                // The board is indexed row first, so y comes before x.
                m_specialBlockInfo = GameStage.Inst.blockListMySelf.list[y, x];
                blockIndex = m_specialBlockInfo.csvBlockInfo.blockIndex;
            }
        }

        string tooltip = string.Format(ExLocalization.Instance.GetString(Const.StringKey(m_specialBlockInfo.csvBlockInfo.blockTextKey)));

        //도착지점으로..
        Vector2 blockPos = m_specialBlockInfo.block.posInBlockList;
        // The glow is attached to the block's transform at that position so it follows the block;
        // the fixed local offset is applied after reparenting.
        m_goSpecialBlockTooltipGlow.parent = GameStage.Inst.blockListMySelf.list[(int)blockPos.y, (int)blockPos.x].block.transform;
        m_goSpecialBlockTooltipGlow.localPosition = new Vector2(57.5f, -57.5f);
        m_goSpecialBlockTooltipText.text = tooltip;

        PlayTooltipTween();

        // Records this block index as having shown its tooltip.
        UserData.Inst.userStuff.SetSpecialBlockTooltipUsed(blockIndex);

		// Indices 10 and 11 are recorded together, so showing either one marks both.
		if (blockIndex == 11)
			UserData.Inst.userStuff.SetSpecialBlockTooltipUsed(10);
		else if (blockIndex == 10)
			UserData.Inst.userStuff.SetSpecialBlockTooltipUsed(11);

        // Schedules the stop after the full tooltip time; PlayTooltipTween starts the fade 3
        // seconds earlier.
        Invoke("StopSpecialBlockTooltip", CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.SpecialBlockTooltipTime));
    }

    public void StopSpecialBlockTooltip()
    {
        if (m_goSpecialBlockTooltip != null)
        {
            StopTooltipTween();
        }
    }


    #endregion

    #region PressedSkillCardTooltip

    /// <summary>
    /// A non-null card shows the tooltip at the card's position. null hides it.
    /// </summary>
    public override void SetPressedSkillCardTooltip(SkillCard skillCard)
    {
        if (skillCard != null)
        {
            m_goTooltipSkillCard.SetActive(true);

            Vector3 pressedCardPos = skillCard.transform.position;
            // The card's world position is converted into the local space of the anchor's parent,
            // so setting localPosition places the anchor over the card.
            Vector3 pressedCardLocalPos = m_transTooltipSkillCardPos.parent.InverseTransformPoint(pressedCardPos);
            m_transTooltipSkillCardPos.transform.localPosition = pressedCardLocalPos;

            if (m_tooltipSkillCardSkillId != skillCard.skillData.skillId)
            {
                m_tooltipSkillCardSkillId = skillCard.skillData.skillId;

                m_goTooltipSkillCardName.SetKey( skillCard.skillData.nameKey.ToString() );
                m_goTooltipSkillCardText.SetKey( skillCard.skillData.statKey.ToString() );
                // The stat text takes four parameters, filled from the skill's parameters 0 to 3.
                m_goTooltipSkillCardText.SetParam( skillCard.skillData.GetParam(0).ToString(),
                                                    skillCard.skillData.GetParam(1).ToString(),
                                                    skillCard.skillData.GetParam(2).ToString(),
                                                    skillCard.skillData.GetParam(3).ToString() );
            }
            
        }
        else
        {
            m_goTooltipSkillCard.SetActive(false);
        }
    }

    #endregion

    #region TutorialComboAttack

    public void ShowTutorialComboAttack(bool isShow)
    {
        m_goTutorialComboAttack.SetActive( isShow );
    }

    #endregion
}
