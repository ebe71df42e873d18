using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartLogsInAGuestReachesTheLobbyAndComesBackAsTheSamePlayer()
	{
		using (GameServer.StandInServer server = Lobby.Enter())
		{
			int memberNo = UserData.Inst.memberNo;
			Assert.True(memberNo > 0);
			Assert.Empty(Engine.Errors);

			// The next run of the program logs the same player in.
			SceneManager.LoadScene(0);
			FrameLoop.Step(2);
			Lobby.Until(Lobby.InLobby, 60);
			Assert.Equal(memberNo, UserData.Inst.memberNo);
		}
	}
}
