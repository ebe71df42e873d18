/*
 * Models a special box in one of four colours, chosen by the first block parameter, that joins
 * orthogonally adjacent boxes of the same colour into a shared CandyJellyGroup. InitGroup spreads
 * outward through neighbours that are candy jelly boxes with no group and nonzero duration, and
 * adds each one to the group passed in. Once boxes are grouped, a discount with sharePair set is
 * passed to every other member, and a hit animates every member. Group and destroy particles are
 * loaded once per instance, and only the entry for this box's colour is ever played.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockBoxCandyJelly : BlockBoxSpecial
{
	/// <summary>
	/// Colour index that matches m_paramJellyIdx; Max is the count, which sizes the icon and effect
	/// loops and is checked against m_goIcons in Awake.
	/// </summary>
	private enum Type
	{
		Red,
		Yellow,
		Green,
		Purple,
		Max
	}

	/// <summary>
	/// Read from the first block parameter and used directly to index m_goIcons and both effect
	/// arrays, so it must lie in 0..3.
	/// </summary>
	private int m_paramJellyIdx;

	public GameObject[] m_goIcons;
	private CandyJellyGroup m_group;

	/// <summary>
	/// Set after the first load so that a reused instance keeps its particles instead of loading a
	/// second set on the next Init.
	/// </summary>
	private bool m_isLoadEffect;
	private EffectParticle[] m_goEffectGroup = new EffectParticle[4];
	private EffectParticle[] m_goEffectDestroy = new EffectParticle[4];

	public int jellyIdx
	{
		get { return m_paramJellyIdx; }
	}

	public CandyJellyGroup group
	{
		get { return m_group; }
		set { m_group = value; }
	}

	protected override void Awake()
	{
		base.Awake();

		// Init indexes m_goIcons for every colour, so a wrong length only gets logged here and
		// surfaces there.
		if (m_goIcons.Length != (int) Type.Max)
		{
			Debug.LogError(string.Format("[BlockBoxCandyJelly] Error m_goIcons.Length != (int)Type.Max {0}/{1}", m_goIcons.Length, (int) Type.Max));
		}
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		// Cleared before base.Init runs; ShowEffectDestroy below plays the colour's own particle
		// instead.
		m_effectDestroyType = Const.EffectType.None;

		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);
		m_paramJellyIdx = m_csvBlockInfo.param[0].Data;

		// Only this colour's icon is shown, and its TweenController becomes the hit tween, so
		// PlayAniHit and UpdateNextTurn animate the visible icon.
		for (int i = 0; i < (int) Type.Max; i++)
		{
			if (i == m_paramJellyIdx)
			{
				m_goIcons[i].gameObject.SetActive(true);
				m_ballHitTween = m_goIcons[i].GetComponent<TweenController>();
			}
			else
			{
				m_goIcons[i].gameObject.SetActive(false);
			}
		}

		if (m_isLoadEffect == false)
		{
			m_isLoadEffect = true;
			for (int i = 0; i < (int) Type.Max; i++)
			{
				// Adding i to the red entry picks the matching colour, e.g. i = 2 gives
				// BoxCandy_Red_Group + 2, so the effect types must follow red in the same order as
				// Type.
				Const.Inst.LoadEffect(Const.EffectType.BoxCandy_Red_Group + i, m_effectParent, m_blockList.effectDepth, out m_goEffectGroup[i]);
				Const.Inst.LoadEffect(Const.EffectType.BoxCandy_Red_Destroy + i, m_effectParent, m_blockList.effectDepth, out m_goEffectDestroy[i]);
			}
		}

		// Every Init leaves all eight particles stopped and hidden, including on a reused
		// instance.
		for (int i = 0; i < m_goEffectGroup.Length; i++)
		{
			m_goEffectGroup[i].Stop();
			m_goEffectGroup[i].gameObject.SetActive(false);
		}

		for (int i = 0; i < m_goEffectDestroy.Length; i++)
		{
			m_goEffectDestroy[i].Stop();
			m_goEffectDestroy[i].gameObject.SetActive(false);
		}
	}

	public override void StartNextTurnEnd()
	{
		base.StartNextTurnEnd();

		InitEffectGroup();
	}

	public override void Discount(int discount, bool ballHit, bool sharePair, bool electric)
	{
		// The member list is copied before spreading. Members are called with sharePair false, so
		// the spread goes one level deep: a group of three hit for 5 takes 5 on each box, once.
		if (sharePair && m_group != null)
		{
			List<BlockBoxCandyJelly> listGroup = new List<BlockBoxCandyJelly>();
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

		// This box takes its own discount here, with sharing already handled above.
		base.Discount(discount, ballHit, false, electric);
	}

	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero();

		if (m_group != null)
		{
			m_blockList.UpdateCandyJellyGroupList(m_group.list);
		}
	}

	public override void ShowEffectHit()
	{
		base.ShowEffectHit();

		if (m_group != null)
		{
			// Includes this box, so the whole group animates on a hit to any member.
			for (int i = 0; i < m_group.list.Count; i++)
			{
				m_group.list[i].PlayAniHit();
			}
		}
	}

	public void PlayAniHit()
	{
		if (m_ballHitTween != null)
		{
			m_ballHitTween.PlayTweenOpenAnim();
		}
	}

	public override void UpdateNextTurn(int x, int y, bool firstTurn)
	{
		base.UpdateNextTurn(x, y, firstTurn);

		if (m_ballHitTween != null)
		{
			m_ballHitTween.PlayTweenOpenAnim();
		}
	}

	public override void ShowEffectDestroy()
	{
		// Replaces the base destroy effect; only this colour's particle plays.
		m_goEffectDestroy[m_paramJellyIdx].gameObject.SetActive(true);
		m_goEffectDestroy[m_paramJellyIdx].Play();
	}

	public void InitEffectGroup()
	{
		// A group of one is treated like no group: its particle is stopped and no mix sound plays.
		if (m_group != null && m_group.list.Count > 1)
		{
			m_goEffectGroup[m_paramJellyIdx].gameObject.SetActive(true);
			m_goEffectGroup[m_paramJellyIdx].Play();
			SoundManager.Inst.PlaySfx(Const.SoundType.BoxCandyMix);
		}
		else
		{
			m_goEffectGroup[m_paramJellyIdx].Stop();
			m_goEffectGroup[m_paramJellyIdx].gameObject.SetActive(false);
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

	public void InitGroup(int posX, int posY, CandyJellyGroup group)
	{
		// Returning for boxes that already have a group also keeps the recursion from revisiting a
		// box.
		if (HasGroup())
		{
			return;
		}

		m_group = group;
		group.Add(this);

		List<Vector2> listTarget = new List<Vector2>();
		listTarget.Add(new Vector2(posX - 1, posY));
		listTarget.Add(new Vector2(posX + 1, posY));
		listTarget.Add(new Vector2(posX, posY + 1));
		listTarget.Add(new Vector2(posX, posY - 1));

		for (int i = 0; i < listTarget.Count; i++)
		{
			int tPosX = (int) listTarget[i].x;
			int tPosY = (int) listTarget[i].y;

			// The grid is indexed [y, x]; neighbours off the board are skipped.
			if (0 > tPosX || tPosX >= Const.BLOCK_MAX_X || 0 > tPosY || tPosY >= Const.BLOCK_MAX_Y)
			{
				continue;
			}

			if (m_blockList.list[tPosY, tPosX].blockType != Const.BlockType.BoxSpecial)
			{
				continue;
			}

			BlockBoxSpecial boxSpecial = (BlockBoxSpecial) m_blockList.list[tPosY, tPosX].block;
			if (boxSpecial != null && boxSpecial.specialType == Const.BoxSpecialType.CandyJelly)
			{
				BlockBoxCandyJelly candyJelly = (BlockBoxCandyJelly) boxSpecial;
				// Boxes at zero duration are left out of the group.
				if (candyJelly.HasGroup() == true || candyJelly.duration == 0)
				{
					continue;
				}

				// Compares with the group's colour, so one call chain builds a single-colour
				// group; e.g. red at (2,3) adds a red (3,3), which then checks (4,3).
				if (group.jellyIdx == candyJelly.jellyIdx)
				{
					candyJelly.InitGroup(tPosX, tPosY, group);
				}
			}
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();

		// Checked every frame, so the group particle stops as soon as the group shrinks to one, is
		// cleared, or this box reaches zero.
		if (m_group == null || m_group.list.Count == 1 || duration == 0)
		{
			if (m_goEffectGroup[m_paramJellyIdx].IsPlaying())
			{
				m_goEffectGroup[m_paramJellyIdx].Stop();
				m_goEffectGroup[m_paramJellyIdx].gameObject.SetActive(false);
			}
		}
	}
}
