/*
 * Drives the ranking page: the player's own flag, name, Elo grade and rank, a daily countdown
 * message, and a list of top-ranked rows on a sized background. Showing the page runs Init, which
 * fills the player's block, builds the row list once and hides the tooltip; leaving it resets the
 * scroll view a frame later. LateUpdate then, every frame, expires the tooltip, toggles rows by
 * their height band and refreshes the countdown. Awake caches the panel's start position and the
 * transforms that these later steps read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class PageRank : PageListPage
{
  public UIPanel              m_goScrollPanel = null;
  private Vector3             m_panelPos;
  public UIScrollView         m_goScrollView = null;

  public GameObject           m_goFlag                = null;
  public UITexture            m_goFlagTexture         = null;
  public UILabel              m_goName                = null;
  public GameObject           m_goRankNumEnable       = null;
  public GameObject           m_goRankNumDisable      = null;
  public UILabel              m_goRankNum             = null;
  public IconEloGrade         m_goIconEloGrade        = null;
  public UILabel              m_goEloNum              = null;
  public UILabel              m_goMessage             = null;
  public GameObject           m_parentRankItem        = null;
  public GameObject           m_prefabRankItem        = null;
  public UIGrid               m_goGridRankItem        = null;

  private List<RankItem>      m_rankItem              = new List<RankItem>();
  private Transform           m_tranScrollPanel       = null;
  private Transform           m_tranParentRankItem    = null;
  
  /// <summary>
  /// Rows whose computed Y falls outside this band are deactivated by UpdateRankListEnable.
  /// </summary>
  private const float     ChapterShowPosYMin = -1350f;
  private const float     ChapterShowPosYMax = 1350f;

  //////////////////////////////////////////////////////////////////////
  // RankList

  private const int       RankItemListEmptyHeight   = 1144;
  private const int       RankItemListDefaultHeight = 200;
  private const int       RankItemListOutline       = 4;

  public UISprite         m_goBgRankList              = null;
  public UISprite         m_goBgRankListOutline       = null;
  public GameObject       m_goBgBottomForScroll       = null;

  public GameObject       m_goRankListEnable          = null;
  public GameObject       m_goRankListDisable         = null;

  private bool            m_initRankList              = false;
  
  public GameObject       m_goTooltip                 = null;
  private float           m_tooltipTime               = 0f;
  private float           TooltipTime                 = 2f;

  /////////////////////////////////////////////////////////////////////
  // Lifetime

  private void Awake()
  {
    // Captured once so that InitScrollView can spring the panel back to its starting place.
    m_panelPos              = m_goScrollPanel.transform.localPosition;
    m_tranScrollPanel       = m_goScrollPanel.transform;
    m_tranParentRankItem    = m_goGridRankItem.transform;
  }

  public override void SetPageMyself(bool myself)
  {
    base.SetPageMyself(myself);

    if (myself == true)
    {
      Init();
    }
    else
    {
      // Started by name, so the coroutine method must keep the name InitScrollView.
      StartCoroutine("InitScrollView");
    }
  }

  private IEnumerator InitScrollView()
  {
    // Waits one frame, so the reset runs on the frame after the page change rather than inside it.
    yield return null;

    m_goScrollView.ResetPosition();
    SpringPanel.Begin(m_goScrollPanel.gameObject, m_panelPos, 35f);
  }

  private void Init()
  {
    // Init
    InitMyRank();
    InitRankItemList();
    ResetTooltip();
  }

  private void InitMyRank()
  {
    string flagFileName = string.Format("Textures/Flags/{0}", UserData.Inst.countryCode);
    Texture sprite = ResourceManager.Inst.LoadResource(flagFileName, typeof(Texture)) as Texture;
    m_goFlagTexture.mainTexture = sprite;

    m_goName.text = UserData.Inst.nickName;
    m_goIconEloGrade.Init(IconEloGrade.State.Box, Const.Inst.GetEloGrade(UserData.Inst.rank.myEloNum));
    m_goEloNum.text = UserData.Inst.rank.myEloNum.ToString();
    
    if (UserData.Inst.rank.isEnabled == true)
    {
      m_goRankNumEnable.SetActive(true);
      m_goRankNumDisable.SetActive(false);
      m_goRankNum.SetParam(UserData.Inst.rank.myRank);
    }
    else
    {
      m_goRankNumEnable.SetActive(false);
      m_goRankNumDisable.SetActive(true);
    }

    UpdateRankMessage();
  }

  void LateUpdate()
  {
    if (m_tooltipTime > 0f &&
        Time.time > m_tooltipTime)
    {
      ResetTooltip();
    }
      
    UpdateRankListEnable();
    // Called every frame so the countdown's seconds keep ticking while the page is open.
    UpdateRankMessage();
  }

  private void UpdateRankMessage()
  {
    int todayUtc = Help.GetTodayDateUtc();

    // Message 142 with an hours, minutes, seconds countdown is used when the stored rank date is
    // today; otherwise message 143 with no parameters. Example: 3725 seconds left gives 1, 2 and
    // 5.
    if (UserData.Inst.rank.rankDate == todayUtc)
    {
      int leftTimeSecond = Help.GetTomorrowLeftTimeUtc();
      int hour = leftTimeSecond / 60 / 60;
      int minute = leftTimeSecond / 60 % 60;
      int second = leftTimeSecond % 60;
     
      m_goMessage.SetKey(Const.StringKey(142));
      m_goMessage.SetParam(hour, minute, second);
    }
    else
    {
      m_goMessage.SetKey(Const.StringKey(143));
    }
  }

  private void UpdateRankListEnable()
  {
    float scrollPosY      = m_tranScrollPanel.localPosition.y;
    float parentItemPosY  = m_tranParentRankItem.localPosition.y;
    // Row i sits cellHeight * i below the grid origin, offset by the scroll panel. Example: posy
    // 100 and cell height 150 place row 10 at -1400, outside the band, so it is hidden.
    float posy            = scrollPosY + parentItemPosY;
    
    for (int i = 0; i < m_rankItem.Count; i++)
    {
      float itemPos = posy - (i * m_goGridRankItem.cellHeight);
      
      if (ChapterShowPosYMin <= itemPos && itemPos <= ChapterShowPosYMax)
      {
        m_rankItem[i].gameObject.SetActive(true);
      }
      else
      {
        m_rankItem[i].gameObject.SetActive(false);
      }
    }
  }

  private void InitRankItemList()
  {
    // The list is built only on the first Init; later visits keep the rows as they were.
    if (m_initRankList == true)
    {
      return;
    }

    InitRankEnable();
  }

  private void InitRankDisable()
  {
    m_goRankListEnable.SetActive(false);
    m_goRankListEnable.SetActive(true);
    InitBgHeight(RankItemListEmptyHeight);
  }

  private void InitRankEnable()
  {
    m_goRankListEnable.SetActive(true);
    m_goRankListDisable.SetActive(false);

    List<RankInfo> list = UserData.Inst.rank.topRanking;
    // The row pool is created once, sized to the ranking list at that moment, laid out and hidden
    // before the fill loop shows the rows in use.
    if (m_rankItem.Count == 0)
    {
      for (int i = 0; i < list.Count; i++)
      {
        GameObject oRankItem = NGUITools.AddChild(m_parentRankItem, m_prefabRankItem);
        RankItem rankItem = oRankItem.GetComponent<RankItem>();
        m_rankItem.Add(rankItem);
      }
      m_goGridRankItem.Reposition();

      for (int i = 0; i < m_rankItem.Count; i++)
      {
        m_rankItem[i].gameObject.SetActive(false);
      }
    }

    for (int i = 0; i < list.Count; ++i)
    {
      m_rankItem[i].gameObject.SetActive(true);
      m_rankItem[i].Init(i, list[i]);
    }

    // The background height counts every pooled row plus a fixed margin.
    int height = (int)(m_goGridRankItem.cellHeight * m_rankItem.Count);
    InitBgHeight(height + RankItemListDefaultHeight);
    m_initRankList = true;
  }

  private void InitBgHeight(float heightBg)
  {
    float heightOutline = heightBg + RankItemListOutline;
    // Dividing by the sprite's Y scale makes its scaled height equal heightBg; the outline is
    // RankItemListOutline units taller, and the bottom marker moves to the list's bottom edge.
    m_goBgRankList.height = (int)(heightBg /  m_goBgRankList.transform.localScale.y);
    m_goBgRankListOutline.height = (int)(heightOutline / m_goBgRankListOutline.transform.localScale.y);
    m_goBgBottomForScroll.transform.localPosition = new Vector3(0f, -heightBg, 0f);
  }

  public void OnClickedRankInfo()
  {
    ShowTooltip();
  }
  
  /////////////////////////////////////////////////////////////////////
  // Tooltip

  private void ShowTooltip()
  {
    m_goTooltip.gameObject.SetActive(true);
    // LateUpdate hides the tooltip once Time.time passes this moment; zero means no tooltip is
    // pending.
    m_tooltipTime = Time.time + TooltipTime;
  }

  private void ResetTooltip()
  {
    m_goTooltip.gameObject.SetActive(false);
    m_tooltipTime = 0f;
  }
}
