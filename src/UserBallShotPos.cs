/*
 * Drives the cannon display for a user's ball: a sprite showing the next ball, position and
 * rotation tweens that carry it to its next spot, and two arrays of state objects, the cannon and
 * the mon machine, where the entry for the current state is shown and the others hidden. Callers
 * run it through Init, ReloadBall, SetPressed or ResetForce while aiming, then StartShotBall and
 * EndShotBall. SetNextPos stores where the next ball sits, and the move tween starts only when no
 * shot is running and no next position is pending. HUD prompts change only on certain state
 * transitions, and the left or right HUD tags follow the tweened x after each move.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// 유저볼과 연결되어 있는 유령볼 리소스.
/// </summary>
public class UserBallShotPos : MonoBehaviour
{
	public UISprite m_goBallSprite = null;
	public TweenPosition m_goTweenPosition = null;
	public TweenRotation m_goTweenRotation = null;

	/// <summary>
	/// Local offset of the next ball; GetBallShotPos adds it to this transform's position.
	/// </summary>
	Vector2 m_ballNextPos = new Vector2();
	/// <summary>
	/// Set by StartShotBall and cleared by SetNextPos or Init; while it is set, EndShotBall does
	/// not start a move.
	/// </summary>
	bool m_isWaitNextBallShotPos = false;
    /// <summary>
    /// True from StartShotBall until EndShotBall or SetBallAndWaitShot; a SetNextPos in this window
    /// only stores the position and leaves the move to EndShotBall.
    /// </summary>
    bool m_isShot = false;

	Transform m_trans = null;

	/// <summary>
	/// 다음 볼 위치.
	/// </summary>
	public Vector2 ballNextPos								{ get { return m_ballNextPos; } }

	/// <summary>
	/// 다음 볼 슛 인덱스 기다리는 중?
	/// </summary>
	public bool isWaitNextBallShotPos						{ get { return m_isWaitNextBallShotPos; } }

	/// <summary>
	/// 볼위치(World).
	/// </summary>
	public Vector3 ballShotWorldPos							{ get { return m_goTweenPosition.transform.position; } }

	/// <summary>
	/// 터치가능?
	/// </summary>
	public bool isEnablePressed {
		get {
			// Empty, Reload, Shooting, ShotEnd and Invalid all return false, so input is taken
			// only once the cannon is ready.
			if(m_cannonState == CannonState.ReadyNoPressed || m_cannonState == CannonState.ReadyPressed) return true;
			return false;
		}
	}

	// MonMachine ----------------------------------

	/// <summary>
	/// 캐논의 몬머신.
	/// </summary>
	public TweenController[] m_goCannonMon = null;
	CannonMonState m_cannonMonState = CannonMonState.Invalid;

	/// <summary>
	/// Stop, Wait and Reload index m_goCannonMon, and Max is its required length of 3; Invalid is
	/// only the starting value, so the first SetCannonMonState never returns early.
	/// </summary>
	enum CannonMonState
	{
		Invalid = -1,
		Stop = 0,
		Wait,
		Reload,
		Max
	}

	/// <summary>
	/// Seconds; SetCannonStateReload waits it twice, so the cannon turns ready 0.6 s after
	/// ReloadBall.
	/// </summary>
	const float CannonWaitBeforeReload = 0.3f;

	// Cannon ----------------------------------

	/// <summary>
	/// 캐논.
	/// </summary>
	public TweenController[] m_goCannon = null;
	/// <summary>
	/// 캐논HUD_ON.
	/// </summary>
	public TweenController m_goCannonHudOn = null;
	/// <summary>
	/// 캐논HUD_OFF.
	/// </summary>
	public TweenController m_goCannonHudOff = null;
	/// <summary>
	/// 캐논HUD_Create.
	/// </summary>
	public TweenController m_goCannonHudCreate = null;
	/// <summary>
	/// 캐논HUD태그_우..
	/// </summary>
	public GameObject[] m_goCannonHudTagRight = null;
	/// <summary>
	/// 캐논HUD태그_좌.
	/// </summary>
	public GameObject[] m_goCannonHudTagLeft = null;
	/// <summary>
	/// 캐논 이펙트.
	/// </summary>
	public EffectParticle m_goEffectShooting = null;
	/// <summary>
	/// 캐논 이펙트_불.
	/// </summary>
	public Animator m_goEffectShootingFire = null;
	/// <summary>
	/// 캐논 트윈.
	/// </summary>
	public TweenScale m_goTweenShooting = null;
	/// <summary>
	/// 캐논 이펙트.
	/// </summary>
	public EffectParticle m_goEffectShootEnd = null;

	CannonState m_cannonState = CannonState.Invalid;

	/// <summary>
	/// Empty through ShotEnd index m_goCannon, so a non-empty array needs Max, six, entries.
	/// </summary>
	enum CannonState
	{
		Invalid = -1,
		Empty = 0,
		Reload,
		ReadyNoPressed,
		ReadyPressed,
		Shooting,
		ShotEnd,
		Max
	}

	/// <summary>
	/// Seconds used by the NGUI position and rotation tweens: each waits the delay, then runs for
	/// its duration.
	/// </summary>
	const float CannonDuration_Delay = 0.3f;
	const float CannonDuration_Position = 0.7f;
	const float CannonDuration_Rotation = 1.0f;

	/// <summary>
	/// Tweened x at or beyond this shows the left HUD tags instead of the right ones.
	/// </summary>
	const float CannonHudTagLeftOnPosX = 172.5f;

	void Awake()
	{
		m_trans = transform;

		// An empty array turns state switching off, since SetCannonMonState returns early; a
		// non-empty one is indexed by every state value, and a wrong length is only logged.
		if(m_goCannonMon.Length > 0) {
			if(m_goCannonMon.Length != (int) CannonMonState.Max) Debug.LogError("[UserBallShotPos] Error m_goCannonMon.Length != (int)CannonMonState.Max " + m_goCannonMon.Length + "/" + ((int) CannonMonState.Max));
		}

		if(m_goCannon.Length > 0) {
			if(m_goCannon.Length != (int) CannonState.Max) Debug.LogError("[UserBallShotPos] Error m_goCannon.Length != (int)CannonState.Max " + m_goCannon.Length + "/" + ((int) CannonState.Max));
		}
	}

	/// <summary>
	/// Resets sprite and tweens to the origin with the tweens stopped. At x 0, below 172.5, the
	/// right HUD tags show. m_isShot is left as it was.
	/// </summary>
	public void Init()
	{
		m_goBallSprite.transform.localPosition = Vector3.zero;
		m_goTweenPosition.transform.localPosition = Vector3.zero;
		m_goTweenRotation.transform.localRotation = Quaternion.identity;
		m_goTweenPosition.enabled = false;
		m_goTweenRotation.enabled = false;
		m_isWaitNextBallShotPos = false;

		SetCannonMonState(CannonMonState.Stop);
		SetCannonState(CannonState.Empty, false);
        UpdateCannonHudTag();
	}

	/// <summary>
	/// 볼의 다음 위치 설정.
	/// </summary>
	/// <param name="pos">위치 넣기.</param>
	public void SetNextPos(Vector2 pos)
	{
		// With the wait flag cleared just below, the move on the next lines depends only on
		// m_isShot.
		m_goBallSprite.transform.localPosition = pos;
		m_ballNextPos = pos;
		m_isWaitNextBallShotPos = false;

        if(!m_isShot && !m_isWaitNextBallShotPos) MovePosition(m_ballNextPos);
    }

	/// <summary>
	/// 볼의 슛 위치 가져오기.
	/// </summary>
	/// <returns>The ball shot position.</returns>
	public Vector2 GetBallShotPos()
	{
        // Example: this transform at (100, -50) with next position (20, 0) gives (120, -50).
        return (Vector2) m_trans.localPosition + m_ballNextPos;
    }

	/// <summary>
	/// 볼 리로드.
	/// </summary>
	public void ReloadBall()
	{
		// Both run side by side: the mon shows Reload at once and Wait after 0.3 s, while the
		// cannon goes to Reload at 0.3 s and to ReadyNoPressed at 0.6 s.
		StartCoroutine("SetCannonMonStateReload");
		StartCoroutine("SetCannonStateReload");
	}

	IEnumerator SetCannonMonStateReload()
	{
		SetCannonMonState(CannonMonState.Reload);
		yield return new WaitForSeconds(CannonWaitBeforeReload);
		SetCannonMonState(CannonMonState.Wait);
	}

	IEnumerator SetCannonStateReload()
	{
		yield return new WaitForSeconds(CannonWaitBeforeReload);
		if(m_cannonState != CannonState.Reload) SetCannonState(CannonState.Reload);
		yield return new WaitForSeconds(CannonWaitBeforeReload);
		// If a shot or other call changed the state during the second wait, the cannon is not
		// forced back to ready.
		if(m_cannonState == CannonState.Reload) SetCannonState(CannonState.ReadyNoPressed);
	}

	public void StartShotBall()
	{
        // Both flags make a SetNextPos that arrives mid-shot store the position without moving.
        m_isWaitNextBallShotPos = true;
        m_isShot = true;

		SetCannonMonState(CannonMonState.Wait);
		SetCannonState(CannonState.Shooting);
	}

	public void EndShotBall(bool showEffect)
	{
        m_isShot = false;

		// Moves only if SetNextPos already ran during the shot; otherwise the later SetNextPos
		// call does the move.
		if(!m_isShot && !m_isWaitNextBallShotPos) MovePosition(m_ballNextPos);
		SetCannonState(CannonState.ShotEnd, showEffect);
    }

	public void SetBallAndWaitShot(int ballId)
	{
		CSVBallInfo unit;
		if(!CSVManager.Inst.ballInfo.TryGetValue(ballId, out unit)) {
			Debug.LogError("[Ball] Init Invalid CSVBallInfo Key : " + ballId);
		}
		m_goBallSprite.spriteName = unit.ballSpriteName;
		// The sprite is square, with side unit.size.
		m_goBallSprite.SetDimensions(unit.size, unit.size);

		m_isShot = false;
	}

	public void ResetForce()
	{
		Vector3 from = m_goTweenRotation.transform.eulerAngles;
		Vector3 to = Vector3.zero;
		// eulerAngles.z lies in 0 to 360, so 350 tweens to 360, a 10 degree turn, while 30 tweens
		// down to 0.
		if(from.z >= 180)	to.z = 360;
		m_goTweenRotation.from = from;
		m_goTweenRotation.to = to;
		m_goTweenRotation.delay = CannonDuration_Delay;
		m_goTweenRotation.duration = CannonDuration_Rotation;
		m_goTweenRotation.enabled = true;
		m_goTweenRotation.ResetToBeginning();

		// Releasing the aim goes back to ReadyNoPressed, which brings up the off prompt in
		// SetCannonState.
		if(m_cannonState == CannonState.ReadyPressed) SetCannonState(CannonState.ReadyNoPressed);
	}

	/// <summary>
	/// 가이드볼 방향 설정.
	/// </summary>
	/// <param name="skillType">Skill type.</param>
	/// <param name="force">Force.</param>
	public void SetGuideBallForce(Const.SkillType skillType, List<Vector2> force)
	{
		// Only the iron ball turns its sprite. Vector2.Angle is unsigned from straight up, so
		// rightward forces are negated; forces (1,1) and (-1,1) give -45 and 45, averaging 0.
		if(skillType == Const.SkillType.IronBall) {
			if(force.Count > 0) {
				float anlge = 0.0f;
				for(int i = 0; i < force.Count; ++i) {
					float tempAngle = Vector2.Angle(force[i], new Vector2(0.0f, 1.0f));
					if(force[i].x > 0.0f) tempAngle = -tempAngle;
					anlge += tempAngle;
				}
				m_goBallSprite.transform.localRotation = Quaternion.identity;
				m_goBallSprite.transform.Rotate(new Vector3(0.0f, 0.0f, anlge / force.Count));
			} else {
				m_goBallSprite.transform.localRotation = Quaternion.identity;
			}
		}
	}

	/// <summary>
	/// 위치 이동설정.
	/// </summary>
	/// <param name="pos">Position.</param>
	void MovePosition(Vector3 pos)
	{
		// Starts from the current tweened position, so a move that begins mid-tween does not jump;
		// the finish callback refreshes the HUD tags.
		Vector3 currPos = m_goTweenPosition.transform.localPosition;
		Vector3 targetPos = pos;
		m_goTweenPosition.from = currPos;
		m_goTweenPosition.to = targetPos;
		m_goTweenPosition.delay = CannonDuration_Delay;
		m_goTweenPosition.duration = CannonDuration_Position;
		m_goTweenPosition.enabled = true;
        m_goTweenPosition.ResetToBeginning();
        m_goTweenPosition.AddOnFinished(OnCallbackTweenEnd);

		// Same return-to-upright turn as ResetForce, started with the move.
		Vector3 from = m_goTweenRotation.transform.eulerAngles;
		Vector3 to = Vector3.zero;
		if(from.z >= 180)	to.z = 360;
		m_goTweenRotation.from = from;
		m_goTweenRotation.to = to;
		m_goTweenRotation.delay = CannonDuration_Delay;
		m_goTweenRotation.duration = CannonDuration_Rotation;
		m_goTweenRotation.enabled = true;
		m_goTweenRotation.ResetToBeginning();
	}

    public void OnCallbackTweenEnd()
    {
        UpdateCannonHudTag();
    }

    /// <summary>
    /// CannonHudTag Position 업데이트.
    /// </summary>
    void UpdateCannonHudTag()
    {
        // Example: x 200 is at least 172.5, so the left tags show and the right ones hide.
        bool isLeft = m_goTweenPosition.transform.localPosition.x >= CannonHudTagLeftOnPosX;

		for(int j = 0; j < m_goCannonHudTagRight.Length; ++j) {
			m_goCannonHudTagRight[j].SetActive(!isLeft);
		}

		for(int j = 0; j < m_goCannonHudTagLeft.Length; ++j) {
			m_goCannonHudTagLeft[j].SetActive(isLeft);
		}
    }

	/// <summary>
	/// 누름 설정.
	/// </summary>
	/// <param name="angle">Angle.</param>
	public void SetPressed(float angle)
	{
		// The rotation tween is stopped first so it cannot overwrite the angle set here.
		m_goTweenRotation.enabled = false;
		m_goTweenRotation.transform.localRotation = Quaternion.identity;
		m_goTweenRotation.transform.Rotate(new Vector3(0.0f, 0.0f, angle));

		if(m_cannonState == CannonState.ReadyNoPressed) SetCannonState(CannonState.ReadyPressed);
	}

	/// <summary>
	/// CannonMon 상태설정.
	/// </summary>
	/// <param name="state">State.</param>
	void SetCannonMonState(CannonMonState state)
	{
		// Repeating the current state replays no animation.
		if(m_cannonMonState == state) return;
		if(m_goCannonMon.Length == 0) return;

		m_cannonMonState = state;

		for(int i = 0; i < (int) CannonMonState.Max; ++i) {
			if(i == (int) state) {
				m_goCannonMon[i].gameObject.SetActive(true);
				m_goCannonMon[i].PlayTweenOpenAnim();
			} else {
				m_goCannonMon[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Cannon 상태설정.
	/// </summary>
	/// <param name="state">State.</param>
	void SetCannonState(CannonState state, bool showEffect = false)
	{
		if(m_cannonState == state) return;
		if(m_goCannon.Length == 0) return;

		// prevState chooses the HUD prompt: Create only after Reload to ReadyNoPressed, On on the
		// first press, Off on release, and none for any other change.
		CannonState prevState = m_cannonState;
		m_cannonState = state;

		for(int i = 0; i < (int) CannonState.Max; ++i) {
			if(i == (int) state) {
				m_goCannon[i].gameObject.SetActive(true);
				m_goCannon[i].PlayTweenOpenAnim();
			} else {
				m_goCannon[i].gameObject.SetActive(false);
			}
		}

		// 캐논 HUD.
		if(prevState == CannonState.Reload && state == CannonState.ReadyNoPressed) {
			m_goCannonHudOn.gameObject.SetActive(false);
			m_goCannonHudOff.gameObject.SetActive(false);
			m_goCannonHudCreate.gameObject.SetActive(true);
			m_goCannonHudCreate.PlayTweenOpenAnim();
		} else if(prevState == CannonState.ReadyNoPressed && state == CannonState.ReadyPressed) {
			m_goCannonHudOn.gameObject.SetActive(true);
			m_goCannonHudOff.gameObject.SetActive(false);
			m_goCannonHudCreate.gameObject.SetActive(false);
			m_goCannonHudOn.PlayTweenOpenAnim();
		} else if(prevState == CannonState.ReadyPressed && state == CannonState.ReadyNoPressed) {
			m_goCannonHudOn.gameObject.SetActive(false);
			m_goCannonHudOff.gameObject.SetActive(true);
			m_goCannonHudCreate.gameObject.SetActive(false);
			m_goCannonHudOff.PlayTweenOpenAnim();
		} else {
			m_goCannonHudOn.gameObject.SetActive(false);
			m_goCannonHudOff.gameObject.SetActive(false);
			m_goCannonHudCreate.gameObject.SetActive(false);
		}

		// showEffect gates only the particle effects; the fire animation and scale tween run on
		// each Shooting.
		switch(state) {
			case CannonState.Empty:
			case CannonState.Reload:
			case CannonState.ReadyNoPressed:
			case CannonState.ReadyPressed:
				m_goEffectShooting.gameObject.SetActive(false);
				m_goEffectShootingFire.gameObject.SetActive(false);
				m_goTweenShooting.enabled = false;
				m_goEffectShootEnd.gameObject.SetActive(false);
				break;
			case CannonState.Shooting:
				if(showEffect) {
					m_goEffectShooting.gameObject.SetActive(true);
					m_goEffectShooting.Play();
				}
				m_goEffectShootingFire.gameObject.SetActive(true);
				m_goEffectShootingFire.Play("Ani_play_cannon_shooting_00", -1, 0.0f);
				m_goTweenShooting.enabled = true;
				m_goEffectShootEnd.gameObject.SetActive(false);
				break;
			case CannonState.ShotEnd:
				m_goEffectShooting.gameObject.SetActive(false);
				m_goEffectShootingFire.gameObject.SetActive(false);
				m_goTweenShooting.enabled = false;
				if(showEffect) {
					m_goEffectShootEnd.gameObject.SetActive(true);
					m_goEffectShootEnd.Play();
				}
				break;
			// Reached only for Invalid or Max, since every other state has a case.
			default:
				Debug.LogError("[UserBallShotPos] Invalid CannonState : " + state);
				m_goEffectShooting.gameObject.SetActive(false);
				m_goEffectShootingFire.gameObject.SetActive(false);
				m_goTweenShooting.enabled = false;
				m_goEffectShootEnd.gameObject.SetActive(false);
				break;
		}
	}
}
