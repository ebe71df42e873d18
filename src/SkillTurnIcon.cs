/*
 * A SkillIcon of type 2 that counts turns. UpdateParam adds the truncated count and shows the
 * total; the icon is on while the total is positive, showing the skill tint when on and gray when
 * off. UpdateParamOther sums a second int, and disabling resets both totals and grays the icon.
 */
using UnityEngine;

public class SkillTurnIcon : SkillIcon {

	public override void Init(SkillData skillData, float duration) {
		base.Init(skillData, duration);

		m_iconType = 2;
	}

	protected override void OnDisable () {
		base.OnDisable();

		m_paramOther = 0;
		SetIconColor(false);
	}

	override public void UpdateParam(float count) {
		base.UpdateParam(count);

		m_param += (int)count;

		m_goParam.text = string.Format("{0}", (int)m_param);
		if (m_param > 0) {
			// E.g. 1 plus a count of -1 gives 0, so the icon turns off and gray.
			m_isOn = true;
		} else {
			m_isOn = false;
		}

		SetIconColor(m_isOn);
	}

	override public void UpdateParamOther(int value) {
		base.UpdateParamOther(value);

		m_paramOther += value;
	}

	override public void SetIconColor(bool isOn) {
		base.SetIconColor(isOn);

		var color = Color.white;
		if (isOn) {
			InitBgColor(m_skillData);
		} else {
			m_goBg.color = Color.gray;
		}
	}
}
