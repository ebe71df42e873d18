/*
 * Drives the combo display as a small timed state machine. The flow is None, then Start (which
 * plays the open tween), then Wait. Each further combo increase during Wait enters CountUp, which
 * returns to Wait. Close plays the close tween. SetState stamps m_nextStateTime from
 * StateDuration, and LateUpdate advances once that time passes. SetCombo reacts only to counts
 * higher than the one shown and forwards them to GameComboCount and to the optional
 * GameComboGauge. LateUpdate also queues a one-time combo tutorial notice.
 */
using UnityEngine;
using STEnums;

public class GameCombo : MonoBehaviour 
{
	enum State
	{
		None = -1, 

		Start = 0,          // 0.5
		CountUp,            // 1	콤보 숫자가 들어가면서 다시
		Wait,               // 10
		Close,              // 10

		Max,
	}

	public TweenController m_goTweenCombo;
	public TweenScale m_goTweenComboCount;

	State m_state = State.None;
	float m_nextStateTime = 0.0f;
	/// <summary>
	/// Indexed by (int)State, so the order must match the enum; Awake checks that the length equals
	/// State.Max. For example, entering Start at time 5.0 sets the next time to 5.5, after which
	/// LateUpdate moves to Wait.
	/// </summary>
	static float[] StateDuration = 
	{
		0.5f, 1.0f, 10.0f, 10.0f,
	};

	public GameComboCount m_comboCount;
	public GameComboGauge m_comboGauge;

	public int comboGaugeCount {
		get {
			if(m_comboGauge == null) return 0;
			return m_comboGauge.comboGaugeCount;
		}
	}

	public GameObject goCenter {
		get {
			// Without a gauge, the combo object itself serves as the centre.
			if(m_comboGauge == null) return this.gameObject;
			return m_comboGauge.m_goComboGaugeCenter;
		}
	}

	void Awake() 
	{
		if(StateDuration.Length != (int)State.Max) {
			Debug.LogError(string.Format("[GameCombo] Error StateDuration.Length != (int)State.Max {0}/{1}", StateDuration.Length, (int)State.Max));
		}
	}

	public void Init(GameSlot gameSlot, bool isShowComboGauge) 
	{
		Reset();

		if(m_comboGauge != null) {
			m_comboGauge.gameObject.SetActive(isShowComboGauge);
			m_comboGauge.Init(gameSlot);
		}
	}

	public void Reset() 
	{
		// SetCombo only raises the count, so this call does nothing while the count is 0 or more.
		// The count is actually zeroed by m_comboCount.Reset below.
		SetCombo(0);

		m_state = State.None;
		m_nextStateTime = 0.0f;

		m_comboCount.Reset();
		if(m_comboGauge != null) 
		{
			m_comboGauge.Reset();
		}
	}

	void LateUpdate() 
	{
		// A next-state time of 0 means nothing is pending, so after Reset no transition fires
		// until a combo starts.
		if(m_nextStateTime != 0.0f && Time.time > m_nextStateTime) 
		{
			SetNextState();
		}

		// tutorial : combo notice
		if( UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.GamePlay01 &&
			UserData.Inst.userStuff.tutorialGameCombo == false &&
			m_state == State.Wait && m_comboCount.count > 0 && m_comboGauge != null &&
			m_comboGauge.isPlayingFill == false) {		// 콤보 게이지 연출 중에 안나오도록
			// The notice appears only in the GamePlay01 tutorial step, in Wait, with a nonzero
			// count and no gauge fill playing. Setting the flag first keeps later frames from
			// queueing it again.
			UserData.Inst.userStuff.tutorialGameCombo = true;
			PopupManager.Inst.AddPopup(new TutorialGameNoticeParam(PopupManager.PopupType.TutorialGameNotice, Const.StringKey(StringKey.BBTAN_TUTORIAL_COMBO_CONTENT).ToInt(), TutorialGameNoticePopup.State.Combo, new BlockInfo(), null, m_comboCount.count, null), false);
		}
	}

	void SetNextState() 
	{
		if(m_goTweenCombo == null) return; // scene load가 끝나지 않고 호출되면 비정상 처리
		switch(m_state) 
		{
		case State.Start:
			SetState(State.Wait);
			break;
		case State.CountUp:
			SetState(State.Wait);
			break;
		case State.Wait:
			break;
		case State.Close:
			break;
		default:
			Debug.LogError("[GameCombo] Invaild State : " + m_state);
			Reset();
			break;
		}
	}

	void SetState(State _state) 
	{
		if(m_goTweenCombo == null) return; // scene load가 끝나지 않고 호출되면 비정상 처리
		m_state = _state;

		// Wait and Close also get a 10 s deadline, but SetNextState leaves both states unchanged
		// when that deadline fires.
		m_nextStateTime = Time.time + StateDuration[(int)m_state];
		switch(m_state) 
		{
		case State.Start:
			m_goTweenCombo.PlayTweenOpenAnim();
			break;
		case State.CountUp: 
			break;
		case State.Wait:
			break;
		case State.Close:
			m_goTweenCombo.PlayTweenCloseAnim();
			break;
		default:
			Debug.LogError("[GameCombo] Invaild State : " + m_state);
			Reset();
			break;
		}
	}

	public void SetCombo(int combo)
	{
		// Equal or lower values are ignored, so the number and gauge only move upward; lowering
		// them goes through Reset.
		if(m_comboCount.count < combo) 
		{
			m_comboCount.SetComboCount(combo);
			UpdateComboState(combo);

			if(m_comboGauge != null && m_comboGauge.isActiveAndEnabled)
			{
				m_comboGauge.UpdateComboGaugeByCombo(GameStage.Inst.slotType, combo);
			}
		}

	}

	void UpdateComboState(int _combo)
	{
		if(m_goTweenCombo == null) return; // scene load가 끝나지 않고 호출되면 비정상 처리
		// The first increase from None opens the display. An increase during Start or CountUp only
		// replays the count scale tween. During Wait, it switches to CountUp for 1 s before
		// returning to Wait.
		switch(m_state) 
		{
		case State.None:
			SetState(State.Start);
			break;
		case State.Start:
			m_goTweenComboCount.enabled = true;
			m_goTweenComboCount.ResetToBeginning();
			break;
		case State.CountUp:
			m_goTweenComboCount.enabled = true;
			m_goTweenComboCount.ResetToBeginning();
			break;
		case State.Wait:
			SetState(State.CountUp);
			m_goTweenComboCount.enabled = true;
			m_goTweenComboCount.ResetToBeginning();
			break;
		case State.Close:
			Debug.LogError("[GameCombo] Login Error" + m_state);
			break;
		default:
			Debug.LogError("[GameCombo] Invaild State : " + m_state);
			break;
		}
	}

	public void CombineComboGauge()
	{
		// Forwards only to an active, enabled gauge, so a hidden gauge is left untouched.
		if(m_comboGauge != null && m_comboGauge.isActiveAndEnabled)
		{
			m_comboGauge.CombineComboGauge();
		}
	}

	public bool IsPlayingCombineComboGauge() 
	{
		if(m_comboGauge != null && m_comboGauge.isActiveAndEnabled)
		{
			return m_comboGauge.IsPlayingCombineComboGauge();
		}
		return false;
	}


	public void SetComboClose()
	{
		SetState(State.Close);
	}
}
