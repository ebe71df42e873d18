using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MineSoldier : MonoBehaviour
{
	public enum State
	{
		/// <summary>
		/// None is all bits set (-1) so it sits outside the array range used by the other states.
		/// </summary>
		None = ~0,
		Create = 0,
		Default,
		Destroy,

		Max,
	}

	private BlockList m_blockList;
	private State m_state = State.None;
	
	public TweenController[] m_tweenState;				// 한개만 보이고 시간대별로 켜지는 상태 오브젝트
	public EffectParticle m_goEffectDfault;				// 기본 상태 이펙트
	public EffectParticle m_goEffectDestroy;			// 파괴 상태 이펙트
	private EffectParticle m_effectAttack;				// 파괴 상태가 되어 공격시 출력되는 이펙트
	public TweenPosition m_goTweenAttack;				// 공격시 이동
	private int m_percent;
	/// <summary>
	/// One flag per state, set while its coroutine runs; isPlaying is true while any is set.
	/// </summary>
	private bool[] m_changeState = new bool[(int)State.Max];
	public State m_stateShow = State.None;

	// 턴 표시
	public GameObject m_goLeftTurn01;
	public GameObject m_goLeftTurn02;

	public bool isPlaying
	{
		get
		{
			for (int i = 0; i < (int)State.Max; i++)
			{
				if (m_changeState[i])
				{
					return true;
				}
			}
			return false;
		}
	}
	public bool isAttack { get { return m_state == State.Destroy; } }

	private void Awake()
	{
		// ShowState indexes m_tweenState by every state up to Max, so a shorter array would throw
		// there.
		if (m_tweenState.Length != (int)State.Max)
		{
			Debug.LogError(string.Format("[MineSoldier] m_tweenState.Length != (int)State.Max, {0}/{1}", m_tweenState.Length, (int)State.Max));
		}
	}

	private void OnEnable()
	{
		// 초기 이벤트에 의해 TweenPosition이 의도한 에니메이션 처리와 맞지 않게 처리됨, 처음 이벤트에 의해 일어났다를 무시하기 위한 처리
		m_goTweenAttack.enabled = false;
		for (int i = 0; i < (int)State.Max; i++)
		{
			m_tweenState[i].gameObject.SetActive(false);
		}
	}

	public void Init(BlockList blockList, int percent)
	{
		m_blockList = blockList;
		m_percent = percent;
		if (m_effectAttack == null)
		{
			// The attack effect is loaded once and reused across later Init calls.
			Const.Inst.LoadEffect(Const.EffectType.SkillMineSoldierAttack, m_blockList.gameSlot.parentSkillEffect, blockList.effectDepth, out m_effectAttack);
		}
		// 침묵이나 난이도 조정테스트 중 무효화 되었을 수 있으니 무효화 하도록 한다. 이후 설정 변경에 의해 1개만 남을수도 있어 닫았다 여는건 비효율적, 사용상 닫아도 문제가 없음
		m_effectAttack.gameObject.SetActive(false);
		// 초기 이벤트에 의해 TweenPosition이 의도한 에니메이션 처리와 맞지 않게 처리됨, 처음 이벤트에 의해 일어났다를 무시하기 위한 처리
		m_goTweenAttack.enabled = false;

		SetState(State.Create);
	}

	public void SetLeftTurn(int leftTurn)
	{
		if (leftTurn == 1)
		{
			m_goLeftTurn01.SetActive(true);
			m_goLeftTurn02.SetActive(false);
		}
		else if (leftTurn == 2)
		{
			m_goLeftTurn01.SetActive(false);
			m_goLeftTurn02.SetActive(true);
		}
		else
		{
			m_goLeftTurn01.SetActive(false);
			m_goLeftTurn02.SetActive(false);
		}
	}

	private void LateUpdate()
	{
		if (m_stateShow != State.None)
		{
			SetState(m_stateShow);
			m_stateShow = State.None;
		}
	}

	public void ShowAttack()
	{
		SetState(State.Destroy);
	}

	private void SetState(State state)
	{
		m_state = state;
		// Started by name, so a running sequence can be stopped by the same string; the Create
		// state starts Default itself after two seconds unless the state has moved on.
		StartCoroutine("ShowState", state);		
	}

	private IEnumerator ShowState(State state)
	{
		// Set on entry and cleared on exit, so the flag covers every wait inside the sequence.
		m_changeState[(int)state] = true;
		for (int i = 0; i < (int)State.Max; i++)
		{
			if (i == (int)state)
			{
				m_tweenState[i].gameObject.SetActive(true);
				m_tweenState[i].PlayTweenOpenAnim();
			}
			else
			{
				// 에디터에서 작업물 보여줄 목적으로 데이터가 보이지 않도록 꺼둠
				m_tweenState[i].gameObject.SetActive(false);
			}
		}
		switch (state)
		{
			case State.Create:
				{
					m_goEffectDfault.gameObject.SetActive(false);
					m_goEffectDestroy.gameObject.SetActive(false);
					// 등장
					SoundManager.Inst.PlaySfx(Const.SoundType.SkillMineSoldierSet);
					yield return new WaitForSeconds(2.0f);
					if (m_state == State.Create)
					{
						SetState(State.Default);
					}
				}
				break;
			case State.Default:
				{
					// 기다리는중
					m_goEffectDfault.gameObject.SetActive(true);
					m_goEffectDestroy.gameObject.SetActive(false);
					m_goEffectDfault.Play();
					yield return null;
				}
				break;
			case State.Destroy:
				{
					// 폭발
					m_goEffectDfault.gameObject.SetActive(false);
					m_goEffectDestroy.gameObject.SetActive(true);
					m_goEffectDestroy.Play();
					yield return new WaitForSeconds(1.0f);
					// 공격
					Vector3 from = transform.localPosition;
					Vector3 to = Vector3.zero;
					m_goTweenAttack.from = from;
					m_goTweenAttack.to = to;
					m_goTweenAttack.duration = 0.9f;
					m_goTweenAttack.enabled = true;
					m_goTweenAttack.ResetToBeginning();
					yield return new WaitForSeconds(1.0f);

					// 파괴
					// 상태 이펙트와 줄 블럭을 동시에 보여주기 위해 파괴 상태가 아닌것들은 비활성 시킴
					m_tweenState[(int)state].gameObject.SetActive(false);
					m_effectAttack.gameObject.SetActive(true);
					m_effectAttack.Play();
					SoundManager.Inst.PlaySfx(Const.SoundType.SkillMineSoldierExplosion);
					yield return new WaitForSeconds(0.5f);
					
					// Block discount and input resume come only after the attack and explosion
					// effects finish, about 2.5 seconds after entering Destroy.
					m_blockList.SetBlockDiscountPercentAll(m_percent, true);
					GameStage.Inst.StartWaitInput();
					GameStage.Inst.ResetWaitInputBallShotTime();
				}
				break;
		}
		m_changeState[(int)state] = false;
	}
}
