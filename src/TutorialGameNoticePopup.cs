/*
 * Tutorial notice popup and the param that feeds it. The param carries a text key, a state, and
 * the block, skill and combo data the state needs. Init sets the message and, by state, turns on
 * at most one of the block, skill or combo panels and fills it. The ComboAttack state hides every
 * panel and m_goNoComboAttack, and asks for no stage blur.
 */
using UnityEngine;

/// <summary>
/// Read-only after construction; each field is used only by the state that needs it.
/// </summary>
public class TutorialGameNoticeParam : PopupParam
{
	int m_textKey;
	TutorialGameNoticePopup.State m_state;
	BlockInfo m_blockInfo;
	SkillData[] m_skillData;
	int m_combo;
	
	public TutorialGameNoticeParam(PopupManager.PopupType popupType, int textKey, TutorialGameNoticePopup.State state, BlockInfo blockInfo, SkillData[] skillData, int combo, Popup.Callback func = null)
		: base(popupType, func)
	{
		m_textKey			= textKey;
		m_state				= state;
		m_blockInfo			= blockInfo;
		m_skillData 		= skillData;
		m_combo				= combo;
	}

	public int textKey
	{
		get { return m_textKey; }
	}

	public TutorialGameNoticePopup.State state
	{
		get { return m_state; }
	}

	public BlockInfo blockInfo
	{
		get { return m_blockInfo; }
	}
	
	public SkillData[] skillData
	{
		get { return m_skillData; }
	}

	public int combo
	{
		get { return m_combo; }
	}
}

public class TutorialGameNoticePopup : Popup 
{
	public enum State
	{
		Default			= 0,		// 피파 월드
		Block					,		// 블럭 조작
		Skill					,		// 스킬 조작
		Combo					,		// 콤ボ
		ComboAttack				,		// 콤보 공격
		Max						,
	}

	public UILabel m_message;
		
	public GameObject m_goBlockInfo;
	public GameObject m_goBlockEffect;
	public TweenController[] m_goBlockEffectTween;
	public GameObject m_parentBlock;
	Block m_block;
	
	public GameObject m_goSkill;
	public GameSkillList m_goGameSkillList;
	public GameObject m_goSkillEffect;
	public TweenController[] m_goSkillEffectTween;
	
	public GameObject m_goCombo;
	public GameComboCount m_comboCount;
	public GameComboGauge m_comboGauge;
	
	public GameObject m_goNoComboAttack;
	
	TutorialGameNoticeParam m_tutorialParam;

	/// <summary>
	/// PopupManager.LateUpdate takes the strongest blur across open popups, so in ComboAttack this
	/// popup adds none.
	/// </summary>
	public override StageManager.BlurType blurType
	{
		get 
		{
			if(m_tutorialParam != null && m_tutorialParam.state == State.ComboAttack)
			{
				return StageManager.BlurType.None;
			}
			else
			{
				return base.blurType;
			}
		}
	}

	public override void Init(int panelDepth, PopupParam param)
	{
		base.Init(panelDepth, param);

		// The cast throws if a different PopupParam subtype is passed.
		m_tutorialParam = (TutorialGameNoticeParam)param;
		if(m_tutorialParam != null)
		{
			m_message.SetKey(m_tutorialParam.textKey.ToString());
		}

		m_goNoComboAttack.SetActive(m_tutorialParam.state != State.ComboAttack);

		switch(m_tutorialParam.state)
		{
			case State.Default	:
				m_goBlockInfo.SetActive(false);
				m_goSkill.SetActive(false);
				m_goCombo.SetActive(false);
				break;

			case State.Block	:
				m_goBlockInfo.SetActive(true);
				m_goSkill.SetActive(false);
				m_goCombo.SetActive(false);
				
				for(int i = 0, iCount = m_goBlockEffectTween.Length; i < iCount; ++i)
				{
					m_goBlockEffectTween[i].PlayTweenOpenAnim();
				}
				
				// The previous block is destroyed so that reopening in the Block state leaves a
				// single instance.
				if(m_block != null)
				{
					NGUITools.DestroyImmediate(m_block.gameObject);
					m_block = null;
				}
				
				GameObject go = NGUITools.AddChild(m_parentBlock, m_tutorialParam.blockInfo.csvBlockInfo.prefab);
				// NGUITools.SetLayer applies the parent's layer to the new block and its children.
				NGUITools.SetLayer(go, m_parentBlock.layer);
				
				int x = (int)m_tutorialParam.blockInfo.block.posInBlockList.x;
				int y = (int)m_tutorialParam.blockInfo.block.posInBlockList.y;
				
				// Grid cells are 122 units apart with y growing downward: cell (2, 1) lands at
				// (244, -122, 0).
				Vector3 localPosition = new Vector3(x * 122, -y * 122, 0);
				go.transform.localPosition = localPosition;
				
				m_block = go.GetComponent<Block>();
				
				// The highlight effect is placed on the same cell as the block.
				m_goBlockEffect.transform.localPosition = localPosition;
				break;
				
			case State.Skill	:
				m_goBlockInfo.SetActive(false);
				m_goSkill.SetActive(true);
				m_goCombo.SetActive(false);
				
				for(int i = 0, iCount = m_goSkillEffectTween.Length; i < iCount; ++i)
				{
					m_goSkillEffectTween[i].PlayTweenOpenAnim();
				}

				// Only the first skill slot is marked usable.
				bool[] skillUse = new bool[] {true, false, false};
				m_goGameSkillList.Init(null, m_tutorialParam.skillData, skillUse);
				break;

			case State.Combo	:
				m_goBlockInfo.SetActive(false);
				m_goSkill.SetActive(false);
				m_goCombo.SetActive(true);

				m_comboCount.SetComboCount(m_tutorialParam.combo);
				// The gauge fill is computed as for the FFA2 slot type.
				m_comboGauge.UpdateComboGaugeFillByCombo(GameSlotType.SlotType.FFA2, m_tutorialParam.combo);
				break;

			case State.ComboAttack:
				m_goBlockInfo.SetActive(false);
				m_goSkill.SetActive(false);
				m_goCombo.SetActive(false);
				break;

			default				:
				Debug.LogError("[TutorialGamePopup] Invalid State : " + m_tutorialParam.state);
				break;
		}
	}
}
