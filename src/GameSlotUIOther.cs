/*
 * Runs the overlay for another player's slot: a seven-entry state indicator, the user id and flag,
 * a loading marker, a skill-use display, a game frame, a team icon and a last-lose tween. Awake
 * checks that the inspector arrays match the expected sizes and only logs when they do not. Init
 * resets every element to hidden and puts the shutter in Empty. Later calls set the user info,
 * then the frame and team icon from the slot layout, and then SetState moves the slot through its
 * states, keeping the frame-open object and the shutter in step with the indicator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


[System.Serializable]
public class GameSlotUIOther : GameSlotUI
{
    enum GameFrame
    { 
        FFA = 0,
        TeamMySelf,
        TeamEnemy,

        Max
    }

    enum TeamIcon
    { 
        None = -1,

        Blue = 0,
        Red,
        Yellow,
        Violet,

        Max
    }

    /// <summary>
    /// Number of entries m_goStateUI must hold; SetState walks this many entries.
    /// </summary>
    private const int StateCount = 7;

	public GameObject[]                 m_goStateUI;

    public GameObject                   m_goLoading;
    public GameObject                   m_goUserInfo;
	public UITexture                    m_goUserFlag;       
    public UILabel                      m_goUserId;

    public TweenController              m_goTweenBallShot;

    public SkillButton                  m_useSkillButton;
    public TweenAlpha[]                 m_goTweenWarning;

    public GameObject[]                 m_goGameFrame;

    public GameObject                   m_goGameTeamParent;
    public GameObject[]                 m_goGameTeam;

    public TweenController              m_goTweenLastLose;

    public TweenController tweenBallShot
    { 
        get { return m_goTweenBallShot; }
    }

    public TweenAlpha[] tweenWarning
    {
        get { return m_goTweenWarning; }
    }


    protected override void Awake()
    {
        base.Awake();

        // A wrong length is only logged; later loops can still index past a shorter array.
        if ( m_goStateUI.Length != StateCount )
        {
            Debug.LogError(string.Format("[GameSlot] Invalid m_goStateUI.Length {0}/{1}", m_goStateUI.Length, StateCount) );
        }

        if (m_goGameFrame.Length != (int)GameFrame.Max)
        {
            Debug.LogError(string.Format("[GameSlot] Invalid m_goGameFrame.Length {0}/{1}", m_goGameFrame.Length, (int)GameFrame.Max));
        }

        if (m_goGameTeam.Length != (int)TeamIcon.Max)
        {
            Debug.LogError(string.Format("[GameSlot] Invalid m_goGameTeam.Length {0}/{1}", m_goGameTeam.Length, (int)TeamIcon.Max));
        }
    }

    #region Init
    public override void Init( GameSlot gameSlot, Const.EffectType attackedDiscount, Const.EffectType attackedDiscountByCreateBlock )
	{
		base.Init( gameSlot, attackedDiscount, attackedDiscountByCreateBlock );

        // Stops any skill display still running from an earlier round before hiding the button.
        StopCoroutine("UpdateUseSkillList");
        m_useSkillButton.gameObject.SetActive(false);

        m_goLoading.SetActive(false);
        m_goTweenBallShot.gameObject.SetActive(false);

        for (int i = 0; i < m_goTweenWarning.Length; ++i )
        {
            m_goTweenWarning[i].gameObject.SetActive(false);
        }

        m_goFrameOpen.gameObject.SetActive(false);

        m_gameCloseShutter.SetState( GameCloseShutter.ShutterState.Empty, 0 );

        ResetLastLoseUI();
    }

    public void InitUserInfo( string userId, string countryCode )
    {
        // The literal "Empty" marks an unoccupied slot, which hides both the id and the flag.
        if (userId == "Empty")
        {
            m_goUserId.gameObject.SetActive(false);
            m_goUserFlag.gameObject.SetActive(false);
        }
        else
        {
            m_goUserId.gameObject.SetActive(true);
            m_goUserFlag.gameObject.SetActive(true);

            // The flag texture is loaded from the resource path Textures/Flags/ followed by the
            // country code.
            string path = string.Format( "Textures/Flags/{0}", countryCode );
            Texture resource = ResourceManager.Inst.LoadResource( path, typeof(Texture) ) as Texture;

            m_goUserFlag.mainTexture = resource;
            m_goUserId.text           = userId;
        }
    }

    public void SetLoading( bool isLoading )
    {
        m_goLoading.SetActive( isLoading );
    }
    #endregion

	#region SkillEffect
    /// <summary>
    /// Turns on only the indicator whose index equals the state's integer value. Empty also clears
    /// the shutter; Win hides the frame-open object; Lose shows the rank shutter unless a Win or
    /// Lose shutter is already set; every other state shows the frame-open object and sets the
    /// shutter to None.
    /// </summary>
    public void SetState(GameSlot.State state, int rank)
    {
        for (int i = 0; i < StateCount; ++i)
        {
            m_goStateUI[i].SetActive(i == (int)state);
        }

        if ( state == GameSlot.State.Empty )
        {
            m_goFrameOpen.gameObject.SetActive(false);
            m_gameCloseShutter.SetState( GameCloseShutter.ShutterState.Empty, 0 );
        }
        else if ( state == GameSlot.State.Win )
        {
            m_goFrameOpen.gameObject.SetActive(false);
        }
        else if ( state == GameSlot.State.Lose )
        {
            m_goFrameOpen.gameObject.SetActive(false);
            if ( m_gameCloseShutter.state != GameCloseShutter.ShutterState.Win && m_gameCloseShutter.state != GameCloseShutter.ShutterState.Lose )
                m_gameCloseShutter.SetState( GameCloseShutter.ShutterState.Rank, rank );
        }
        else
        {
            m_goFrameOpen.gameObject.SetActive(true);
            m_gameCloseShutter.SetState(GameCloseShutter.ShutterState.None, 0);
        }

        m_goGameTeamParent.gameObject.SetActive( state != GameSlot.State.Empty );
        m_goUserInfo.gameObject.SetActive( state != GameSlot.State.Empty );
    }


    
    /// <summary>
    /// Copies the list before starting the coroutine, so later changes to the caller's list do not
    /// affect the display already running. An empty list just hides the button.
    /// </summary>
    public void UseSkill(List<SkillData> skillDataList)
    {
        if (skillDataList.Count > 0 )
        {
            List<SkillData> list = new List<SkillData>();
            for (int i = 0; i < skillDataList.Count; ++i)
            {
                list.Add(skillDataList[i]);
            }

            StopCoroutine("UpdateUseSkillList");
            StartCoroutine("UpdateUseSkillList", list);
        }
        else
        {
            m_useSkillButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows each skill for one interval, marks it used for another interval, then hides it. Each
    /// interval is 1 divided by the number of skills, so the whole run lasts 2 seconds. For
    /// example, 4 skills give 0.25 seconds per interval and 0.5 seconds per skill.
    /// </summary>
    private IEnumerator UpdateUseSkillList(List<SkillData> skillDataList)
    {
        float duration = 1.0f;
        if (skillDataList.Count > 0)
        {
            duration = 1.0f / skillDataList.Count;
        }

        for (int i = 0; i < skillDataList.Count; ++i)
        {
            m_useSkillButton.gameObject.SetActive(true);
            m_useSkillButton.InitSkill(0, skillDataList[i] );

            yield return new WaitForSeconds(duration);
            m_useSkillButton.SetUsed();
            yield return new WaitForSeconds(duration);

            m_useSkillButton.gameObject.SetActive(false);
        }
    }
    #endregion

	#region shutter
    /// <summary>
    /// All four FFA layouts use the FFA frame and a shutter for the enemy side. Team4 picks the
    /// own-team or enemy frame. Any other layout keeps frame index 0 and leaves the shutter
    /// untouched.
    /// </summary>
    public override void InitGameFrame(GameSlotType.SlotType slotType, bool isTeamMySelf)
    {
        int frameIdx = 0;
        switch (slotType)
        {
            case GameSlotType.SlotType.FFA1:
            case GameSlotType.SlotType.FFA2:
            case GameSlotType.SlotType.FFA3:
            case GameSlotType.SlotType.FFA4:
                frameIdx = (int)GameFrame.FFA;
                m_gameCloseShutter.Init(false, true);
                break;

            case GameSlotType.SlotType.Team4:
                frameIdx = isTeamMySelf ? (int)GameFrame.TeamMySelf : (int)GameFrame.TeamEnemy;
                m_gameCloseShutter.Init(false, isTeamMySelf);
                break;
        }

        // [highlight] 프레임 변경
        for (int i = 0; i < (int)GameFrame.Max; ++i)
        {
            m_goGameFrame[i].SetActive(frameIdx == i);
        }
    }

    /// <summary>
    /// Chooses one team icon colour for the layout. FFA1 and FFA2 use Red. FFA3 and FFA4 use Violet
    /// for other-slot index 0, Red for index 1 and Yellow for any other index. Team4 uses Blue for
    /// the own team and Red for enemies. Any other layout keeps index 0, which is Blue.
    /// </summary>
    public void InitTeamIcon(GameSlotType.SlotType slotType, bool isTeamMySelf, int gameSlotOtherIdx)
    { 
        int teamIconIdx = 0;
        switch (slotType)
        {
            case GameSlotType.SlotType.FFA1:
            case GameSlotType.SlotType.FFA2:
                teamIconIdx = (int)TeamIcon.Red;
                break;
            case GameSlotType.SlotType.FFA3:
            case GameSlotType.SlotType.FFA4:
                if (gameSlotOtherIdx == 0)
                {
                    teamIconIdx = (int)TeamIcon.Violet;
                }
                else if (gameSlotOtherIdx == 1)
                {
                    teamIconIdx = (int)TeamIcon.Red;
                }
                else
                {
                    teamIconIdx = (int)TeamIcon.Yellow;
                }
                break;

            case GameSlotType.SlotType.Team4:
                teamIconIdx = isTeamMySelf ? (int)TeamIcon.Blue : (int)TeamIcon.Red;
                break;
        }

        for (int i = 0; i < (int)TeamIcon.Max; ++i)
        {
            m_goGameTeam[i].SetActive(teamIconIdx == i);
        }
    }
	#endregion

    #region LastLose
    private void ResetLastLoseUI()
    {
        m_goTweenLastLose.gameObject.SetActive(false);
    }

    /// <summary>
    /// Showing reactivates the tween and replays its open animation; hiding only deactivates it.
    /// </summary>
    public void SetShowLastLoseUI(bool show)
    { 
        if (show)
        {
            m_goTweenLastLose.gameObject.SetActive(true);
            m_goTweenLastLose.PlayTweenOpenAnim();
        }
        else
        { 
            m_goTweenLastLose.gameObject.SetActive(false);
        }
    }
    #endregion

}
