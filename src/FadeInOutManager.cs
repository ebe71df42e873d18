/*
 * Runs the screen fade tween and the matching screen shown before a game stage.
 * EnableMatchToGameStage opens the slide panels and shows only the mode layout for the given slot
 * type. DisableMatchToGameStage waits for that layout's users to finish fading in, closes the
 * slides and then hides the panel. StopMatchToGameStage hides it at once. m_slotType links the
 * open and close calls, and m_isMatchFadeOut marks a close in progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FadeInOutManager : MonoBehaviour
{
    static private FadeInOutManager m_inst = null;
    static public FadeInOutManager Inst
    {
        get
        {
            // Found by the GameObject name "FadeInOutManager" on first access, then cached.
            if (m_inst == null)
            {
                GameObject obj = GameObject.Find("FadeInOutManager");
                m_inst = obj.GetComponent<FadeInOutManager>();
            }
            return m_inst;
        }
    }

    public TweenController m_goTween;

    public GameObject m_goMatchToGameStage;
    /// <summary>
    /// One layout per slot type, indexed by (int)SlotType; Awake logs an error when the count
    /// differs from SlotType.Max.
    /// </summary>
    public FadeInOutMatchMode[] m_goMatchMode;
    public TweenController[] m_goMatchGameStageInOut;

    GameSlotType.SlotType m_slotType;
    /// <summary>
    /// True from the start of CoDisableMatchToGameStage until it ends or StopMatchToGameStage runs.
    /// </summary>
    bool m_isMatchFadeOut;

    public bool isMatchFadeOut
    {
        get { return m_isMatchFadeOut; }
    }
    public bool isShowMatchingToGameStage
    {
        get { return m_goMatchToGameStage.activeSelf; }
    }

    public bool isPlayingFadeIn
    {
        get { return m_goTween.tweenOpenAnim.IsPlaying(); }
    }

    public bool isPlayingFadeOut
    {
        get { return m_goTween.tweenCloseAnim.IsPlaying(); }
    }

    void Awake()
    {
        // The fade tween and the matching panel both start hidden.
        m_goTween.gameObject.SetActive(false);

        m_goMatchToGameStage.gameObject.SetActive(false);
        if (m_goMatchMode.Length != (int)GameSlotType.SlotType.Max)
        {
            Debug.LogError(string.Format("[FadeInOutManager] Error m_goMatchMode.Length != (int)GameSlotType.SlotType.Max {0}/{1}", m_goMatchMode.Length, (int)GameSlotType.SlotType.Max));
        }
        m_isMatchFadeOut = false;
    }

    public void SetFadeIn()
    {
        m_goTween.gameObject.SetActive(true);
        m_goTween.PlayTweenOpenAnim();
    }

    public void SetFadeOut()
    {
        m_goTween.gameObject.SetActive(true);
        m_goTween.PlayTweenCloseAnim();
    }

    public void EndEffect()
    {
        // Deactivates the whole manager object, not just the tween.
        gameObject.SetActive(false);
    }

    public void EnableMatchToGameStage(GameSlotType.SlotType slotType, GameUserInfo[] gameUserInfo)
    {
        // 매칭 슬라이드 Open
        m_slotType = slotType;        
        m_goMatchToGameStage.SetActive(true);
        for (int i=0; i<m_goMatchGameStageInOut.Length; i++)
        {
            m_goMatchGameStageInOut[i].PlayTweenOpenAnim();
        }

        // 게임모드에 따른 FadeInOut Set
        for (int i=0; i<(int)GameSlotType.SlotType.Max; i++)
        {
            // Every layout is hidden first, so only the one for slotType is visible afterwards.
            m_goMatchMode[i].gameObject.SetActive(false);
        }
        m_goMatchMode[(int)slotType].gameObject.SetActive(true);
        
        // 유저 타입 픽스! // 전투력 순 픽스!
        m_goMatchMode[(int)slotType].FadeIn(gameUserInfo);        
    }

    public void DisableMatchToGameStage()
    {
        // Runs as a coroutine, so the close happens over several frames.
        StartCoroutine("CoDisableMatchToGameStage");
    }

    public void StopMatchToGameStage()
    {
        // Hides the panel at once, without waiting for any animation.
        m_goMatchToGameStage.SetActive(false);
        m_isMatchFadeOut = false;
    }

    IEnumerator CoDisableMatchToGameStage()
    {
        // Set before waiting, so callers can see through isMatchFadeOut that a close has begun.
        m_isMatchFadeOut = true;

        // 게임모드 유저 FadeInOut이 끝날때까지 대기        
        while (m_goMatchMode[(int)m_slotType].isFadeIn)
        {
            yield return null;
        }        
        // The user panels fade out only once none of them is still fading in.
        m_goMatchMode[(int)m_slotType].FadeOut();

        // 매칭 슬라이드 Close;
        float waitTime = 0.0f;
        for (int i=0; i<m_goMatchGameStageInOut.Length; i++)
        {
            m_goMatchGameStageInOut[i].PlayTweenCloseAnim();
            // The wait is the longest close animation; with lengths 0.3 s and 0.5 s, the panel
            // hides after 0.5 s.
            waitTime = Mathf.Max(waitTime, m_goMatchGameStageInOut[i].GetPlayingTimeCloseAnim());
        }
        yield return new WaitForSeconds(waitTime);
        m_goMatchToGameStage.SetActive(false);
        m_isMatchFadeOut = false;
    }
}
