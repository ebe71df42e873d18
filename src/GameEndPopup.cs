/*
 * Declares only the return codes a game-end popup can report: none, lobby, replay or close.
 */
using UnityEngine;

public class GameEndPopup : Popup
{
	public enum ReturnGameEnd
	{
		None = -1,
		GotoLobby = 0,
		Replay = 1,
		Close = 2,
	}
}
