/*
 * Moves an arrow effect between two points and, once the move ends, adds to a GameSlot's combo
 * gauge. Init stores the slot and count, sets up the TweenPosition and starts the particle effect.
 * OnCallbackTweenEnd must be called when the tween finishes. After a 0.2 s wait it hides and stops
 * the effect, deactivates this object and passes the stored count to SetComboGauge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ComboBlockCreateArrow : MonoBehaviour
{
	private GameSlot m_gameSlot;
	public GameObject m_parentEffect;

	private EffectParticle m_effectDefault;

	public TweenPosition m_goTweenMove;

	private bool m_isPlaying = false;
	public bool isPlaying { get { return m_isPlaying && gameObject.activeSelf == true; } }

	int m_comboGaugeCount;

	void OnDisable()
	{
		m_isPlaying = false;
	}

	public void Init( GameSlot gameSlot, Vector3 from, Vector3 to, int comboGaugeCount )
	{
		const float SPEED = 1150f;


		m_gameSlot = gameSlot;
		m_comboGaugeCount = comboGaugeCount;

		//방향
		Vector3 dir = to - from;

		Vector2 d = new Vector2( 0f, 1f );

		float angle = Vector2.Angle( d, dir );
		if ( dir.x > 0f )
			angle = -angle;

		//속도
		float distance = dir.magnitude;
		// Duration scales with distance at 1150 units per second, after the fixed 0.3 s delay. For
		// example, 575 units takes 0.5 s.
		float duration = distance / SPEED;

		//시작 위치
		m_goTweenMove.from = from;

		//종료 위치
		m_goTweenMove.to = to;

		//지속시간
		m_goTweenMove.duration = duration;

		//딜레이시간
		m_goTweenMove.delay = 0.3f;

		//활성화
		m_goTweenMove.enabled = true;

		//리셋
		m_goTweenMove.ResetToBeginning();


		//생성
		if ( m_effectDefault == null )
		{
			// The effect is loaded only on the first Init and reused after that.
			Const.Inst.LoadEffect( Const.EffectType.ComboBlockCreateArrowDefault, m_parentEffect, gameSlot.effectDepthUI, out m_effectDefault );
		}

		m_effectDefault.gameObject.SetActive( true );
		//재생
		m_effectDefault.Play();

		//재생중
		m_isPlaying = true;
	}

	//가이드레이 연출 종료 및 시작 시점
	public void OnCallbackTweenEnd()
	{
		StartCoroutine( "ShowEffectEnd" );
	}

	IEnumerator ShowEffectEnd()
	{
		yield return new WaitForSeconds( 0.2f );

		m_effectDefault.gameObject.SetActive( false );

		m_effectDefault.Stop();

		//이펙트 재생 종료
		m_isPlaying = false;

		//연출 컨테이너 비활성
		gameObject.SetActive( false );

		//ComboBlock 계산 게이지 증가
		m_gameSlot.SetComboGauge( m_comboGaugeCount, true );
	}
}
