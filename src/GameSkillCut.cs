/*
 * Plays the cut-in open tween and shows its text only when asked.
 */
using UnityEngine;

public class GameSkillCut : MonoBehaviour
{
	public GameObject m_goTextUI;
	public TweenController m_goTweenAni;

	public void Init(bool showTextUI)
	{
		m_goTextUI.SetActive(showTextUI);
		m_goTweenAni.PlayTweenOpenAnim();
	}
}
