using System;
using System.Collections;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The program's start against the stand-in servers: a new guest logged in up to the lobby.
/// </summary>
public static class Lobby
{
	public static string Log { get { return string.Join("\n", Engine.Errors); } }

	public static bool InLobby()
	{
		return StageManager.Inst.currStage == StageManager.StageType.Lobby && LobbyStage.Inst != null && LobbyStage.Inst.gameObject.activeInHierarchy;
	}

	public static StandInServer Enter()
	{
		Engine.Reset();
		StandInServer server = StandInServer.Start(0, 0, 0);
		FirstScene.ApiUrl = FirstScene.LogUrl = "http://127.0.0.1:" + server.HttpPort + "/";
		FirstScene.Register();
		SceneManager.LoadScene(0);
		FrameLoop.pace = true;
		Assert.True(FrameLoop.RunUntil(InLobby, 30 * 60), Log);
		// The lobby picks its first page a frame later.
		FrameLoop.Step(2);
		return server;
	}

	/// <summary>
	/// The lobby with the tutorial done, on the PVP page, once the page has shown its own popups (notices, the day's
	/// attendance, the quests), each closed as it opens, as a player does before using the page.
	/// </summary>
	public static StandInServer EnterPvp()
	{
		StandInServer server = Enter();
		UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
		LobbyStage.Inst.SetPage(LobbyStage.Page.PVP, false);
		PopupManager.PopupType[] own = { PopupManager.PopupType.NoticeSimple, PopupManager.PopupType.AttendPopup, PopupManager.PopupType.Quest };
		Until(() =>
		{
			foreach (Popup popup in own.Where(PopupManager.Inst.IsActivePopup).Select(PopupManager.Inst.GetPopup).Where(p => !p.isClosing))
				popup.ClosePopup();
			return UserData.Inst.userStuff.showAttendPopup && UserData.Inst.userStuff.showQuestPopup && PopupManager.Inst.isPopupEmpty;
		});
		return server;
	}

	/// <summary>
	/// The logged-in player's data on the stand-in server.
	/// </summary>
	public static Player Me(StandInServer server)
	{
		return server.Store.Find(UserData.Inst.memberNo);
	}

	/// <summary>
	/// Runs frames until the popup is open, and returns it.
	/// </summary>
	public static T Open<T>(PopupManager.PopupType type) where T : Popup
	{
		Until(() => PopupManager.Inst.IsActivePopup(type));
		return (T)PopupManager.Inst.GetPopup(type);
	}

	public static bool InGame(GameMode mode, GameStage.Status status)
	{
		return StageManager.Inst.currStage == StageManager.StageType.Game && GameStage.Inst.gameMode == mode && GameStage.Inst.status == status;
	}

	/// <summary>
	/// Runs frames until the condition holds, at most the given seconds of game time.
	/// </summary>
	public static void Until(Func<bool> condition, int seconds = 30)
	{
		Assert.True(FrameLoop.RunUntil(condition, seconds * 30), Log);
	}

	/// <summary>
	/// Runs one of the game's request coroutines (UserData.SaveUserDataAndReq..., GameServerManager) to its callback.
	/// </summary>
	public static bool Request(Func<GameServerManager.Callback, IEnumerator> request)
	{
		bool? result = null;
		UserData.Inst.StartCoroutine(request(ok => result = ok));
		Until(() => result.HasValue);
		return result.Value;
	}
}
