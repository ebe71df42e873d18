/*
 * App rating prompt. Yes opens the market link if one is set and stops future prompts, Ignore only
 * stops them, and No just closes; the check mark follows the saved ignore flag every frame.
 */
using UnityEngine;

public class RatingPopup : Popup
{
    public GameObject m_goChecked;
    
    private void LateUpdate()
    {
        m_goChecked.SetActive(UserData.Inst.userStuff.showRatingIgnore);
    }

    public void OnClickedYes()
    {
        // With an empty market URL no page opens, but the ignore flag is still set and saved.
        if (NetworkManager.Inst.MarketURL != string.Empty)
        {
            // Market으로 보내주고.
            Application.OpenURL(NetworkManager.Inst.MarketURL);
        }

        UserData.Inst.userStuff.showRatingIgnore = true;
        UserData.Inst.Save();
        ClosePopup();
    }

    public void OnClickedNo()
    {
        ClosePopup();
    }

    public void OnClickedIgnore()
    {
        UserData.Inst.userStuff.showRatingIgnore = true;
        UserData.Inst.Save();
        ClosePopup();
    }
}
