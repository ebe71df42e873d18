/*
 * A SkillIcon that, for special types 2 and 6, counts down to a deadline in real time and hides
 * itself when it passes. m_param holds the deadline as a RealTime.time value. UpdateParam sets it
 * to now plus the duration, or extends an existing one, and LateUpdate shows the time left as
 * mm:ss. The icon starts on for csv skill types 2 and 4; PlusBall also shows its first parameter.
 */
using UnityEngine;

public class SkillTimerIcon : SkillIcon {
	public UILabel m_goAddBallPercent;

	public void UpdateBg(string spriteName) {
		m_goBg.spriteName = spriteName;
	}

	public override void Init(SkillData skillData, float duration) {
		base.Init(skillData, duration);

		if (m_skillData.csv.skillType == 2 || m_skillData.csv.skillType == 4) {
			m_isOn = true;
		} else {
			m_isOn = false;
		}

		UpdateParam(duration);
	}

	public override void UpdateParam(float duration) {
		base.UpdateParam(duration);

		if (m_skillData.csv.specialType == 2 || m_skillData.csv.specialType == 6) {
			m_goParmUI.gameObject.SetActive(true);
			m_goParam.gameObject.SetActive(true);

			if (m_param > 0) {
				// Extends the old deadline rather than restarting, e.g. a deadline of 100 plus 30
				// gives 130.
				m_param += duration;
			} else {
				m_param = RealTime.time + duration;
			}
		} else {
			m_goParmUI.gameObject.SetActive(false);
			// Zero keeps LateUpdate from counting for other types.
			m_param = 0;
		}
	}

	public override void InitBg(SkillData skillData) {
		base.InitBg(skillData);

		if (skillData.skillType == Const.SkillType.PlusBall) {
			m_goAddBallPercent.gameObject.SetActive(true);
			m_goAddBallPercent.text = skillData.GetParam(0).ToString();
		} else {
			m_goAddBallPercent.gameObject.SetActive(false);
		}
	}

	private void LateUpdate() {
		if (m_param > 0) {
			float timeRemain = m_param - RealTime.time; 
			if (timeRemain > 0) { 
				// E.g. 125.7 s left truncates to 125, shown as 02:05.
				int min = (int)timeRemain / 60;
				int sec = (int)timeRemain % 60;
			
				m_goParam.text = string.Format("{0:00}:{1:00}", min, sec); 
			} else {
				// Clearing before hiding means a later enable does not count down a stale
				// deadline.
				m_param = 0;
				gameObject.SetActive(false); 
			}			
		}
	}

}
