/*
 * A SkillIcon of type 1 whose parameter is a running count; each increment is truncated to an int
 * and the total is shown.
 */
using UnityEngine;

public class SkillCountIcon : SkillIcon {
	public override void Init(SkillData skillData, float duration) {
		base.Init(skillData, duration);

		m_iconType = 1;
		m_isOn = false;
	}

	override public void UpdateParam(float count) {
		base.UpdateParam(count);
		// E.g. a count of 2.7 adds 2.
		m_param += (int)count;
		m_goParam.text = string.Format("{0}", (int)m_param);
	}
}
