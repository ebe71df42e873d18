using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 다른 유저의 볼.
/// </summary>
public class UserBallOther : UserBall
{
	// 리플레이 밸런스 적용.
	public const float BallSpeedScale = 0.195f;

	/// <summary>
	/// 가이드볼.
	/// </summary>
	public GameObject m_prefabBallShowPreBall = null;
	public static int CreatePreBallCount = 40;

	int m_aiAddBallCount = 0;
	List<BallShowPreBall> m_showPreBall = new List<BallShowPreBall>();

	protected override void Start()
	{
		base.Start();

		// Preview and AI shots run with collision counting turned off.
		m_checkCollisionCount = false;

		CreatePreBall();
	}

	/// <summary>
	/// 미리보기볼 생성.
	/// </summary>
	void CreatePreBall()
	{
		for(int i = 0; i < CreatePreBallCount; ++i) {
			// The preview balls are children of the real ball parent, so they move in the same
			// space as a real shot.
			GameObject go = NGUITools.AddChild(m_parentBall, m_prefabBallShowPreBall);
			go.layer = m_prefabBallShowPreBall.layer;

			BallShowPreBall comp = go.GetComponent<BallShowPreBall>();
			comp.SetUserBall(this);
			comp.InitPreviewBall(i);
			comp.gameObject.SetActive(false);
			m_showPreBall.Add(comp);
		}
	}

	/// <summary>
	/// 미리보기볼 슈팅. (마우스 가이드바 골인지점확인)
	/// </summary>
	/// <param name="collisionBoxMax"></param>
	IEnumerator SetShowPreBall(int collisionBoxMax)
	{
		for(int i = 0; i < m_showPreBall.Count; ++i) {
			// Only one preview ball is fired for each entry in m_force; the rest are hidden.
			if(i >= m_force.Count) {
				m_showPreBall[i].gameObject.SetActive(false);
				continue;
			}

			m_showPreBall[i].trans.localPosition = Vector2.zero;
			m_showPreBall[i].gameObject.SetActive(true);
			m_showPreBall[i].SetCollisionBoxMax(collisionBoxMax);
			m_showPreBall[i].Init(m_currBallInfo, 0, currSkillData, m_ballSpeedScale, false);
			m_showPreBall[i].Shot(m_force[i], 0, m_checkCollisionCount);
		    // Waits three frames between preview shots, so the shots are staggered and the whole
		    // pass runs over several frames.
		    yield return new WaitForEndOfFrame();
		    yield return new WaitForEndOfFrame();
		    yield return new WaitForEndOfFrame();
    	}
	}

    /// <summary>
    /// 타격횟수 순서로 정렬 (낮은순)
    /// </summary>
    static int SortByCollisionBoxCount(BallShowPreBall a, BallShowPreBall b)
    {
        if (a.collisionBoxCount > b.collisionBoxCount) return 1;
        else if (a.collisionBoxCount < b.collisionBoxCount) return -1;
        else return 0;
    }

	/// <summary>
	/// 리플레이, AI 조준 (프리뷰 해당 방샹 사용)
	/// </summary>
	/// <returns>The force by show pre ball collision max.</returns>
	/// <param name="preBallCount">Pre ball count.</param>
	/// <param name="aiSelectBallPercent">Ai select ball percent.</param>
	public Vector2 GetForceByShowPreBallCollisionMax(int preBallCount, int aiSelectBallPercent)
	{
		// preBallCount must not exceed the number of preview balls (CreatePreBallCount), or the
		// indexing will throw.
		List<BallShowPreBall> list = new List<BallShowPreBall>();
		for(int i = 0; i < preBallCount; ++i) {
			list.Add(m_showPreBall[i]);
		}

        list.Sort(SortByCollisionBoxCount);

		// Chooses by percentile among shots sorted by hit count, lowest first. For example, 10
		// previews at 70 percent gives index 7; 100 percent is clamped to index 9.
		int selectNum = Mathf.RoundToInt(preBallCount * aiSelectBallPercent / 100.0f);
		if(selectNum >= preBallCount) selectNum = preBallCount - 1;
		else if(selectNum < 0) selectNum = 0;
		return list[selectNum].shotForce;
	}

	/// <summary>
	/// 리플레이, AI 가이드바 여부 판단
	/// </summary>
	/// <returns><c>true</c> if this instance is playing show pre ball; otherwise, <c>false</c>.</returns>
	public bool IsPlayingShowPreBall()
	{
		for(int i = 0; i < m_showPreBall.Count; ++i) {
			// Any active preview ball means a preview pass is still in flight.
			if(m_showPreBall[i].gameObject.activeSelf) return true;
		}
		return false;
	}

	/// <summary>
	/// 리플레이, AI 프리뷰 볼 리셋.
	/// </summary>
	public void ResetPreBall()
	{
		for(int i = 0; i < m_showPreBall.Count; ++i) {
			if(m_showPreBall[i].gameObject.activeSelf) {
				// Active preview balls are ended through the bottom-wall path rather than being
				// deactivated directly.
				m_showPreBall[i].CollisionWallBottom();
			}
		}
	}

	/// <summary>
	/// 볼 보일지 말지 여부. GetForceByShowPreBallCollisionMax 참고
	/// </summary>
	protected override bool IsShowBall(int currIdx, int max)
	{
		// The last m_aiAddBallCount balls are hidden. For example, max 10 with 3 added shows
		// indices 0 to 6.
		int num = max - m_aiAddBallCount;
		if(currIdx < num) return true;
		return false;
	}

	public void InitAIAddBall(int count)
	{
		m_aiAddBallCount = count;
	}
}
