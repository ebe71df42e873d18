using UnityEngine;
using System.Collections;

public class WaitAndCallback : MonoBehaviour 
{
	// 콜백 호출 함수
	public delegate void Callback(float volumn);

	// 호출 정보
    private float m_time;
		private float	m_volumn;
    private Callback m_onCallback;

	//! 콜백 설정
	public void SetCallback(float time, float volumn, Callback func)
	{
		// 정보 저장
           m_time = time;
		m_volumn	= volumn;
           m_onCallback = func;

		// Cancels a pending wait, so only the latest callback fires. Stopping by name only works
		// because the coroutine is also started by name.
		StopCoroutine("WaitTime");

		// 딜레이 시작
		StartCoroutine("WaitTime");
    }

	//! 딜레이 
	IEnumerator WaitTime()
    {
		// 딜레이
               yield return new WaitForSeconds(m_time);

		// 콜백 호출
		m_onCallback(m_volumn);
    }
}
