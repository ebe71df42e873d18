/*
 * Runs the whole start, from login to lobby, against a StandInServer and checks the login's
 * recovery paths: a maintenance flag, an unreachable server and a resource update. Restart reloads
 * the first scene to begin a new run. OpenNotice waits for the login stage's notice, because
 * popups load only with the login. Recovery tests press OK on that notice and then wait for
 * Lobby.InLobby, showing the login was retried.
 */
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
	// The program started again, as after a relogin.
	static void Restart()
	{
		// Loading scene 0 begins the program again; two frames let its objects start before the
		// test goes on.
		SceneManager.LoadScene(0);
		FrameLoop.Step(2);
	}

	// The login stage's notice (the popups load with the login, so none may be there yet).
	static Notice OpenNotice(string key = null)
	{
		// The null-conditional treats a popup that is not loaded yet as not shown, so the wait
		// does not fail before the login loads the popups.
		Lobby.Until(() => PopupManager.Inst.GetPopup(PopupManager.PopupType.NoticeSimple)?.gameObject.activeSelf == true);
		Notice notice = (Notice)PopupManager.Inst.GetPopup(PopupManager.PopupType.NoticeSimple);
		if (key != null)
			Assert.Equal(key, notice.m_goMessage.GetComponent<ExLocalize>().m_key);
		return notice;
	}

	[Fact]
	public void StartLogsInAGuestReachesTheLobbyAndComesBackAsTheSamePlayer()
	{
		using (GameServer.StandInServer server = Lobby.Enter())
		{
			int memberNo = UserData.Inst.memberNo;
			Assert.True(memberNo > 0);
			Assert.Empty(Engine.Errors);
			// A new player starts at the lowest grade: no grade change to show.
			FrameLoop.Step(60);
			Assert.False(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.EloGradeChange));

			// The next run of the program logs the same player in.
			Restart();
			Lobby.Until(Lobby.InLobby, 60);
			Assert.Equal(memberNo, UserData.Inst.memberNo);
		}
	}

	[Fact]
	public void MaintenanceShowsItsNoticeWhoseOkGoesBackToTheLoginWhichRetries()
	{
		using (GameServer.StandInServer server = Lobby.Enter())
		{
			// With ServerOff set, the restarted login shows the maintenance notice and never
			// reaches the lobby.
			server.Store.Settings.ServerOff = true;
			Restart();
			Notice notice = OpenNotice(Const.StringKey(230));
			Assert.False(Lobby.InLobby());

			// The flag is cleared before OK so the retried login succeeds.
			server.Store.Settings.ServerOff = false;
			notice.OnClickedOk();
			FrameLoop.Step(2);
			Lobby.Until(Lobby.InLobby, 60);
		}
	}

	[Fact]
	public void AFailedRequestsNoticeGoesBackToTheLoginWhichRetries()
	{
		GameServer.StandInServer server = Lobby.Enter();
		int port = server.HttpPort;
		// Disposing the server makes the restarted login's request fail.
		server.Dispose();
		Restart();
		Notice notice = OpenNotice();
		Assert.Contains("(", notice.m_goMessage.text);	// string 500 with the failed request's codes

		// A new server on the same port lets the retried login reach it at the same address.
		using (server = GameServer.StandInServer.Start(port))
		{
			notice.OnClickedOk();
			FrameLoop.Step(2);
			Lobby.Until(Lobby.InLobby, 60);
		}
	}

	[Fact]
	public void TheLoginSendsTheLoginAndRoleLoginLogsToTheAnalyticsServer()
	{
		using (GameServer.StandInServer server = Lobby.Enter())
		{
			// Exactly two analytics events arrive, in this order, and each carries the player's
			// Elo as rolelevel.
			Assert.Equal(new[] { "login", "rolelogin" }, server.Store.Analytics.Select(e => e.GetProperty("logname").GetString()));
			Assert.All(server.Store.Analytics, e => Assert.Equal(UserData.Inst.eloNum, e.GetProperty("rolelevel").GetInt32()));
			Assert.Equal("2050", server.Store.Analytics[0].GetProperty("stepnumid").GetString());
		}
	}

	[Fact]
	public void AResourceUpdateDownloadsTheBundlesAndKeepsTheirList()
	{
		using (GameServer.StandInServer server = Lobby.Enter())
		{
			// A resource value of 1 makes the restarted login download the bundles before the
			// lobby.
			server.Store.Settings.Resource = 1;
			Restart();
			Lobby.Until(Lobby.InLobby, 60);
			Assert.Empty(Engine.Errors);

			string[] bundles = Directory.GetFiles(server.Store.Settings.Bundles).Select(Path.GetFileName).ToArray();
			Assert.NotEmpty(bundles);
			Assert.Equal(bundles.Length, ResourceManager.Inst.GetAssetBundleListCount());
			// Each downloaded bundle must match the server's copy byte for byte, and the saved
			// list must record resource version 1.
			foreach (string bundle in bundles)
				Assert.Equal(File.ReadAllBytes(Path.Combine(server.Store.Settings.Bundles, bundle)), File.ReadAllBytes(Path.Combine(Application.persistentDataPath, bundle)));
			XmlDocument list = new XmlDocument();
			list.Load(Path.Combine(Application.persistentDataPath, ResourceVersion.Inst.AssetBundleFileName));
			Assert.Equal("1", list.SelectSingleNode("assetbundles/version").Attributes["resource"].Value);
			Assert.Equal(1, ResourceVersion.Inst.version);
		}
	}
}
