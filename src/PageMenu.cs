using UnityEngine;

/// <summary>
/// Lobby bottom menu: one button per page in LobbyStage.Page order. The current page's button is
/// marked, and during the tutorial only the button of the page the tutorial leads to can be pressed.
/// </summary>
public class PageMenu : MonoBehaviour
{
	public GameObject[] m_goMenu;		// LobbyStage.Page order
	public GameObject[] m_goSelected;	// LobbyStage.Page order
	public UIButton[] m_button;			// LobbyStage.Page order

	private LobbyStage.Page m_page = LobbyStage.Page.None;

	public void Init()
	{
		for (int i = 0; i < m_goMenu.Length; i++)
		{
			m_goMenu[i].SetActive(LobbyStage.showPageList.Contains((LobbyStage.Page)i));
		}
		UpdateTutorialStep();
	}

	public void SetPage(LobbyStage.Page page, bool animate)
	{
		m_page = page;
		for (int i = 0; i < m_goSelected.Length; i++)
		{
			m_goSelected[i].SetActive(i == (int)page);
		}

		TweenScale tween = (page == LobbyStage.Page.None) ? null : m_goSelected[(int)page].GetComponent<TweenScale>();
		if (animate && tween != null)
		{
			tween.ResetToBeginning();
			tween.PlayForward();
		}
	}

	// During the tutorial the menu leads the way: the Skill page from MoveSkill to its level-up, otherwise the Tutorial page.
	private LobbyStage.Page TutorialPage()
	{
		Const.TutorialStep step = UserData.Inst.@dynamic.tutorialStep;
		return (step == Const.TutorialStep.LobbyRewardOk_MoveSkill || step == Const.TutorialStep.LobbySkillLevelUp) ? LobbyStage.Page.Skill : LobbyStage.Page.Tutorial;
	}

	public void UpdateTutorialStep()
	{
		bool isTutorial = UserData.Inst.@dynamic.isTutorial;
		for (int i = 0; i < m_button.Length; i++)
		{
			m_button[i].isEnabled = (isTutorial == false || i == (int)TutorialPage());
		}
	}

	private void OnClickedPage(LobbyStage.Page page)
	{
		// Following the tutorial's way moves it on: the Skill page to its level-up, the Tutorial page to match 2.
		if (UserData.Inst.@dynamic.isTutorial && page == TutorialPage())
		{
			if (UserData.Inst.@dynamic.tutorialStep == Const.TutorialStep.LobbyRewardOk_MoveSkill)
				UserData.Inst.@dynamic.tutorialStep = Const.TutorialStep.LobbySkillLevelUp;
			else if (UserData.Inst.@dynamic.tutorialStep == Const.TutorialStep.LobbySkillLevelUpOk_MoveTutorial)
				UserData.Inst.@dynamic.tutorialStep = Const.TutorialStep.GamePlay02;
			LobbyStage.Inst.UpdateTutorialStep();
		}
		if (m_page != page)
			LobbyStage.Inst.SetPage(page);
	}

	public void OnClickedShop() { OnClickedPage(LobbyStage.Page.Shop); }
	public void OnClickedSkill() { OnClickedPage(LobbyStage.Page.Skill); }
	public void OnClickedPVP() { OnClickedPage(LobbyStage.Page.PVP); }
	public void OnClickedStage() { OnClickedPage(LobbyStage.Page.Stage); }
	public void OnClickedRank() { OnClickedPage(LobbyStage.Page.Rank); }
	public void OnClickedTutorial() { OnClickedPage(LobbyStage.Page.Tutorial); }
}
