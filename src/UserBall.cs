/*
 * Launches a player's balls from pooled Ball objects. ShotBall adjusts the ball id and count for
 * the slot's last-used skill, and InitBall sizes the pool and counters. FixedUpdate then fires one
 * volley per wait interval until all volleys are out, after which Update calls EndShotBall. Each
 * volley fires one ball per direction in the force list, taken from the growing normal pool, the
 * iron pool or the single cannon ball. SetForce fills the directions, and ResetBall clears the
 * shared shot index, tick counters and UI count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UserBall : MonoBehaviour {
	protected GameSlot m_gameSlot;

	public GameSlot gameSlot {
		get { return m_gameSlot; }
	}
	public GameObject m_goBallCount;
	public UILabel m_goBallCountLabel;

	public GameObject ballCount {
		get { return m_goBallCount; }
	}

	/// <summary>
	/// Holds the stats of the ball to fire, looked up by id in InitBall; it is null when the id is
	/// not in the table and is passed as is to each ball's Init.
	/// </summary>
	protected CSVBallInfo m_currBallInfo;

	protected int m_shotBallIdx = 0;			// 현 발사중인 볼인덱스
	bool m_shotBall = false;
	/// <summary>
	/// Tick counters: current counts FixedUpdate steps, last marks the previous volley, and wait is
	/// the interval in steps.
	/// </summary>
	int m_shotBallCurrTick = 0;
	int m_shotBallWaitTick = 0;
	int m_shotBallLastTick = 0;
	/// <summary>
	/// Counts volleys fired so far against volleys planned; a volley is one ball per force
	/// direction.
	/// </summary>
	protected int m_shotBallCount = 0;
	protected int m_shotBallCountMax = 0;
	float m_forceLength = 0f;

	protected SkillData currSkillData {
		get { return m_gameSlot.lastUseSkillData; }
	}

	// The directions a shot takes, one ball each a tick: Multi Shot's copies and Iron Ball's iron balls (params in hundreds).
	public int shotDirectionCount {
		get {
			if (currSkillData != null && currSkillData.skillType == Const.SkillType.MultiShot) return currSkillData.GetParam(0) / 100;
			if (currSkillData != null && currSkillData.skillType == Const.SkillType.IronBall) return currSkillData.GetParam(1) / 100;
			return 1;
		}
	}

	public GameObject m_parentBall;
	public GameObject m_prefabBall;
	public GameObject m_prefabBallIron;
	public GameObject m_prefabBallCannon;
	Ball m_ballCannon;
	protected Transform m_trans;

	public GameObject parentBall {
		get { return m_parentBall; }
	}

	List<Ball> m_ballList = new List<Ball>();
	List<Ball> m_ballIronList = new List<Ball>();
	protected List<Vector2> m_force = new List<Vector2>();
	protected float m_ballSpeedScale = 1f;
	public bool shotBall {
		get { return m_shotBall; }
	}
	public List<Vector2> force {
		get { return m_force; }
	}
	protected bool m_checkCollisionCount = true;
	void Awake() {
		m_trans = transform;
	}

	protected virtual void Start() {
		CreateIronBall();
		// info: 캐논볼 만들어둠.
		CreateCannonBall();
	}

	protected virtual void OnEnable() {
		ResetBall();
		DisableBall();
	}

	public void InitGameSlot(GameSlot gameSlot) {
		m_gameSlot = gameSlot;
	}

	public void InitBallSpeed(float ballSpeedScale) {
		m_ballSpeedScale = ballSpeedScale;
	}

	/// <summary>
	/// Returns every pooled ball to the origin, hides it and zeroes the shot state, leaving the
	/// force list as is. Zeroing the wait tick makes the next shot re-read it from the CSV.
	/// </summary>
	public void ResetBall() {
		for (int i = 0; i < m_ballList.Count; ++i) {
			m_ballList[i].trans.localPosition = Vector2.zero;
			m_ballList[i].gameObject.SetActive(false);
		}
		for (int i = 0; i < m_ballIronList.Count; ++i) {
			m_ballIronList[i].trans.localPosition = Vector2.zero;
			m_ballIronList[i].gameObject.SetActive(false);
		}
		// The first OnEnable runs before Start has built the cannon ball, hence the null check.
		if (m_ballCannon != null) {
			m_ballCannon.trans.localPosition = Vector3.zero;
			m_ballCannon.gameObject.SetActive(false);
		}
		m_shotBall = false;
		m_shotBallIdx = 0;
		m_shotBallCurrTick = 0;
		m_shotBallWaitTick = 0;
		m_shotBallLastTick = 0;
		m_shotBallCount = 0;	// 보여줄 볼 카운트
		m_shotBallCountMax = 0;	// 보여줄 볼 카운트
		m_currBallInfo = null;
	}

	public void DisableBall() {
		SetBallCountUI(0);
	}

	void CreateCannonBall() {
		GameObject goCannonBall = NGUITools.AddChild(m_parentBall, m_prefabBallCannon);
		goCannonBall.layer = m_prefabBall.layer;
		goCannonBall.name = "Ball_CannonBall";
		goCannonBall.SetActive(false);
		Ball baCannonBall = goCannonBall.GetComponent<Ball>();
		baCannonBall.SetUserBall(this);
		m_ballCannon = baCannonBall;
	}

	void CreateIronBall() {
		// Builds a fixed-size pool; an iron volley uses ball i for direction i, so the direction
		// count must stay within CreateIronBallCount.
		for (int i = 0; i < CreateIronBallCount; ++i) {
			GameObject go = NGUITools.AddChild(m_parentBall, m_prefabBallIron);
			go.layer = m_prefabBall.layer;
			go.name = "Ball_IronBall";
			go.SetActive(false);
			Ball ball = go.GetComponent<Ball>();
			ball.SetUserBall(this);
			m_ballIronList.Add(ball);
		}
	}

	public static int CreateIronBallCount = 5;

	/// <summary>
	/// Sets up one shot: ballCount becomes the number of volleys and the UI count, while
	/// ballCountMax only grows the normal pool, which never shrinks.
	/// </summary>
	public void InitBall(int ballId, int ballCount, int ballCountMax) {
		m_shotBallIdx = 0;
		CSVManager.Inst.ballInfo.TryGetValue(ballId, out m_currBallInfo);
		SetBallCountUI(ballCount);
		m_shotBallCount = 0;
		m_shotBallCountMax = ballCount;

		Debug.Log(string.Format("[debug] InitBall {0}/{1}", ballCount, ballCountMax));
		if (m_ballList.Count < ballCountMax) {
			AddBallGameObject(ballCountMax - m_ballList.Count);
		}
	}

	public void PreloadBallGameObject(int ballCountMax) {
		if (m_ballList.Count < ballCountMax) {
			AddBallGameObject(ballCountMax - m_ballList.Count);
		}
	}

	void AddBallGameObject(int count) {
		for (int i = 0; i < count; i++) {
			GameObject ball = NGUITools.AddChild(m_parentBall, m_prefabBall);
			ball.layer = m_prefabBall.layer;
			ball.name = string.Format("Ball_{0:00}", m_ballList.Count);	// 디버그 ball
			Ball baBall = ball.GetComponent<Ball>();
			baBall.SetUserBall(this);
			if (baBall) {
				m_ballList.Add(baBall);
			}
			ball.SetActive(false);
		}
	}
	public void ResetForce() {
		m_forceLength = 0f;
		m_force.Clear();
	}
	public void SetForce(List<Vector2> force, float forceLength) {
		m_forceLength = forceLength;
		m_force.Clear();
		for (int i = 0; i < force.Count; i++) {
			m_force.Add(force[i]);
		}
	}

	protected bool IsEqualForce(List<Vector2> force, float forceLength) {
		if (m_force.Count != force.Count) return false;
		for (int i = 0; i < m_force.Count; i++) {
			if (m_force[i] != force[i]) return false;
		}
		return true;
	}

	/// <summary>
	/// Returns angles in degrees from straight up, negative to the right: (1, 1) gives -45 and (-1,
	/// 1) gives 45.
	/// </summary>
	public List<float> GetShotAngles() {
		List<float> ret = new List<float>();

		for (int i = 0; i < m_force.Count; i++) {
			float a = Vector2.Angle(force[i], new Vector2(0f, 1f));
			if (force[i].x > 0f) {
				a = -a;
			}
			ret.Add(a);
		}
		return ret;
	}

	public void ShotBall(int ballId, int count) {
		Const.Inst.UpdateTimeScale();

		// info: 특수볼 적용
		int countMax = shotDirectionCount;
		if (currSkillData != null && currSkillData.skillType != Const.SkillType.None) {
			switch (currSkillData.skillType) {
			case Const.SkillType.None:
			case Const.SkillType.GuardBlock:
			case Const.SkillType.Shrink:
			case Const.SkillType.CreateItemLineUD:
			case Const.SkillType.CreateItemLineLR:
			case Const.SkillType.Blade:
			case Const.SkillType.MineSoldier:
			case Const.SkillType.DestroyLineUD:
			case Const.SkillType.RPG:
			case Const.SkillType.DestroyLineLR:
			case Const.SkillType.UFO:
			case Const.SkillType.TimeTraveller:
			case Const.SkillType.Wave:
			case Const.SkillType.TapBlock:
			case Const.SkillType.Aligner:
			case Const.SkillType.PoisonFog:
			case Const.SkillType.BlackOut:
			case Const.SkillType.Mirror:
			case Const.SkillType.SkillLock:
			case Const.SkillType.PlusBall:
			case Const.SkillType.ComboBomb:
			case Const.SkillType.ComboSideAttack:
			case Const.SkillType.CopySkill:
			case Const.SkillType.DemolitionMan:
			case Const.SkillType.Vortex:
			case Const.SkillType.Drill:
			case Const.SkillType.GrenadeLaunch:
			case Const.SkillType.Beyond:
			case Const.SkillType.Angry:
			case Const.SkillType.CreateItemPowerBooster:
			case Const.SkillType.Gravity:
			case Const.SkillType.Grinder:
			case Const.SkillType.Dynamite:
			case Const.SkillType.Wall:
			case Const.SkillType.Summoner:
			case Const.SkillType.Division:
			case Const.SkillType.Festival:
				break;
			case Const.SkillType.MultiShot:
				count = count * currSkillData.GetParam(2) / 100;	// 다중볼 퍼센트만큼
				break;
			case Const.SkillType.DoubleBall:
				// Integer math truncates: 7 balls at 150 give 1050 / 100 = 10.
				count = count * currSkillData.GetParam(0) / 100;	// +퍼센트만큼
				break;
			case Const.SkillType.ClaymoreBall:
				// Claymore, Iron and Cannon shots swap the ball id and fire a single volley.
				ballId = currSkillData.GetParam(1);	// 특수볼 ID
				count = 1;								// 1개
				break;
			case Const.SkillType.IronBall:
				ballId = currSkillData.GetParam(0);	// 특수볼 ID
				count = 1;								// 1개
				SoundManager.Inst.PlaySfx(Const.SoundType.SkillIronBallShot);
				break;
			case Const.SkillType.Berserker:
				ballId = currSkillData.GetParam(2);	// 특수볼 ID
				break;
			case Const.SkillType.EnhancePower:
				ballId = currSkillData.GetParam(1);	// 특수볼 ID
				break;
			case Const.SkillType.JumpBall:
				// Clamped so that a small count still fires; 1 ball at 50 would give 0, which is
				// raised to 1.
				count = Mathf.Max(1, count * currSkillData.GetParam(0) / 100);	// +퍼센트만큼
				ballId = currSkillData.GetParam(1);	// 특수볼 ID
				break;
			case Const.SkillType.Electric:
				ballId = currSkillData.GetParam(1);	// 특수볼 ID
				break;
			case Const.SkillType.CannonBall:
				ballId = currSkillData.GetParam(0);	// 특수볼 ID
				count = 1;								// 1개
				break;
			default:
				// Unlisted skill types are logged and fire with the unchanged id and count.
				Debug.LogError("[UserBall] ShotBall Invalid SkillType : " + currSkillData.skillType);
				break;
			}
		}

		// Both setup calls must come before m_shotBall turns true, since FixedUpdate starts firing
		// as soon as it does.
		InitBall(ballId, count, count * countMax);
		InitBallShotTick();
		m_shotBall = true;

		// info: 디버그
		if (m_force.Count == 0) {
			Debug.LogError("[UserBall] ShotBall force.Count == 0");
		}
		if (m_force.Count == 1) {
			float a = Vector2.Angle(m_force[0], new Vector2(1f, 0f));
			Debug.Log(string.Format("[UserBall] ShotBall force Angle : {0:f2}", a));
		}
	}

	/// <summary>
	/// Counts the UI up in about 20 frames: the step is a twentieth of the gap, at least 1, and the
	/// final call fixes any overshoot. For example, 0 to 30 steps by 1 and 0 to 100 by 5.
	/// </summary>
	IEnumerator ShowBallCountInc(int from, int to) {
		int diff = to - from;
		int delta = Mathf.Max(1, diff / 20);
		int curr = from;
		while (curr < to) {
			curr += delta;
			SetBallCountUI(curr);
			yield return null;
		}
		SetBallCountUI(to);
	}

	void InitBallShotTick() {
		// Read once and cached; values below 1 are raised to 1 so volleys are at least one fixed
		// step apart.
		if (m_shotBallWaitTick == 0) {
			m_shotBallWaitTick = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.BallWaitTick);
		}
		if (m_shotBallWaitTick < 1) {
			m_shotBallWaitTick = 1;
		}
		// Starting from the current tick makes the first volley wait a full interval; with wait 3
		// it fires on the third FixedUpdate after ShotBall.
		m_shotBallLastTick = m_shotBallCurrTick;
	}

	public void Update() {
		if (m_shotBall) {
			// EndShotBall follows the last volley here; a zero volley count ends the shot on the
			// next frame.
			if (m_shotBallCount == m_shotBallCountMax) {
				m_shotBall = false;
				EndShotBall();
			}
		}
	}

	void FixedUpdate() {
		// The tick advances on every fixed step, shooting or not, so intervals count physics steps
		// rather than frames.
		m_shotBallCurrTick++;
		FixedUpdateShotBall();
	}

	void FixedUpdateShotBall() {
		// 볼은 일정 간격으로 발사되어야 한다.
		if (!m_shotBall) return;
		if (m_shotBallCount >= m_shotBallCountMax) return;
		if (m_shotBallCurrTick - m_shotBallLastTick < m_shotBallWaitTick) return;
		m_shotBallLastTick = m_shotBallCurrTick;
		// The UI shows the volleys still to come, so it reaches 0 and hides on the last volley.
		m_shotBallCount++;

		int numOfBalls = m_shotBallCountMax - m_shotBallCount;
		SetBallCountUI(numOfBalls);

		// info: 공을 발사한다.
		for (int i = 0; i < m_force.Count; i++) {
			Ball baBall = null;
			if (currSkillData != null && currSkillData.skillType == Const.SkillType.IronBall) {
				baBall = m_ballIronList[i];
			} else if (currSkillData != null && currSkillData.skillType == Const.SkillType.CannonBall) {
				baBall = m_ballCannon;
			} else {
				// Running out of normal balls stops the rest of this volley.
				if (m_ballList.Count <= m_shotBallIdx) {
					Debug.LogError(string.Format("[UserBall] Invalid BallIdx({0}/{1})", m_shotBallIdx, m_ballList.Count));
					return;
				}
				baBall = m_ballList[m_shotBallIdx];
			}
			if (baBall == null) {
				Debug.LogError(string.Format("[UserBall] Invalid Ball List[{0}], ListCount:{1}", m_shotBallIdx, m_ballList.Count));
				return;
			}
			int skillPower = 1;
			if (currSkillData != null && currSkillData.skillType != Const.SkillType.None) {
				if (currSkillData.skillType == Const.SkillType.EnhancePower) {
					skillPower *= currSkillData.GetParam(0);	// 강화볼 파워
				}
			}
			baBall.trans.localPosition = Vector2.zero;
			baBall.trans.localRotation = Quaternion.identity;
			baBall.gameObject.SetActive(true);
			if (currSkillData != null && currSkillData.skillType == Const.SkillType.JumpBall) {
				// Jump Ball shots start without collisions; every other shot turns them back on,
				// because a ball may be reused from a jump shot.
				baBall.SetCollisionEnable(false);
			} else {
				baBall.SetCollisionEnable(true);
			}

			baBall.Init(m_currBallInfo, skillPower, currSkillData, m_ballSpeedScale, IsShowBall(m_shotBallCount - 1, m_shotBallCountMax));
			baBall.Shot(m_force[i], m_shotBallIdx, m_checkCollisionCount);

			m_shotBallIdx++;
		}
	}

	// 공 UI표시 감소
	public void SetBallCountUI(int count) {
		if (count == 0) {
			m_goBallCount.gameObject.SetActive(false);
		}
		else {
			m_goBallCount.gameObject.SetActive(true);
			m_goBallCountLabel.SetParam(count);
		}
	}

	public void ResetBallCollisionCnt() {
		// info: 충돌횟수 리셋
		for (int i = 0; i < m_ballList.Count; ++i) {
			m_ballList[i].ResetCollisionCnt();
		}
	}

	// info: 활성화된 볼 개수 가져옴
	public int GetEnableBallCount() {
		// Counts the active balls across all three pools.
		int count = 0;
		for (int i = 0; i < m_ballList.Count; ++i) {
			if (m_ballList[i].gameObject.activeSelf) {
				count++;
			}
		}
		for (int i = 0; i < m_ballIronList.Count; ++i) {
			if (m_ballIronList[i].gameObject.activeSelf) {
				count++;
			}
		}
		if (m_ballCannon.gameObject.activeSelf) {
			count++;
		}
		return count;
	}

	/// <summary>
	/// Spawns extra normal balls at a world point converted into m_parentBall's local space. Each
	/// ball gets a random force and takes the indexes after the balls already shot, and the pool
	/// grows, with a log, when it is too small.
	/// </summary>
	public void AddBallBySpecial(Vector3 worldPos, int ballId, int ballCount, int ballPower) {
		Vector3 localPos = m_parentBall.transform.InverseTransformPoint(worldPos);
		int maxCount = m_shotBallIdx + ballCount;
		if (m_ballList.Count < maxCount) {
			Debug.LogError(string.Format("[UserBall] ballList.Count:{0} shotBallIdx:{1} ballCount:{2} ballListMax{3}", m_ballList.Count, m_shotBallIdx, ballCount, maxCount));
			AddBallGameObject(maxCount - m_ballList.Count);
		}
		CSVBallInfo ballInfo = null;
		// A missing id is logged, and the balls still start with null info.
		if (!CSVManager.Inst.ballInfo.TryGetValue(ballId, out ballInfo)) {
			Debug.LogError("[UserBall] AddBall Invalid CSVBallInfo : " + ballId);
		}
		for (int i = 0; i < ballCount; i++) {
			if (m_ballList.Count <= m_shotBallIdx) {
				Debug.LogError(string.Format("[UserBall] Invalid BallIdx({0}/{1})", m_shotBallIdx, m_ballList.Count));
				return;
			}
			Ball baBall = m_ballList[m_shotBallIdx];

			if (baBall == null) {
				Debug.LogError(string.Format("[UserBall] Invalid Ball List[{0}], ListCount:{1}", m_shotBallIdx, m_ballList.Count));
				return;
			}

			baBall.trans.localPosition = localPos;
			baBall.trans.localRotation = Quaternion.identity;
			baBall.gameObject.SetActive(true);

			SkillData skill = null;
			// Only Guard Block and Beyond pass their skill data on to the spawned balls; other
			// skills pass none.
			if (currSkillData != null && currSkillData.skillType == Const.SkillType.GuardBlock) {
				skill = currSkillData;
			} else if (currSkillData != null && currSkillData.skillType == Const.SkillType.Beyond) {
				skill = currSkillData;
			}
			// Spawned balls are always shown and use the given power rather than a skill power.
			baBall.Init(ballInfo, ballPower, skill, m_ballSpeedScale, true);
			baBall.ShotRandomForce(m_shotBallIdx, m_checkCollisionCount);
			baBall.SetEnableCollisionWallBottom();
			baBall.SetBeyond();
			m_shotBallIdx++;
		}
	}
	public virtual void CheckGuideBarJumpBallEnable(int ballIdx) {}
	public void OnSetNextBallShotPos(Ball ball) {
		m_gameSlot.OnSetNextBallShotPos(ball);
	}

	public virtual void CreateItemRandomBounceLooping(Vector3 worldPos) {}
	protected virtual void EndShotBall() {}

	/// <summary>
	/// The base version shows every ball; subclasses receive the zero-based volley index and the
	/// volley count.
	/// </summary>
	protected virtual bool IsShowBall(int currIdx, int max) {
		return true;
	}
}
