/*
 * Lobby row for one chapter. Init styles the background and block-info panel from a
 * CSVChapterInfo, reuses or creates pooled ChapterStageItem children for the chapter's stages, and
 * gives each one Locked, Enable or Complete from the player's cleared stage number. UpdateState
 * later recomputes the same states without rebuilding anything. The chapter's own Playing,
 * EnableReward or Rewarded state chooses which m_goState object is shown. Claiming the reward
 * sends a save-and-gacha request, and its callback marks the chapter rewarded and opens the card
 * pack result popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ChapterItem : MonoBehaviour
{
	public UISprite m_goBg;

	public Color[] m_bgColor;

	public int[] BgSpriteHeight;
	public Vector3[] StageListPos;

	public UILabel m_goName;
    public GameObject m_goBlockInfo;
	public UILabel m_goBlockInfoText;
	public GameObject m_goBlockIcon;
	public UISprite m_goBlockIconBg;
	public UISprite m_goBlockIconIcon;
	public GameObject m_goBlockIconNone;
	public UILabel m_goBlockIconNoneName;

	public GameObject m_goStageList;

	public GameObject m_parentStageItem;
	public GameObject m_prefabStageItem;

	public UIGrid m_goGridStageItem;

	/// <summary>
	/// Its int value indexes m_goState, which needs at least Max entries.
	/// </summary>
	enum State
	{
		Playing,
		EnableReward,
		Rewarded,
		Max,
	};
	State m_state = State.Playing;
	public GameObject[] m_goState;

	public Collider m_goCollider;

	List<ChapterStageItem> m_stageList = new List<ChapterStageItem>();

	UIScrollView m_scrollView;

	List<CSVStageTable> m_csvStagelist;
	int m_chapterNum;
	public int chapterNum
	{
		get
		{
			return m_chapterNum;
		}
	}

	/// <summary>
	/// index only picks the background colour; csv supplies the chapter number, block info and the
	/// key for the stage table. The method can be called again on a reused item, because stage
	/// children are pooled.
	/// </summary>
	public void Init(int index, CSVChapterInfo csv, UIScrollView scrollView)
	{
		m_chapterNum = csv.chapterNum;
		m_scrollView = scrollView;

		UIDragScrollViewDouble uiDragScrollView = m_goCollider.gameObject.GetComponent<UIDragScrollViewDouble>();
		if (uiDragScrollView == null)
		{
			uiDragScrollView = m_goCollider.gameObject.AddComponent<UIDragScrollViewDouble>();
		}
		uiDragScrollView.scrollViewVertical = scrollView;

		// Colours cycle by index: with three colours, index 4 uses m_bgColor[1]. An empty array
		// leaves the colour unchanged.
		if (0 < m_bgColor.Length)
		{
			m_goBg.color = m_bgColor[index % m_bgColor.Length];
		}

		m_goName.SetParam(csv.chapterNo);
		// If either field is not "none", the block panel is shown with the layout in slot 0 of
		// BgSpriteHeight and StageListPos; otherwise slot 1 is used, so both arrays need two
		// entries.
		if (csv.blockBg != "none" || csv.blockIcon != "none")
		{
			m_goBlockInfo.SetActive(true);
			m_goBlockInfoText.SetKey(Const.StringKey(csv.blockTextKey));
			m_goBg.height = BgSpriteHeight[0];
			m_goStageList.transform.localPosition = StageListPos[0];

			// "default" shows the placeholder with a text name instead of sprites; any other value
			// sets the background and icon sprites separately and hides whichever is "none".
			if (csv.blockBg == "default")
			{
				m_goBlockIcon.SetActive(false);
				m_goBlockIconNone.SetActive(true);
				m_goBlockIconNoneName.SetKey(Const.StringKey(csv.blockIconTextKey));
			}
			else
			{
				m_goBlockIcon.SetActive(true);
				m_goBlockIconNone.SetActive(false);
				if (csv.blockBg == "none")
				{
					m_goBlockIconBg.gameObject.SetActive(false);
				}
				else
				{
					m_goBlockIconBg.gameObject.SetActive(true);
					m_goBlockIconBg.spriteName = csv.blockBg;
					m_goBlockIconBg.MakePixelPerfect();
				}
				if (csv.blockIcon == "none")
				{
					m_goBlockIconIcon.gameObject.SetActive(false);
				}
				else
				{
					m_goBlockIconIcon.gameObject.SetActive(true);
					m_goBlockIconIcon.spriteName = csv.blockIcon;
					m_goBlockIconIcon.MakePixelPerfect();
				}
			}
		}
		else
		{
			m_goBlockInfo.SetActive(false);
			m_goBg.height = BgSpriteHeight[1];
			m_goStageList.transform.localPosition = StageListPos[1];
		}


		if (CSVManager.Inst.stageTableGroup.TryGetValue(csv.chapterNum, out m_csvStagelist))
		{
			// Make Stage List
			int makeCount = m_csvStagelist.Count - m_stageList.Count;
			// Creates only the shortfall: with 10 existing items and 8 stages, makeCount is -2,
			// nothing is created, and the two extra items stay hidden after the reset below.
			for (int j = 0; j < makeCount; j++)
			{
				GameObject goStage = NGUITools.AddChild(m_parentStageItem, m_prefabStageItem);
				m_stageList.Add(goStage.GetComponent<ChapterStageItem>());
			}
			// Hides every pooled item first, so leftovers from a chapter with more stages do not
			// show.
			for (int j = 0; j < m_stageList.Count; j++)
			{
				m_stageList[j].gameObject.SetActive(false);
			}

			for (int j = 0; j < m_csvStagelist.Count; j++)
			{
				CSVStageTable csvStage = m_csvStagelist[j];
				int stageNum = csvStage.stageNum;
				int gamePoint = 0;
				ChapterStageItem.State state = ChapterStageItem.State.Locked;
				int starCount = 0;
				// Progress rule: with clearStageNum 12, stage 12 is Complete with its saved points
				// and stars (0 if there is no data), 13 is Enable and 14 is Locked.
				if (stageNum <= UserData.Inst.dynamic.clearStageNum)
				{
					state = ChapterStageItem.State.Complete;
					StageData stageData = UserData.Inst.stage.GetStageData(stageNum);
					if (stageData != null)
					{
						gamePoint = stageData.gamePoint;
						starCount = stageData.starCount;
					}
				}
				else if (stageNum == UserData.Inst.dynamic.clearStageNum + 1)
				{
					state = ChapterStageItem.State.Enable;
				}
				else
				{
					state = ChapterStageItem.State.Locked;
				}

				m_stageList[j].gameObject.SetActive(true);
				m_stageList[j].Init(
					csvStage.stageNum,
					csvStage.chapterStageNum,
					state,
					gamePoint,
					starCount,
					m_scrollView
				);
			}

			// Runs after activation, so the grid lays out the final set of items.
			m_goGridStageItem.Reposition();
		}
		else
		{
			// With no stage table for this chapter, all items are hidden, so GetState finds no
			// active stage and never returns Playing.
			for (int j = 0; j < m_stageList.Count; j++)
			{
				m_stageList[j].gameObject.SetActive(false);
			}
		}

		InitState(GetState());
	}

	/// <summary>
	/// Refreshes in place. It needs an earlier Init that found a stage table, because it walks
	/// m_csvStagelist and indexes m_stageList by the same position.
	/// </summary>
	public void UpdateState()
	{
		State state = GetState();
		if (m_state != state)
		{
			InitState(state);
		}

		for (int j = 0; j < m_csvStagelist.Count; j++)
		{
			CSVStageTable csvStage = m_csvStagelist[j];
			int stageNum = csvStage.stageNum;
			ChapterStageItem.State state_stageItem = ChapterStageItem.State.Locked;
			int gamePoint = 0;
			int starCount = 0;
			if (stageNum <= UserData.Inst.dynamic.clearStageNum)
			{
				state_stageItem = ChapterStageItem.State.Complete;
				StageData stageData = UserData.Inst.stage.GetStageData(stageNum);
				gamePoint = stageData == null ? 0 : stageData.gamePoint;
				starCount = stageData == null ? 0 : stageData.starCount;
			}
			else if (stageNum == UserData.Inst.dynamic.clearStageNum + 1)
			{
				state_stageItem = ChapterStageItem.State.Enable;
			}
			else
			{
				state_stageItem = ChapterStageItem.State.Locked;
			}
			// Items whose state, points and stars are unchanged do nothing in
			// ChapterStageItem.UpdateState.
			m_stageList[j].UpdateState(state_stageItem, gamePoint, starCount);
		}
	}

	/// <summary>
	/// Activates only the m_goState entry at the state's index and deactivates the others.
	/// </summary>
	void InitState(State state)
	{
		m_state = state;
		for (int j = 0; j < (int)State.Max; j++)
		{
			m_goState[j].SetActive(j == (int)m_state);
		}
	}

	/// <summary>
	/// Takes the highest stage number among active items as the chapter's last stage. For stages
	/// 11-20, a player clear number of 18 gives Playing; 20 or more gives EnableReward until
	/// IsRewarded is true, then Rewarded.
	/// </summary>
	State GetState()
	{
		int clearStageNum = 0;
		for (int j = 0; j < m_stageList.Count; j++)
		{
			if (m_stageList[j].gameObject.activeSelf)
			{
				clearStageNum = Mathf.Max(clearStageNum, m_stageList[j].stageNum);
			}
		}
		if (clearStageNum > UserData.Inst.clearStageNum)
		{
			return State.Playing;
		}
		else if (UserData.Inst.stageReward.IsRewarded(m_chapterNum) == false)
		{
			return State.EnableReward;
		}
		else
		{
			return State.Rewarded;
		}
	}

	/// <summary>
	/// Ignores clicks unless the reward can be claimed, so a Playing or already Rewarded chapter
	/// sends no request.
	/// </summary>
	public void OnClickedReward()
	{
		if (GetState() != State.EnableReward)
		{
			return;
		}

		StartCoroutine(UserData.Inst.SaveUserDataAndReqSkillPackGacha(
			Const.SkillPackType.RewardByStage,
			m_chapterNum,
			OnCallbackReqReward
            ));
	}

	/// <summary>
	/// On failure nothing changes. On success the item shows Rewarded only if the saved data
	/// confirms it, and the popup lists the gacha results; the first page in pageList must be a
	/// PageShop, or the cast fails.
	/// </summary>
	void OnCallbackReqReward(bool success)
	{
		if (success == true)
		{
			if (UserData.Inst.stageReward.IsRewarded(m_chapterNum))
			{
				InitState(State.Rewarded);
			}

			PageShop pageShop = (PageShop)LobbyStage.Inst.pageList.pageList[0];
			PopupManager.Inst.AddPopup(new CardPackResultParam(
				PopupManager.PopupType.CardPackResult,
				GameServerReqSkillPackGacha.Inst.resultList,
				Const.SkillPackType.RewardByStage,
				Const.SkillPackIcon.Free,
				pageShop,
				null
            ), false);
		}
	}
}
