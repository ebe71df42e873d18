/*
 * Base for skill status icons: sets the background sprite and tint from a skill's data and flashes
 * the background with a color tween. Init sets the tween to play once, leaves it disabled, then
 * runs InitBg, which sets the sprite for some special types and calls InitBgColor for the tint.
 * Subclasses override UpdateParam, UpdateParamOther and SetIconColor, which do nothing here.
 * m_param returns to 0 whenever the icon is disabled.
 */
using UnityEngine;

public class SkillIcon : MonoBehaviour {
	public UISprite m_goBg;
	public TweenColor m_goTweenBgColor;
	public TweenColor tweenBgColor {
		get { return m_goTweenBgColor; }
	}

	protected SkillData m_skillData;
	public SkillData skillData {
		get { return m_skillData; }
	}

	public GameObject m_goParmUI;
	public UILabel m_goParam;
	protected float m_param;
	public float param {
		get { return m_param; }
		set { m_param = value; }
	}
	protected int m_paramOther;
	public int paramOther {
		get { return m_paramOther; }
		set { m_paramOther = value; }
	}

	protected bool m_isOn;
	/// <summary>
	/// Write-only; the value is read through IsOn, which subclasses may override.
	/// </summary>
	public bool isOn {
		set { m_isOn = value; }
	}
	protected int m_iconType;
	public int iconType {
		get { return m_iconType; }
	}

	public virtual void Init(SkillData skillData, float duration) {
		m_goTweenBgColor.style = UITweener.Style.Once;
		m_goTweenBgColor.enabled = false;

		m_skillData = skillData;
		InitBg(skillData);
	}

	/// <summary>
	/// Subclasses extend this to clear their own state; they call base first.
	/// </summary>
	protected virtual void OnDisable() {
		m_param = 0;
	}

	public virtual void UpdateParam(float param) {

	}

	public virtual void UpdateParamOther(int value) {

	}

	public virtual void SetIconColor(bool isOn){

	}

	public virtual bool IsOn() {
		return m_isOn;
	}

	/// <summary>
	/// Loop keeps flashing until the tween is disabled; Once plays a single pass.
	/// </summary>
	public virtual void ShowSkillActiveEffect(bool isLoop) { 
		if (isLoop) {
			m_goTweenBgColor.style = UITweener.Style.Loop;
		} else {
			m_goTweenBgColor.style = UITweener.Style.Once;
		}
		m_goTweenBgColor.enabled = true;
		m_goTweenBgColor.ResetToBeginning();
	}

	public virtual void InitBg(SkillData skillData) {
		// special skill comtrol sprive
		if (skillData.csv.specialType == 2 ||
			skillData.csv.specialType == 3 ||
			skillData.csv.specialType == 7 ||
			skillData.csv.specialType == 4 ||
			skillData.csv.specialType == 6) {
			// Builds the name from the type number padded to two digits, e.g. type 5 gives
			// "Skill_05"; other special types keep whatever sprite was already set.
			m_goBg.spriteName = string.Format("Skill_{0:00}", (int)skillData.skillType);
		}
		InitBgColor(skillData);
	}

	public void InitBgColor(SkillData skillData) {
		var color = Color.white;
		// The listed types stay white, eight types use slots 0–7 of skillIconColor, and an
		// unlisted type logs an error and stays white.
		switch (skillData.skillType) {
			case Const.SkillType.MultiShot:
			case Const.SkillType.DoubleBall:
			case Const.SkillType.GuardBlock:
			case Const.SkillType.Shrink:
			case Const.SkillType.Berserker:
			case Const.SkillType.ClaymoreBall:
			case Const.SkillType.CreateItemLineUD:
			case Const.SkillType.CreateItemLineLR:
			case Const.SkillType.JumpBall:
			case Const.SkillType.Blade:
			case Const.SkillType.MineSoldier:
			case Const.SkillType.DestroyLineUD:
			case Const.SkillType.EnhancePower:
			case Const.SkillType.Electric:
			case Const.SkillType.IronBall:
			case Const.SkillType.RPG:
			case Const.SkillType.DestroyLineLR:
			case Const.SkillType.UFO:
			case Const.SkillType.TimeTraveller:
			case Const.SkillType.Wave:
			case Const.SkillType.TapBlock:
			case Const.SkillType.Aligner:
			case Const.SkillType.CopySkill:
			case Const.SkillType.DemolitionMan:
			case Const.SkillType.Drill:
			case Const.SkillType.GrenadeLaunch:
			case Const.SkillType.Beyond:
			case Const.SkillType.CreateItemPowerBooster:
			case Const.SkillType.Gravity:
			case Const.SkillType.Grinder:
			case Const.SkillType.Dynamite:
			case Const.SkillType.Wall:
			case Const.SkillType.Summoner:
			case Const.SkillType.CannonBall:
			case Const.SkillType.Division:
			case Const.SkillType.Festival:
				color = Color.white;
				break;
			case Const.SkillType.PoisonFog:
				color = ColorManager.Inst.skillIconColor[0];
				break;
			case Const.SkillType.BlackOut:
				color = ColorManager.Inst.skillIconColor[1];
				break;
			case Const.SkillType.Mirror:
				color = ColorManager.Inst.skillIconColor[2];
				break;
			case Const.SkillType.SkillLock:
				color = ColorManager.Inst.skillIconColor[3];
				break;
			case Const.SkillType.PlusBall:
				color = ColorManager.Inst.skillIconColor[4];
				break;
			case Const.SkillType.ComboBomb:
				color = ColorManager.Inst.skillIconColor[5];
				break;
			case Const.SkillType.ComboSideAttack:
				color = ColorManager.Inst.skillIconColor[6];
				break;
			case Const.SkillType.Vortex:
				color = ColorManager.Inst.skillIconColor[7];
				break;
			case Const.SkillType.Angry:
				// Depends on the sprite already set: the "_01" variant of Angry's own name picks
				// slot 8, any other sprite picks slot 9.
				if (m_goBg.spriteName == string.Format("Skill_{0:00}_01", (int)skillData.skillType)) {
					color = ColorManager.Inst.skillIconColor[8];
				} else {
					color = ColorManager.Inst.skillIconColor[9];
				}
				break;
			default:
				Debug.LogError(string.Format("[SkillIcon] Unregistered Skills : {0}", (int)skillData.skillType));
				break;
		}
		m_goBg.color = color;
		// Disabling the tween and setting its start to the tint makes the next
		// ShowSkillActiveEffect flash from this color.
		m_goTweenBgColor.enabled = false;
		m_goTweenBgColor.from = color;
	}
}
