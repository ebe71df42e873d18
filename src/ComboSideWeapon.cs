/*
 * Plays the side-weapon tween. Init shows the tween object, starts its open animation and reports
 * isPlaying for two scaled seconds. Disabling the object clears the flag early.
 */
using UnityEngine;
using System.Collections;



public class ComboSideWeapon : MonoBehaviour
{
	public TweenController m_goTween = null;

	private bool m_isPlaying = false;



	public bool isPlaying { get { return m_isPlaying; } }



	void OnDisable()
	{
		m_isPlaying = false;
	}

	public void Init()
	{
		StartCoroutine("CoUpdate");
	}

	IEnumerator CoUpdate()
	{
		m_isPlaying = true;
		m_goTween.gameObject.SetActive(true);
		m_goTween.PlayTweenOpenAnim();

		yield return new WaitForSeconds(2f);


		m_isPlaying = false;
	}
}
