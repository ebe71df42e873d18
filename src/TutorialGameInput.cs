/*
 * Shows the tutorial hint object for the current input step, hides the others, and shows a
 * backdrop only during the touch-down step.
 */
using UnityEngine;

public class TutorialGameInput : MonoBehaviour {
	public enum Step {
		TouchDown = 0,
		DragLeft,
		DragRight,
		TouchOut,
		Max,
	}

	public GameObject[] m_goStep;
	Step m_currStep;
	public Step currStep {
		get { return m_currStep; }
	}
	public GameObject m_goTouchDownBack;

	void Awake() {
		if (m_goStep.Length != (int)Step.Max) {
			Debug.LogError(string.Format("[TutorialGameInput] Check m_goStep.Length {0}/{1}", m_goStep.Length, (int)Step.Max));
		}
		Reset();
	}

	public void Reset() {
		for (int i = 0; i < m_goStep.Length; ++i) {
			m_goStep[i].SetActive(false);
		}
		m_goTouchDownBack.SetActive(false);
	}

	/// <summary>
	/// Array position must match the enum value, so DragLeft activates element 1 only; this is why
	/// Awake expects Max (four) entries.
	/// </summary>
	public void SetStep(Step step) {
		m_currStep = step;
		for (int i = 0; i < m_goStep.Length; ++i) {
			m_goStep[i].SetActive((int)step == i);
		}
		m_goTouchDownBack.SetActive(m_currStep == Step.TouchDown);
	}

}
