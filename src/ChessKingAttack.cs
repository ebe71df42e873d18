/*
 * A projectile sent from a chess-king box to a cell, which turns the box it finds there into a
 * chess pawn linked to the king. Init stores the target and parameters, loads its three effects
 * once and restarts PlayFlying. PlayFlying shows the create effect for 0.4 s, then the flight
 * effect with the fly sound for 0.3 s, then starts a TweenPosition at a fixed 575 units per
 * second. OnCallbackTweenEnd runs AttackBlock, which replaces the box, plays the attack effect and
 * then deactivates the object. The fly sound is shared by all instances through static fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChessKingAttack : MonoBehaviour
{
	private BlockList m_blockList;
	private Vector2 m_posInBlockList = new Vector2();

	public GameObject m_parentEffect;
	private int m_durationPercent;
	private CSVBlockInfo m_csvChange;
	private BlockBoxChessKing m_parent;

	// Effect
	public TweenPosition m_goTweenMove;
	private EffectParticle m_effectCreate;
	private EffectParticle m_effectDefault;
	private EffectParticle m_effectAttack;

	// Sound
	private static int m_soundFlyCount;
	/// <summary>
	/// Static so that all flying instances share one fly sound, started when the count goes from 0
	/// to 1 and stopped when it returns to 0.
	/// </summary>
	private static int m_soundFlyIdx = -1;
	/// <summary>
	/// Set to -1 while this instance holds no share of the fly sound.
	/// </summary>
	private int m_soundIdx = -1;

	private bool m_isPlaying;
	public bool isPlaying { get { return m_isPlaying; } }

	private Vector3 m_from;
	private Vector3 m_to;
	

	private void OnDisable()
	{
		// Disabling mid-flight gives back this instance's share of the fly sound, so the shared
		// count does not stay raised.
		StopSoundFly();
		m_isPlaying = false;
	}

	public void Init(BlockList blockList, Vector3 from, Vector3 to, Vector2 posInBlockList, int durationPercent, CSVBlockInfo csvChange, BlockBoxChessKing parent)
	{
		m_blockList = blockList;

		// Effect
		if (m_effectCreate == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.ChessKingAttackCreate, m_parentEffect, blockList.effectDepth, out m_effectCreate);
		}
		if (m_effectDefault == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.ChessKingAttackDefault, m_parentEffect, blockList.effectDepth, out m_effectDefault);
		}
		if (m_effectAttack == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.ChessKingAttackAttack, m_parentEffect, blockList.effectDepth, out m_effectAttack);
		}

		// Range
		m_from = from;
		m_to = to;
		m_posInBlockList = posInBlockList;
		m_durationPercent = durationPercent;
		m_csvChange = csvChange;
		m_parent = parent;

		// Effect Pos
		transform.localPosition = from;

		// Play
		StopCoroutine("PlayFlying");
		// Stopping first makes a repeated Init restart the flight instead of running two copies of
		// the coroutine.
		StartCoroutine("PlayFlying");
	}

	private IEnumerator PlayFlying()
	{
		m_isPlaying = true;

		// Display Effect
		m_effectCreate.gameObject.SetActive(true);
		m_effectDefault.gameObject.SetActive(false);
		m_effectAttack.gameObject.SetActive(false);

		// Create
		m_effectCreate.Play();
		SoundManager.Inst.PlaySfx(Const.SoundType.BoxDevilCreate);
		yield return new WaitForSeconds(0.4f);
		m_effectCreate.Stop();
		m_effectCreate.gameObject.SetActive(false);

		// Play Move
		m_effectDefault.gameObject.SetActive(true);
		m_effectDefault.Play();
		PlaySoundFly();
		yield return new WaitForSeconds(0.3f);

		// 적용
		Vector3 diff = m_to - m_from;
		Vector2 now = new Vector2(0, 1); // original angle
		float angle = Vector2.Angle(now, diff);

		float length = diff.magnitude;
		float speed = 575f;
		// Flight time grows with distance: a 1150-unit gap takes 2 s.
		float time = length / speed;

		m_goTweenMove.from = m_from;
		m_goTweenMove.to = m_to;
		m_goTweenMove.duration = time;
		m_goTweenMove.enabled = true;
		m_goTweenMove.ResetToBeginning();
	}

	public void OnCallbackTweenEnd()
	{
		// AttackBlock waits one frame before acting.
		StartCoroutine("AttackBlock");
	}

	private IEnumerator AttackBlock()
	{
		yield return null;

		StopSoundFly();

		m_effectDefault.Stop();
		m_effectDefault.gameObject.SetActive(false);

		// Info : (한 칸 안에는 박스 한개만 있는것이 컨셉)
		List<BlockInfo> blockList = m_blockList.GetBlockBoxNormalEnableList((int)m_posInBlockList.x, (int)m_posInBlockList.x, (int)m_posInBlockList.y, (int)m_posInBlockList.y);
		if (blockList.Count > 0)
		{
			SoundManager.Inst.PlaySfx(Const.SoundType.BoxDevilAttack);

			// Attack Effect
			m_effectAttack.gameObject.SetActive(true);
			m_effectAttack.Play();

			// Attack
			BlockBox box = (BlockBox)(blockList[0].block);
			if (box != null)
			{
				int x = (int)m_posInBlockList.x;
				int y = (int)m_posInBlockList.y;
				int initDuration = box.initDuration;
				// The new pawn keeps the old box's duration plus a share of its initial duration.
				// For example, duration 30, initDuration 50 and 20 percent give 30 + 1000 / 100 =
				// 40, with integer division rounding down.
				int duration = box.duration + ((initDuration * m_durationPercent) / 100);
				Block block = m_blockList.ChangeBlock(x, y, m_csvChange, initDuration, duration, false);
				BlockBoxChessPawn boxChessPawn = (BlockBoxChessPawn)block;
				if (boxChessPawn != null)
				{
					boxChessPawn.SetParent(m_parent);
					m_parent.AddChessPawn(boxChessPawn);
				}
			}

			m_effectAttack.gameObject.SetActive(true);
			m_effectAttack.Play();

			// The one-second wait happens only when a box was found; with an empty cell the object
			// deactivates in the same frame.
			yield return new WaitForSeconds(1.0f);
		}

		m_effectAttack.Stop();
		m_effectAttack.gameObject.SetActive(false);

		gameObject.SetActive(false);
		m_isPlaying = false;
	}

	private void PlaySoundFly()
	{
		if (m_soundFlyCount == 0)
		{
			m_soundFlyIdx = SoundManager.Inst.PlaySfx(Const.SoundType.BoxDevilFly);
		}
		m_soundFlyCount++;

		m_soundIdx = m_soundFlyIdx;
	}

	private void StopSoundFly()
	{
		// The early return makes a second release, such as OnDisable after AttackBlock, leave the
		// shared count alone.
		if (m_soundIdx == -1)
		{
			return;
		}

		m_soundIdx = -1;
		m_soundFlyCount--;
		if (m_soundFlyCount < 0)
		{
			m_soundFlyCount = 0;
		}

		if (m_soundFlyCount == 0)
		{
			SoundManager.Inst.StopSfx(m_soundFlyIdx);
		}
	}

}
