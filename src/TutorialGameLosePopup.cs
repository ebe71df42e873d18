/*
 * Tutorial game-over popup that replays its animator's game-over clip from the start each time it
 * is initialised.
 */
using UnityEngine;

public class TutorialGameLosePopup : Popup
{
    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);

        // play Animation
        m_goAni.Play("Ani_popup_tutorial_gameover", -1, 0);
    }

    public Animator m_goAni;
}
