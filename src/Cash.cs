/*
 * Shows the player's cash every frame and opens the shop when clicked.
 */
using UnityEngine;

public class Cash : MonoBehaviour 
{
	public UILabel m_goCashText;

	void LateUpdate()
	{
		m_goCashText.SetParam(UserData.Inst.cash);
	}

	public void OnClicked()
	{
		LobbyStage.Inst.SetPage(LobbyStage.Page.Shop, true);
	}
}
