/*
 * Pre-stage info popup: it shows the stage number, stars and points, and fills three skill slot
 * cards built once and reused on later opens, marking any slot skill locked in stage mode. Play
 * starts the stage in non-AI mode through the lobby, and Skill Change moves to the skill page;
 * both then close the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class StageInfoPopup : GameEndPopup
{
    public UILabel m_goStageNum;
    public GameObject[] m_goStar;
    public UILabel m_goGamePoint;

    protected StageInfoParam m_param;
    protected CSVStageTable m_csv;

    public GameObject m_parentSkillCard;
    public GameObject m_prefabSkillCard;
    public UIGrid m_goGridSkillCard;
    List<SkillCard> m_skillCard = new List<SkillCard>();
    public GameObject[] m_goSkillLocked;

    public override void Awake()
    {
        base.Awake();
        // Only logs a mismatch; InitSkillList still indexes slots 0 to 2 of this array.
        if (m_goSkillLocked.Length != 3)
        {
            Debug.LogError(string.Format("[StageInfoPopup] Error m_goSkillLocked.Length != Const.SkillSlotMax {0}/{1}", m_goSkillLocked.Length, 3));
        }
    }
    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);
        // Result -1 stays unless another handler changes it.
        m_return = -1;
        m_param = (StageInfoParam)param;

        m_goStageNum.SetParam(m_param.stageNo);

        // An unknown stage key stops Init here, so the stars, points and skill cards keep their
        // previous contents.
        if (!CSVManager.Inst.stageTable.TryGetValue(m_param.stageNum, out m_csv))
        {
            Debug.LogError("[GameWinPopup] Invalid CSVStageTable key : " + m_param.stageNum);
            return;
        }

        for (int i = 0; i < m_goStar.Length; ++i)
        {
            // Stars below starCount are shown; for example, a starCount of 2 shows stars 0 and 1.
            m_goStar[i].SetActive(i < m_param.starCount);
        }

        m_goGamePoint.SetParam(m_param.gamePoint);

        InitSkillList();
    }

    void InitSkillList()
    {
        // Cards are created only on the first Init and then re-initialised on every open.
        if (m_skillCard.Count == 0)
        {
            for (int i = 0; i < 3; ++i)
            {
                GameObject item = NGUITools.AddChild(m_parentSkillCard, m_prefabSkillCard);
                // Each new card is moved to its parent's layer so it renders with the popup.
                NGUITools.SetLayer(item, m_parentSkillCard.layer);
                SkillCard skillCard = item.GetComponent<SkillCard>();

                m_skillCard.Add(skillCard);
            }
            m_goGridSkillCard.Reposition();
        }

        for (int i = 0; i < 3; ++i)
        {
            SkillData skillData = UserData.Inst.GetSkillSlotSkillData(i);

            // Locked Check
            bool isLocked = false;
            if (skillData.csv.isLockedInStageMode)
            {
                isLocked = true;
            }


            // Passes !isLocked to the card, and the lock overlay on the next line shows the
            // opposite state.
            m_skillCard[i].Init(skillData, SkillCard.State.GameSkillSlot, !isLocked, false, 1, skillData.csv.iconAtlasIdx);
            m_goSkillLocked[i].SetActive(isLocked);
        }
    }

    public void OnClickedClose()
    {
        ClosePopup();
    }

    public void OnClickedPlay()
    {
        // Stage play is marked as non-AI before the lobby starts the stage.
        GameStage.Inst.isPVPAI = false;

        SoundManager.Inst.PlaySfx(Const.SoundType.GameStart);
        LobbyStage.Inst.DoPlayStage(m_param.stageNum);
        ClosePopup();
    }

    public void OnClickedSkillChange()
    {
        LobbyStage.Inst.SetPage(LobbyStage.Page.Skill, true);
        ClosePopup();
    }
}
