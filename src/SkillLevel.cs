/*
 * Shows either the max-level label or the numeric level, never both. The max label is chosen only
 * when level equals levelMax exactly.
 */
using UnityEngine;

public class SkillLevel : MonoBehaviour 
{
	//////////////////////////////////////////////////////////////////////////////////////////
	// ui - linked

	public UILabel m_levelNum;
	public UILabel m_levelMax;

	//////////////////////////////////////////////////////////////////////////////////////////
	public void InitSkillLevel(int level, int levelMax)
	{
		if (level == levelMax)
		{
			m_levelMax.gameObject.SetActive(true);
			m_levelNum.gameObject.SetActive(false);
		}
		else 
		{
			m_levelMax.gameObject.SetActive(false);
			m_levelNum.gameObject.SetActive(true);
			m_levelNum.SetParam(level);
		}
	}
}
