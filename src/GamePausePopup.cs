/*
 * Pause popup that records which button closed it and exposes the latest instance through a static
 * Inst set in Awake. Init resets the return code to None on each opening.
 */
using UnityEngine;

public class GamePausePopup : Popup
{
	public enum ReturnGamePause
	{
		None = -1,
		GotoLobby = 0,
		Replay = 1,
		Close = 2,
	}

	static private GamePausePopup m_inst;
	public static GamePausePopup Inst { get { return m_inst; } }
	
	public UIButton m_goReplay;
	
	public override void Awake ()
	{
		base.Awake ();
		
		m_inst = this;
	}
	
	public override void Init (int panelDepth, PopupParam param)
	{
		base.Init (panelDepth, param);
		
		m_return = (int)ReturnGamePause.None;
	}
	
	public void OnClickedClose()
	{
		m_return = (int)ReturnGamePause.Close;
		
		ClosePopup();
	}
	
	public void OnClickedLobby()
	{
		Inst.ret = (int)ReturnGamePause.GotoLobby;
		
		Inst.ClosePopup();
	}
}
