/*
 * Shows a tutorial aiming bar at a given angle and swaps it between its disabled and enabled
 * sprites every frame, depending on whether the player's single current aim points within a
 * configured angle of the bar.
 */
using UnityEngine;

public class TutorialBar : MonoBehaviour {
	public GameObject m_parent;
	public UISprite m_goBarDisable;
	public UISprite m_goBarEnable;

	Vector2 m_force = new Vector2(0f, 0f);
	bool m_isEnable;
	float m_angleRange = 0f;

	public Vector2 force {
		get { return m_force; }
	}

	public bool isEnable {
		get { return m_isEnable && gameObject.activeSelf; }
	}

	public void InitAngle(float angle, float length) {
		// Converts degrees to radians before taking the unit direction; angle 90 gives about (0,
		// 1) and angle 0 gives (1, 0).
		m_force.Set(Mathf.Cos(2 * Mathf.PI * angle / 360), Mathf.Sin(2 * Mathf.PI * angle / 360));
		m_force.Normalize();
		m_parent.transform.localRotation = Quaternion.identity;
		m_parent.transform.Rotate(0, 0, angle);

		m_goBarDisable.height = (int) length;
		m_goBarEnable.height = (int) length;

		UpdateEnable();

		// 리셋
		m_isEnable = false;

		if (!Const.Inst.tutorialBarUpdate) {
			Const.Inst.tutorialBarAngle = angle;
			Const.Inst.tutorialBarLength = length;
		}
	}

	void LateUpdate() {
		UpdateEnable();
	}

	void UpdateEnable() {
		m_isEnable = false;

		if (m_force != Vector2.zero && GameStage.Inst.force.Count == 1) {
			// The range is read lazily from the CSV system values. The angle is unsigned (0 to
			// 180), so range 10 with the bar at 45 degrees enables aims from 35 to 55 degrees.
			if (m_angleRange == 0f) {
				m_angleRange = CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.TutorialBarAngleRange);
			}
			float angle = Vector2.Angle(GameStage.Inst.force[0], m_force);
			if (Mathf.Abs(angle) <= m_angleRange) {
				m_isEnable = true;
			}
		}

		m_goBarDisable.gameObject.SetActive(!m_isEnable);
		m_goBarEnable.gameObject.SetActive(m_isEnable);
	}

	public float GetAngleDiff(Vector2 pos) {
		float angle = Vector2.Angle(pos, new Vector2(1f, 0f));
		float angleBar = Vector2.Angle(force, new Vector2(1f, 0f));
		return angle - angleBar;
	}
}
