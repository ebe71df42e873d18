/*
 * Runs a timed linked pair of zones that carry a ball across to the partner zone and flash
 * feedback effects. Init starts or extends the timer, loads the paired flash effects once and
 * plays them. BeyondCollider calls TriggerBall, which moves the ball and may start a short flash.
 * LateUpdate watches the timer and, once it runs out, starts CoDisableEffect, which replays the
 * flash and then deactivates the object. That deactivation runs OnDisable, which zeroes the timer
 * and lock for the next Init.
 */
using System.Collections;
using UnityEngine;

public class Beyond : MonoBehaviour
{
	public GameObject m_goSpriteUp;
	public GameObject m_goSpriteBottom;
	public GameObject m_effectParent;
	public Transform m_beyondPair;
	public GameObject m_effectParentPair;
	/// <summary>
	/// Paired flash effects, loaded on the first Init and then reused. Both are played at the start
	/// and again at the end.
	/// </summary>
	EffectParticle m_goEffectCreate = null;
	EffectParticle m_goEffectCreatePair = null;
	public GameObject m_goTriggerBall;
	public GameObject m_goTriggerBallPair;

	/// <summary>
	/// Cleared once, in LateUpdate, when the timer expires, so CoDisableEffect starts only once.
	/// </summary>
	bool m_isPlaying = false;
	/// <summary>
	/// Absolute end time on RealTime; zero means no run is active.
	/// </summary>
	float m_endTime = 0;

	public bool isPlaying
	{
		get { return m_isPlaying; }
	}

	/// <summary>
	/// Set while PlayTriggerEffect is running, so quick repeat triggers don't stack flashes.
	/// </summary>
	bool triggerLock = false;

	void OnDisable()
	{
		m_endTime = 0;
		triggerLock = false;
	}

	// 설정
	public void Init(float duration, GameObject effectDepth)
	{
		// A repeat Init cancels a pending shutdown or flash, so the object isn't hidden partway
		// through a new run.
		StopCoroutine("PlayTriggerEffect");
		StopCoroutine("CoDisableEffect");
		StopCoroutine("PlayCreateEffect");

		m_goSpriteUp.SetActive(true);
		m_goSpriteBottom.SetActive(true);

		// While a run is active, the time is added to it rather than replacing it. For example,
		// Init(5) at time 10 gives end 15, and Init(3) before then gives end 18.
		if (m_endTime > 0)
		{
			m_endTime += duration;
		}
		else
		{
			m_endTime = RealTime.time + duration;
		}

		m_isPlaying = true;

		if (m_goEffectCreate == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.SkillBeyondFlash, m_effectParent, effectDepth, out m_goEffectCreate);
		}
		if (m_goEffectCreatePair == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.SkillBeyondFlash, m_effectParentPair, effectDepth, out m_goEffectCreatePair);
		}

		m_goTriggerBall.gameObject.SetActive(false);
		m_goTriggerBallPair.gameObject.SetActive(false);

		StartCoroutine("PlayCreateEffect");

		SoundManager.Inst.PlaySfx(Const.SoundType.SkillBeyond);
	}

	/// <summary>
	/// Shows both flashes and waits until neither is still playing before hiding them.
	/// </summary>
	IEnumerator PlayCreateEffect()
	{
		m_goEffectCreate.gameObject.SetActive(true);
		m_goEffectCreatePair.gameObject.SetActive(true);

		m_goEffectCreate.Play();
		m_goEffectCreatePair.Play();

		while (m_goEffectCreate.IsPlaying() || m_goEffectCreatePair.IsPlaying())
		{
			yield return null;
		}

		m_goEffectCreate.Stop();
		m_goEffectCreatePair.Stop();

		m_goEffectCreate.gameObject.SetActive(false);
		m_goEffectCreatePair.gameObject.SetActive(false);
	}

	/// <summary>
	/// Keeps the ball's world X and takes the partner's world Y, converts that point into the
	/// ball's parent space, and places the ball there.
	/// </summary>
	public void TriggerBall(Ball ball)
	{
		if (ball != null)
		{
			float ballPosX, beyondPosY;

			ballPosX = ball.trans.position.x;
			beyondPosY = m_beyondPair.position.y;

			Vector3 screenPosition = new Vector3(ballPosX, beyondPosY, 0);

			Vector2 localPosition = ball.transform.parent.InverseTransformPoint(screenPosition);

			ball.transform.localPosition = localPosition;

			ball.CollideBlackhole();

			if (triggerLock == false)
			{
				StartCoroutine("PlayTriggerEffect");
			}
		}
	}

	IEnumerator PlayTriggerEffect()
	{
		triggerLock = true;

		m_goTriggerBall.SetActive(true);
		m_goTriggerBallPair.SetActive(true);

		// The trigger flash stays on for 0.075 seconds.
		yield return new WaitForSeconds(0.075f);

		m_goTriggerBall.SetActive(false);
		m_goTriggerBallPair.SetActive(false);

		triggerLock = false;
	}

	void LateUpdate()
	{
		if (m_endTime > 0)
		{
			float lastTime = m_endTime - RealTime.time;

			if (lastTime <= 0)
			{
				if (m_isPlaying)
				{
					m_isPlaying = false;
					StartCoroutine("CoDisableEffect");
				}
			}
		}
	}

	/// <summary>
	/// Hides the sprites first, then waits for the full flash to finish before deactivating. The
	/// sprites are switched back on so the pooled object is ready for reuse.
	/// </summary>
	IEnumerator CoDisableEffect()
	{
		m_goSpriteUp.SetActive(false);
		m_goSpriteBottom.SetActive(false);

		yield return StartCoroutine("PlayCreateEffect");

		gameObject.SetActive(false);

		m_goSpriteUp.SetActive(true);
		m_goSpriteBottom.SetActive(true);
	}
}
