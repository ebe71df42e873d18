/*
 * Centres a group of labels as one horizontal row, measuring their printed widths every LateUpdate
 * and placing them side by side with m_spacing between them.
 */
using UnityEngine;

public class UILabelsPivotCenter : MonoBehaviour
{
	public UILabel[]	m_goLabels;
	

	private Transform[]  m_trans;
	public float m_spacing;

	/// <summary>
	/// Moves each label to the left pivot of its own row, so the x set later marks its left edge
	/// while top, middle or bottom alignment is kept.
	/// </summary>
	void Awake()
	{
		m_trans = new Transform[m_goLabels.Length];

		for(int i = 0 ; i < m_goLabels.Length ; ++i)
		{
			switch(m_goLabels[i].pivot)
			{
			case UIWidget.Pivot.TopLeft:
			case UIWidget.Pivot.Top:
			case UIWidget.Pivot.TopRight:
				m_goLabels[i].pivot = UIWidget.Pivot.TopLeft; break;
			case UIWidget.Pivot.Left:
			case UIWidget.Pivot.Center:
			case UIWidget.Pivot.Right:
				m_goLabels[i].pivot = UIWidget.Pivot.Left; break;
			case UIWidget.Pivot.BottomLeft:
			case UIWidget.Pivot.Bottom:
			case UIWidget.Pivot.BottomRight:
				m_goLabels[i].pivot = UIWidget.Pivot.BottomLeft; break;
			}
			m_trans[i] = m_goLabels[i].transform;
		}

	}

	void LateUpdate()
	{
		// Widths 40 and 60 with spacing 10 total 110, so the first label starts at -55, the second
		// at -5, and the row ends at 55.
		float totalWidth = 0;
		for(int i = 0 ; i < m_goLabels.Length ; ++i)
		{
			totalWidth += m_goLabels[i].printedSize.x;
		}
		totalWidth += m_spacing * (m_goLabels.Length - 1);


		float curWidth = -totalWidth / 2f;
		for(int i = 0 ; i < m_goLabels.Length ; ++i)
		{
			Vector3 posTemp = m_trans[i].localPosition;
			posTemp.x = curWidth;


			m_trans[i].localPosition = posTemp;

			curWidth += m_goLabels[i].printedSize.x + m_spacing;
		}
	}
}
