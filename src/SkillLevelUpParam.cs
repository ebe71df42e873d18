/*
 * Parameters for the skill level-up popup: the skill's data before and after the level-up, which
 * SkillLevelUpPopup compares.
 */
using UnityEngine;
public class SkillLevelUpParam : PopupParam
{
    SkillData m_curr;
    SkillData m_next;
    public SkillLevelUpParam(PopupManager.PopupType popupType, SkillData _curr, SkillData _next, Popup.Callback func) : base(popupType, func)
    {
        m_curr = _curr;
        m_next = _next;
    }

    public SkillData curr { get { return m_curr; } }
    public SkillData next { get { return m_next; } }
}
