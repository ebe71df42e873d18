/*
 * One stage button in a chapter list. Init records the stage numbers, hooks the collider into
 * vertical drag scrolling and fills the labels. UpdateState then shows the matching state object,
 * the arrow tween and the earned stars. A move from Locked to Enable becomes EnableFromLocked,
 * which plays an unlock tween and then the arrow. If the object is inactive, that coroutine waits
 * behind a flag that LateUpdate picks up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ChapterStageItem : MonoBehaviour
{
	public UILabel[] m_goStageNo;

	public GameObject[] m_goStar;

	public enum State
	{
		Invalid = -1,

		Enable = 0,
		Locked,
		Complete,
		EnableFromLocked,

		Max
	};
	/// <summary>
	/// Starts Invalid, so the first UpdateState always counts as a change and draws the item.
	/// </summary>
	State m_state = State.Invalid;
	public GameObject[] m_goState;
	public TweenController m_goTweenArrow;
	public TweenController m_goStateEnableFromLockedTween;
	int m_stageNo;

	public State state
	{
		get
		{
			return m_state;
		}
	}

	int m_starCount;

	int m_gamePoint;

	public Collider m_goCollider;

	int m_stageNum = -1;
	public int stageNum
	{
		get
		{
			return m_stageNum;
		}
	}

	bool m_showEnableFromLocked = false;

	/// <summary>
	/// Logs when the inspector arrays do not match the star maximum or the state count, because
	/// UpdateState indexes them by those values.
	/// </summary>
	void Awake()
	{
		if (m_goStar.Length != (int)Const.StageStarMax)
		{
			Debug.LogError(string.Format("[ChapterStageItem] Error Const.StageStarMax != m_goStar.Length, {0}/{1}", Const.StageStarMax, m_goStar.Length));
		}
		if (m_goState.Length != (int)State.Max)
		{
			Debug.LogError(string.Format("[ChapterStageItem] Error State.Max != m_goState.Length, {0}/{1}", (int)State.Max, m_goState.Length));
		}
	}

	void LateUpdate()
	{
		if (m_state == State.EnableFromLocked)
		{
			if (m_showEnableFromLocked == true)
			{
				m_showEnableFromLocked = false;
				StartCoroutine("CoUpdateEnableFromLocked");
			}
		}
	}

	public void Init(int stageNum, int stageNo, State state, int gamePoint, int starCount, UIScrollView scrollView)
	{
		m_stageNum = stageNum;
		
		m_stageNo = stageNo;

		UIDragScrollViewDouble uiDragScrollView = m_goCollider.gameObject.GetComponent<UIDragScrollViewDouble>();
		if (uiDragScrollView == null)
		{
			uiDragScrollView = m_goCollider.gameObject.AddComponent<UIDragScrollViewDouble>();
		}
		uiDragScrollView.scrollViewVertical = scrollView;

		for (int j = 0; j < m_goStageNo.Length; j++)
		{
			m_goStageNo[j].SetParam(m_stageNo);
		}
		UpdateState(state, gamePoint, starCount);
	}

	public void OnClickedStage()
	{
		if (m_state == State.Locked)
		{
			return;
		}

		PopupManager.Inst.AddPopup(new StageInfoParam(
			PopupManager.PopupType.StageInfo,
			m_stageNum,
			m_stageNo,
			m_gamePoint,
			m_starCount,
			null
		), false);
	}

	/// <summary>
	/// Redraws only when state, points or stars differ. Once in EnableFromLocked, the next call
	/// with Enable also counts as a change, so the item switches to the plain Enable object and
	/// replays the arrow.
	/// </summary>
	public void UpdateState(State state, int gamePoint, int starCount)
	{
		if (m_state != state
			|| m_gamePoint != gamePoint
			|| m_starCount != starCount)
		{
			if (m_state == State.Locked
				&& state == State.Enable)
			{
				state = State.EnableFromLocked;
			}

			m_state = state;
			for (int j = 0; j < (int)State.Max; j++)
			{
				m_goState[j].SetActive(j == (int)state);
			}
			if (m_state == State.EnableFromLocked)
			{
				// A coroutine cannot start on an inactive object, so the start is deferred to
				// LateUpdate, which runs once the object is active again.
				if (isActiveAndEnabled == true)
				{
					m_showEnableFromLocked = false;
					StartCoroutine("CoUpdateEnableFromLocked");
				}
				else
				{
					m_showEnableFromLocked = true;
				}
			}
			else if (m_state == State.Enable)
			{
				m_goTweenArrow.gameObject.SetActive(true);
				m_goTweenArrow.enabled = true;
				m_goTweenArrow.PlayTweenOpenAnim();
			}
			else
			{
				m_goTweenArrow.gameObject.SetActive(false);
			}
			m_gamePoint = gamePoint;
			m_starCount = starCount;
			for (int j = 0; j < Const.StageStarMax; j++)
			{
				// With starCount 2 and three star slots, stars 0 and 1 are shown and star 2 is
				// hidden.
				m_goStar[j].SetActive(j < starCount);
			}
		}
	}

	/// <summary>
	/// Hides the arrow while the unlock tween plays, then shows it again after a fixed two seconds.
	/// </summary>
	IEnumerator CoUpdateEnableFromLocked()
	{
		m_goTweenArrow.gameObject.SetActive(false);

		m_goStateEnableFromLockedTween.enabled = true;
		m_goStateEnableFromLockedTween.PlayTweenOpenAnim();

		yield return new WaitForSeconds(2f);

		m_goTweenArrow.gameObject.SetActive(true);

		m_goTweenArrow.enabled = true;
		m_goTweenArrow.PlayTweenOpenAnim();
	}
}
