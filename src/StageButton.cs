/*
 * A stage-select button that shows its stage number, starts that stage through LobbyStage when
 * clicked, and toggles between a selected colour and its original colour.
 */
using UnityEngine;

public class StageButton : MonoBehaviour 
{
    public UISprite     m_goSprite;
    public Color        m_selectedColor;
    private Color       m_defaultColor;
    public UILabel      m_goStageNum;

    private int         m_stageNum;

    //////////////////////////////////////////////////////////////////////////////////
    private void Awake()
    {
        // The colour is captured in Awake so that SetDefaultColor restores the sprite's original
        // colour after SetSelectedColor.
        m_defaultColor = m_goSprite.color;
    }

    public void SetStageNum(int stageNum)
    {
        m_stageNum = stageNum;
        m_goStageNum.SetParam(stageNum.ToString());
    }

    public void OnClicked()
    {
        LobbyStage.Inst.DoPlayStage(m_stageNum);
    }   

    public void SetSelectedColor()
    {
        m_goSprite.color = m_selectedColor;
    }

    public void SetDefaultColor()
    {
        m_goSprite.color = m_defaultColor;
    }
}
