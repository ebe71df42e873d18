/*
 * An iron ball variant. Init loads its bomb effect once and pushes its trail's render queue to the
 * slot's effect depth. A shot starts the trail fresh. On a wall hit, reported by BallIronCollider,
 * the ball stops, hides, plays the bomb effect where it is, then disables itself.
 */
using UnityEngine;
using System.Collections;

public class BallIron : Ball
{
	EffectParticle m_effectSkillIronBallBomb;

	public TrailRenderer m_goTrail;
	RenderQueueModifier m_trailRenderQ = null;

	public override void Init( CSVBallInfo csv, int power, SkillData skillData, float speedScale, bool isShowBall )
	{
		base.Init( csv, power, skillData, speedScale, isShowBall );
		
		// The effect and render-queue setup survive reuse, so repeated Init calls don't load or
		// add them again.
		if ( m_effectSkillIronBallBomb == null )
		{
			Const.Inst.LoadEffect( Const.EffectType.SkillIronBallBomb, m_userBall.gameSlot.parentSkillEffect, m_userBall.gameSlot.effectDepth, out m_effectSkillIronBallBomb );
		}
		
		// Trail RenderQ
		if ( m_trailRenderQ == null )
		{
			m_trailRenderQ = m_goTrail.gameObject.GetComponent<RenderQueueModifier>();
			if ( m_trailRenderQ == null )
			{
				m_trailRenderQ = m_goTrail.gameObject.AddComponent<RenderQueueModifier>();
			}
			m_trailRenderQ.target = m_userBall.gameSlot.effectDepth;
			m_trailRenderQ.type = RenderQueueModifier.renderType.back;
		}
		
		m_goBallSprite.gameObject.SetActive( true );
		m_goTrail.gameObject.SetActive( true );
		m_goTrail.Clear();
	}

	public override void Shot( Vector2 force, int ballIdx, bool isMySelf )
	{
		base.Shot( force, ballIdx, isMySelf );

		m_goTrail.Clear();
		StartCoroutine("UpdateTrail");
	}

	/// <summary>
	/// Waits a frame, then drops the trail time to zero for one frame so no segment stretches from
	/// where the ball sat before the shot, then restores the configured time.
	/// </summary>
	IEnumerator UpdateTrail()
	{
		yield return null;
		float time = m_goTrail.time;
		m_goTrail.time = 0;
		m_goTrail.Clear();
		yield return null;
		m_goTrail.time = time;
	}

	public void CollideWall()
	{
		Stop();
		StartCoroutine("UpdateCollisionWall");
	}

	IEnumerator UpdateCollisionWall()
	{
		m_goBallSprite.gameObject.SetActive( false );
		m_goTrail.gameObject.SetActive( false );

		Vector3 worldPos = transform.position;

		// The effect sits under another parent, so the ball's world position is converted into
		// that parent's local space.
		Vector3 pos = m_effectSkillIronBallBomb.transform.parent.InverseTransformPoint( worldPos );
		m_effectSkillIronBallBomb.transform.localPosition = pos;
		m_effectSkillIronBallBomb.gameObject.SetActive( true );
		m_effectSkillIronBallBomb.Play();
		SoundManager.Inst.PlaySfx( Const.SoundType.SkillIronBallBomb );

		// The object stays alive long enough for the bomb sound and effect to start before it is
		// deactivated.
		yield return new WaitForSeconds( 1.5f );

		gameObject.SetActive( false );
	}
}
