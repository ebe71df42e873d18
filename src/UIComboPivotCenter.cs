/*
 * Lays out a label with an optional widget before it and another after it as one row centered on
 * the parent's origin. It scales the label by m_textScale and tints both side widgets with
 * m_color. LateUpdate compares the inputs with copies saved at the last layout and reruns UpdateUI
 * only when one has changed. UpdateScale and UpdateColor only set inputs, so their effect appears
 * on the next LateUpdate. It also runs in edit mode, and UpdateUI can be started from the context
 * menu.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIComboPivotCenter : MonoBehaviour {

	public UIImageLabel m_goLabel;
	public UIWidget m_goFront;
	public UIWidget m_goEnd;
	private Transform m_trans;
	private Transform m_transFront;
	private Transform m_transEnd;

	public float m_spacingFront;
    public float m_spacingEnd;
    public float m_textScale = 1.0f;
    public Color m_color = Color.white;

    private float m_lastTextWidth;
    private float m_lastSpacingFront;
    private float m_lastSpacingEnd;
    private float m_lastTextScale = 1.0f;
    private Color m_lastColor = Color.white;

	void Awake()
	{
		// m_goLabel must be assigned; the front and end widgets are optional, and their transforms
		// stay null when missing.
		m_trans = m_goLabel.transform;
		if (m_goFront != null)
		{
			m_transFront = m_goFront.transform;
		}
		if (m_goEnd != null)
		{
			m_transEnd = m_goEnd.transform;
		}
	}
	
	void LateUpdate() {
        // The saved width starts at 0, so the first frame with a sized label triggers a layout.
        if(m_textScale != m_lastTextScale ||
            m_goLabel.width != m_lastTextWidth || 
            m_lastSpacingFront != m_spacingFront || 
            m_lastSpacingEnd != m_spacingEnd || 
            m_lastColor != m_color)
        {
            UpdateUI();
        }
	}

    public void UpdateScale(float scale)
    {
        m_textScale = scale;
    }

    public void UpdateColor(Color color)
    {
        m_color = color;
    }

	[ContextMenu("Execute")]
    void UpdateUI()
    {
        m_lastTextWidth = m_goLabel.width;
        m_lastSpacingFront = m_spacingFront;
        m_lastSpacingEnd = m_spacingEnd;
        m_lastTextScale = m_textScale;
        m_lastColor = m_color;

        if (m_goFront != null)
        {
            m_goFront.color = m_color;
        }
        if (m_goEnd != null)
        {
            m_goEnd.color = m_color;
        }

        float fFrontWidth = 0;
		float fTextWidth = 0;
		float fEndWidth = 0;

        // Center 正确的测定值
		fTextWidth = m_goLabel.width * m_textScale;
		if(m_goFront != null) {
			fFrontWidth = m_spacingFront * m_textScale + m_goFront.width;
			m_goFront.pivot = UIWidget.Pivot.Left;
        }
        if(m_goEnd != null) {
			fEndWidth = m_spacingEnd * m_textScale + m_goEnd.width;
			m_goEnd.pivot = UIWidget.Pivot.Right;
        }

		// Spacing is scaled with the text but side widget widths are not. Example: a label 100
		// wide at scale 1, a front widget 20 wide with spacing 5 and an end widget 30 wide with
		// spacing 5 give 25 + 100 + 35 = 160, so the front's left edge sits at -80 and the end's
		// right edge at 80.
		float fPreferedWidth = fFrontWidth + fTextWidth + fEndWidth;

		float fPosFrontX = -fPreferedWidth/2;
		float fPosTextX = 0;
		float fPosEndX = fPreferedWidth/2;

        //根据基准计算各元素位置的偏移
        switch (m_goLabel.pivot) {
            // A Left pivot places the text right after the front block (-80 + 25 = -55 in the
            // example above); a Right pivot places it at 80 - 35 = 45; any other pivot leaves it
            // at 0.
            case UIImageLabel.Pivot.Left:
                fPosTextX = fPosFrontX + fFrontWidth;
                break;
            case UIImageLabel.Pivot.Right:
                fPosTextX = fPosEndX - fEndWidth;
                break;
            case UIImageLabel.Pivot.Center:
                fPosTextX = 0;
                break;
        }

        
        if(m_trans!=null) {
            Vector3 trans = m_trans.localPosition;
            trans.x = fPosTextX;
            m_trans.localPosition = trans;
        }

        if(m_transFront!=null) {
            Vector3 trans = m_transFront.localPosition;
            trans.x = fPosFrontX;
            m_transFront.localPosition = trans;
        }

        if(m_transEnd!=null) {
            Vector3 trans = m_transEnd.localPosition;
			trans.x = fPosEndX;
			m_transEnd.localPosition = trans;
        }

        m_goLabel.transform.localScale = new Vector3(m_textScale,m_textScale,1.0f);

    }
}
