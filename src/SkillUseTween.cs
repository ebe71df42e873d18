/*
 * Slides a skill entry along x with a position tween: PlaySelect moves to x 15 and replays the
 * scale tween, while PlayLeft moves to x 30 without scaling. Both use the given duration and keep
 * the tween's start position as already set.
 */
using UnityEngine;

public class SkillUseTween : MonoBehaviour {
	public TweenScale m_goTweenScale;
	public TweenPosition m_goTweenPosition;


	private const int SelectPosX = 15;
	private const int LeftPosX = 30;

	public void PlaySelect(float duration) {
		m_goTweenPosition.duration = duration;
		m_goTweenPosition.to = new Vector3(SelectPosX, 0f, 0f);
		m_goTweenPosition.enabled = true;
		m_goTweenPosition.ResetToBeginning();

		m_goTweenScale.duration = duration;
		m_goTweenScale.enabled = true;
		m_goTweenScale.ResetToBeginning();
	}

	public void PlayLeft(float duration) {
		m_goTweenPosition.duration = duration;
		m_goTweenPosition.to = new Vector3(LeftPosX, 0f, 0f);
		m_goTweenPosition.enabled = true;
		m_goTweenPosition.ResetToBeginning();
	}
}
