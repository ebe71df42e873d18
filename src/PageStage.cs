/*
 * Shows the stage-select page as a vertical list of chapter items inside an NGUI scroll panel,
 * split into two tabs by chapter level. Reload and the tab handlers go through InitTab. InitTab
 * filters the chapter table by level, pools and initialises ChapterItem objects, sizes the grid
 * and background, and computes the scroll limits. InitPanelScroll then picks a start offset, and
 * the InitScrollView coroutine springs the panel to it. LateUpdate keeps only the items near the
 * visible area active, and UpdateLockHard decides from the player's next stage whether the hard
 * tab may be opened.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PageStage : PageListPage
{
    public UIPanel m_goScrollPanel;
    /// <summary>
    /// Panel position captured in Awake; the scroll top, the default start position and every
    /// chapter offset in InitPanelScroll are measured from it.
    /// </summary>
    private Vector3 m_panelPos;

    public UIScrollView m_goScrollView;

    /// <summary>
    /// Extra height added to the background beyond the chapter rows when InitTab computes heightBg.
    /// </summary>
    private const int ChapterItemListDefaultHeight = 240;
    /// <summary>
    /// Added to the background height to size the outline sprite, e.g. a background of 1740 gives
    /// an outline of 1744.
    /// </summary>
    private const int ChapterItemListOutline = 4;

    public UISprite m_goBgChapterList;
    public UISprite m_goBgChapterListOutline;

    public GameObject m_goBgBottomForScroll;
    public UIWidget m_goWidgetBottomForScroll;

    // Tab Menu
    public GameObject m_goTabNormalOn;
    public GameObject m_goTabNormalOff;
    public GameObject m_goTabHardOn;
    public GameObject m_goTabHardOff;
    public GameObject m_goTabHardLock;
    public GameObject m_goTabHardUnlock;

    /// <summary>
    /// Next stage seen by the last UpdateLockHard check; -1 means no check has run yet, which
    /// forces the first one.
    /// </summary>
    private int m_nextStageNum = -1;
    
    /// <summary>
    /// Current tab; it starts as Invalid so the first InitTab call always builds the list.
    /// </summary>
    private Const.StageLevel m_tab = Const.StageLevel.Invalid;

    /// <summary>
    /// Pool of created chapter items; it only grows, and entries at or past m_chapterCount stay
    /// inactive.
    /// </summary>
    private List<ChapterItem> m_chapterItemList = new List<ChapterItem>();
    /// <summary>
    /// Number of pooled items in use for the current tab.
    /// </summary>
    private int m_chapterCount = 0;

    /// <summary>
    /// Matches no chapter number, so InitTab starts the list at index 0 when a tab is clicked.
    /// </summary>
    private const int ChapterNumToBegin = -1;

    // Chapter List
    public GameObject m_parentChapterItem;
    public GameObject m_prefabChapterItem;
    public UIGrid m_goGridChapterItem;

    /// <summary>
    /// Row height per tab, indexed by the StageLevel value cast to int, so it needs an entry for
    /// each level that is used.
    /// </summary>
    public float[] ChapterItemHeight;

    private Vector3 m_panelToChapterListPos = new Vector3();
    
    private Transform m_tranScrollPanel;
    private Transform m_tranParentChapterItem;

    /// <summary>
    /// Items whose computed y lies outside this range are switched off by UpdateChapterListEnable.
    /// </summary>
    private const float ChapterShowPosYMin = -1780.0f;
    private const float ChapterShowPosYMax =  1780.0f;

    /// <summary>
    /// Scroll limits set by InitTab and used by InitPanelScroll to clamp the start position.
    /// </summary>
    private Vector3 m_posScrollTop = new Vector3();
    private Vector3 m_posScrollBottom = new Vector3();
    private Vector3 m_posInit = new Vector3();

    public GameObject m_goTest;
    public GameObject m_goBtTestOnOff;

    /// <summary>
    /// Offset of the panel from its Awake position.
    /// </summary>
    private Vector3 panelPosMove
    {
        get { return m_goScrollPanel.transform.localPosition - m_panelPos; }
    }

    void Awake()
    {
        m_panelPos = m_goScrollPanel.transform.localPosition;
        m_panelToChapterListPos = m_parentChapterItem.transform.localPosition - m_goScrollPanel.transform.localPosition;

        m_tranScrollPanel = m_goScrollPanel.transform;
        m_tranParentChapterItem = m_parentChapterItem.transform;

        // Test objects are destroyed at start; OnClickedTest then finds null and does nothing.
        NGUITools.DestroyImmediate(m_goTest);
        NGUITools.DestroyImmediate(m_goBtTestOnOff);
        m_goBtTestOnOff = null;
        m_goTest = null;
    }

    void LateUpdate()
    {
        UpdateChapterListEnable();
    }

	/// <summary>
	/// Item i sits one cell height below item i-1, so its y is start minus i times cellHeight. With
	/// scroll y 0, parent y 100 and cell height 300, item 6 is at -1700 and shown, while item 7 is
	/// at -2000 and hidden. Only the first m_chapterCount items are touched, so unused pooled items
	/// stay off.
	/// </summary>
	void UpdateChapterListEnable ()
    {
        float scrollY = m_tranScrollPanel.localPosition.y;

        float start = scrollY + m_tranParentChapterItem.localPosition.y;

        for (int i = 0; i < m_chapterCount; ++i)
        {
            float pos = start - i * m_goGridChapterItem.cellHeight;

            if (pos >= ChapterShowPosYMin && 
                pos <= ChapterShowPosYMax)
            {
                m_chapterItemList[i].gameObject.SetActive(true);
            }
            else
            {
                m_chapterItemList[i].gameObject.SetActive(false);
            }
        }
	}

    /// <summary>
    /// Each time the page is enabled it scrolls to the start chapter and rechecks the hard tab
    /// lock.
    /// </summary>
    void OnEnable()
    {
        UpdateState();
        UpdateLockHard();
    }

    void UpdateLockHard()
    {
        // Runs only on the first call or while the hard tab shows its lock; once the tab is
        // unlocked it is not rechecked.
        if (m_nextStageNum == -1 ||
            m_goTabHardLock.activeSelf) // Hard가 Lock이면 변경될 수 있다.
        {
            // Stays true unless the lookup below finds a level 1 chapter, so an unchanged next
            // stage also leaves the tab locked.
            bool isHardLock = true;

            // The next stage is the one after the last cleared stage, capped at the table maximum;
            // e.g. with clear 10 and maximum 40 it is 11, and with clear 40 it is 40.
            int nextStageNum = UserData.Inst.clearStageNum + 1;

            if (nextStageNum > CSVManager.Inst.stageNumMax)
            {
                nextStageNum = CSVManager.Inst.stageNumMax;
            }

            if (m_nextStageNum != nextStageNum) // Next Stage가 변경될 때만 체크
            {
                m_nextStageNum = nextStageNum;

                CSVStageTable stageData;

                if (CSVManager.Inst.stageTable.TryGetValue(m_nextStageNum, out stageData))
                {
                    CSVChapterInfo chapterData;

                    if (CSVManager.Inst.chapterInfo.TryGetValue(stageData.chapterNum, out chapterData))
                    {
                        // The hard tab unlocks when the next stage belongs to a chapter whose
                        // level is 1.
                        if (chapterData.level == 1)
                        {
                            isHardLock = false;
                        }
                    }
                }
            }

            m_goTabHardLock.SetActive(isHardLock);
            m_goTabHardUnlock.SetActive(!isHardLock);
        }
    }

    public override void SetPageMyself(bool myself)
    {
        base.SetPageMyself(myself);

        if (myself == false)
        {
            // The string must match the coroutine's method name. Starting it when the page stops
            // being current springs the list back to the saved start position.
            StartCoroutine("InitScrollView");
        }
    }

    void UpdateState()
    {
        // Uses the last played stage if there is one, otherwise the last cleared stage.
        int startStage = UserData.Inst.lastStageNum > 0 ? UserData.Inst.lastStageNum : UserData.Inst.clearStageNum;

        // 마지막에 클리어한 스테이지창에서 시작.
        if (startStage > CSVManager.Inst.stageNumMax)
        {
            startStage = CSVManager.Inst.stageNumMax;
        }

        CSVStageTable csvStageData;

        if (CSVManager.Inst.stageTable.TryGetValue(startStage, out csvStageData))
        {
            // Index of the item showing the start stage's chapter; stays 0 if that chapter is not
            // in the current tab.
            int chapterCount = 0;

            for (int i = 0; i < m_chapterCount; ++i)
            {
                if (csvStageData.chapterNum == m_chapterItemList[i].chapterNum)
                {
                    chapterCount = i;
                    break;
                }
            }

            InitPanelScroll(chapterCount);
        }

        // Loops over the whole pool, so inactive items are refreshed too.
        for (int i = 0; i < m_chapterItemList.Count; ++i)
        {
            m_chapterItemList[i].UpdateState();
        }
    }

    /// <summary>
    /// Waits one frame so the reset happens after layout changes made in the same frame. It then
    /// springs the panel to m_posInit, and when the spring ends it keeps the panel inside the
    /// scroll bounds.
    /// </summary>
    IEnumerator InitScrollView()
    {
        yield return null;

        m_goScrollView.ResetPosition();
        SpringPanel spring = SpringPanel.Begin(m_goScrollPanel.gameObject, m_posInit, 35.0f);
        spring.onFinished = OnCallbackScroll;
    }

    public void OnCallbackScroll()
    {
        m_goScrollView.RestrictWithinBounds(true);
    }

    /// <summary>
    /// Sprite heights are divided by their local y scale so the drawn height matches heightBg; e.g.
    /// 1740 at scale 2 gives a sprite height of 870. The bottom marker is moved to the end of the
    /// list.
    /// </summary>
    void InitBgHeight(float heightBg)
    {
        float heightOutline = heightBg + ChapterItemListOutline;

        m_goBgChapterList.height = (int)(heightBg / m_goBgChapterList.transform.localScale.y);
        m_goBgChapterListOutline.height = (int)(heightOutline / m_goBgChapterListOutline.transform.localScale.y);
        m_goBgBottomForScroll.transform.localPosition = new Vector3(0.0f, -heightBg, 0.0f);
    }

    public override void Reload()
    {
        base.Reload();

        // Unlike UpdateState, this falls back to the stage after the last cleared one.
        int startStage = UserData.Inst.lastStageNum > 0 ? UserData.Inst.lastStageNum : UserData.Inst.clearStageNum + 1;

        // 마지막에 클리어한 스테이지창에서 시작.
        if (startStage > CSVManager.Inst.stageNumMax)
        {
            startStage = CSVManager.Inst.stageNumMax;
        }

        // InitStage picks the tab from the level of the start stage's chapter.
        InitStage(startStage);
        UpdateLockHard();
    }

    void InitStage(int stageNum)
    {
        CSVStageTable stageData;

        if (CSVManager.Inst.stageTable.TryGetValue(stageNum, out stageData))
        {
            int chapterNum = stageData.chapterNum;

            CSVChapterInfo chapterData;

            if (CSVManager.Inst.chapterInfo.TryGetValue(chapterNum, out chapterData))
            {
                InitTab((Const.StageLevel) chapterData.level, chapterNum);
            }
        }
        else // 다음 스테이지가 없다면 클리어 한 것이므로 Normal만 오픈.
        {
            InitTab(Const.StageLevel.Normal, 1);

            m_goTabHardLock.SetActive(true);
            m_goTabHardUnlock.SetActive(false);
        }
    }

    void InitTab(Const.StageLevel tab, int chapterNum)
    {
        // Tab buttons are updated before the early return, so they match the request even when the
        // list is not rebuilt.
        m_goTabNormalOn.SetActive(tab == Const.StageLevel.Normal);
        m_goTabNormalOff.SetActive(tab != Const.StageLevel.Normal);

        m_goTabHardOn.SetActive(tab == Const.StageLevel.Hard);
        m_goTabHardOff.SetActive(tab != Const.StageLevel.Hard);

        UpdateLockHard();

        // Tab이 바뀌지 않을 때는 Reload하지 않음.
        if (m_tab == tab)
        {
            return;
        }
        
        m_tab = tab;

        int currChapter = 0;

        // 챕터 정리
        List<CSVChapterInfo> chapterDataList = new List<CSVChapterInfo>();

        // Keeps the chapters of this tab's level in dictionary enumeration order and records where
        // chapterNum falls among them; if it is absent, the list starts at index 0.
        foreach (KeyValuePair<int, CSVChapterInfo> chapterKeyValue in CSVManager.Inst.chapterInfo)
        {
            CSVChapterInfo csvChapterData = chapterKeyValue.Value;

            if (csvChapterData.level == (int)tab)
            {
                if (chapterNum == csvChapterData.chapterNum)
                {
                    currChapter = chapterDataList.Count;
                }

                chapterDataList.Add(csvChapterData);
            }
        }

        // 부족한 Chapter수만큼 생성.
        for (int i = 0, cnt = chapterDataList.Count - m_chapterItemList.Count; i < cnt; ++i)
        {
            GameObject chapterItem = NGUITools.AddChild(m_parentChapterItem, m_prefabChapterItem);
            ChapterItem chapter = chapterItem.GetComponent<ChapterItem>();
            m_chapterItemList.Add(chapter);
        }

        // Every pooled item is switched off first; LateUpdate switches the ones in view back on.
        for (int i = 0; i < m_chapterItemList.Count; ++i)
        {
            m_chapterItemList[i].gameObject.SetActive(false);
        }

        m_chapterCount = chapterDataList.Count;
        for (int i = 0; i < chapterDataList.Count; ++i)
        {
            m_chapterItemList[i].Init(i, chapterDataList[i], m_goScrollView);
        }

        // 전체 높이가 정해짐.
        m_goGridChapterItem.cellHeight = ChapterItemHeight[(int)m_tab];
        m_goGridChapterItem.Reposition();

        Vector3 wgChapterListPos = m_goScrollPanel.transform.InverseTransformPoint(m_goWidgetBottomForScroll.transform.position);
        // Distance from the list's bottom marker to the screen edge, measured in panel space, plus
        // the marker's own height; it adjusts the bottom scroll limit.
        float removeHeight = UIRoot.DEFAULT_HEIGHT / 2.0f - wgChapterListPos.y + m_goWidgetBottomForScroll.height;

        // e.g. 5 chapters with cell height 300 give 240 + 1500 = 1740.
        float heightBg = ChapterItemListDefaultHeight + m_goGridChapterItem.cellHeight * chapterDataList.Count;

        // 뒷배경, End Item 크기 설정.
        InitBgHeight(heightBg);

        m_posScrollTop = m_panelPos;

        m_posScrollBottom = m_panelPos;
        // Bottom limit: the rows' total height plus removeHeight, less one screen height.
        m_posScrollBottom.y = m_goGridChapterItem.cellHeight * chapterDataList.Count + removeHeight - UIRoot.DEFAULT_HEIGHT;

        InitPanelScroll(currChapter);
    }

    void InitPanelScroll(int chapterIndex)
    {
        // Index 0 starts at the top without clamping.
        if (chapterIndex == 0)
        {
            m_posInit = m_panelPos;
        }
        else
        {
            Vector3 curPos = m_panelPos;
            // Each chapter scrolls the panel up by one cell; e.g. index 2 with cell height 300
            // moves it 600 above the Awake position. The result is then clamped between the top
            // and bottom limits.
            curPos.y = curPos.y + m_goGridChapterItem.cellHeight * chapterIndex;

            if (curPos.y < m_posScrollTop.y)
            {
                curPos.y = m_posScrollTop.y;
            }

            if (curPos.y > m_posScrollBottom.y)
            {
                curPos.y = m_posScrollBottom.y;
            }

            m_posInit = curPos;
        }

        // A coroutine cannot start on an inactive object, so while the page is hidden m_posInit is
        // only stored.
        if (this.isActiveAndEnabled)
        {
            StartCoroutine("InitScrollView");
        }
    }

    public void OnClickedTabNormal()
    {
        InitTab(Const.StageLevel.Normal, ChapterNumToBegin);
    }

    public void OnClickedTabHard()
    {
        // Clicks are ignored while the hard tab shows its lock.
        if (m_goTabHardLock.activeSelf)
        {
            return;
        }

        InitTab(Const.StageLevel.Hard, ChapterNumToBegin);
    }

    public void OnClickedTest()
    {
        if (m_goTest)
        {
            m_goTest.SetActive(false);
        }
    }
}
