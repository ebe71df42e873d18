/*
 * Runs the skill inventory page. It builds two skill grids from the skill table, one for owned
 * skills and one for skills not yet purchased, and sizes the scroll background to fit them.
 * Selecting a skill fills a sliding info panel through SelectSkillInfo and moves it with
 * SetSkillInfoMoveState, whose state indexes parallel arrays of TweenPosition components. Pressing
 * equip sets a flag, so the next slot click runs a short delayed coroutine that writes that slot.
 * Slot changes set m_isModified, and leaving the page saves locally, and also to the server when
 * the user data asks for it. A tutorial state machine blocks most clicks until the tutorial skill
 * has been levelled up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PageSkill : PageListPage
{
    /// <summary>
    /// Set in Awake and never cleared here, so it refers to the most recently awakened instance.
    /// </summary>
    private static PageSkill m_inst;
    public static PageSkill Inst { get { return m_inst; } }

    /// <summary>
    /// Each value from Init to DisableFromEnable (0 to 4) indexes both tween arrays, so Max (5) is
    /// the tween count Awake expects on each move target. Invalid is used only as the starting
    /// value and is never passed to SetSkillInfoMoveState.
    /// </summary>
    private enum SkillInfoMoveState
    {
        Invalid = -1,

        Init,

        Enable,
        Equip,

        DisableFromEquip,
        DisableFromEnable,

        Max
    }

    public UIPanel m_goScrollPanel;
    /// <summary>
    /// Scroll panel position captured in Awake; InitScrollView springs the panel back to it when
    /// the page is left.
    /// </summary>
    private Vector3 m_panelPos;
    public UIScrollView m_goScrollView;

    public GameObject m_prefabInvenSkill;

    public InvenSkillList m_invenSkillList;
    public InvenSkillList m_invenSkillListDisable;
    public GameObject m_goInvenSkillListDisableParent;

    public GameObject[] m_goInvenSkillBgTile;
    /// <summary>
    /// Pixel sizes used by InitInvenSkill: a fixed extra height below the lists, an outline margin,
    /// and the gap between the owned and not-purchased grids.
    /// </summary>
    const int InvenSkillListDefaultHeight = 150;
    const int InvenSkillListOutline = 4;
    const int InvenSkillListGabHeight = 54;
    public UISprite m_goBgInvenSkill;
    public UISprite m_goBgInvenSkillOutline;
    public GameObject m_goBgBottomForScroll;

    /// <summary>
    /// One TweenPosition per move state, in the order GetComponents returns them from the move
    /// target objects.
    /// </summary>
    private TweenPosition[] m_tweenSkillInfoMove;
    private TweenPosition[] m_tweenFocusSkillSlotMove;

    // ------------------------

    public SkillSlot[] m_goSkillSlotList;
    /// <summary>
    /// True from the equip button until a slot is chosen or the panel is closed. While it is set, a
    /// slot click equips the selected skill instead of opening the skill already in that slot.
    /// </summary>
    private bool m_equippingSkillSlot;

    public GameObject m_goFocusSkillSlot;
    public GameObject m_goFocusSkillSlotMoveTarget;
    public SkillSlot[] m_goFocusSkillSlotList;
    public GameObject m_goFocusSkillSlotArrow;
    public TweenController[] m_goFocusSkillSlotTween;
    public FocusSkillChangeAni[] m_goFocusSkillChangeAni;

    // skill info -------------------
    public GameObject m_goSkillInfo;
    public GameObject m_goSkillInfoMoveTarget;
    public GameObject m_goSkillInfoCutParent;
    private GameObject m_skillInfoCut;

    public UILabel m_goSkillInfoName;
    public GameObject[] m_goSkillInfoGrade;
    public UILabel m_goSkillInfoLevel;
    public UILabel m_goSkillInfoCount;
    public UISprite m_goSkillInfoGauge;

    public GameObject m_goSkillInfoCurrStatLv;
    public UILabel m_goSkillInfoCurrStat;
    public UILabel[] m_goSkillInfoCurrLv;
    public GameObject[] m_goSkillInfoCurrLvPos;

    public GameObject m_goSkillInfoNext;
    public GameObject m_goSkillInfoNextStatLv;
    public UILabel m_goSkillInfoNextStat;
    public UILabel[] m_goSkillInfoNextLv;
    public GameObject[] m_goSkillInfoNextLvPos;

    public UILabel[] m_goSkillInfoLevelUpPrice;
    public GameObject m_goSkillInfoLevelUp;
    public GameObject m_goSkillInfoLevelUpDisable;
    public GameObject m_goSkillInfoEquip;
    public GameObject m_goSkillInfoEquipDisable;

    public UIGrid m_goSkillInfoGrid;
    public GameObject m_goSkillInfoBtHelp;
    public GameObject m_goSkillInfoBtTooltip;

    public GameObject m_goTooltipDisableSkillSpecial;
    /// <summary>
    /// Time.time at which the stage-mode tooltip hides; 0 means no tooltip is pending.
    /// </summary>
    private float m_tooltipDisableSkillSpecialTime;
    private const float TooltipDisableSkillSpecial = 2f;

    /// <summary>
    /// Starts as Invalid so the first SetSkillInfoMoveState(Init) is not skipped by its same-state
    /// check.
    /// </summary>
    private SkillInfoMoveState m_skillInfoState = SkillInfoMoveState.Invalid;
    private SkillData m_selectedSkillData;
    /// <summary>
    /// Set when a slot assignment changes; SetPageMyself(false) saves the data and clears it.
    /// </summary>
    private bool m_isModified;

    public GameObject m_goTestVersionBtLevelDown;
    public GameObject m_goTestVersionBtAddCard;


    // -------------------
    private enum TutorialSkillLvUp
    {
        None = -1,                  // 평상시
        SelectSkill,                // 튜토리얼용 스킬 하이라이트 및 두번째 강조 클릭 가능상태
        ShowSkillInfo,              // 두번째 강조 알려준 상태
        LevelUp,                    // 강화 버튼 강조 클릭 가능상태
    }
    public GameObject m_goTutorial;
    public GameObject m_goTutorialSelectSkill;
    public GameObject m_goTutorialLevelUp;
    public GameObject m_goTutorialSelectSkillParent;
    public UILabel m_goTutorialLevelUpPrice;
    public TweenController[] m_goTutorialLevelUpEffect;
    public TweenController[] m_goTutorialSelectSkillEffect;
    /// <summary>
    /// Tutorial copy of an inventory cell, created once under the tutorial parent and reused on
    /// later tutorial entries.
    /// </summary>
    private InvenSkill m_goTutorialSelectSkillInven;
    /// <summary>
    /// Tutorial progress moves from SelectSkill to ShowSkillInfo (tutorial skill clicked), then to
    /// LevelUp (info panel finished sliding in), then back to None (level-up pressed).
    /// </summary>
    private TutorialSkillLvUp m_tutorialLvUp = TutorialSkillLvUp.None;


    private void Awake()
    {
        m_inst = this;

        // SetSkillInfoMoveState indexes this array by state, so a target with fewer than Max
        // tweens is reported here and would go out of range there.
        m_tweenSkillInfoMove = m_goSkillInfoMoveTarget.GetComponents<TweenPosition>();
        if (m_tweenSkillInfoMove.Length != (int)SkillInfoMoveState.Max)
        {
            Debug.LogError(string.Format("[PageSkill] Error m_tweenSkillInfoMove.Length != (int)SkillInfoMoveState.Max {0}/{1}",
                m_tweenSkillInfoMove.Length, (int)SkillInfoMoveState.Max));
        }
        m_tweenFocusSkillSlotMove = m_goFocusSkillSlotMoveTarget.GetComponents<TweenPosition>();
        if (m_tweenFocusSkillSlotMove.Length != (int)SkillInfoMoveState.Max)
        {
            Debug.LogError(string.Format("[PageSkill] Error m_tweenFocusSkillSlotMove.Length != (int)SkillInfoMoveState.Max {0}/{1}",
                m_tweenFocusSkillSlotMove.Length, (int)SkillInfoMoveState.Max));
        }
        // Stored before any scrolling so the page always returns to its authored scroll position.
        m_panelPos = m_goScrollPanel.transform.localPosition;

        // The test buttons are destroyed at startup, so they never appear on this page.
        NGUITools.DestroyImmediate(m_goTestVersionBtLevelDown);
        NGUITools.DestroyImmediate(m_goTestVersionBtAddCard);
    }

    /// <summary>
    /// Yields one frame, then resets the scroll view and springs the panel back to the stored
    /// position with strength 35.
    /// </summary>
    private IEnumerator InitScrollView()
    {
        yield return null;

        m_goScrollView.ResetPosition();
        SpringPanel.Begin(m_goScrollPanel.gameObject, m_panelPos, 35f);
    }

    /// <summary>
    /// Slots, inventory and change animations are rebuilt on each enable. InitSkillInfo forces the
    /// Init move state, which hides the info panel.
    /// </summary>
    void OnEnable()
    {
        InitSkillSlot();
        InitInvenSkill();
        InitSkillInfo();
        InitSkillChangeAni();
    }

    private void InitSkillChangeAni()
    {
        // Walks UserData.SkillSlotCount entries, so m_goFocusSkillChangeAni must have at least
        // that many elements.
        for (int i = 0; i < UserData.SkillSlotCount; i++)
        {
            m_goFocusSkillChangeAni[i].gameObject.SetActive(false);
        }
    }

    private void InitSkillInfo()
    {
        m_equippingSkillSlot = false;
        // Init hides m_goSkillInfo and replays the Init tweens on both move targets.
        SetSkillInfoMoveState(SkillInfoMoveState.Init);

        m_goSkillInfoBtHelp.SetActive(Content.isEnableSkillPreview);
        // Re-lays the button grid after the help button's visibility changes.
        m_goSkillInfoGrid.Reposition();
    }

    /// <summary>
    /// Hides the tooltip on the first frame past its deadline. For example, shown at Time.time 10,
    /// it hides on the first frame after 12.
    /// </summary>
    private void LateUpdate()
    {
        // disable skill info tooltip in stage mode
        if (m_tooltipDisableSkillSpecialTime > 0f)
        {
            if (Time.time > m_tooltipDisableSkillSpecialTime)
            {
                ResetTooltipInStageMode();
            }
        }
    }

    /// <summary>
    /// Refreshes slots and inventory but, unlike OnEnable, closes the panel with its reverse tween
    /// instead of snapping it to Init.
    /// </summary>
    public override void Reload()
    {
        base.Reload();

        InitSkillSlot();
        InitInvenSkill();
        InitSkillChangeAni();
        OnClickedEmptySpace();
    }

    /// <summary>
    /// With myself true, the page is being entered: the modified flag is cleared and the tutorial
    /// starts if the user is at the skill level-up step. With false, the page is being left: the
    /// scroll is reset, pending changes are saved and the panel is closed.
    /// </summary>
    public override void SetPageMyself(bool myself)
    {
        base.SetPageMyself(myself);

        if (myself)
        {
            m_isModified = false;

            if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.LobbySkillLevelUp)
            {
                m_tutorialLvUp = TutorialSkillLvUp.SelectSkill;
            }
            else
            {
                m_tutorialLvUp = TutorialSkillLvUp.None;
            }
            InitTutorialUI();
        }
        else
        {
            // Started by name, so StopCoroutine with the same name could cancel it.
            StartCoroutine("InitScrollView");

            if (m_isModified)
            {
                // isModifiedNormal decides whether the save also goes to the server; otherwise it
                // is saved locally only.
                if (UserData.Inst.isModifiedNormal)
                {
                    UserData.Inst.Save();
                    UserData.Inst.SaveToServer();
                }
                else
                {
                    UserData.Inst.Save();
                }
                m_isModified = false;
            }

            OnClickedEmptySpace();
        }
    }

    /// <summary>
    /// Refreshes the slot widgets, then hides the focus-slot overlay that the move tweens show.
    /// </summary>
    private void InitSkillSlot()
    {
        UpdateSkillSlotUI();
        m_goFocusSkillSlot.SetActive(false);
    }

    /// <summary>
    /// Sorts every skill in the table by the user's status for it. Anything not marked NoPurchased
    /// goes into the owned grid, and the rest go into the not-purchased grid, in dictionary order.
    /// </summary>
    private void InitInvenSkill()
    {
        List<SkillData> currList = new List<SkillData>();
        List<SkillData> nextList = new List<SkillData>();

        foreach (KeyValuePair<int, CSVSkillInfo> _kvp in CSVManager.Inst.skillInfo)
        {
            CSVSkillInfo _td = _kvp.Value;
            int _skillId = _td.key;

            SkillData _skillData = null;
            Const.InvenSkillStatus _status = UserData.Inst.GetInvenSkillStatus(_skillId, out _skillData);
            if (_status != Const.InvenSkillStatus.NoPurchased)
            {
                currList.Add(_skillData);
            }
            else
            {
                nextList.Add(_skillData);
            }
        }

        m_invenSkillList.LoadSkillList(currList, m_prefabInvenSkill, m_goScrollView, this);
        m_invenSkillListDisable.LoadSkillList(nextList, m_prefabInvenSkill, m_goScrollView, this);

        // scroll view
        float contentsHeightInward = m_invenSkillList.GetHeight() + m_invenSkillListDisable.GetHeight() + InvenSkillListGabHeight + InvenSkillListDefaultHeight;
        // The inner height is both grids, plus the gap and the fixed extra height. For example,
        // grids of 300 and 200 give 300+200+54+150 = 704, and 708 with the 4-pixel outline.
        float contentsHeightOutward = contentsHeightInward + InvenSkillListOutline;

        // Divides by the sprite's local Y scale so its scaled height matches the computed height.
        // With a scale of 2, the 704 example gives a sprite height of 352.
        m_goBgInvenSkill.height = (int)(contentsHeightInward / m_goBgInvenSkill.transform.localScale.y);
        m_goBgInvenSkillOutline.height = (int)(contentsHeightOutward / m_goBgInvenSkillOutline.transform.localScale.y);
        // Places the bottom marker at the end of the content, y = -704 in the example.
        m_goBgBottomForScroll.transform.localPosition = new Vector3(0, -contentsHeightInward, 0);
        // The not-purchased grid starts below the owned grid and the gap, y = -(300+54) = -354 in
        // the example.
        m_goInvenSkillListDisableParent.transform.localPosition = new Vector3(0, -m_invenSkillList.GetHeight() - InvenSkillListGabHeight, 0);

        // background
        for (int i = 0; i < m_goInvenSkillBgTile.Length; i++)
        {
            m_goInvenSkillBgTile[i].gameObject.SetActive(false);
        }

        // Stripes the rows of both grids with background tiles. Rows are numbered across both
        // grids, even rows are skipped, and odd row i uses tile i/2. For example, with 3 owned
        // rows and 2 others, row 1 gets tile 0 at -1 cell height. Row 3 is the first row of the
        // second grid, so it gets tile 1 at -(3 owned cells + 54).
        int countCurr = m_invenSkillList.GetLineCount();
        int countNext = m_invenSkillListDisable.GetLineCount();
        int countTotal = countCurr + countNext;
        Vector3 vPos = Vector3.zero;
        for (int i = 0; i < countTotal; i++)
        {
            int iIdx = i / 2;
            // Checked before even rows are skipped, so at most 2 × tile count rows are handled;
            // further rows are logged and left without tiles.
            if (iIdx >= m_goInvenSkillBgTile.Length)
            {
                Debug.LogError(string.Format("[PageSkill] Check m_goInvenSkillBgTile.Length {0}/{1}", m_goInvenSkillBgTile.Length, countTotal / 2));
                break;
            }

            if (i % 2 == 0)
            {
                continue;
            }
            else
            {
                if (i >= countCurr)
                {
                    vPos.y = -(countCurr * m_invenSkillList.GetCellHeight() + InvenSkillListGabHeight +
                        (i - countCurr) * m_invenSkillListDisable.GetCellHeight());
                }
                else
                {
                    vPos.y = -(i * m_invenSkillList.GetCellHeight());
                }

                m_goInvenSkillBgTile[iIdx].transform.localPosition = vPos;
                m_goInvenSkillBgTile[iIdx].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Level-up is free during the lobby skill level-up tutorial step; otherwise the price comes
    /// from the table by grade and current level.
    /// </summary>
    private int GetSkillLevelUpPrice(Const.SkillGrade grade, int currLevel)
    {
        int skillUpPrice = 0;
        if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.LobbySkillLevelUp)
        {
            skillUpPrice = 0;
        }
        else
        {
            skillUpPrice = CSVManager.Inst.GetSkillLevelUpPrice(grade, currLevel);
        }
        return skillUpPrice;
    }

    /// <summary>
    /// Fills the info panel for a skill and marks it selected in both grids; does nothing if the
    /// user data has no SkillData for the id. The cut-in prefab is rebuilt only when the selected
    /// skill id changes, so reselecting the same skill keeps the existing instance.
    /// </summary>
    public void SelectSkillInfo(int skillId)
    {
        SkillData _skillData = null;
        Const.InvenSkillStatus _status = UserData.Inst.GetInvenSkillStatus(skillId, out _skillData);
        if (_skillData == null)
        {
            return;
        }

        if (m_selectedSkillData == null || m_selectedSkillData.skillId != skillId)
        {
            if(_skillData.csv == null)
            {
                m_goSkillInfoCutParent.gameObject.SetActive(false);
            }
            else
            {
                m_goSkillInfoCutParent.gameObject.SetActive(true);
                if(m_skillInfoCut != null)
                {
                    // The previous cut-in is destroyed before a new one is added, so at most one
                    // sits under the parent.
                    NGUITools.DestroyImmediate(m_skillInfoCut);
                    m_skillInfoCut = null;
                }
                if(_skillData.csv.prefabInfoCut != null)
                {
                    m_skillInfoCut = NGUITools.AddChild(m_goSkillInfoCutParent, _skillData.csv.prefabInfoCut);
                }
            }
        }
        m_selectedSkillData = _skillData;

        m_invenSkillList.UpdateSelected(_skillData.skillId);
        m_invenSkillListDisable.UpdateSelected(_skillData.skillId);

        m_goSkillInfoBtTooltip.SetActive(_skillData.csv.isLockedInStageMode);

        // name 스킬 이름
        m_goSkillInfoName.SetKey(_skillData.nameKey.ToString());

        // grade 스킬 등급
        for (int i = 0; i < (int)Const.SkillGrade.Max; i++)
        {
            // Turns on only the grade icon whose index equals the skill's grade; the array needs
            // one entry per grade up to SkillGrade.Max.
            m_goSkillInfoGrade[i].SetActive(i == _skillData.grade);
        }

        // 레벨
        m_goSkillInfoLevel.SetParam(_skillData.level);

        // count / m_goSkillInfoGauge
        if (_skillData.isLevelMax)
        {
            // At max level, the count shows the full span of the last level as complete. For
            // example, thresholds of 10 (level-1) and 30 (level) show 20 and 20, with a full
            // gauge.
            int limitCountCurrent = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)_skillData.grade, _skillData.level - 1);
            int limitCountNext = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)_skillData.grade, _skillData.level);
            int countNow = limitCountNext - limitCountCurrent;
            int countMax = limitCountNext - limitCountCurrent;

            m_goSkillInfoCount.SetParam(countMax, countNow);
            m_goSkillInfoGauge.fillAmount = 1f;
        }
        else
        {
            // level.xx 카드 XX개
            int limitCountCurrent = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)_skillData.grade, _skillData.level);
            int limitCountNext = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)_skillData.grade, _skillData.level + 1);

            // Progress within the current level. For example, thresholds of 10 (level) and 30
            // (level+1) with 25 cards show 15 of 20, and the gauge is 0.75.
            int countNow = _skillData.count - limitCountCurrent;
            int countMax = limitCountNext - limitCountCurrent;
            m_goSkillInfoCount.SetParam(countNow, countMax);
            // Min caps the gauge at full when the card count passes the next threshold, and a zero
            // span also shows a full gauge, which avoids dividing by zero.
            m_goSkillInfoGauge.fillAmount = Mathf.Min(1f, countMax > 0 ? 1f * countNow / countMax : 1f);
        }

        // 현재 상태
        m_goSkillInfoCurrStat.SetKey(_skillData.statKey.ToString());
        m_goSkillInfoCurrStat.SetParam(_skillData.GetParam(0).ToString(), _skillData.GetParam(1).ToString(),
            _skillData.GetParam(2).ToString(), _skillData.GetParam(3).ToString());

        for (int i = 0; i < m_goSkillInfoCurrLv.Length; i++)
        {
            m_goSkillInfoCurrLv[i].SetParam(m_selectedSkillData.level);
        }
        // The line count of the rendered stat text picks which level-label position is active. Two
        // lines activate entry 1; if there are more lines than entries, none is active.
        string[] _strSplit = m_goSkillInfoCurrStat.processedText.Split(new[] { '\n' });
        int _nCount = _strSplit.Length;
        for (int i = 0; i < m_goSkillInfoCurrLvPos.Length; i++)
        {
            m_goSkillInfoCurrLvPos[i].SetActive((i + 1) == _nCount);
        }

        // 업그레이드 가격
        if (!_skillData.isLevelMax)
        {
            // Prices are updated only below max level; at max level the labels keep their previous
            // text, and the level-up button is disabled below.
            int _nPrice = GetSkillLevelUpPrice((Const.SkillGrade)_skillData.grade, _skillData.level);
            for (int i = 0; i < m_goSkillInfoLevelUpPrice.Length; i++)
            {
                m_goSkillInfoLevelUpPrice[i].SetParam(_nPrice);
            }

            m_goTutorialLevelUpPrice.SetParam(_nPrice);
        }

        // stat
        switch (_status)
        {
            // The status decides which buttons are live and whether the next-level preview shows.
            // A skill that is not purchased can neither level up nor equip.
            case Const.InvenSkillStatus.NoPurchased:
                m_goSkillInfoLevelUp.SetActive(false);
                m_goSkillInfoLevelUpDisable.SetActive(true);
                m_goSkillInfoEquip.SetActive(false);
                m_goSkillInfoEquipDisable.SetActive(true);
                m_goSkillInfoNext.SetActive(false);
                break;
            // Level-up is live once the card count reaches the next level's requirement. Equip is
            // disabled for this status, and the next-level stats come from a throwaway SkillData
            // at level+1 with a count of 0.
            case Const.InvenSkillStatus.LevelUpAndEquip:
                if (_skillData != null)
                {
                    if (m_selectedSkillData.count >= m_selectedSkillData.GetSkillCountForNextLevel())
                    {
                        m_goSkillInfoLevelUp.SetActive(true);
                        m_goSkillInfoLevelUpDisable.SetActive(false);
                    }
                    else
                    {
                        m_goSkillInfoLevelUp.SetActive(false);
                        m_goSkillInfoLevelUpDisable.SetActive(true);
                    }
                    m_goSkillInfoEquip.SetActive(false);
                    m_goSkillInfoEquipDisable.SetActive(true);

                    SkillData _skillDataNext = new SkillData();
                    _skillDataNext.Init(_skillData.skillId, 0, _skillData.level + 1);

                    m_goSkillInfoNext.SetActive(true);
                    for (int i = 0; i < m_goSkillInfoNextLv.Length; i++)
                    {
                        m_goSkillInfoNextLv[i].SetParam(_skillDataNext.level);
                    }
                    m_goSkillInfoNextStat.SetKey(_skillDataNext.statKey.ToString());
                    m_goSkillInfoNextStat.SetParam(_skillDataNext.GetParam(0).ToString(), _skillDataNext.GetParam(1).ToString(),
                        _skillDataNext.GetParam(2).ToString(), _skillDataNext.GetParam(3).ToString());

                    _strSplit = m_goSkillInfoNextStat.processedText.Split(new[] { '\n' });
                    _nCount = _strSplit.Length;
                    for (int i = 0; i < m_goSkillInfoNextLvPos.Length; i++)
                    {
                        m_goSkillInfoNextLvPos[i].SetActive((i + 1) == _nCount);
                    }
                }
                break;
            // Same as the equipped case above, except the equip button is live.
            case Const.InvenSkillStatus.LevelUpAndUnequip:
                if (_skillData != null)
                {
                    if (m_selectedSkillData.count >= m_selectedSkillData.GetSkillCountForNextLevel())
                    {
                        m_goSkillInfoLevelUp.SetActive(true);
                        m_goSkillInfoLevelUpDisable.SetActive(false);
                    }
                    else
                    {
                        m_goSkillInfoLevelUp.SetActive(false);
                        m_goSkillInfoLevelUpDisable.SetActive(true);
                    }
                    m_goSkillInfoEquip.SetActive(true);
                    m_goSkillInfoEquipDisable.SetActive(false);

                    SkillData _skillDataNext = new SkillData();
                    _skillDataNext.Init(_skillData.skillId, 0, _skillData.level + 1);

                    m_goSkillInfoNext.SetActive(true);
                    for (int i = 0; i < m_goSkillInfoNextLv.Length; i++)
                    {
                        m_goSkillInfoNextLv[i].SetParam(_skillDataNext.level);
                    }
                    m_goSkillInfoNextStat.SetKey(_skillDataNext.statKey.ToString());
                    m_goSkillInfoNextStat.SetParam(_skillDataNext.GetParam(0).ToString(), _skillDataNext.GetParam(1).ToString(),
                        _skillDataNext.GetParam(2).ToString(), _skillDataNext.GetParam(3).ToString());

                    _strSplit = m_goSkillInfoNextStat.processedText.Split(new[] { '\n' });
                    _nCount = _strSplit.Length;
                    for (int i = 0; i < m_goSkillInfoNextLvPos.Length; i++)
                    {
                        m_goSkillInfoNextLvPos[i].SetActive((i + 1) == _nCount);
                    }
                }
                break;
            // At max level there is no next-level preview and level-up stays disabled; equip
            // follows the equipped/unequipped status.
            case Const.InvenSkillStatus.LevelMaxAndEquip:
                m_goSkillInfoLevelUp.SetActive(false);
                m_goSkillInfoLevelUpDisable.SetActive(true);
                m_goSkillInfoEquip.SetActive(false);
                m_goSkillInfoEquipDisable.SetActive(true);
                m_goSkillInfoNext.SetActive(false);
                break;
            case Const.InvenSkillStatus.LevelMaxAndUnequip:
                m_goSkillInfoLevelUp.SetActive(false);
                m_goSkillInfoLevelUpDisable.SetActive(true);
                m_goSkillInfoEquip.SetActive(true);
                m_goSkillInfoEquipDisable.SetActive(false);
                m_goSkillInfoNext.SetActive(false);
                break;
            default:
                Debug.LogError("[PageSkill] Invalid status : " + _status);
                break;
        }
    }

    /// <summary>
    /// Plays the slot change animation, waits 0.4 s, then writes the slot, refreshes the UI and
    /// clears equip mode.
    /// </summary>
    private IEnumerator CoUpdateEquipSkill(int index)
    {
        m_goFocusSkillChangeAni[index].gameObject.SetActive(true);
        m_goFocusSkillChangeAni[index].Init(m_selectedSkillData);

        // Copied before the wait so the slot gets the skill that was selected at click time, even
        // if the selection is cleared during the delay.
        SkillData currSkillData = m_selectedSkillData;
        yield return new WaitForSeconds(0.4f);

        // The skill previously in the slot (-1 when empty) has its inventory cell refreshed so it
        // no longer shows as equipped.
        int skillIdBack = UserData.Inst.GetSkillSlot(index);

        UserData.Inst.SetSkillSlot(index, currSkillData.skillId);
        m_isModified = true;
        UpdateSkillUI(currSkillData.skillId);
        if (skillIdBack != -1)
        {
            UpdateInvenSkillUI(skillIdBack);
        }

        SelectSkillInfo(currSkillData.skillId);
        m_goFocusSkillSlotArrow.SetActive(false);
        m_equippingSkillSlot = false;
    }

    /// <summary>
    /// Ignored while any tutorial step is active. In equip mode, clicks are dropped while a change
    /// animation plays, so equip coroutines cannot overlap. Otherwise the click opens the skill
    /// already in the slot.
    /// </summary>
    public void OnClickedSkillSlot(int index)
    {
        if (m_tutorialLvUp != TutorialSkillLvUp.None)
        {
            return;
        }

        if (m_equippingSkillSlot)
        {
            if (m_selectedSkillData == null)
            {
                Debug.LogError("[PageSkill] Invalid m_selectedSkillData");
                return;
            }

            for (int i = 0; i < UserData.SkillSlotCount; i++)
            {
                if (m_goFocusSkillChangeAni[i].isPlaying)
                {
                    return;
                }
            }
            // Started by name with the slot index as its argument.
            StartCoroutine("CoUpdateEquipSkill", index);
        }
        else
        {
            int skillId = UserData.Inst.GetSkillSlot(index);
            if (skillId == -1)
            {
                return;
            }

            // While the panel is in the Equip position, clicking an equipped slot does not switch
            // the panel to that skill.
            if (m_skillInfoState == SkillInfoMoveState.Equip)
            {
                // 장착 삭제 금지
                return;
            }

            OnClickedInvenSkill(skillId);
        }
    }

    /// <summary>
    /// During the SelectSkill tutorial step, only the tutorial skill id is accepted, and it
    /// advances the tutorial. Later tutorial steps ignore inventory clicks until the tutorial ends.
    /// </summary>
    public void OnClickedInvenSkill(int skillId)
    {
        if (m_tutorialLvUp == TutorialSkillLvUp.SelectSkill)
        {
            int skillTutorialId = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.TutorialCardPack01_SkillType00);
            if (skillId != skillTutorialId)
            {
                return;
            }
            m_tutorialLvUp = TutorialSkillLvUp.ShowSkillInfo;
            InitTutorialUI();
        }
        else if (m_tutorialLvUp != TutorialSkillLvUp.None)
        {
            return;
        }

        SelectSkillInfo(skillId);
        SetSkillInfoMoveState(SkillInfoMoveState.Enable);
    }

    /// <summary>
    /// Plays the reverse tween that matches where the panel is (Enable or Equip), then clears the
    /// selection (-1 marks none in both grids), leaves equip mode and resets every change
    /// animation.
    /// </summary>
    public void OnClickedEmptySpace()
    {
        if (m_skillInfoState == SkillInfoMoveState.Enable)
        {
            SetSkillInfoMoveState(SkillInfoMoveState.DisableFromEnable);
        }
        else if(m_skillInfoState == SkillInfoMoveState.Equip)
        {
            SetSkillInfoMoveState(SkillInfoMoveState.DisableFromEquip);
        }

        m_selectedSkillData = null;
        m_invenSkillList.UpdateSelected(-1);
        m_invenSkillListDisable.UpdateSelected(-1);

        m_equippingSkillSlot = false;
        m_goFocusSkillSlotArrow.SetActive(false);
        for (int i = 0; i < UserData.SkillSlotCount; i++)
        {
            m_goFocusSkillChangeAni[i].Reset();
        }
    }

    /// <summary>
    /// Rechecks the level-up requirement even though the button state already reflects it. During
    /// the LevelUp tutorial step, only the tutorial skill passes, and passing ends the tutorial
    /// overlay.
    /// </summary>
    public void OnClickedLevelUp()
    {
        if (!m_selectedSkillData.isLevelMax && m_selectedSkillData.count >= m_selectedSkillData.GetSkillCountForNextLevel())
        {
            if (m_tutorialLvUp == TutorialSkillLvUp.LevelUp)
            {
                int skillTutorialId = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.TutorialCardPack01_SkillType00);
                if (m_selectedSkillData.skillId != skillTutorialId)
                {
                    return;
                }

                m_tutorialLvUp = TutorialSkillLvUp.None;
                InitTutorialUI();
            }
            else if (m_tutorialLvUp != TutorialSkillLvUp.None)
            {
                return;
            }

            int levelUpPrice = GetSkillLevelUpPrice((Const.SkillGrade)m_selectedSkillData.grade, m_selectedSkillData.level);
            // Uses the same price function as the panel, so the check passes at any coin count
            // while the tutorial step makes the price 0.
            if (UserData.Inst.coin < levelUpPrice)
            {
                PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(94), null, false);
            }
            else
            {
                // The server request runs as a coroutine; OnCallbackReqLevelUp receives its
                // success flag.
                StartCoroutine(UserData.Inst.SaveUserDataAndReqSkillLevelUp(m_selectedSkillData.skillId, OnCallbackReqLevelUp));
            }
        }
    }

    public void OnClickedEquip()
    {
        if (m_tutorialLvUp != TutorialSkillLvUp.None)
        {
            return;
        }

        if (m_selectedSkillData == null)
        {
            Debug.LogError("[PageSkill] Invalid m_selectedSkillData");
            return;
        }
        // Slides the panel to the Equip position. The slot arrow appears when the focus-slot tween
        // calls OnCallbackTweenEndFocusSkillSlotListEquip.
        SetSkillInfoMoveState(SkillInfoMoveState.Equip);
        m_equippingSkillSlot = true;
    }

    public void OnClickedHelp()
    {
        if (m_tutorialLvUp != TutorialSkillLvUp.None)
        {
            return;
        }

        if (m_selectedSkillData == null)
        {
            Debug.LogError("[PageSkill] Invalid m_selectedSkillData");
            return;
        }
        PopupManager.Inst.AddNoticeSimple(Notice.Type.YesNo, Const.StringKey(70), OnCallbackHelp, false);
    }

    public void OnClickedTooltip()
    {
        ShowTooltipInStageMode();
    }


    private void OnCallbackHelp(int ret)
    {
        // A return value of 2 opens the preview; any other value does nothing.
        if (ret == 2)
        {
            ShowSkillPreview();
        }
    }

    public void ShowSkillPreview()
    {
        if (m_selectedSkillData != null)
        {
            // Uses the China preview link when the current language is Simplified Chinese, and the
            // regular link otherwise.
            string url = ExLocalization.Instance.CurrentLanguage == ExLocalization.Language.ChineseSimplified ? m_selectedSkillData.previewURLChina : m_selectedSkillData.previewURL;
            Application.OpenURL(url);
        }
    }

    private void UpdateInvenSkillUI(int skillId)
    {
        // Passed to both grids, since the skill may sit in either one.
        m_invenSkillList.UpdateInvenSkill(skillId, this);
        m_invenSkillListDisable.UpdateInvenSkill(skillId, this);
    }

    private void UpdateSkillSlotUI()
    {
        for (int i = 0; i < UserData.SkillSlotCount; i++)
        {
            int skillId = UserData.Inst.GetSkillSlot(i);
            // Only positive ids initialise the slot and focus-slot widgets; other values leave
            // those widgets as they are.
            if (skillId > 0)
            {
                m_goSkillSlotList[i].Init(skillId, i, this);
                m_goFocusSkillSlotList[i].Init(skillId, i, this);
            }
        }
    }

    /// <summary>
    /// Skips the call when the state is unchanged. Otherwise it shows the panel (unless the state
    /// is Init), replays the tweens for the new state on both move targets from the start, hides
    /// the tooltip and arrow, and shows the focus-slot overlay. The disable tweens hide the overlay
    /// again through OnCallbackTweenEndSkillInfoDisable.
    /// </summary>
    private void SetSkillInfoMoveState(SkillInfoMoveState state)
    {
        if (m_skillInfoState == state)
        {
            return;
        }
        SkillInfoMoveState skillInfoStateBack = m_skillInfoState;
        m_skillInfoState = state;

        int _index = (int)state;
        m_goSkillInfo.SetActive(state != SkillInfoMoveState.Init);
        m_tweenSkillInfoMove[(int)state].enabled = true;
        m_tweenSkillInfoMove[(int)state].ResetToBeginning();
        ResetTooltipInStageMode();

        m_goFocusSkillSlotArrow.SetActive(false);
        m_goFocusSkillSlot.SetActive(true);
        m_tweenFocusSkillSlotMove[(int)state].enabled = true;
        m_tweenFocusSkillSlotMove[(int)state].ResetToBeginning();
    }

    public void OnCallbackTweenEndSkillInfoEnable()
    {
        // Waits for the slide-in to finish before highlighting the level-up button in the
        // tutorial.
        if (m_tutorialLvUp == TutorialSkillLvUp.ShowSkillInfo)
        {
            m_tutorialLvUp = TutorialSkillLvUp.LevelUp;
            InitTutorialUI();
        }
    }

    public void OnCallbackTweenEndSkillInfoDisable()
    {
        // The end of a disable tween hides the panel and the focus-slot overlay that
        // SetSkillInfoMoveState turned on.
        m_goSkillInfo.SetActive(false);
        m_goFocusSkillSlot.SetActive(false);
    }

    public void OnCallbackTweenEndFocusSkillSlotListEquip()
    {
        // At the end of the equip tween, the arrow appears and each slot plays its open animation,
        // prompting the slot choice.
        m_goFocusSkillSlotArrow.SetActive(true);
        for (int i = 0; i < m_goFocusSkillSlotTween.Length; i++)
        {
            m_goFocusSkillSlotTween[i].PlayTweenOpenAnim();
        }
    }


    public override bool IsEnableKeyDownEscape()
    {
        // Escape is claimed only while the info panel is visible.
        if (m_goSkillInfo.activeSelf)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public override void SetKeyDownEscape()
    {
        if (m_goSkillInfo.activeSelf)
        {
            OnClickedEmptySpace();
        }
    }

    public void OnClickedLevelDown()
    {
    }

    public void OnClickedAddCard()
    {
    }

    /// <summary>
    /// Refreshes one inventory cell, then every equipped slot.
    /// </summary>
    public void UpdateSkillUI(int skillId)
    {
        UpdateInvenSkillUI(skillId);
        UpdateSkillSlotUI();
    }

    /// <summary>
    /// Does nothing on failure. On success, it builds before and after copies of the skill (one
    /// level apart, same count) for the level-up popup. When the tutorial step is active, it also
    /// advances the tutorial and saves locally and to the server. Finally it refreshes the cell,
    /// slots and panel.
    /// </summary>
    private void OnCallbackReqLevelUp(bool success)
    {
        if (success)
        {
            SkillData oldSkill = new SkillData();
            // The selected data is read as already holding the new level, so level - 1 is taken as
            // the previous level.
            oldSkill.Init(m_selectedSkillData.skillId, m_selectedSkillData.count, m_selectedSkillData.level - 1);
            SkillData newSkill = new SkillData();
            newSkill.Init(m_selectedSkillData.skillId, m_selectedSkillData.count, m_selectedSkillData.level);

            // Reports a quest with the user's current count of max-level skills.
            UserData.Inst.AddQuest(Const.QuestType.SkillCardMaxCount, UserData.Inst.GetSkillLevelMaxCount(), 0, 0, 0, 0);

            PopupManager.Inst.AddPopup(new SkillLevelUpParam(PopupManager.PopupType.SkillLevelUp, oldSkill, newSkill, null), false);

            if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.LobbySkillLevelUp)
            {
                // 튜토리얼 걸어두고
                UserData.Inst.AddProgressLog(1);

                UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.LobbySkillLevelUpOk_MoveTutorial;
                LobbyStage.Inst.UpdateTutorialStep();

                // 서버에 한번 저장후
                UserData.Inst.Save();
                UserData.Inst.SaveToServer();
            }

            UpdateSkillUI(m_selectedSkillData.skillId);
            SelectSkillInfo(m_selectedSkillData.skillId);
        }
    }


    /// <summary>
    /// Maps the tutorial state to its overlays. ShowSkillInfo hides the overlay while the panel
    /// slides in.
    /// </summary>
    private void InitTutorialUI()
    {
        switch (m_tutorialLvUp)
        {
            case TutorialSkillLvUp.None:
                m_goTutorial.SetActive(false);
                break;

            case TutorialSkillLvUp.SelectSkill:
                m_goTutorial.SetActive(true);
                m_goTutorialSelectSkill.SetActive(true);
                m_goTutorialLevelUp.SetActive(false);
                for (int i = 0; i < m_goTutorialSelectSkillEffect.Length; i++)
                {
                    m_goTutorialSelectSkillEffect[i].PlayTweenOpenAnim();
                }

                if (m_goTutorialSelectSkillInven == null)
                {
                    GameObject invenObj = NGUITools.AddChild(m_goTutorialSelectSkillParent, m_prefabInvenSkill);
                    m_goTutorialSelectSkillInven = invenObj.GetComponent<InvenSkill>();
                }

                int skillTutorialId = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.TutorialCardPack01_SkillType00);
                SkillData skillData = UserData.Inst.inven.GetSkillData(skillTutorialId);
                // The tutorial cell is always drawn as level-up-ready and unequipped, whatever the
                // skill's real status.
                Const.InvenSkillStatus status = Const.InvenSkillStatus.LevelUpAndUnequip;
                m_goTutorialSelectSkillInven.Init(status, skillData, this);
                break;

            case TutorialSkillLvUp.ShowSkillInfo:
                m_goTutorial.SetActive(false);
                break;

            case TutorialSkillLvUp.LevelUp:
                m_goTutorial.SetActive(true);
                m_goTutorialSelectSkill.SetActive(false);
                m_goTutorialLevelUp.SetActive(true);
                for (int i = 0; i < m_goTutorialLevelUpEffect.Length; i++)
                {
                    m_goTutorialLevelUpEffect[i].PlayTweenOpenAnim();
                }
                break;
        }
    }

    /// <summary>
    /// Shows the stage-mode tooltip for 2 seconds; LateUpdate hides it once the deadline passes.
    /// </summary>
    private void ShowTooltipInStageMode()
    {
        m_goTooltipDisableSkillSpecial.gameObject.SetActive(true);
        m_tooltipDisableSkillSpecialTime = Time.time + TooltipDisableSkillSpecial;
    }

    private void ResetTooltipInStageMode()
    {
        m_goTooltipDisableSkillSpecial.gameObject.SetActive(false);
        // Zeroing the deadline stops LateUpdate from checking until the tooltip is shown again.
        m_tooltipDisableSkillSpecialTime = 0f;
    }
}
