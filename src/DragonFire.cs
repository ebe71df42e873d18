/*
 * A fire projectile that moves in a straight line between two positions. Init loads its effects
 * once, turns the particle icon toward the direction of travel and starts a TweenPosition at 862.5
 * units per second. OnCallbackTweenEnd swaps the flight visuals for the attack effect and
 * deactivates the object after 1.7 s. isPlaying is true from Init until then, or until the object
 * is disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DragonFire : MonoBehaviour
{
	public GameObject m_parentEffect;

	// Effect
	public TweenPosition m_goTweenMove;
	private EffectParticle m_effectDefault;
	private EffectParticle m_effectAttack;

	public ParticleSystem m_icon;
	private RenderQueueModifier m_renderQ;

	private Vector2 m_posFrom = new Vector2();
	private Vector2 m_posTo = new Vector2();

	private bool m_isPlaying;
	public bool isPlaying { get { return m_isPlaying; } }

	private void OnDisable()
	{
		m_isPlaying = false;
	}

	public void Init(BlockList blockList, Vector3 from, Vector3 to)
	{
		// Effect
		if (m_effectDefault == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.DraonFireDefault, m_parentEffect, blockList.effectDepth, out m_effectDefault);
		}
		if (m_effectAttack == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.DraonFireAttack, m_parentEffect, blockList.effectDepth, out m_effectAttack);
		}

		// Effect
		if (m_renderQ == null)
		{
			// The RenderQueueModifier is found or added only once and orders the icon against the
			// board's top effect depth.
			m_renderQ = m_icon.gameObject.GetComponent<RenderQueueModifier>();
			if (m_renderQ == null)
			{
				m_renderQ = m_icon.gameObject.AddComponent<RenderQueueModifier>();
			}
			m_renderQ.target = blockList.effectDepthTop;
			m_renderQ.type = RenderQueueModifier.renderType.back;
		}

		m_posFrom.x = from.x;
		m_posFrom.y = from.y;

		m_posTo.x = to.x;
		m_posTo.y = to.y;

		// 적용
		Vector3 diff = to - from;
		Vector2 now = new Vector2(0, 1); // original angle
		float angle = Vector2.Angle(now, diff);

		// Vector2.Angle is unsigned (0 to 180), so the sign is set by direction: a move from (0,0)
		// to (100,0) gives 90, flipped to -90.
		if (diff.x > 0)
		{
			angle = -angle;
		}
      
		m_icon.gameObject.SetActive(true);
		// Converts degrees to radians and flips the sign for the particle start rotation: -90
		// becomes +π/2.
		m_icon.startRotation = -Mathf.PI * 2 * angle / 360.0f;
		float length = diff.magnitude;
		float speed = 862.5f;
		// Travel time comes from a constant speed: 862.5 units take 1 s.
		float time = length / speed;

		m_goTweenMove.from = from;
		m_goTweenMove.to = to;
		m_goTweenMove.duration = time;
		m_goTweenMove.enabled = true;
		m_goTweenMove.ResetToBeginning();

		// Effect
		m_effectDefault.gameObject.SetActive(true);
		m_effectDefault.Play();

		// Clears any attack effect left over from an earlier use of this object.
		m_effectAttack.Stop();
		m_effectAttack.gameObject.SetActive(false);

		m_isPlaying = true;
	}

	public void OnCallbackTweenEnd()
	{
		StartCoroutine("ShowEffectDiscount");
	}

	/// <summary>
	/// Waits one frame, swaps the flight effect and icon for the attack effect, then deactivates
	/// everything 1.7 s later.
	/// </summary>
	private IEnumerator ShowEffectDiscount()
	{
		yield return null;

		m_effectDefault.Stop();
		m_effectDefault.gameObject.SetActive(false);
		m_icon.Stop();
		m_icon.gameObject.SetActive(false);

		m_effectAttack.gameObject.SetActive(true);
		m_effectAttack.Play();

		yield return new WaitForSeconds(1.7f);

		gameObject.SetActive(false);
		m_effectAttack.Stop();
		m_effectAttack.gameObject.SetActive(false);
		m_isPlaying = false;
	}

}
