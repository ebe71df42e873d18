using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 내 유저의 볼.(유저볼과 연결되어 있는 유령볼?)(view 가지고 계속 따라다님)
/// </summary>
public class UserBallMySelf : UserBall
{
	/// <summary>
	/// 가이드볼 부모.
	/// </summary>
	public GameObject m_parentGuideBall = null;
	/// <summary>
	/// 가이드볼 프리팹.
	/// </summary>
	public GameObject m_prefabGuideBall = null;
	/// <summary>
	/// 가이드볼 그룹 카운트(가이드볼 그룹 * 가이드볼 카운트).
	/// </summary>
	int m_guideBallGroupCount = 0;
	/// <summary>
	/// 가이드볼 인덱스.
	/// </summary>
	int m_guideBallIdx = 0;
	/// <summary>
	/// 가이드볼 리스트.
	/// </summary>
	List<GuideBall> m_guideBallList = new List<GuideBall>();

	/// <summary>
	/// 가이드바 부모.
	/// </summary>
	public GameObject m_parentGuideBar = null;
	/// <summary>
	/// 가이드바 프리팹.
	/// </summary>
	public GameObject m_prefabGuideBar = null;
	/// <summary>
	/// 가이드바 리스트.
	/// </summary>
	List<GuideBar> m_guideBarList = new List<GuideBar>();
	/// <summary>
	/// 가이드바.(점프볼)
	/// </summary>
	public GameObject m_prefabGuideBarJumpBall = null;

    /// <summary>
    /// 가이드바 (점프볼, 특수볼인 경우)
    /// </summary>
    GuideBarJumpBall m_guideBarJumpBall = null;

	protected override void Start()
	{
		base.Start();

		// 가이드볼 생성.
		CreateGuideBallGroup();
		// 가이드바 생성.
		CreateGuideBar();
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		ResetGuideBall(true);
	}

	/// <summary>
	/// 가이드볼 카운트 가져오기.
	/// </summary>
	int GetGuideBallCount()
	{
		return (int) CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.GuideBallCount);
	}

	/// <summary>
	/// 가이드볼 생성.
	/// </summary>
	void CreateGuideBallGroup()
	{
		int count = GetGuideBallCount();
		for(int i = 0; i < count; ++i) {
			GameObject go = NGUITools.AddChild(m_parentGuideBall, m_prefabGuideBall);
			go.layer = m_prefabBall.layer;
			go.name = string.Format("GuideBall_{0:000}", m_guideBallList.Count);

			GuideBall temp = go.GetComponent<GuideBall>();
			if(temp == null) {
				Debug.LogError("[UserBall] GuideBall Invaild component!!");
				break;
			}

			// Reuses the component fetched above; a missing component stops the loop, so this
			// group may hold fewer balls than the configured count.
			m_guideBallList.Add(go.GetComponent<GuideBall>());
		}

		// Counts groups, not balls. SetGuideBallForce compares this with the number of force
		// directions to decide how many more groups to build.
		++m_guideBallGroupCount;
	}

	/// <summary>
	/// 가이드바 생성.
	/// </summary>
	void CreateGuideBar()
	{	
		int guideBarCount = (int) CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.ObjectPoolBallMultiple);
		for(int i = 0; i < guideBarCount; ++i) {
			GameObject go = NGUITools.AddChild(m_parentGuideBar, m_prefabGuideBar);
			go.SetActive(false);

			GuideBar comp = go.GetComponent<GuideBar>();
			comp.Init(GuideBar.LengthMax, false);
			m_guideBarList.Add(comp);
		}

		GameObject goGuideBarJumpBall = NGUITools.AddChild(m_parentGuideBar, m_prefabGuideBarJumpBall);
		goGuideBarJumpBall.SetActive(false);
		m_guideBarJumpBall = goGuideBarJumpBall.GetComponent<GuideBarJumpBall>();
	}

	/// <summary>
	/// 가이드볼 리셋.
	/// </summary>
	/// <param name="all">전체?</param>
	public void ResetGuideBall(bool all)
	{
		// 가이드볼.
		for(int i = 0; i < m_guideBallList.Count; ++i) {
			m_guideBallList[i].transform.localPosition = Vector2.zero;
			m_guideBallList[i].gameObject.SetActive(false);
		}

		// 가이드바.
		for(int i = 0; i < m_guideBarList.Count; ++i) {
			m_guideBarList[i].gameObject.SetActive(false);
		}

		if(all && m_guideBarJumpBall != null) m_guideBarJumpBall.gameObject.SetActive(false);
	}

	/// <summary>
	/// 가이드볼 방향 설정.
	/// </summary>
	/// <param name="force">Force.</param>
	/// <param name="preForcePos">Pre force position.</param>
	/// <param name="forceLength">Force length.</param>
	public void SetGuideBallForce(List<Vector2> force, List<Vector2> preForcePos, float forceLength)
	{
		int guideBallCount = GetGuideBallCount();
		int forceCount = force.Count;

		// 가이드 볼이 부족하면 늘리기.
		if(m_guideBallList.Count < forceCount * guideBallCount) {
			// Builds one group per missing force direction. With 3 forces and 1 existing group, 2
			// groups are added, giving 3 × GuideBallCount balls.
			int remainCount = forceCount - m_guideBallGroupCount;
			for(int i = 0; i < remainCount; ++i) {
				CreateGuideBallGroup();
			}
		}
		// Checked again because a group can end early when the prefab has no GuideBall component.
		if(m_guideBallList.Count < forceCount * guideBallCount) {
			Debug.LogError(string.Format("[UserBall] Invalid m_guideBallList.Count : {0}, forceCount : {1}, GuideBallCount : {2}", m_guideBallList.Count, forceCount, guideBallCount));
		}

		// 가이드바가 부족하면 늘리기. (a drag in the frame the ball was shown comes before Start)
		if(m_guideBarList.Count < forceCount) {
			CreateGuideBar();
		}

		// 방향이 같은지 체크.
		if(IsEqualForce(force, forceLength)) return;

		// 방향 넣어주기.
		SetForce(force, forceLength);

		// 가이드설정.
		if(currSkillData !=null && currSkillData.skillType == Const.SkillType.JumpBall) {
			SetShowGuideBarJumpBall(preForcePos, forceLength);
		} else {
			SetShowGuideBall(preForcePos, forceLength);
		}

		// 총구 회전.
		if(force.Count > 0) {
			// The muzzle angle is the mean signed angle from straight up, and rightward forces are
			// negative. For example, forces at +30 and −10 degrees give 10 degrees.
			float anlge = 0.0f;
			for(int i = 0; i < force.Count; ++i) {
				float tempAngle = Vector2.Angle(force[i], new Vector2(0.0f, 1.0f));
				if(force[i].x > 0.0f) tempAngle = -tempAngle;
				anlge += tempAngle;
			}
			m_gameSlot.m_goUserBallShotPos.SetPressed(anlge / force.Count);
		} else {
			m_gameSlot.m_goUserBallShotPos.SetPressed(0.0f);
		}
	}

	/// <summary>
	/// 가이드바 Angle 설정(끝 체크).
	/// </summary>
	/// <returns>The guide bar angle.</returns>
	/// <param name="dragDelta">Drag delta.</param>
	float GetGuideBarAngle(Vector2 dragDelta)
	{
		float angleMin = CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.DragAngleMin);		// Old : 10.0f
		float angleMax = 180.0f - angleMin;

		Vector2 baseForvard = new Vector2(1.0f, 0.0f);
		// Vector2.Angle has no sign and runs from 0 to 180, so the angle is measured from +x and
		// clamped to [DragAngleMin, 180 − DragAngleMin]. With a minimum of 10 this keeps it within
		// 10..170.
		float angle = Vector2.Angle(baseForvard, dragDelta);
		if(angle < angleMin) angle = angleMin;
		if(angle > angleMax) angle = angleMax;

		return angle;
	}

    /// <summary>
    /// 조준선 그리기.(점프볼)
    /// </summary>
    /// <param name="preForcePos"></param>
    /// <param name="dragLength"></param>
    void SetShowGuideBarJumpBall(List<Vector2> preForcePos, float dragLength)
	{
		// Passes false so the jump-ball bar stays visible while the normal guides are cleared.
		ResetGuideBall(false);
		if(m_guideBarJumpBall == null) return;

		// The jump-ball bar follows only the first preview direction.
		if(preForcePos.Count > 0) {
			// 가이드바 angle 보정.
			float guideBarAngle = GetGuideBarAngle(preForcePos[0]);

			// 가이드바 jumpBall
			m_guideBarJumpBall.transform.localRotation = Quaternion.identity;
			m_guideBarJumpBall.transform.Rotate(new Vector3(0.0f, 0.0f, guideBarAngle));
			m_guideBarJumpBall.gameObject.SetActive(true);
			m_guideBarJumpBall.SetAngle(guideBarAngle);
		} else {
			m_guideBarJumpBall.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// 조준선 그리기.(일반볼)
    /// </summary>
    /// <param name="preForcePos">Pre force position.</param>
    /// <param name="dragLength">Drag length.</param>
    void SetShowGuideBar(List<Vector2> preForcePos, float dragLength)
    {
        if(m_guideBarJumpBall != null) m_guideBarJumpBall.gameObject.SetActive(false);

        // 이전 가이드볼 비활성화.
        for(int i = 0; i < m_guideBallList.Count; ++i) {
            m_guideBallList[i].transform.localPosition = Vector2.zero;
            m_guideBallList[i].gameObject.SetActive(false);
        }

		// 이전 가이드바 비활성화.
		for(int i = 0; i < m_guideBarList.Count; ++i) {
			// Bars beyond the number of directions are hidden. The inner loop sets every bar in
			// use again on each outer pass, which gives the same result each time.
			if(i >= preForcePos.Count) {
				m_guideBarList[i].gameObject.SetActive(false);
				continue;
			}

			for(int j = 0; j < preForcePos.Count; ++j) {
				// 가이드바 angle 보정.
				float guideBarAngle = GetGuideBarAngle(preForcePos[j]);

				// 가이드바 캐논 회전.
				m_guideBarList[j].transform.localRotation = Quaternion.identity;
				m_guideBarList[j].transform.Rotate(new Vector3(0.0f, 0.0f, guideBarAngle));

				m_guideBarList[j].gameObject.SetActive(true);
				m_guideBarList[j].Reset();
			}
		}
    }

	/// <summary>
	/// 점프볼 가이드바 체크 (마지막 볼 발사 시 비활성화)
	/// </summary>
	/// <param name="ballIdx">Ball identifier.</param>
	public override void CheckGuideBarJumpBallEnable(int ballIdx)
	{
		int remainShotCount = m_shotBallCountMax - m_shotBallCount;
		// Hides the jump-ball bar only when no shots remain and ballIdx is the last ball fired
		// (m_shotBallIdx − 1).
		if(m_guideBarJumpBall != null && remainShotCount == 0 && m_shotBallIdx - 1 == ballIdx) {
			m_guideBarJumpBall.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// 가이드볼 그리기.(일반볼)
    /// </summary>
    /// <param name="preForcePos">Pre force position.</param>
    /// <param name="dragLength">Drag length.</param>
    void SetShowGuideBall(List<Vector2> preForcePos, float dragLength)
    {
		// 가이드볼 부터.
		float currBallPosX = 432.0f - m_trans.localPosition.x;
		for(int i = 0; i < m_guideBarList.Count; ++i) {
			if(i >= preForcePos.Count) {
				m_guideBarList[i].gameObject.SetActive(false);
				continue;
			}

			float angleMin = CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.DragAngleMin);		// Old : 10.0f
			float angleMax = 180.0f - angleMin;

			for(int j = 0; j < preForcePos.Count; ++j) {
				Vector2 forcePos = preForcePos[j];

				Vector2 baseForvard = new Vector2(1.0f, 0.0f);
				float angle = Vector2.Angle(baseForvard, forcePos);
				if(angle < angleMin) angle = angleMin;
				if(angle > angleMax) angle = angleMax;

				int guideBarLength = GuideBar.LengthMax;
				// The bar length runs to the side wall along the aim. For angles above 90 the left
				// distance is used, otherwise the right. Exactly 90 keeps LengthMax, because tan
				// would blow up there.
				if(angle > 90.0f) {
					float width = 432.0f - currBallPosX;
					float height = Mathf.Tan(Mathf.PI * 2 * angle / 360) * width;
					// For example, with width 200 at 135 degrees, tan gives −200, so the magnitude
					// is about 283 and 18 is subtracted for a length of 265.
					guideBarLength = (int) new Vector2(width, height).magnitude - 18;
				} else if(angle < 90.0f) {
					float width = currBallPosX + 432.0f;
					float height = Mathf.Tan(Mathf.PI * 2 * angle / 360) * width;
					guideBarLength = (int) new Vector2(width, height).magnitude - 18;
				}

				// 가이드바 캐논 회전.
				m_guideBarList[j].transform.localRotation = Quaternion.identity;
				m_guideBarList[j].transform.Rotate(new Vector3(0.0f, 0.0f, angle));
				m_guideBarList[j].Init(guideBarLength, false);

				m_guideBarList[j].gameObject.SetActive(true);
			}
		}

		// 가이드볼.
		int guideBallCount = GetGuideBallCount();
		int preForcePosCount = preForcePos.Count;

		// 불필요 슈팅 연출 방지.
		float maxBoxWidth = -432.0f + currBallPosX;
		float minBoxWidth = 432.0f + currBallPosX;

		if(m_currBallInfo != null) {
			maxBoxWidth -= m_currBallInfo.size / 2;
			minBoxWidth += m_currBallInfo.size / 2;
		}

		// 이전 가이드볼 비활성화.
		for(int i = 0; i < m_guideBallList.Count; ++i) {
			m_guideBallList[i].gameObject.SetActive(false);
		}

		int guideBallIdx = 0;
		for(int i = 0; i < preForcePosCount; ++i) {
			// 임시값.
			float tempoffset = 5.0f;
			// The dots start just past the end of that direction's bar and are spaced 31 apart
			// along the normalized direction.
			float guideBarLength = m_guideBarList[i].length + tempoffset;

			for(int j = 0; j < guideBallCount; ++j) {
				Vector3 guideBallLocalPos = preForcePos[i] * (guideBarLength + (31.0f * j));

				// 불필요한 슈팅 연출 방지.
				if(guideBallLocalPos.y >= 1108.0f) break;
				if(guideBallLocalPos.x < maxBoxWidth || guideBallLocalPos.x > minBoxWidth) break;

				// guideBallIdx runs across every direction, so this relies on m_guideBallList
				// holding forceCount × GuideBallCount entries, which SetGuideBallForce ensures.
				m_guideBallList[guideBallIdx].gameObject.SetActive(true);
				m_guideBallList[guideBallIdx].transform.localPosition = guideBallLocalPos;
				m_guideBallList[guideBallIdx].Init(1.0f);

				guideBallIdx++;
			}
		}
    }

	/// <summary>
	/// 다음에 생성될 볼 ITEM_4 연출 (치트)
	/// </summary>
	/// <param name="worldPos">World position.</param>
	public override void CreateItemRandomBounceLooping(Vector3 worldPos)
	{
		base.CreateItemRandomBounceLooping(worldPos);

		m_gameSlot.CreateItemRandomBounceLooping(worldPos);
	}

	/// <summary>
	/// 슈팅 종료 처리.
	/// </summary>
	protected override void EndShotBall()
	{
		// This does not call the base method; the end of the shot is passed to the game slot
		// instead.
		m_gameSlot.EndShotBall();
	}
}
