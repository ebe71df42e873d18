/*
 * Lists every grade with its reward and scrolls to the player's grade. On the first Init only, it
 * builds one EloGradeItem per grade table row and hooks each row's colliders to the scroll view.
 * UpdateItem then fills the rows from highest grade to lowest, giving each row the table row of
 * the grade below it as its reward. The InitScrollView coroutine waits one frame, resets the view,
 * then springs the panel to the player's row, capped at the end of the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EloGradePopup : Popup
{
    public UIPanel m_goPanelList;
    public UIPanel m_goPanelCover;
    public UIPanel m_goScrollPanel;
    /// <summary>
    /// Scroll panel start position, captured in Awake before any scrolling; it is the base for the
    /// target scroll position.
    /// </summary>
    private Vector3 m_panelPos;
    public UIScrollView m_goScrollView;

    private List<EloGradeItem> m_eloGradeItem = new List<EloGradeItem>();
    /// <summary>
    /// Row index of the player's grade in sorted order; UpdateItem sets it and InitScrollView reads
    /// it.
    /// </summary>
    int m_scrollTargetIdx;

	public GameObject	m_parent;
	public GameObject	m_prefabItem;
	public UIGrid		m_goGrid;

    public override void Awake()
    {
        base.Awake();

        m_panelPos = m_goScrollPanel.transform.localPosition;
    }

    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);

        // The list and cover panels sit one and two depth levels above the popup, so the cover
        // draws over the list.
        m_goPanelList.depth = panelDepth + 1;
        m_goPanelCover.depth = panelDepth + 2;
            
		// Rows are created only on the first Init; later opens reuse them and just refill them.
		if(m_eloGradeItem.Count == 0)
		{
			for(int i = 0; i < CSVManager.Inst.gradeRewardInfo.Count; i++)
			{
				GameObject go = NGUITools.AddChild(m_parent, m_prefabItem);
				m_eloGradeItem.Add(go.GetComponent<EloGradeItem>());

                // Each collider gets a UIDragScrollView bound to this scroll view, so dragging on
                // a row scrolls the list.
                Collider[] colliders = go.GetComponentsInChildren<Collider>();
                for (int ci = 0; ci < colliders.Length; ci++)
                {
                    UIDragScrollView scrollView = colliders[ci].GetComponent<UIDragScrollView>();
                    if (scrollView == null)
                    {
                        scrollView = colliders[ci].gameObject.AddComponent<UIDragScrollView>();
                    }
                    scrollView.scrollView = m_goScrollView;
                }
			}

			m_goGrid.Reposition();
		}

        UpdateItem();
        StartCoroutine("InitScrollView");
    }

    IEnumerator InitScrollView()
    {
        // Waiting one frame lets the grid laid out in Init settle before the view is reset and
        // moved.
        yield return null;

        m_goScrollView.ResetPosition();


        var targetPos = m_panelPos;
        // The offset is row index times cell height, capped at total list height minus visible
        // height; with cell 100, 10 rows, panel 400 and index 8: min(800, 1000 - 400) = 600.
        targetPos.y += Mathf.Min((m_scrollTargetIdx) * m_goGrid.cellHeight, m_eloGradeItem.Count * m_goGrid.cellHeight - m_goPanelList.height);
        SpringPanel.Begin(m_goScrollPanel.gameObject, targetPos, 35);
    }

    IEnumerator InitScrollView(Vector3 pos)
    {
        yield return null;

        m_goScrollView.ResetPosition();
        SpringPanel.Begin(m_goScrollPanel.gameObject, pos, 35);
    }
    void UpdateItem()
    {
        List<CSVGradeRewardInfo> sortList = new List<CSVGradeRewardInfo>();
        for (int i = 0; i < CSVManager.Inst.gradeRewardInfo.Count; i++)
        {
            sortList.Add(CSVManager.Inst.gradeRewardInfo[i]);
        }
        // Sorted by gradeIdx descending, so row 0 is the highest grade.
        sortList.Sort(SortByEloGradeDesc);

        m_scrollTargetIdx = 0;
        Const.EloGrade userGrade = UserData.Inst.pvp.eloGrade;
        for (int i = 0; i < sortList.Count; i++)
        {
            // The last row is the lowest grade and has no row below it, so it gets null and shows
            // no reward; every other row gets the next lower grade's table row.
            if (i == sortList.Count - 1)
                m_eloGradeItem[i].Init(i, sortList[i], null, (sortList[i].gradeIdx == (int)userGrade), this);
            else
                m_eloGradeItem[i].Init(i, sortList[i], sortList[i + 1], (sortList[i].gradeIdx == (int)userGrade), this);

            // If no row matches the player's grade, the target stays 0 and the list scrolls to the
            // top.
            if( sortList[i].gradeIdx == (int)userGrade)
            {
                m_scrollTargetIdx = i;
            }
        }
    }

    /// <summary>
    /// Comparison for List.Sort that orders higher gradeIdx first and treats equal indexes as
    /// equal.
    /// </summary>
    static int SortByEloGradeDesc(CSVGradeRewardInfo a, CSVGradeRewardInfo b)
    {
        if (a.gradeIdx > b.gradeIdx) return -1; 
        if (a.gradeIdx < b.gradeIdx) return 1; 

        return 0;
    }
}
