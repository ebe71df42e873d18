/*
 * An item block on the board that acts when a non-preview ball enters its trigger. It plays a hit
 * effect and then, depending on its current item type, fires a line collision across its column or
 * row, gives the ball a random force, or raises the ball's power once. The public Init sets the
 * destroy effect, resets state through the private Init and preloads the create and hit effects.
 * The current item type decides which icon is shown, the collider radius, which hit effect plays
 * and the value that is saved. A TurnChange block moves its current type through
 * m_turnChangeItemTypeList on each UpdateNextTurn and swaps its icon with a tween.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlockItem : Block
{
	public Const.ItemType m_initItemType;

	/// <summary>
	/// Indexed by item type in SetUI, where the entry for the shown type becomes the collider
	/// radius, so it needs one entry per type below Max.
	/// </summary>
	public float[] m_radius;

	/// <summary>
	/// One icon per item type, indexed by (int)ItemType; SetUI walks all Max entries, which is why
	/// Awake checks the length.
	/// </summary>
	public GameObject[] m_goIcon;
	public CircleCollider2D m_goCollider;

	public TweenScale m_goTurnChangeTween;
	/// <summary>
	/// Cycle order for a TurnChange block; UpdateNextTurn steps through it and wraps back to index
	/// 0.
	/// </summary>
	public Const.ItemType[] m_turnChangeItemTypeList;
	public GameObject m_goTurnChangeDefault;
	private int m_turnChangeIdx;

	public Const.ItemType initItemType { get { return m_initItemType; } }

	private Const.ItemType m_currentItemType = Const.ItemType.None;

	private EffectParticle m_effectCreate;
	/// <summary>
	/// Hit effects cached by item type index; each slot is loaded at most once per instance and
	/// kept across later Init calls.
	/// </summary>
	private EffectParticle[] m_effectHit = new EffectParticle[(int)Const.ItemType.Max];

	private bool m_isUsed;

	public GameObject m_prefabLineIcon;
	public GameObject[] m_parentLineIcon;
	private GameObject[] m_lineIcon;


	/// <summary>
	/// Amount added to a ball's power by a PowerBooster, taken from the last used skill's Param1; a
	/// value of zero makes CollisionBall log an error instead of boosting.
	/// </summary>
	private int m_powerBoosterUpCount;


	protected override void Awake()
	{
		base.Awake();

		if (m_goIcon.Length != (int)Const.ItemType.Max)
		{
			Debug.LogError(string.Format("[BlockItem] Error m_goIcon.Length != (int)Const.ItemType.Max {0}/{1}", m_goIcon.Length, (int)Const.ItemType.Max));
		}
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
        // [Power Booster]
        if (m_initItemType == Const.ItemType.PowerBooster)
        {
            m_effectDestroyType = Const.EffectType.ItemPowerBoosterDestroy;
			m_powerBoosterUpCount = blockList.gameSlot.lastUseSkillData.GetParam((int)Skill.Idx.Param1);
        }
        else
        {
			m_effectDestroyType = Const.EffectType.ItemDestroy;
		}

		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		// Init
		Init();

		// Effect
		if (m_effectParent != null && m_effectCreate == null)
        {
            // [Power Booster]
            if (m_initItemType == Const.ItemType.PowerBooster)
            {
                Const.Inst.LoadEffect(Const.EffectType.ItemPowerBoosterCreate, m_effectParent, m_blockList.effectDepth, out m_effectCreate);
            }
            else
			{
				Const.Inst.LoadEffect(Const.EffectType.ItemCreate, m_effectParent, m_blockList.effectDepth, out m_effectCreate);
            }
		}
		if (showCreateEffect)
		{
			m_effectCreate.gameObject.SetActive(true);
			m_effectCreate.Play();
		}
	}

	/// <summary>
	/// Resets the per-use state and picks the starting type. A TurnChange block starts on the last
	/// list entry, so the first UpdateNextTurn wraps to entry 0: with three entries it shows entry
	/// 2 first, then 0, 1, 2, 0 and so on.
	/// </summary>
	private void Init()
	{
		m_isUsed = false;
		m_currentItemType = Const.ItemType.None;
		m_turnChangeIdx = 0;

		if (m_initItemType == Const.ItemType.TurnChange)
		{
			m_turnChangeIdx = m_turnChangeItemTypeList.Length - 1;
			UpdateCurrentTurnChangeItem(m_turnChangeIdx, false);

			if (m_goTurnChangeDefault != null)
			{
				m_goTurnChangeDefault.SetActive(true);
			}
		}
		else
		{
			m_currentItemType = m_initItemType;
			SetUI((int)m_currentItemType);
		}

		// Line
		if (m_parentLineIcon.Length > 0)
		{
			// Line icons are instantiated under their parents only once and survive
			// re-initialisation.
			if (m_lineIcon == null)
			{
				m_lineIcon = new GameObject[m_parentLineIcon.Length];
				for (int i = 0; i < m_parentLineIcon.Length; i++)
				{
					GameObject go = NGUITools.AddChild(m_parentLineIcon[i], m_prefabLineIcon);
					m_lineIcon[i] = go;
				}
			}
		}

		// The hit effect type is found by offset, ItemDestory_Start plus the item type's index; an
		// item type with index 3 loads ItemDestory_Start + 3.
		if (m_initItemType == Const.ItemType.Line_LR
			|| m_initItemType == Const.ItemType.Line_UD
			|| m_initItemType == Const.ItemType.PowerBooster
			|| m_initItemType == Const.ItemType.RandomBounce
			|| m_initItemType == Const.ItemType.RandomBounceLooping)
		{
			int initType = (int)m_initItemType;
			if (m_effectHit[initType] == null)
			{
				Const.EffectType __type = (Const.EffectType)((int)Const.EffectType.ItemDestory_Start + initType);
				Const.Inst.LoadEffect(__type, m_effectParent, m_blockList.effectDepthTop, out m_effectHit[initType]);
			}
		}
		else if (m_initItemType == Const.ItemType.TurnChange)
		{
			for (int i = 0; i < m_turnChangeItemTypeList.Length; i++)
			{
				int initType = (int)m_turnChangeItemTypeList[i];
				if (m_effectHit[initType] == null)
				{
					Const.EffectType __type = (Const.EffectType)((int)Const.EffectType.ItemDestory_Start + initType);
					Const.Inst.LoadEffect(__type, m_effectParent, m_blockList.effectDepthTop, out m_effectHit[initType]);
				}
			}
		}
		else
		{
			Debug.LogError("[BlockItem] Invalid Const.ItemType for HitEffect : " + m_initItemType);
		}
	}

	/// <summary>
	/// m_currentItemType changes at once in both cases, so a hit during the icon animation already
	/// uses the new type; only the visual swap is delayed when isChange is true.
	/// </summary>
	private void UpdateCurrentTurnChangeItem(int idx, bool isChange)
	{
		m_currentItemType = m_turnChangeItemTypeList[idx];
		if (isChange)
		{
			StartCoroutine("ChangeIcon");
		}
		else
		{
			SetUI((int)m_currentItemType);
		}
	}

	/// <summary>
	/// Only the icon whose index equals type stays active, and the collider radius follows it; a
	/// type outside 0..Max-1 hides every icon and leaves the radius unchanged.
	/// </summary>
	private void SetUI(int type)
	{
		for (int i = 0; i < (int)Const.ItemType.Max; i++)
		{
			m_goIcon[i].SetActive(i == type);
			if (i == type)
			{
				m_goCollider.radius = m_radius[i];
			}
		}
	}

	/// <summary>
	/// Shrinks the icon by playing the tween in reverse, waits its duration, swaps to the current
	/// type's icon, waits one frame and grows it back.
	/// </summary>
	private IEnumerator ChangeIcon()
	{
		if (m_goTurnChangeTween != null)
		{
			m_goTurnChangeTween.enabled = true;
			m_goTurnChangeTween.PlayReverse();
			m_goTurnChangeTween.ResetToBeginning();

			yield return new WaitForSeconds(m_goTurnChangeTween.duration);
			SetUI((int)m_currentItemType);

			yield return null;
			m_goTurnChangeTween.enabled = true;
			m_goTurnChangeTween.PlayForward();
			m_goTurnChangeTween.ResetToBeginning();
		}
	}

	/// <summary>
	/// Reads one value right after the base class's fields, in the slot SaveToParam writes. For
	/// TurnChange the value is matched against the cycle list; if it is not found, the current type
	/// is left as it was.
	/// </summary>
	public override void LoadFromParam(int[] param)
	{
		base.LoadFromParam(param);

		Const.ItemType type = (Const.ItemType)param[m_paramIdx++];

		if (m_initItemType == Const.ItemType.TurnChange)
		{
			for (int i = 0; i < m_turnChangeItemTypeList.Length; i++)
			{
				if (type == m_turnChangeItemTypeList[i])
				{
					UpdateCurrentTurnChangeItem(i, false);
				}
			}
		}
		else
		{
			m_currentItemType = type;
		}
	}

	/// <summary>
	/// Writes the current type after the base fields; this order must match LoadFromParam.
	/// </summary>
	public override void SaveToParam(int[] param)
	{
		base.SaveToParam(param);

		param[m_paramIdx++] = (int)m_currentItemType;
	}

	public Vector2 GetPosInBlockList()
	{
		return m_posInBlockList;
	}

	public override bool IsUsed()
	{
		return m_isUsed;
	}

	/// <summary>
	/// A TurnChange block advances its type before the base turn update runs.
	/// </summary>
	public override void UpdateNextTurn(int x, int y, bool firstTurn)
	{
		if (m_initItemType == Const.ItemType.TurnChange)
		{
			m_turnChangeIdx++;

			// 최대범위 넘으면 처음으로 (변신도는 순서대로 바뀜)
			if (m_turnChangeIdx >= m_turnChangeItemTypeList.Length)
			{
				m_turnChangeIdx = 0;
			}

			// 순서대로 변신도가 바뀜
			UpdateCurrentTurnChangeItem(m_turnChangeIdx, true);
		}

		base.UpdateNextTurn(x, y, firstTurn);
	}

	/// <summary>
	/// Marks the block used and plays the hit effect for the current type. The bounds and null
	/// check skip types with no cached effect, then the switch applies the item's action.
	/// </summary>
	private void CollisionBall(Ball ball)
	{
		m_isUsed = true;

		int effectTypeIdx = (int)m_currentItemType;

		if ((effectTypeIdx < m_effectHit.Length) && (m_effectHit[effectTypeIdx] != null))
		{
			m_effectHit[effectTypeIdx].gameObject.SetActive(true);
			m_effectHit[effectTypeIdx].Play();
		}

		// 변신도일 경우에는 변신도 유지 시간이 곧 지속시간임(항상 유지)

		switch (m_currentItemType)
		{
			case Const.ItemType.Line_UD:
				{
					// The line item takes the block's column (x) for the vertical line and its row
					// (y) for the horizontal one.
					m_blockList.SetCollisionLineUD((int)m_posInBlockList.x);
					SoundManager.Inst.PlaySfx(Const.SoundType.ItemLine);
					break;
				}
			case Const.ItemType.Line_LR:
				{
					m_blockList.SetCollisionLineLR((int)m_posInBlockList.y);
					SoundManager.Inst.PlaySfx(Const.SoundType.ItemLine);
					break;
				}
			case Const.ItemType.RandomBounce:
                {
                    ball.ShotRandomForce(ball.ballIdx,ball.checkCollisionCount);

                    SoundManager.Inst.PlaySfx(Const.SoundType.ItemRandomBounce);
                    break;
                }
			case Const.ItemType.RandomBounceLooping:
				{
					ball.ShotRandomForce(ball.ballIdx ,ball.checkCollisionCount);

					SoundManager.Inst.PlaySfx(Const.SoundType.ItemRandomBounce);
					break;
				}
            case Const.ItemType.PowerBooster:
                {
                    if (m_powerBoosterUpCount != 0)
                    {
	                    // The flag makes the boost apply once per ball: a ball of power 3 hit with
	                    // a boost of 2 becomes 5 and stays at 5 on later hits.
	                    if ( ball.isPowerBoosterFirst )//파워부스터 볼 사용여부
	                    {
		                    ball.power += m_powerBoosterUpCount;   
		                    
		                    //[NGUI] UI변경
		                    ball.m_goBallSprite.spriteName = "ball_berserker";
		                    ball.isPowerBoosterFirst = false;
	                    }
	                    
                    }
                    else
                    {
                        Debug.LogError(string.Format("[BlockItem] PowerBooster has not been initialized."));
                    }
                    break;
                }

			case Const.ItemType.TurnChange:
				{
					Debug.LogError("[BlockItem] Invalid BlockType : " + m_currentItemType);
					break;
				}
			default:
				{
					Debug.LogError("[BlockItem] Invalid BlockType : " + m_currentItemType);
					break;
				}
		}
	}

	/// <summary>
	/// Only objects tagged Ball that carry a BallCollider are handled; preview balls pass through
	/// without using the item.
	/// </summary>
	void OnTriggerEnter2D(Collider2D other)
	{
		if(other.gameObject.tag!="Ball")
			return ;
		
		BallCollider ballCollider = other.gameObject.GetComponent<BallCollider>();
		if (ballCollider.ball.isPreviewBall)
		{
			return;
		}

		CollisionBall(ballCollider.ball);
	}

	/// <summary>
	/// The destroy coroutine starts only if a destroy effect exists.
	/// </summary>
	public override void PlayReleaseUsedBlock()
	{
		// Stop Turn Opacity in TweenList
		base.PlayReleaseUsedBlock();

		if (m_effectDestory != null)
		{
			StartCoroutine("CoEffectDestroy");
		}
	}

	/// <summary>
	/// The icon and the TurnChange default object are hidden 0.15 s after the destroy effect
	/// starts, so the effect is already showing when they disappear.
	/// </summary>
	private IEnumerator CoEffectDestroy()
	{
		m_effectDestory.gameObject.SetActive(true);
		m_effectDestory.Play();

		yield return new WaitForSeconds(0.15f);

		m_goIcon[(int)m_currentItemType].SetActive(false);
		if (m_goTurnChangeDefault != null)
		{
			m_goTurnChangeDefault.SetActive(false);
		}
	}

	/// <summary>
	/// Returns true while the destroy effect plays, letting callers wait for it to finish.
	/// </summary>
	public override bool IsPlayReleaseUsedBlock()
	{
		if ((m_effectDestory != null) && (m_effectDestory.IsPlaying()))
		{
			return true;
		}

		return false;
	}

}
