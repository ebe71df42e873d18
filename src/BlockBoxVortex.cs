/*
 * Implements a vortex box that takes no damage; any ball passing through it is treated as if it
 * hit the bottom wall. Init loads the vortex effect once and plays its sound. Both release paths
 * run DisableVortex, which plays the destroy effect, turns off the collider and then stops the
 * vortex effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlockBoxVortex : BlockBoxSpecial
{
	// effect
	private EffectParticle m_effectBoxVortex;
	
	// skill
	private bool m_isUsed;

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
        m_effectDestroyType = Const.EffectType.BoxVortexDie;
        
        base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		m_isUsed = false;

		// load effect
		if(m_effectBoxVortex == null){
			Const.Inst.LoadEffect(Const.EffectType.BoxVortex, m_effectParent, m_blockList.effectDepth, out m_effectBoxVortex);
		}
		m_effectBoxVortex.gameObject.SetActive(true);
		SoundManager.Inst.PlaySfx(Const.SoundType.SkillVortex);
	}

	public override void TriggerBall(Ball ball)
	{
		// Marks the vortex as used on the first trigger, then ends the ball's run through
		// CollisionWallBottom.
		if(m_isUsed == false){
			m_isUsed = true;
		}
		base.TriggerBall(ball);

		ball.CollisionWallBottom();
	}

	public override bool IsUsed()
	{
		return m_isUsed;
	}

	public override bool IsEnableDiscount()
	{
		return false;
	}

	public override bool IsPlayReleaseUsedBlock()
	{
		// Both release checks report the destroy effect, so a release lasts as long as that effect
		// plays.
		return m_effectDestory.IsPlaying();
	}

	public override void PlayReleaseUsedBlock()
	{
		DisableVortex();
	}

	public override bool IsPlayingReleaseBlockByPosY()
	{
		return m_effectDestory.IsPlaying();
	}

	public override void PlayReleaseBlockByPosY(float duration, bool forward)
	{
		DisableVortex();
	}

	public void DisableVortex()
	{
		// This guard stops repeated release calls from restarting the sequence while the destroy
		// effect is playing.
		if(m_effectDestory.IsPlaying() == false){
			StartCoroutine("CoDisableVortex");
		}		
	}

	private	IEnumerator CoDisableVortex()
	{
		ShowEffectDestroy();

		if(m_collider != null){
			m_collider.gameObject.SetActive(false);
		}

		// The collider is already off, so no new balls trigger; after 0.3 s the vortex effect is
		// stopped and hidden.
		yield return new WaitForSeconds(0.3f);

		m_effectBoxVortex.Stop();
		m_effectBoxVortex.gameObject.SetActive(false);
	}

	public override void ShowEffectGrinder()
	{
		// not use
	}
	public override bool IsPlayingGrinder()
	{
		return false;
	}

	public override void StopEffectGrinder()
	{}
}
