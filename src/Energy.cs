/*
 * Animates a fire-ball effect that flies from one point to another along a sideways curve, then
 * hides itself. Init loads the effect once under m_parentEffect and deactivates the object. Play
 * reactivates it and starts CoPlay, which runs two position tweens at once: one for the straight
 * path and one for the lateral bend. When the move tween's duration has passed, CoPlay turns the
 * object off, and OnDisable then stops the effect and clears isPlaying.
 */
using UnityEngine;
using System.Collections;
using STEnums;
using System.Collections.Generic;

public class Energy : MonoBehaviour {
	
	public GameObject m_parentEffect;
	public TweenPosition m_goTweenMove;
	public TweenPosition m_goTweenCurve;

	Transform m_tweenMove;
	Transform m_tweenCurve;

	bool m_isPlaying = false;
	public bool isPlaying { get { return m_isPlaying; } }

	EffectParticle m_effectFireBall;

	void Awake() 
	{
		m_tweenMove = m_goTweenMove.transform;
		m_tweenCurve = m_goTweenCurve.transform;
	}

	void OnDisable() 
	{
		if(m_effectFireBall != null) 
		{
			m_effectFireBall.Stop();
			m_effectFireBall.gameObject.SetActive(false);
		}
		m_isPlaying = false;
	}

	public void Init(BlockList blockList)
	{
		if(m_effectFireBall == null) 
		{
			// The effect is loaded only while none exists, so repeated Init calls reuse the same
			// instance.
			Const.Inst.LoadEffect(Const.EffectType.SkillAttackedBlockEnergy, m_parentEffect, blockList.effectDepth, out m_effectFireBall);
		}
		gameObject.SetActive(false);
	}

	public void Play(Vector3 from, Vector3 to, int blockPosX)
	{
		gameObject.SetActive(true);
		StartCoroutine(CoPlay(from, to, blockPosX));
	}

	IEnumerator CoPlay(Vector3 _from, Vector3 _to, int _x) 
	{
		// If Init was never called, the coroutine logs and ends without setting isPlaying, and the
		// object stays active.
		if(m_effectFireBall == null) 
		{
			Debug.LogError(string.Format("[Enegy] m_effectFireBall did not loaded."));
			yield break;
		}

		m_isPlaying = true;
		m_goTweenMove.from = _from;
		m_goTweenMove.to = _to;
		m_goTweenMove.enabled = true;
		m_goTweenMove.ResetToBeginning();

		m_goTweenCurve.from = Vector3.zero;
		float width = 2.0f;
		// The bend depends on the block column. Columns below 3 bend toward +2 on x, columns above
		// 3 bend toward -2, and column 3 gets no bend. For example, blockPosX 5 gives a curve
		// target of (-2, 0, 0).
		if(_x > 3) width *= -1;
		else if(_x == 3) width = 0.0f;
		m_goTweenCurve.to = new Vector3(width, 0.0f, 0.0f);
		m_goTweenCurve.enabled = true;
		m_goTweenCurve.ResetToBeginning();

		m_effectFireBall.gameObject.SetActive(true);
		m_effectFireBall.Play();

		// Deactivating the object afterwards triggers OnDisable, which stops and hides the effect
		// and resets isPlaying.
		yield return new WaitForSeconds(m_goTweenMove.duration);

		gameObject.SetActive(false);
	}
}
