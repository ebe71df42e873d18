/*
 * Animates one combo-attack arrow from one game slot toward another and reports the attack to the
 * target slot on arrival. Init loads the per-step effects once, then sets a straight move tween
 * and a sideways curve tween of the same duration. It also shows the effect for the combo gauge
 * step. OnCallbackTweenEnd starts ShowEffectEnd, which waits 0.2 s and hides the effect. It then
 * calls AddAttacked on the target slot when attackedCount is positive, and deactivates the object.
 */
using UnityEngine;
using System.Collections;



public class ComboBlockAttackArrow : MonoBehaviour
{
	private GameSlot m_gameSlotFrom = null;
	private GameSlot m_gameSlotTo = null;
	public GameObject m_parentEffect = null;
	public TweenPosition m_goTweenMove = null;
	public TweenPosition m_goTweenCurve = null;

	private int m_comboGaugeStep = 0;
	private int m_sendIdx = 0;
	private int m_attackedCount = 0;
	private bool m_isPlaying = false;
	private bool m_isMirror = false;
	private Vector3 m_from = Vector3.zero; //ArrowInitPosition Local Position
	private Vector3 m_to = Vector3.zero; //slotFrom Block Local Position


	private EffectParticle[] m_effectStep = new EffectParticle[(int)Const.ComboGaugeStep.Max];



	/// <summary>
	/// Also false while the object is inactive, and OnDisable clears the flag.
	/// </summary>
	public bool isPlaying { get { return m_isPlaying && (gameObject.activeSelf == true); } }



	void OnDisable()
	{
		m_isPlaying = false;
	}

	public void Init(GameSlot gameSlotFrom, GameSlot gameSlotTo, Vector3 from, Vector3 to, float duration,
	                 int sendIdx, int attackedCount, int comboGaugeStep, bool isMirror)
	{
		// Effects are created on first use and kept, so reusing the arrow does not load them
		// again.
		for (int i = 0; i < (int)Const.ComboGaugeStep.Max; ++i)
		{
			if (m_effectStep[i] == null)
			{
				Const.Inst.LoadEffect(Const.EffectType.Arrow0Step + i, m_parentEffect, gameSlotFrom.effectDepthUI, out m_effectStep[i]);
				m_effectStep[i].gameObject.SetActive(false);
			}
		}

		m_gameSlotFrom = gameSlotFrom;
		m_gameSlotTo = gameSlotTo;
		m_from = from;
		m_to = to;
		m_sendIdx = sendIdx;
		m_attackedCount = attackedCount;
		m_isMirror = isMirror;
		m_comboGaugeStep = comboGaugeStep;


		Vector3 v1 = to - from;
		Vector2 v2 = new Vector2(0f, 1f);
		float degreeAngle = Vector2.Angle(v2, v1);
		if (v1.x > 0)
		{
			degreeAngle = -degreeAngle;
		}


		m_goTweenMove.from = from;
		m_goTweenMove.to = to;
		m_goTweenMove.duration = duration;
		m_goTweenMove.enabled = true;
		m_goTweenMove.ResetToBeginning();


		float dist = v1.magnitude;
		// The sideways bulge is a tenth of the distance, signed against the x direction. For
		// example, a vector of (30, 40) has length 50, giving y = -5.
		float y = dist / 10f;
		if (v1.x > 0)
		{
			y = -y;
		}

		m_goTweenCurve.from = new Vector3(0f, 0f, 0f);
		m_goTweenCurve.to = new Vector3(y, 0f, 0f);
		m_goTweenCurve.duration = duration;
		m_goTweenCurve.enabled = true;
		m_goTweenCurve.ResetToBeginning();


		// Gauge step 1 maps to effect 0. Step 0 or a step past the array shows no effect.
		int effectStepIdx = m_comboGaugeStep - 1;
		if (effectStepIdx >= 0 && effectStepIdx < m_effectStep.Length)
		{
			m_effectStep[effectStepIdx].gameObject.SetActive(true);
			m_effectStep[effectStepIdx].Play();
		}

		m_isPlaying = true;


		Debug.Log(string.Format("[AttackArrow] FromSlotIdx:{0} ToSlotIdx:{1} attackedCount:{2}", m_gameSlotFrom.slotIdx, m_gameSlotTo.slotIdx, attackedCount));
	}

	public void OnCallbackTweenEnd()
	{
		StartCoroutine("ShowEffectEnd");
	}

	IEnumerator ShowEffectEnd()
	{
		yield return new WaitForSeconds(0.2f);

		int effectStepIdx = m_comboGaugeStep - 1;
		if (effectStepIdx >= 0 && effectStepIdx < m_effectStep.Length)
		{
			m_effectStep[effectStepIdx].gameObject.SetActive(false);
			m_effectStep[effectStepIdx].Stop();
		}

		m_isPlaying = false;

		if (m_attackedCount > 0)
		{
			m_gameSlotTo.AddAttacked(m_gameSlotFrom.slotIdx, m_sendIdx, m_attackedCount, m_isMirror);
		}

		gameObject.SetActive(false);
	}
}
