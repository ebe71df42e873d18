/*
 * Plays a one-shot skill card animation. Init creates a single SkillCard child on first use, fills
 * it with the given skill, starts the tween and records when it will end. LateUpdate calls Reset
 * after that time, which hides the tween. An end time of zero means not playing.
 */
using UnityEngine;

public class FocusSkillChangeAni : MonoBehaviour 
{
	public TweenController m_tween;

	public GameObject m_parentSkillCard;
	public GameObject m_prefabSkillCard;
	SkillCard m_skillCard;

	float m_playEndTime = 0f;
	const float PlayEndWaitTime = 0.1f;

	public bool isPlaying
	{
		get
		{
			return m_playEndTime != 0;
		}
	}

	public void Reset()
	{
		m_playEndTime = 0f;
		m_tween.gameObject.SetActive(false);
	}

	public void Init(SkillData skillData)
	{
		if (m_skillCard == null)
		{
			GameObject go = NGUITools.AddChild(m_parentSkillCard, m_prefabSkillCard);
			NGUITools.SetLayer(go, m_parentSkillCard.layer);
			m_skillCard = go.GetComponent<SkillCard>();
		}
		m_skillCard.Init(
			skillData,
			SkillCard.State.PageSkill,
			true,
			false,
			1,
			0
		);

		// End time is the tween length plus 0.1 s; for example, at Time.time 5 with a 0.4 s tween,
		// Reset runs after 5.5.
		m_playEndTime = Time.time + m_tween.GetPlayingTimeOpenAnim() + PlayEndWaitTime;
		m_tween.PlayTweenOpenAnim();
	}

	void LateUpdate()
	{
		if (m_playEndTime != 0f)
		{
			if (Time.time > m_playEndTime)
			{
				Reset();
			}
		}
	}
}
