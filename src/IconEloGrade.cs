/*
 * Draws an Elo grade badge from three sprites, using the grade's row in CSVManager
 * gradeRewardInfo. The belt takes the row's first icon name with a _belt2 suffix for Round or
 * _belt otherwise. The medal uses that name unchanged, and the star sprite is shown only when the
 * second name is non-empty.
 */
using UnityEngine;

public class IconEloGrade : MonoBehaviour 
{
	public enum State
	{
		Box,
		Round,
		Max,
	}
	public UISprite m_goIconBelt;
	public UISprite m_goIconMedal;
	public UISprite m_goIconStar;

	void Awake()
	{
		if (m_goIconBelt == null
			|| m_goIconMedal == null
			|| m_goIconStar == null
		)
		{
			Debug.LogError("[IconEloGrade] Invalid Sprite");
		}
	}

	public void Init(State state, Const.EloGrade grade)
	{
		// Grades outside 0 to Count-1 are logged and leave the sprites unchanged.
		if (grade < 0
			|| grade >= (Const.EloGrade)CSVManager.Inst.gradeRewardInfo.Count)
		{
			Debug.LogError(string.Format("[IconEloGrade] Invalid Grade:{0}", grade));
			return;
		}

		CSVGradeRewardInfo csv = CSVManager.Inst.gradeRewardInfo[(int)grade];

		if (state == State.Round)
		{
			m_goIconBelt.spriteName = string.Format("{0}_belt2", csv.gradeIconName00);
		}
		else
		{
			m_goIconBelt.spriteName = string.Format("{0}_belt", csv.gradeIconName00);
		}
		m_goIconMedal.spriteName = csv.gradeIconName00;

		if (csv.gradeIconName01 == string.Empty)
		{
			m_goIconStar.gameObject.SetActive(false);
		}
		else
		{
			m_goIconStar.gameObject.SetActive(true);
			m_goIconStar.spriteName = csv.gradeIconName01;
		}
	}
}
