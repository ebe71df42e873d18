/*
 * Keeps a reusable pool of skill slot objects under one grid parent and fills them from a skill
 * list. LoadSkillList grows the pool as needed, hides every slot, then shows and initialises one
 * slot per skill in shopOrder order, and flags the grid to lay out again. m_skillCount records how
 * many leading slots are live. UpdateSelected and UpdateInvenSkill act only on those live slots,
 * and the size getters derive rows and height from that count and the grid's cell layout.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class InvenSkillList
{
  public GameObject         m_parentSkill           = null;
  public UIGrid             m_goGrid                = null;
  private int               m_skillCount            = 0;

  private List<InvenSkill>  m_invenSkill            = new List<InvenSkill>();
  
  public GameObject parentSkill
  {
    get
    {
      return m_parentSkill;
    }
  }
  
  public UIGrid grid
  {
    get
    {
      return m_goGrid;
    }
  }

  public List<InvenSkill> invenSkill
  {
    get
    {
      return m_invenSkill;
    }
  }

  public void LoadSkillList(List<SkillData> skillList, GameObject prefabInvenSkill, UIScrollView scrollView, PageSkill parent)
  {
    // Negative when the pool already holds more slots than needed; the loop then adds nothing and
    // the surplus slots stay hidden by the loop below.
    int createCount = skillList.Count - m_invenSkill.Count;
    for (int i = 0; i < createCount; ++i)
    {
      GameObject goInvenSkill = NGUITools.AddChild(m_parentSkill, prefabInvenSkill);
      InvenSkill invenSkill = goInvenSkill.GetComponent<InvenSkill>();
      m_invenSkill.Add(invenSkill);

      // Add UIDragScrollViewDouble to goCollider
      UIDragScrollViewDouble drag = invenSkill.goCollider.GetComponent<UIDragScrollViewDouble>();
      if (drag == null)
      {
        drag = invenSkill.goCollider.gameObject.AddComponent<UIDragScrollViewDouble>();
      }
      drag.scrollViewVertical = scrollView;
    }

    for (int i = 0; i < m_invenSkill.Count; ++i)
    {
      m_invenSkill[i].gameObject.SetActive(false);
    }
    m_skillCount = 0;
    
    // Sorting by shopOrder fixes the display order; a repeated shopOrder makes Add throw
    // ArgumentException.
    SortedDictionary<int, CSVSkillInfo> skillSort = new SortedDictionary<int, CSVSkillInfo>();
    for (int i = 0; i < skillList.Count; i++)
    {
      CSVSkillInfo csv = skillList[i].csv;
      skillSort.Add(csv.shopOrder, csv);
    }

    int j = 0;
    foreach (KeyValuePair<int, CSVSkillInfo> iter in skillSort)
    {
      var csv = iter.Value;
      int id = csv.key;
      
      SkillData commonSkill = null;
      // Status and the user's own SkillData come from UserData by the CSV key, not from the
      // SkillData passed in the list.
      Const.InvenSkillStatus status = UserData.Inst.GetInvenSkillStatus(id, out commonSkill);
      m_invenSkill[j].Init(status, commonSkill, parent);
      m_invenSkill[j].gameObject.SetActive(true);
      j++;
    }
    
    m_skillCount = skillList.Count;
    m_goGrid.repositionNow = true;
  }

  public void UpdateSelected(int skillId)
  {
    for (int i = 0; i < m_skillCount; ++i)
    {
      m_invenSkill[i].SetSelect(m_invenSkill[i].skillData.skillId == skillId);
    }
  }

  public void UpdateInvenSkill(int skillId, PageSkill parent)
  {
    SkillData commonSkill = null;
    Const.InvenSkillStatus status = UserData.Inst.GetInvenSkillStatus(skillId, out commonSkill);

    for (int i = 0; i < m_skillCount; ++i)
    {
      if (m_invenSkill[i].skillData.skillId == commonSkill.skillId)
      {
        m_invenSkill[i].Init(status, commonSkill, parent);
        break;
      }
    }
  }

  public int GetLineCount()
  {
    // Ceiling division: 7 skills at 3 per line gives (7 + 2) / 3 = 3 lines.
    int lineCount = (m_skillCount + (m_goGrid.maxPerLine - 1)) / m_goGrid.maxPerLine;
    return lineCount;
  }

  public int GetHeight()
  {
    return (int)(m_goGrid.cellHeight * GetLineCount());
  }

  public int GetCellHeight()
  {
    return (int)m_goGrid.cellHeight;
  }
}
