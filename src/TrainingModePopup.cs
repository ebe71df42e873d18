/*
 * Training mode popup: each button marks the next PVP game as AI-played, starts it with a slot
 * type of two-player free-for-all, four-player free-for-all or four-player teams, and closes the
 * popup.
 */
using UnityEngine;

public class TrainingModePopup : Popup
{
    public void OnClickedFFA2()
    {
        GameStage.Inst.isPVPAI = true;
        PagePVP.Inst.StartGame(GameSlotType.SlotType.FFA2);
        ClosePopup();
    }

    public void OnClickedFFA4()
    {
        GameStage.Inst.isPVPAI = true;
        PagePVP.Inst.StartGame(GameSlotType.SlotType.FFA4);
        ClosePopup();
    }

    public void OnClickedTeam4()
    {
        GameStage.Inst.isPVPAI = true;
        PagePVP.Inst.StartGame(GameSlotType.SlotType.Team4);
        ClosePopup();
    }
}
