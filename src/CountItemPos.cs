/*
 * Drives a count-item target marker with one sprite per state, where SelectEnable and Target each
 * own an entry in m_goState. SetState enables only the matching sprite, so Disable shows none.
 * SetSkill chooses the sprite names for a skill, SetStateColor tints both sprites, and
 * InitStateColor restores the colours captured in Awake. Targeting effects are loaded lazily per
 * skill. Only DemolitionMan has one, so for other skills the effect calls do nothing.
 */
using UnityEngine;

public class CountItemPos : MonoBehaviour
{
	private enum Effect
	{
		None = -1,
		DemolitionMan = 0,
		Max = 1,
	}

	public enum State
	{
		Disable = -1,
		SelectEnable = 0,
		Target = 1,
		Max = 2,
	}



	public UISprite[] m_goState = null;
	public GameObject m_parentSkillEffect = null;

	private State m_state = State.Disable;
	private Color[] m_originColors = new Color[(int)State.Max];
	/// <summary>
	/// Indexed by Effect, so effectType below must list effect types in the same order.
	/// </summary>
	private EffectParticle[] m_goSkillEffectList = new EffectParticle[(int)Effect.Max];
	private Const.EffectType[] effectType = 
	{
		Const.EffectType.CountItemDemolitionManTargeting
	};



	public State state { get { return m_state; } }



	/// <summary>
	/// Maps a skill to its Effect index. Every skill but DemolitionMan gives None, which callers
	/// check before indexing.
	/// </summary>
	private int ChangeSkillTypeToEffect(Const.SkillType skillType)
	{
		switch (skillType)
		{
		case Const.SkillType.DemolitionMan: return (int)Effect.DemolitionMan;
		}

		return (int)Effect.None;
	}

	void Awake()
	{
		if (m_goState.Length != (int)CountItemPos.State.Max)
		{
			Debug.LogError(string.Format("[CountItemPos] Error m_goState.Length", m_goState.Length, (int)CountItemPos.State.Max));
		}

		InitColor();
	}

	public void InitColor()
	{
		// Must run before any tint, since it records the sprites' current colours as the
		// originals. m_goState needs at least two entries.
		for (int i = 0; i < m_originColors.Length; ++i)
		{
			m_originColors[i] = m_goState[i].color;
		}
	}

	public void ResetEffect()
	{
		for (int i = 0; i < (int)Effect.Max; ++i)
		{
			if (i == (int)Effect.None)
				continue;

			if (m_goSkillEffectList[i] != null)
			{
				m_goSkillEffectList[i].gameObject.SetActive(false);
			}
		}
	}

	public void LoadEffect(GameObject effectDepthTop, Const.SkillType skillType)
	{
		int effectIdx = ChangeSkillTypeToEffect(skillType);
		// Loads each effect only once, and the effect stays hidden until PlayTargetingEffect.
		if (effectIdx != (int)Effect.None && m_goSkillEffectList[effectIdx] == null)
		{
			
			EffectParticle effect;
			Const.Inst.LoadEffect(effectType[effectIdx], m_parentSkillEffect, effectDepthTop, out effect);
			m_goSkillEffectList[effectIdx] = effect;
			m_goSkillEffectList[effectIdx].gameObject.SetActive(false);
		}
	}

	public void PlayTargetingEffect(Const.SkillType skillType)
	{
		int effectIdx = ChangeSkillTypeToEffect(skillType);
		if (effectIdx != (int)Effect.None && m_goSkillEffectList[effectIdx] != null)
		{
			m_goSkillEffectList[effectIdx].gameObject.SetActive(true);
			m_goSkillEffectList[effectIdx].Play();
		}
	}

	public void StopTargetingEffect(Const.SkillType skillType)
	{
		int effectIdx = ChangeSkillTypeToEffect(skillType);
		if (effectIdx != (int)Effect.None && m_goSkillEffectList[effectIdx] != null)
		{
			m_goSkillEffectList[effectIdx].gameObject.SetActive(false);
		}
	}

	public void SetSkill(Const.SkillType skillType)
	{

		// These defaults are used for TapBlock, GrenadeLaunch, Grinder and unknown skills.
		// DemolitionMan changes only the SelectEnable sprite.
		string downSkillSpriteName = "countitem_block_destroy_map";
		string upSkillSpriteName = "countitem_block_destroy_area";

		switch (skillType)
		{
		case Const.SkillType.TapBlock:
			break;
			
		case Const.SkillType.DemolitionMan:
			downSkillSpriteName = "countitem_block_demolition_map";
			upSkillSpriteName = "countitem_block_destroy_area";
			break;

		case Const.SkillType.GrenadeLaunch:
		case Const.SkillType.Grinder:
			break;

		default:
			Debug.LogError(string.Format("[CountItemPos] this skillType is not use countItemPos", skillType));
			break;
		}



		for (int i = 0; i < (int)State.Max; ++i)
		{
			if (i == (int)State.SelectEnable)
			{
				m_goState[i].spriteName = downSkillSpriteName;
			}
			else if(i == (int)State.Target)
			{
				m_goState[i].spriteName = upSkillSpriteName;
			}
		}

	}

	public void SetState(State state)
	{
		m_state = state;

		for (int i = 0; i < (int)State.Max; ++i)
		{
			// Disable is -1, so no index matches and both sprites are hidden.
			m_goState[i].enabled = (i == (int)state);
		}
	}

	public void SetStateColor(Color color)
	{
		for (int i = 0; i < (int)State.Max; ++i)
		{
			m_goState[i].color = color;
		}
	}

	public void InitStateColor()
	{
		for (int i = 0; i < (int)State.Max; ++i)
		{
			m_goState[i].color = m_originColors[i];
		}
	}
}
