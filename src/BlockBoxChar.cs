/*
 * Defines character boxes of four kinds and the group object that ties them together. A box takes
 * its kind from the first block parameter minus one, or picks one at random when that parameter is
 * zero. Random boxes reroll to a different kind at each next-turn end, and the turn end waits for
 * the short coroutine that does it. Once a box has a BlockBoxCharGroup, a discount with sharePair
 * set is passed once to each other member. Damage and hit particles are throttled to one play per
 * 0.3 s per box.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlockBoxCharGroup
{
	/// <summary>
	/// IsInit reports whether Init has run by comparing this with -1.
	/// </summary>
	private int m_typeIdx = -1; // 시작시 그룹 타입

	private List<BlockBoxChar> m_list = new List<BlockBoxChar>();

	public int typeIdx
	{
		get { return m_typeIdx; }
	}

	public List<BlockBoxChar> list
	{
		get { return m_list; }
	}

	public void Init(int typeIdx)
	{
		m_typeIdx = typeIdx;
	}

	public void Add(BlockBoxChar box)
	{
		list.Add(box);
	}

	public bool IsInit()
	{
		return m_typeIdx != -1;
	}

	public override string ToString()
	{
		return string.Format("[BlockBoxCharGroup] type:{0} list.Count:{1}", m_typeIdx, m_list.Count);
	}
}

public class BlockBoxChar : BlockBoxSpecial
{
	/// <summary>
	/// Values of the first block parameter: zero means random, and each other value is one more
	/// than the matching Type.
	/// </summary>
	private enum Param00
	{
		Random,
		MadCindy,
		Diabol,
		Bt,
		Slime
	}

	public enum Type
	{
		MadCindy,
		Diabol,
		Bt,
		Slime,
		Max
	}

	private int m_typeIdx;
	private BlockBoxCharGroup m_group;
	private bool m_isWaitNextTurnEnd;

	public UISprite m_goBgSprite;
	private EffectParticle m_effectChange;
	private EffectParticle m_effectHit;
	private EffectParticle m_effectDamage;
	/// <summary>
	/// Minimum gap in seconds between plays of the hit and damage particles.
	/// </summary>
	private const float EffectHitTimeWait = 0.3f;
	private const float EffectDamageTimeWait = 0.3f;
	private float m_effectHitTime;
	private float m_effectDamageTime;

	public int typeIdx
	{
		get { return m_typeIdx; }
	}

	public BlockBoxCharGroup group
	{
		get { return m_group; }
		set { m_group = value; }
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		m_isWaitNextTurnEnd = false;
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		m_effectDestroyType = Const.EffectType.BoxCharDestroy;
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		// Particles are loaded only on the first Init and reused afterwards.
		if (m_effectChange == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxCharIconChange, m_effectParent, m_blockList.effectDepth, out m_effectChange);
		}

		if (m_effectHit == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxCharHit, m_effectParent, m_blockList.effectDepth, out m_effectHit);
		}

		if (m_effectDamage == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxCharDamage, m_effectParent, m_blockList.effectDepth, out m_effectDamage);
		}

		if (IsRandom())
		{
			int typeIdx = Random.Range(0, (int) Type.Max);
			SetTypeIdx(typeIdx);
		}
		else
		{
			// E.g. parameter 3 gives index 2 (Bt) and sprite block_char_03.
			SetTypeIdx(m_csvBlockInfo.param[0].Data - 1);
		}

		m_effectHitTime = 0f;
		m_effectDamageTime = 0f;

		if (m_effectChange)
		{
			m_effectChange.gameObject.SetActive(false);
		}

		if (m_effectHit)
		{
			m_effectHit.gameObject.SetActive(false);
		}

		if (m_effectDamage)
		{
			m_effectDamage.gameObject.SetActive(false);
		}
	}

	private void SetTypeIdx(int idx)
	{
		m_typeIdx = idx;
		// Sprite names are one-based and two-digit, so index 0 maps to block_char_01.
		m_goBgSprite.spriteName = string.Format("block_char_{0:00}", m_typeIdx + 1);
	}

	private bool IsRandom()
	{
		return m_csvBlockInfo.param[0].Data == (int) Param00.Random;
	}

	private IEnumerator UpdateWaiting()
	{
		if (IsRandom())
		{
			// Collects every kind except the current one, so a reroll always changes kind; with
			// four kinds there are three choices.
			List<Type> list = new List<Type>();

			for (int i = 0; i < (int) Type.Max; i++)
			{
				if (m_typeIdx == i)
				{
					continue;
				}

				list.Add((Type) i);
			}

			if (list.Count > 0)
			{
				int typeIdx = (int) list[Random.Range(0, list.Count)];
				SetTypeIdx(typeIdx);

				m_effectChange.gameObject.SetActive(true);
				m_effectChange.Play();
				SoundManager.Inst.PlaySfx(Const.SoundType.BoxCharacterRoll);
			}
		}

		// The flag clears after 0.2 s even for fixed kinds; IsEndNextTurnEnd waits on it.
		yield return new WaitForSeconds(0.2f);

		m_isWaitNextTurnEnd = false;
	}

	public override void StartNextTurnEnd()
	{
		// Does not call the base; this coroutine stands in for it.
		m_isWaitNextTurnEnd = true;
		StartCoroutine("UpdateWaiting");
	}

	public override bool IsEndNextTurnEnd()
	{
		if (m_isWaitNextTurnEnd)
		{
			return false;
		}

		return base.IsEndNextTurnEnd();
	}

	public override void Discount(int discount, bool ballHit, bool sharePair, bool electric)
	{
		// Zero means the particle has never played; after that, it plays again only once the 0.3 s
		// window has passed. E.g. hits at 1.0 s and 1.2 s play once, and a hit at 1.3 s plays
		// again.
		if(m_effectDamageTime == 0 || RealTime.time >= m_effectDamageTime)
		{
			m_effectDamage.gameObject.SetActive(true);
			m_effectDamage.Play();
			m_effectDamageTime = RealTime.time + EffectDamageTimeWait;
		}

		if (sharePair && m_group != null)
		{
			// The member list is copied, and members get sharePair false, so the discount spreads
			// one level only.
			List<BlockBoxChar> listGroup = new List<BlockBoxChar>();
			for (int i = 0; i < m_group.list.Count; i++)
			{
				listGroup.Add(m_group.list[i]);
			}

			for (int i = 0; i < listGroup.Count; i++)
			{
				if (listGroup[i] == this)
				{
					continue;
				}

				listGroup[i].Discount(discount, false, false, false);
			}
		}

		base.Discount(discount, ballHit, false, electric);
	}

	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero();

		// Passes this box's kind index to the block list once its duration reaches zero.
		m_blockList.DeleteDurationZeroFromCharGroupList(m_typeIdx);
	}

	public override void ShowEffectHit()
	{
		base.ShowEffectHit();

		if(m_effectHitTime == 0 || RealTime.time >= m_effectHitTime)
		{
			m_effectHit.gameObject.SetActive(true);
			m_effectHit.Play();
			m_effectHitTime = RealTime.time + EffectHitTimeWait;
		}
	}

	public override void UpdateNextTurn(int x, int y, bool firstTurn)
	{
		base.UpdateNextTurn(x, y, firstTurn);

		if (m_ballHitTween)
		{
			m_ballHitTween.PlayTweenOpenAnim();
		}
	}

	public void ResetGroup()
	{
		m_group = null;
	}

	public bool HasGroup()
	{
		if (m_group == null)
		{
			return false;
		}

		return true;
	}

	public void InitGroup(BlockBoxCharGroup group)
	{
		// A box joins at most one group; later calls are ignored until ResetGroup clears it.
		if (HasGroup())
		{
			return;
		}
		else
		{
			Debug.Log(string.Format("[debug] BlockBoxChar InitGroup {0}", group));
		}

		m_group = group;
	}
}
