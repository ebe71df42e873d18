/*
 * One matching-screen layout: it fills its user panels from the sorted user list and hides any
 * extra panels. isFadeIn stays true while any panel is still fading in.
 */
using UnityEngine;
using System.Collections.Generic;

public class FadeInOutMatchMode : MonoBehaviour
{
    public FadeInOutMatchUserInfo[] m_userInfo;

    public bool isFadeIn
    {
        get
        {
            for (int i = 0; i < m_userInfo.Length; i++)
            {
                if (m_userInfo[i].isFadeIn)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public void FadeIn(GameUserInfo[] gameUserInfo)
    {
        List<GameUserInfo> sortedUserInfo = GameUserInfo.GetSortedForMatchingUI(gameUserInfo);
        for (int i = 0; i < m_userInfo.Length; i++)
        {
            // With two users and four panels, panels 0 and 1 are filled and faded in, and panels 2
            // and 3 are hidden.
            if (i < sortedUserInfo.Count)
            {
                m_userInfo[i].gameObject.SetActive(true);
                m_userInfo[i].Init(sortedUserInfo[i]);
                m_userInfo[i].FadeIn();
            }
            else
            {
                m_userInfo[i].gameObject.SetActive(false);
            }
        }
    }

    public void FadeOut()
    {
        for (int i = 0; i < m_userInfo.Length; i++)
        {
            // Calls FadeOut on every panel, whether or not it was filled.
            m_userInfo[i].FadeOut();
        }
    }
}
