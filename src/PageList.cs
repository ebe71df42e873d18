/*
 * Builds the lobby's horizontal row of pages and keeps the centred page in step with LobbyStage.
 * LoadPageList creates one prefab for each shown page and spaces the pages m_pageWidth apart.
 * SetPage scrolls to a page on request, while OnCenterCallback reports pages centred by dragging
 * through SetPageByPageListScroll. A page maps to a list position by subtracting the first shown
 * page's value, which assumes the shown pages are consecutive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PageList : MonoBehaviour
{
	public GameObject[] m_prefabPage;
	public GameObject m_parentPage;
	public UIPanel m_goPanel;
	public UICenterOnChild m_goCenterOnChild;
	public UIScrollView m_goScrollView;

	private List<PageListPage> m_pageList = new List<PageListPage>();
	private LobbyStage.Page m_page = LobbyStage.Page.None;

	private const int PageWidthMax = 2160;
	private int m_pageWidth = PageWidthMax;

	public List<PageListPage> pageList { get { return m_pageList; } }

	/// <summary>
	/// Requires m_page to be a built page, because the index comes straight from GetIndexByPage.
	/// </summary>
	public PageListPage currPage
	{
		get 
		{
			int index = GetIndexByPage(m_page);
			return m_pageList[index]; 
		}
	}

	private void Awake()
	{
		m_goCenterOnChild.onCenter = OnCenterCallback;
	}

	public void LoadPageList()
	{
		for (int i = 0; i < m_pageList.Count; i++)
		{
			// Old pages are destroyed immediately so that the collider scan in Reload finds only
			// the new ones.
			NGUITools.DestroyImmediate(m_pageList[i].gameObject);
		}
		m_pageList.Clear();

		for (int i = 0; i < m_prefabPage.Length; i++)
		{
			bool isExist = false;
			// The prefab index is read as a page value, so prefab order must follow the Page enum.
			// Prefabs for pages that are not shown are skipped.
			LobbyStage.Page page = (LobbyStage.Page)i;
			for (int j = 0; j < LobbyStage.showPageList.Count; j++)
			{
				if (page == LobbyStage.showPageList[j])
				{
					isExist = true;
				}
			}

			if (isExist == false)
			{
				continue;
			}

			GameObject go = NGUITools.AddChild(m_parentPage, m_prefabPage[i]);
			PageListPage pageListPage = go.GetComponent<PageListPage>();
			m_pageList.Add(pageListPage);
		}

		m_goPanel.baseClipRegion = new Vector4(0f, 0f, m_pageWidth, 1920f);

		for (int i = 0; i < m_pageList.Count; i++)
		{
			float x = i * m_pageWidth;
			// Each page sits one width to the right of the previous one, and its collider is
			// stretched to the full width.
			m_pageList[i].transform.localPosition = new Vector3(i * m_pageWidth, 0, 0f);

			Vector3 v = m_pageList[i].pageCollider.transform.localScale;
			v.x = m_pageWidth;
			m_pageList[i].pageCollider.transform.localScale = v;
		}
	}

	public void OnCenterCallback(GameObject centeredObject)
	{
		// Acts only when the centred object is a page different from the current one.
		PageListPage currPage = m_goCenterOnChild.centeredObject.GetComponent<PageListPage>();
		if (currPage != null)
		{
			if (m_page != currPage.page)
			{
				m_page = currPage.page;
				SetPageToPageList(m_page);
				LobbyStage.Inst.SetPageByPageListScroll(m_page);
			}
		}
	}

	private LobbyStage.Page GetPageByIndex(int index)
	{
		// startIndex comes from the first shown page on first use. With Shop first it is 0, so
		// index 2 maps to PVP and PVP maps back to 2.
		if (startIndex == -1 && LobbyStage.showPageList.Count > 0)
		{
			startIndex = (int)LobbyStage.showPageList[0];
		}
		return (LobbyStage.Page) (index + startIndex);
	}

	private int startIndex = -1;
	private int GetIndexByPage(LobbyStage.Page page)
	{
		if (startIndex == -1 && LobbyStage.showPageList.Count > 0)
		{
			startIndex = (int)LobbyStage.showPageList[0];
		}
		return (int)page - startIndex;
	}

	private void SetPageToPageList(LobbyStage.Page page)
	{
		for (int i = 0; i < m_pageList.Count; i++)
		{
			// Only pages whose value matches are told they are current.
			m_pageList[i].SetPageMyself(m_pageList[i].page == page);
		}
	}

	private IEnumerator CoShowPageTransition(LobbyStage.Page page)
	{
		yield return new WaitForSeconds(LobbyStage.TransitionDuration / 2);
		SetPage(page, false);
		yield return new WaitForSeconds(LobbyStage.TransitionDuration / 2);
	}

	public void SetPage(LobbyStage.Page page, bool showTransition = true)
	{
		if (m_page == page)
		{
			return;
		}

		if (m_page == LobbyStage.Page.None)
		{
			m_page = page;
		}

		if (showTransition == false)
		{
			m_page = page;
			SetPageToPageList(m_page);
			// MAX - Page 일 때 증가되는 값
			float up = (1f / (m_pageList.Count - 1)) * (0.05f);
			// 처음 clip 정보 1/total 마지막 clip 정보  1f. / (total-1) 이렇게 되니까 추가 위치
			float add = (1f * GetIndexByPage(m_page) / (m_pageList.Count-1));
			// Example: with six pages and PVP at index 2, add is 0.4 and up is 0.01, giving 0.41.
			// Recenter then snaps to the nearest page.
			float value = add + up;
			
			if (m_goScrollView.horizontalScrollBar)
			{
				m_goScrollView.horizontalScrollBar.value = value;
			}
			if (m_goScrollView.verticalScrollBar)
			{
				m_goScrollView.verticalScrollBar.value = value;
			}
			
			m_goScrollView.DisableSpring();
			m_goScrollView.UpdatePosition();
			m_goCenterOnChild.Recenter();
		}
		else
		{
			StartCoroutine("CoShowPageTransition", page);
		}
	}

	public void Reload()
	{
		LoadPageList();
		
		for (int i = 0; i < m_pageList.Count; i++)
		{
			m_pageList[i].Reload();
		}
		
		// Each box collider under the row gets a UIDragScrollViewDouble if it lacks one, so drags
		// on page content also scroll the row.
		BoxCollider[] colliders = gameObject.GetComponentsInChildren<BoxCollider>();
		for (int i = 0; i < colliders.Length; i++)
		{
			UIDragScrollViewDouble drag = colliders[i].gameObject.GetComponent<UIDragScrollViewDouble>();
			if (drag == null)
			{
				drag = colliders[i].gameObject.AddComponent<UIDragScrollViewDouble>();
			}
		}
	}

	public void UpdateTutorialStep()
	{
		for (int i = 0; i < m_pageList.Count; i++)
		{
			m_pageList[i].UpdateTutorialStep();
		}
	}
}
