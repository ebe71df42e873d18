using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PVPGameResultGradeEffect : MonoBehaviour
{
	public UIPanel m_goGradeEffectPanel;
	public IconEloGrade m_goGradeCurr;
	public IconEloGrade m_goGradeNext;

	public GameObject m_goGradeUp;
	public GameObject m_goGradeDown;

	public TweenController[] m_goArrowTween;
	public TweenController m_goGradeCurrTween;
	public TweenController m_goGradeNextTween;

	public GameObject m_goGradeUpEffect;
	public TweenController m_goGradeUpEffectTween;
	public EffectParticle m_goGradeUpEffectParticle;

	bool m_isPlaying = false;


	// Function

	public bool isPlaying { get { return m_isPlaying; } }

	void OnDisable()
	{
		m_isPlaying = false;
	}

	Const.EloGrade m_from;
	Const.EloGrade m_to;

	public void Init( int panelDepth, Const.EloGrade from, Const.EloGrade to )
	{
		m_goGradeEffectPanel.depth = panelDepth;

		m_from = from;
		m_to = to;

		// Stopping first lets Init be called again mid-animation without two coroutines running at
		// once.
		StopCoroutine( "CoShowGradeUpDown" );
		StartCoroutine( "CoShowGradeUpDown" );
	}

	public bool m_testPlayGradeUp = false;
	public bool m_testPlayGradeDown = false;

	IEnumerator CoShowGradeUpDown()
	{
		//재생중
		m_isPlaying = true;

		//설정
		m_goGradeCurr.Init( IconEloGrade.State.Box, m_from );
		m_goGradeNext.Init( IconEloGrade.State.Box, m_to );

		//등급이 감소한 경우
		if ( m_from > m_to )
		{
			//등급 다운 화살표 보이기, 등급 업 화살표 숨기기
			m_goGradeUp.SetActive( false );
			m_goGradeDown.SetActive( true );

			//화살표 트윈 컨테이너 초기화
			m_goGradeCurrTween.PlayTweenCloseAnim();
			m_goGradeNextTween.PlayTweenCloseAnim();

			//등급상승 이팩트 숨기기
			m_goGradeUpEffect.SetActive( false );
		}

		//등급이 올라간 연출
		//등급이 같으면 올라간 연출(테스트용 재생)
		if ( m_from <= m_to )
		{
			//등급 업 화살표 보이기, 등급 다운 화살표 숨기기
			m_goGradeUp.SetActive( true );
			m_goGradeDown.SetActive( false );

			//화살표 트윈 컨테이너 초기화
			m_goGradeCurrTween.PlayTweenOpenAnim();
			m_goGradeNextTween.PlayTweenOpenAnim();

			//등급상승 이팩트 보이기
			m_goGradeUpEffect.SetActive( true );

			//등급상승 이팩트 초기화
			m_goGradeUpEffectTween.PlayTweenOpenAnim();

			//이펙트는 일단 숨김
			m_goGradeUpEffectParticle.gameObject.SetActive( false );
		}

		//재생 시작
		for ( int i = 0; i < m_goArrowTween.Length; i++ )
			m_goArrowTween[i].PlayTweenOpenAnim();

		//등급이 감소한 경우 3초 대기하고 재생 종료
		if ( m_from > m_to )
		{
			// A demotion lasts 3 seconds in all; a promotion lasts 1.3 + 3 = 4.3 seconds before
			// the object is deactivated.
			yield return new WaitForSeconds( 3f );
		}
		//등급이 같거나 증가한 경우 이팩트 연출
		else
		{
			yield return new WaitForSeconds( 1.3f );

			//이펙트 보이기
			m_goGradeUpEffectParticle.gameObject.SetActive( true );

			//이펙트 시작
			m_goGradeUpEffectParticle.Play();

			yield return new WaitForSeconds( 3f );
		}

		//재생종료
		m_isPlaying = false;

		// Deactivating also runs OnDisable, which clears m_isPlaying.
		gameObject.SetActive( false );
	}
}
