using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
	static bool InLobby()
	{
		return StageManager.Inst.currStage == StageManager.StageType.Lobby && LobbyStage.Inst != null && LobbyStage.Inst.gameObject.activeInHierarchy;
	}

	[Fact]
	public void StartLogsInAGuestReachesTheLobbyAndComesBackAsTheSamePlayer()
	{
		Engine.Reset();
		using (GameServer.StandInServer server = GameServer.StandInServer.Start(0, 0, 0))
		{
			FirstScene.ApiUrl = "http://127.0.0.1:" + server.HttpPort + "/";
			FirstScene.Register();
			SceneManager.LoadScene(0);
			FrameLoop.pace = true;

			Assert.True(FrameLoop.RunUntil(InLobby, 30 * 60), string.Join("\n", Engine.Errors));
			int memberNo = UserData.Inst.memberNo;
			Assert.True(memberNo > 0);

			// The next run of the program logs the same player in.
			SceneManager.LoadScene(0);
			FrameLoop.Step(2);
			Assert.True(FrameLoop.RunUntil(InLobby, 30 * 60), string.Join("\n", Engine.Errors));
			Assert.Equal(memberNo, UserData.Inst.memberNo);
		}
	}
}
