/*
 * A sliding quest banner built on QuestItem: it slides and fades itself in or out through two NGUI
 * tweens, animates its progress gauge from an earlier count to a new one, and on click takes the
 * player to the lobby's PVP page and opens the quest popup. Callers first Init or Reset it, then
 * call SetBeforeGauge with the old count and FillGauge with the new count, so the bar grows from
 * the old value to the new one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QuestNavigation : QuestItem
{
    public UIButton m_goGoQuestPopupBtn;
    public TweenPosition m_tweenMove;
    public TweenAlpha m_tweenAlpha;

    /// <summary>
    /// Awake copies the move tween's inspector endpoints into these fields because Play overwrites
    /// the tween's from/to on every call; without the copies the first slide would lose the
    /// original start and end points.
    /// </summary>
    Vector3 fromPos;
    Vector3 toPos;

    /// <summary>
    /// Duration in seconds of the gauge animation in CoFillGauge.
    /// </summary>
    float m_fillGaugeTime = 0.5f;

    private void Awake()
    {
        fromPos = m_tweenMove.from;
        toPos = m_tweenMove.to;
    }

    public void Reset()
    {
        // Clears the gauge and counter, then StopAlpha leaves the banner fully opaque and Stop
        // disables the move tween, so no animation is left running.
        m_goCountGauge.fillAmount = 0;
        m_goCountNum.SetParam(0, 0);

        StopAlpha();
        Stop();
    }

    public override void Init(int index, CSVQuestInfo csv, int count, bool rewarded, QuestPopup parent = null)
    {
        base.Init(index, csv, count, rewarded, parent);
        
        m_goGoQuestPopupBtn.enabled = true;


        // Puts the banner back at the cached start point so the next Play(true) slides it in from
        // there.
        this.transform.localPosition = fromPos;
    }

    public void SetBeforeGauge(int beforeCount, int max)
    {
        // Progress is capped at 1, and a max of 0 counts as full; for example 3 of 5 gives 0.6 and
        // 7 of 5 gives 1.
        m_goCountGauge.fillAmount = Mathf.Min(1, max > 0 ? (1f * beforeCount / max) : 1);
        m_goCountNum.SetParam(beforeCount, max);
    }

    public void FillGauge(int count, int max)
    {
        StopCoroutine("CoFillGauge");
        StartCoroutine(CoFillGauge(count, max));
    }


    IEnumerator CoFillGauge(int count, int max)
    {
        // Clamping keeps the goal ratio at or below 1.
        if (count > max)
        {
            count = max;
        }

        float goalPercent = (float)count / max;
        float initPercent = m_goCountGauge.fillAmount;
        float percentDif = goalPercent - initPercent;

        // up animation
        if (percentDif > 0)
        {
            // The number jumps to the final count at once while the bar catches up; the bar only
            // animates upward, so a goal at or below the current fill leaves both the bar and the
            // label unchanged.
            m_goCountNum.SetParam(count, max);

            float time = 0;
            while (m_fillGaugeTime > time)
            {
                time += Time.deltaTime;

                // Linear step from the starting fill; with start 0.2, goal 0.6 and 0.25 s elapsed
                // out of 0.5 s, the fill is 0.2 + 0.4 * 0.5 = 0.4.
                float currentGauge = initPercent + (percentDif * (time / m_fillGaugeTime));

                m_goCountGauge.fillAmount = currentGauge;

                yield return null;
            }
        }

        yield return null;
    }

    public void OnClickedGoQuestPopupBtn()
    {
        QuestNavigationManager.Inst.DisableBtn();
        StopCoroutine("CoGoQuestPopup");
        StartCoroutine("CoGoQuestPopup");
    }

    private IEnumerator CoGoQuestPopup()
    {
        // All popups close first so the quest popup later opens on an empty stack.
        PopupManager.Inst.ClosePopupAllImmediately();

        // If the lobby is already active, only the page changes; otherwise the stage changes first
        // and the coroutine waits frame by frame for the lobby to become active.
        if(LobbyStage.Inst.isActiveAndEnabled)
        {
            LobbyStage.Inst.SetPage(LobbyStage.Page.PVP, true);

            while (true)
            {
                // The quest popup is added only after the PVP page has finished loading.
                if (LobbyStage.Inst.IsLoadingComplete())
                    break;

                yield return null;
            }

            PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.Quest), false);
        }
        else
        {
            StageManager.Inst.ChangeStage(StageManager.StageType.Lobby);

            while (!LobbyStage.Inst.isActiveAndEnabled)
                yield return null;

            LobbyStage.Inst.SetPage(LobbyStage.Page.PVP, true);

            while (true)
            {
                if (LobbyStage.Inst.IsLoadingComplete())
                    break;

                yield return null;
            }

            PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.Quest), false);
        }

        yield return null;
    }



    /// <summary>
    /// When isCome is true the banner fades from 0 to 1, otherwise from 1 to 0; ResetToBeginning
    /// before enabling makes a replay start from the new from value.
    /// </summary>
    public void PlayAlpha(bool isCome, float duration)
    {
        if (isCome)
        {
            m_tweenAlpha.from = 0.0f;
            m_tweenAlpha.to = 1.0f;
        }
        else
        {
            m_tweenAlpha.from = 1.0f;
            m_tweenAlpha.to = 0.0f;
        }

        m_tweenAlpha.duration = duration;

        m_tweenAlpha.ResetToBeginning();
        m_tweenAlpha.enabled = true;
    }

    public void StopAlpha()
    {
        // Setting both ends to 1 makes the reset leave the banner fully opaque before the tween is
        // turned off.
        m_tweenAlpha.from = 1.0f;
        m_tweenAlpha.to = 1.0f;

        m_tweenAlpha.ResetToBeginning();
        m_tweenAlpha.enabled = false;
    }

    public bool IsPlayingAlpha()
    {
        // Returns true as long as the alpha tween component is enabled.
        if (m_tweenAlpha.enabled == true)
            return true;

        return false;
    }


    public void Play(bool isCome, float duration)
    {
        if (isCome)
        {
            m_tweenMove.from = fromPos;
            m_tweenMove.to = toPos;
        }
        else
        {
            // The two-argument constructor sets z to 0 and negates x, so the banner exits on the
            // far side; for example, a fromPos of (-400, 50) gives an exit target of (400, 50).
            Vector3 fakeFromPos = new Vector3(-fromPos.x, fromPos.y);
            m_tweenMove.from = toPos;
            m_tweenMove.to = fakeFromPos;
        }

        m_tweenMove.duration = duration;

        // Rewinding before enabling makes the slide start at the new from position.
        m_tweenMove.ResetToBeginning();
        m_tweenMove.enabled = true;
    }

    public void Stop()
    {
        m_tweenMove.enabled = false;
    }

    public bool IsPlaying()
    {
        if (m_tweenMove.enabled == true)
            return true;

        return false;
    }

}
