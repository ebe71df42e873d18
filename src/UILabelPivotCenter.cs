/*
 * Keeps two optional objects beside a label's printed text, one before its start and one after its
 * end, each offset by its own spacing. LateUpdate runs the placement again only when the printed
 * width or a spacing changes. The Execute context menu runs it by hand in the editor. Only the x
 * of each object changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UILabelPivotCenter : MonoBehaviour
{
	public UILabel	m_goLabel		= null;
	public GameObject  m_goFront	= null;
	public GameObject  m_goEnd		= null;

	private Transform  m_trans;
	private Transform  m_transFront;
	private Transform  m_transEnd;

	public float m_spacingFront;
	public float m_spacingEnd;

	private float m_lastTextWidth = 0;
	private float m_lastSpacingFront = 0;
	private float m_lastSpacingEnd = 0;
	
	void OnEnable()
	{
		m_trans = m_goLabel.transform;
		
		if(m_goFront != null)
			m_transFront = m_goFront.transform;

		if(m_goEnd != null)
			m_transEnd = m_goEnd.transform;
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

		// Positions are relative to the label's pivot: a centred pivot with width 100, front
		// spacing 10 and end spacing 5 puts the front at -60 and the end at 55. A pivot outside
		// the listed cases leaves both at 0.
		float frontPosX = 0;
		float endPosX = 0;
		switch(m_goLabel.pivot)
		{
		case UIWidget.Pivot.TopLeft:
		case UIWidget.Pivot.Left:
		case UIWidget.Pivot.BottomLeft:
			frontPosX = -m_spacingFront;
			endPosX = m_lastTextWidth + m_spacingEnd;
			break;
		case UIWidget.Pivot.TopRight:
		case UIWidget.Pivot.Right:
		case UIWidget.Pivot.BottomRight:
			frontPosX = -m_lastTextWidth - m_spacingFront;
			endPosX = m_spacingEnd;
			break;
		case UIWidget.Pivot.Top:
		case UIWidget.Pivot.Center:
		case UIWidget.Pivot.Bottom:
			frontPosX = -m_lastTextWidth / 2f - m_spacingFront;
			endPosX = m_lastTextWidth / 2f + m_spacingEnd;
			break;
		default:
			break;
		}

		// Caches any transform still missing, such as one for an object assigned after OnEnable
		// ran.
		if(m_transFront == null && m_goFront != null)
			m_transFront = m_goFront.transform;
		if(m_transEnd == null && m_goEnd != null)
			m_transEnd = m_goEnd.transform;

		if(m_transFront != null)
		{
			Vector3 posFrontTemp = m_transFront.localPosition;
			posFrontTemp.x = frontPosX;
			m_transFront.localPosition = posFrontTemp;
		}

		if(m_transEnd != null)
		{
			Vector3 posEndTemp = m_transEnd.localPosition;
			posEndTemp.x = endPosX;
			m_transEnd.localPosition = posEndTemp;
		}
	}
}
