/*
 * Shows the combo number, scaling, colouring and offsetting it by the step threshold the count has
 * reached. Each ComboStep holds a minimum count, a scale, a position and an index into
 * ColorManager's comboStepColor. SetComboCount picks the last step whose minimum the combo reaches
 * and applies that step to the pivot and the label.
 */
using UnityEngine;
using STEnums;

public class ComboStep
{
	int m_idx;
	public int count = 0;
	public float scale = 1.0f;
	public Vector3 pos = Vector3.zero;

	public Color color { get { return ColorManager.Inst.comboStepColor[m_idx]; } }

	public ComboStep(int idx, int _count, float _scale, Vector3 _pos)
	{
		m_idx = idx;
		count = _count;
		scale = _scale;
		pos = _pos;
	}
}

public class GameComboCount : MonoBehaviour
{
	public UIComboPivotCenter m_comboPivot;
	public UIImageLabel m_goImageLabel;
	public GameObject m_goImageCharParent;

	int m_count = 0;
	public int count { get { return m_count; } }

	/// <summary>
	/// Thresholds must rise in order, because the search stops at the first one above the combo.
	/// </summary>
	ComboStep[] m_comboStep = new ComboStep[]
	{
		new ComboStep(0,  0, 1.0f, new Vector3(0, 0, 0)),
		new ComboStep(1,  4, 1.0f, new Vector3(0, 0, 0)),
		new ComboStep(2, 11, 1.1f, new Vector3(0, 8, 0)),
		new ComboStep(3, 21, 1.3f, new Vector3(0, 12, 0)),
		new ComboStep(4, 31, 1.6f, new Vector3(0, 14, 0)),
	};

	void Awake()
	{

		// Each step's colour reads comboStepColor by its index, so the two lengths must match.
		if(m_comboStep.Length != ColorManager.Inst.comboStepColor.Length) 
		{
			Debug.LogError(string.Format("[GameCombo] Error m_comboStep.Length != ComboStepScale.Length {0}/{1}", m_comboStep.Length, ColorManager.Inst.comboStepColor.Length));
		}
	}

	public void Reset()
	{
		SetComboCount(0);
	}

	public void SetComboCount(int combo) 
	{
		m_count = combo;

		// Example: combo 15 passes 0, 4 and 11 but stops at 21, so step 2 applies with scale 1.1
		// and a y offset of 8. Combos 0 to 3 use step 0.
		int idx = 0;
		for(int i=0; i<m_comboStep.Length; ++i)
		{
			if(combo < m_comboStep[i].count) break;
			idx = i;
		}
		m_comboPivot.UpdateScale(m_comboStep[idx].scale);
		m_comboPivot.UpdateColor(m_comboStep[idx].color);
		m_goImageLabel.SetColor(m_comboStep[idx].color, Color.white, Color.white);
		m_goImageLabel.SetText(combo.ToString());
		m_goImageCharParent.transform.localPosition = m_comboStep[idx].pos;
	}
}
