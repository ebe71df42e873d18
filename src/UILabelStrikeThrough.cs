/*
 * Stretches a strike-through sprite across a label's printed text plus front and end spacing and
 * centres it on the text. LateUpdate recomputes only when the printed width or a spacing changes.
 * Awake reads both references, so both must be set before then.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UILabelStrikeThrough : MonoBehaviour
{
	public UILabel	m_goLabel					= null;
	public UISprite m_goStrikeThrough			= null;

	private Transform  m_transLabel;
	private Transform  m_transStrikeThrough;

	public float m_spacingFront;
	public float m_spacingEnd;

	private float m_lastTextWidth = 0;
	private float m_lastSpacingFront = 0;
	private float m_lastSpacingEnd = 0;

	void Awake()
	{
		m_transLabel		= m_goLabel.transform;
		m_transStrikeThrough= m_goStrikeThrough.transform;
	}

	void LateUpdate()
	{
		if(m_goLabel.printedSize.x != m_lastTextWidth
			|| m_lastSpacingFront != m_spacingFront
			|| m_lastSpacingEnd != m_spacingEnd)
		{
			UpdateUI();
		}
	}

	[ContextMenu("Execute")]
	private void UpdateUI()
	{
		m_lastTextWidth = m_goLabel.printedSize.x;
		m_lastSpacingFront = m_spacingFront;
		m_lastSpacingEnd = m_spacingEnd;

		// Empty text hides the line rather than drawing a bar made only of spacing.
		if(m_lastTextWidth == 0f)
		{
			m_goStrikeThrough.gameObject.SetActive(false);
			return;
		}
		else
		{
			m_goStrikeThrough.gameObject.SetActive(true);
		}

		// The width is truncated to int: 100 + 4.5 + 6 = 110.5 gives 110.
		float newPanelWidth = m_lastTextWidth + m_lastSpacingFront + m_lastSpacingEnd;
		m_goStrikeThrough.width = (int)newPanelWidth;

		Vector3 localPosTemp = m_transLabel.localPosition;

		// Shifts from the label's pivot to the middle of the text: a left pivot at x 0 with width
		// 100 puts the line at x 50.
		switch(m_goLabel.pivot)
		{
		case UIWidget.Pivot.TopLeft:
		case UIWidget.Pivot.Left:
		case UIWidget.Pivot.BottomLeft:
			localPosTemp.x += m_lastTextWidth / 2f;
			break;
		case UIWidget.Pivot.Top:
		case UIWidget.Pivot.Center:
		case UIWidget.Pivot.Bottom:
			break;
		case UIWidget.Pivot.TopRight:
		case UIWidget.Pivot.Right:
		case UIWidget.Pivot.BottomRight:
			localPosTemp.x -= m_lastTextWidth / 2f;
			break;
		default:
			break;
		}

		m_transStrikeThrough.localPosition = localPosTemp;
	}
}
