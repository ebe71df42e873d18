/*
 * Stretches the jump-ball target's Y scale by 1/cos(angle − 90°); for example, 150° gives cos 60°
 * = 0.5 and doubles it, while 90° keeps the initial scale.
 */
using UnityEngine;

public class GuideBarJumpBall : MonoBehaviour
{
	public UISprite m_goBarSprite;
	public GameObject m_goTargetUI;		// 점프볼이 도착할 곳
	private Vector3 m_initScale = new Vector3();
	private Transform m_trans;
	private float m_lastAngle;

	private void Awake()
	{
		// 초기 크기 조정을 하지 않고 대입해 변형이 일어나지 않도록 해야함
		m_initScale = m_goTargetUI.transform.localScale;
	}

	public void SetAngle(float angle)
	{
		// Repeated calls with the same angle skip the trigonometry.
		if(m_lastAngle != angle)
		{
			m_lastAngle = angle;
			float scaleY = 1.0f;
			float angleNor = m_lastAngle - 90.0f;
			float valCos = Mathf.Cos(Mathf.PI * 2.0f * angleNor / 360.0f);
			// An exact zero cosine collapses the scale to 0 instead of dividing by it.
			if (valCos == 0.0f)
			{
				scaleY = 0.0f;
			}
			else
			{
				scaleY = m_initScale.y * 1.0f / valCos;
			}
			Vector3 scale = m_initScale;
			scale.y = scaleY;
			m_goTargetUI.transform.localScale = scale;
		}
	}
}
