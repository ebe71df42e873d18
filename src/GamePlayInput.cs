/*
 * Forwards NGUI press and drag events on this object to an IGamePlayInput target, converting the
 * current touch from screen space to world space and to this transform's local space.
 */
using UnityEngine;

public class GamePlayInput : MonoBehaviour
{
	IGamePlayInput m_target;
	//-------------------------------------------
	// 初期化
	//-------------------------------------------
	public void Init(IGamePlayInput target)
	{
		m_target = target;
	}
	
	void OnPress(bool pressOn)
	{
		// Events that arrive before Init are ignored.
		if (m_target == null) return;
		
		if (pressOn)
		{
			UICamera.MouseOrTouch lastTouch = UICamera.currentTouch;
			if(lastTouch==null) return;
			Vector2 worldPos = UICamera.currentCamera.ScreenToWorldPoint(lastTouch.pos);
			Vector2 localPos = transform.InverseTransformPoint(worldPos);
			m_target.Press(true, worldPos, localPos);
		}
		else
		{
			// A release carries no position, so both vectors are zero.
			m_target.Press(false, Vector2.zero, Vector2.zero);
		}
	}
	
	void OnDrag(Vector2 delta)
	{
		if (m_target == null) return;
		
		UICamera.MouseOrTouch lastTouch = UICamera.currentTouch;
		if(lastTouch==null)
		{
			Debug.LogError("[GameStage] OnDrag MouseOrTouch is null!!"); return;
		}
		Vector2 worldPos = UICamera.currentCamera.ScreenToWorldPoint(lastTouch.pos);
		Vector2 localPos = transform.InverseTransformPoint(worldPos);
		m_target.Drag(worldPos, localPos);
	}
}
