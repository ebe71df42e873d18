/*
 * Shows the player's coins every frame and opens the shop when clicked.
 */
using UnityEngine;

public class Coin : MonoBehaviour 
{
	public UILabel m_goCoinText;

	void LateUpdate()
	{
		m_goCoinText.SetParam(UserData.Inst.coin);
	}

	public void OnClicked()
	{
		LobbyStage.Inst.SetPage(LobbyStage.Page.Shop, true);
	}
}
