/*
 * Drives a single card slot in the skill hand: it owns the slot's SkillCard, its stack count, its
 * tilt and lock visuals, and the tween that sends a card back to the slot. Awake creates the card
 * and caches its home position and widget depths; Init then loads the skill, works out the count
 * and applies the starting tilt. Press and drag input from GamePlayInput is passed to the owning
 * GameSkillList with this slot's index. Copy-skill slots replace their card with the skill most
 * recently used in the hand, except in Stage mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameSkillSlot : MonoBehaviour, IGamePlayInput {

	GameSkillList m_parent;
	int m_index;
	
	public TweenScale[] m_goTweenScaleOnOff;
	public TweenRotation m_goTweenRotation;
	public TweenPosition m_goTweenCancelPosition;
	public TweenRotation m_goTweenCancelRotation;

	Vector3 m_tweenPositionTo;
	
	public const float CancelDuration = 0.2f;

	public GameObject m_parentSkillCard;
	public GameObject m_prefabSkillCard;
	SkillCard m_skillCard;
	SkillData m_initSkillData;
	public GamePlayInput m_goInput;
	
	int m_gameCount;
	public GameObject m_parentEffect;
	public TweenController m_tweenSkillLock;
	bool m_isLocked;
	EffectParticle m_effectSkillLockDestroy;
	
	/// <summary>
	/// The slot's target tilt, which Rotate updates right away even while a rotation tween is still
	/// playing.
	/// </summary>
	Vector3 m_currRotation = Vector3.zero;
	
	public GameObject m_goCount;
	public UISprite[] m_countIcons;
	public UILabel m_goCountNum;

	public UIWidget[] m_goDepthList;
	/// <summary>
	/// Widget depths recorded in Awake, in the same order as m_goDepthList, so later offsets are
	/// always applied to the original values.
	/// </summary>
	List<int> m_initDepthList = new List<int>();

	public SkillData currSkillData
	{
		get { return m_skillCard.skillData; }
	}
	public SkillData initSkillData
	{
		get	{ return m_initSkillData; }
	}
	
	public int gameCount
	{
		get { return m_gameCount; }
	}
	
	/// <summary>
	/// 현재 스킬 카드 사용가능 여부 가져오기
	/// </summary>
	/// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
	public bool isEnabled
	{
		// Reports false when no card has been created yet.
		get	{ return m_skillCard == null ? false : m_skillCard.isEnabled; }
	}

	void Awake () {
		// The card is created in Awake, so currSkillData and InitSkillCard depend on Awake having
		// run.
		GameObject go = NGUITools.AddChild(m_parentSkillCard, m_prefabSkillCard);
		NGUITools.SetLayer(go, m_parentSkillCard.layer);
		m_skillCard = go.GetComponent<SkillCard>();

		// The cancel tween's starting local position is the card's home spot in the slot.
		m_tweenPositionTo = m_goTweenCancelPosition.transform.localPosition;
		
		if (m_goInput != null)
		{
			m_goInput.Init(this);
		}
		
		for (int i = 0; i < m_goDepthList.Length; i++)
		{
			m_initDepthList.Add(m_goDepthList[i].depth);
		}
	}
	
	void InitDepth(int layerIndex)
	{
		for (int i = 0; i < m_goDepthList.Length; i++)
		{
			// Each layer step adds 10 to every widget's depth. Because the layer index is
			// MaxSkillCount - index - 1, lower slot indices are drawn above higher ones.
			m_goDepthList[i].depth = m_initDepthList[i] + (layerIndex * 10);
		}
	}
	
	public void InitScale(Vector3 scale)
	{
		for (int i = 0; i < m_goTweenScaleOnOff.Length; i++)
		{
			m_goTweenScaleOnOff[i].enabled = false;
			m_goTweenScaleOnOff[i].transform.localScale = scale;
		}
	}

	public void PlayScale(Vector3 from, Vector3 to, float duration)
	{
		for (int i = 0; i < m_goTweenScaleOnOff.Length; i++)
		{
			m_goTweenScaleOnOff[i].from = from;
			m_goTweenScaleOnOff[i].to = to;
			m_goTweenScaleOnOff[i].duration = duration;
			m_goTweenScaleOnOff[i].enabled = true;
			m_goTweenScaleOnOff[i].ResetToBeginning ();
		}
	}
	
	public void Init(GameSkillList parent, int index, SkillData skillData, bool isEnabled, Vector3 rotation)
	{
		m_parent = parent;
		m_index = index;
		m_currRotation = rotation;

		m_initSkillData = skillData;
		// A skill with the Add special type takes its stack count from its first level parameter;
		// every other skill gets a count of 1.
		if (skillData.csv.specialType == (int)Const.SkillSpecial.Add)
		{
			SecInt[] param = skillData.csv.GetParam(skillData.level);
			m_gameCount = param[0].Data;
		}
		else
		{
			m_gameCount = 1;
		}
		InitSkillCard(m_initSkillData, m_gameCount, isEnabled);
		
		// The lock-break effect is loaded only once, and only when the parent already has a
		// GameSlot.
		if (m_effectSkillLockDestroy == null && m_parent.gameSlot != null)
		{
			Const.Inst.LoadEffect(Const.EffectType.SkillLockDestroy, m_parentEffect, m_parent.gameSlot.effectDepthTop,
									out m_effectSkillLockDestroy);
		}
		
		int layerIndex = SkillData.MaxSkillCount - m_index - 1;
		InitDepth(layerIndex);
		
		transform.localRotation = Quaternion.identity;
		// The rotation is reset before the stored tilt is applied, so repeated Init calls do not
		// add up tilts.
		transform.Rotate(m_currRotation);
		m_goTweenRotation.enabled = false;
		m_goTweenCancelPosition.enabled = false;
		m_goTweenCancelRotation.enabled = false;
		
		SetLock(false);
	}

	public void Rotate(Vector3 rotation, float duration)
	{
		m_goTweenRotation.from = m_currRotation;
		m_goTweenRotation.to = rotation;
		m_goTweenRotation.duration = duration;
		m_goTweenRotation.enabled = true;
		m_goTweenRotation.ResetToBeginning ();

		// The stored tilt is updated before the tween ends, so the next Rotate tweens from this
		// target and not from the angle on screen.
		m_currRotation = rotation;
	}

	/// <summary>
	/// 카드 뽑음.
	/// </summary>
	public void Select()
	{
		// Finishes any return animation at its end state, then hides the card while the pressed
		// copy stands in for it.
		if (m_goTweenCancelPosition.enabled)
		{
			m_goTweenCancelPosition.enabled = false;
			m_goTweenCancelPosition.transform.localPosition = m_goTweenCancelPosition.to;
		}
		if (m_goTweenCancelRotation.enabled)
		{
			m_goTweenCancelRotation.enabled = false;
			m_goTweenCancelRotation.transform.localRotation = Quaternion.identity;
			m_goTweenCancelRotation.transform.Rotate(m_goTweenCancelRotation.to);
		}
		
		m_skillCard.gameObject.SetActive(false);
	}

	/// <summary>
	/// 눌려진 카드가 슬롯으로 회귀
	/// </summary>
	public void CancelAndMoveBack(Vector3 fromWorldPos)
	{
		m_skillCard.gameObject.SetActive(true);
		
		// Converts the release point into the space of the tween's parent, so the card flies back
		// from where it was dropped.
		Vector3 from = m_goTweenCancelPosition.transform.parent.InverseTransformPoint(fromWorldPos);
		m_goTweenCancelPosition.from = from;
		m_goTweenCancelPosition.to = m_tweenPositionTo;
		m_goTweenCancelPosition.duration = CancelDuration;
		m_goTweenCancelPosition.enabled = true;
		m_goTweenCancelPosition.ResetToBeginning ();
		
		// Slot tilts are about z only, so starting at the negated tilt makes the card appear level
		// before it eases into the slot's angle.
		m_goTweenCancelRotation.from = -m_currRotation;
		m_goTweenCancelRotation.to = Vector3.zero;
		m_goTweenCancelRotation.duration = CancelDuration;
		m_goTweenCancelRotation.enabled = true;
		m_goTweenCancelRotation.ResetToBeginning ();
	}
	
	void InitSkillCard(SkillData skillData, int count, bool isEnabled)
	{
		m_skillCard.gameObject.SetActive(true);
		
		int layerIndex = SkillData.MaxSkillCount - m_index - 1;
		bool isByCopySkill = false;
		// A copy-skill slot overrides the isEnabled argument: it stays disabled until it holds a
		// copied skill, then becomes enabled and is marked as copied.
		if (m_initSkillData.skillType == Const.SkillType.CopySkill)
		{
			if (skillData.skillType == Const.SkillType.CopySkill)
			{
				isEnabled = false;
				isByCopySkill = false;
			}
			else
			{
				isEnabled = true;
				isByCopySkill = true;
			}
		}
		
		m_skillCard.Init(skillData, SkillCard.State.GameSkillSlot, isEnabled, isByCopySkill, m_gameCount, layerIndex);

		// total indication
		if (count > 1)
		{
			m_goCount.SetActive(true);
			m_goCountNum.text = count.ToString();
			
			for (int i = 0; i < m_countIcons.Length; i++)
			{
				// Shows count - 1 stacked icons; for example, a count of 3 turns on icons 0 and 1
				// and hides the rest.
				int arrIndex = i + 1;
				if (arrIndex < count)
				{
					m_countIcons[i].gameObject.SetActive(true);
					
					// 그림을 넣어준다
					m_countIcons[i].atlas = m_initSkillData.csv.iconAtlas;
					m_countIcons[i].spriteName = m_initSkillData.csv.iconName;
				}
				else
				{
					// 비활성
					m_countIcons[i].gameObject.SetActive(false);
				}
			}
		}
		else
		{
			m_goCount.SetActive(false);
		}

		ResetLock();
	}
	
	void ResetLock()
	{
		m_tweenSkillLock.gameObject.SetActive(false);
		
		if (m_effectSkillLockDestroy != null)
		{
			m_effectSkillLockDestroy.gameObject.SetActive(false);
		}
	}
	
	public void SetLock(bool isLocked)
	{
		// 스킬 카드 잠금
		if (isLocked)
		{
			// Locked
			m_tweenSkillLock.gameObject.SetActive(true);
			m_tweenSkillLock.PlayTweenOpenAnim();
			
			// Destroy Effect
			m_effectSkillLockDestroy.Stop();
			m_effectSkillLockDestroy.gameObject.SetActive(false);
		}
		else
		{
			// Unlocked
			m_tweenSkillLock.gameObject.SetActive(false);
			
			// The lock-break effect plays only on a change from locked to unlocked, not when
			// unlocking an already unlocked slot.
			if (m_isLocked && isLocked == false)
			{
				m_effectSkillLockDestroy.gameObject.SetActive(true);
				m_effectSkillLockDestroy.Play();
			}
		}
		
		m_isLocked = isLocked;
	}
	
	/// <summary>
	/// don't use copy skill cardType.
	/// </summary>
	public void SetLastSkill(SkillData skillData)
	{
		// 카피 스킬은 가장 마지막에 사용했던 스킬로 적용
		if (m_initSkillData.skillType == Const.SkillType.CopySkill)
		{
			// Copy skills never pick up the last used skill in Stage mode.
			if (GameStage.Inst.gameMode == GameMode.Stage)
			{
				return;
			}
			
			switch ((Const.SkillSpecial)skillData.csv.specialType)
			{
				case Const.SkillSpecial.Damage_All:
				case Const.SkillSpecial.Damage_Target:	// 단일 타겟 데미츠 N배
				case Const.SkillSpecial.Break_Target_All:	// 블록+아이템 전체 파괴
				case Const.SkillSpecial.Drop_Item_Plus:
				case Const.SkillSpecial.Break_Black:
					
					int specialParam = 1;
					// The copied skill's parameter depends on the source skill's grade: Normal,
					// Rare and Epic read the copy skill's parameters 0, 1 and 2. Any other grade
					// logs an error and keeps 1.
					switch ((Const.SkillGrade)skillData.grade)
					{
						case Const.SkillGrade.Normal:
							specialParam = m_initSkillData.GetParam(0);
							break;
						case Const.SkillGrade.Rare:
							specialParam = m_initSkillData.GetParam(1);
							break;
						case Const.SkillGrade.Epic:
							specialParam = m_initSkillData.GetParam(2);
							break;
						default:
							Debug.LogError ("GameSkillSlot] CopySkill from Invalid Grade : " + skillData.grade);
							break;
					}
					
					// Builds a fresh level-1 skill with the chosen parameter and shows it as a
					// single, enabled card.
					SkillData lastSkill = new SkillData();
					lastSkill.Init(skillData.skillId, 1, specialParam);
					InitSkillCard(lastSkill, 1, true);
					
					// 해당 클래스만 업데이트하도록 처리
					return;
				
				default:
					break;
			}
		}
	}

	// 눌림
    public void Press(bool pressOn, Vector2 worldPos, Vector2 dragPos)
	{
        if (pressOn == true)
		{
            // Only the slot index and the world position are passed on; dragPos is not used.
            m_parent.SetPressSkillCard(m_index, worldPos);
        }
		else
		{
			m_parent.SetNoPressSkillCard (m_index);
		}
    }
	
    // 드레그
    public void Drag(Vector2 worldPos, Vector2 dragPos)
	{
		m_parent.SetDragSkillCard (m_index, worldPos);
    }
	
	public void DiscountSkillCard()
	{
		// Rebuilds the card with its current data so that the stack indicator shows the new count.
		m_gameCount--;
		InitSkillCard(currSkillData, m_gameCount, true);
	}
}
