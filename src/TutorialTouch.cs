/*
 * Cycles through the step objects one at a time for as long as the component is enabled, with each
 * step shown for m_waitTime real seconds. Each time it is enabled, all steps are hidden and the
 * cycle starts again from the first step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialTouch : MonoBehaviour 
{
    public GameObject[] m_step;
    public float        m_waitTime;

    private void OnEnable()
    {
        Show();
    }

    private void Show()
    {
        for (int i = 0; i < m_step.Length; ++i)
        {
            m_step[i].SetActive(false);
        }
        StartCoroutine("UpdateStep");
    }

    private void Hide()
    {
        StopCoroutine("UpdateStep");
        for (int i = 0; i < m_step.Length; ++i)
        {
            m_step[i].SetActive(false);
        }
    }

    private IEnumerator UpdateStep()
    {
        // All steps stay hidden for one frame before the first one appears.
        yield return null;
        int idx = 0;
        while (true)
        {
            for (int i = 0; i < m_step.Length; ++i)
                m_step[i].SetActive(i == idx);
            // The index wraps around. With 3 steps the order is 0, 1, 2, 0.
            ++idx;
            if (idx >= m_step.Length)
                idx = 0;

            yield return null;
            // Realtime waits keep the cycle running when the time scale is 0. When m_waitTime is 0
            // or less, the step changes every frame.
            if (m_waitTime > 0)
                yield return new WaitForSecondsRealtime(m_waitTime);
        }
    }
}
