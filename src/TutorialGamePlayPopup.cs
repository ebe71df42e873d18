/*
 * Popup that restarts its tutorial animation from the first frame each time Init opens it.
 */
using UnityEngine;

public class TutorialGamePlayPopup : Popup 
{
	public Animator m_goAnimation;

	public override void Init(int panelDepth, PopupParam param)
	{
		base.Init(panelDepth, param);

		m_goAnimation.Play("Ani_popup_tutorial_shoot_01", -1, 0.0f);
	}
}
