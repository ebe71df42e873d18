/*
 * The PVP result popup. Init sets up the rank image, the win animation, the effect, the nickname
 * and the close or retry button, then starts CoUpdateDiff. The coroutine first shows the old rank
 * points and coins, waits, and then counts each changed value to its new amount over DiffDuration.
 * It does rank points first and coins second, one after the other. At the end, it swaps the grade
 * icon if the Elo change crossed a grade. OnClickedRetry records Retry as the return value before
 * closing.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// PVP 대결 결과 팝업
/// </summary>
public class PVPGameResultPopup : Popup
{
    public enum ReturnPVPGameResult
    {
        /// <summary>
        /// None means no choice has been recorded; only OnClickedRetry sets a value here.
        /// </summary>
        None = -1,
        Ok,
        Retry,
    }

    private PVPGameResultParam m_resultParam;

    // 결과 이펙트용 오브젝트
    // (심플하니까 인스펙터에 넣어서 관리할 것이다)
    public EffectParticle m_goEffect;
    public Animator m_goAni;

    // 플레이어 닉네임
    public UILabel m_goNickName;

    // 랭크
    public GameObject m_goRank;
    public UISprite m_goRankNum;

    // 랭크포인트
    public UILabel m_goRankPoint;
    public UILabel m_goRankPointDiff;

    // 코인
    public UILabel m_goCoin;
    public UILabel m_goCoinDiff;

    /// <summary>
    /// Indexed by DiffTween values, so it needs at least two entries in that order.
    /// </summary>
    public TweenController[] m_goTweenDiff;

    private enum DiffTween
    {
        RankPoint,
        Coin,
    }

    // diff 연출 시간
    const float DiffDuration = 0.7f;

    public IconEloGrade m_goIconEloGrade;

    public GameObject m_goClose;
    public GameObject m_goRetry;

    // 친구추가용
    public AddFriend m_goAddFriend;
    /// <summary>
    /// Indexed by rank - 1; each key is localized into a sprite name.
    /// </summary>
    string[] RankSpriteNameKey = new string[]{ StringKey.game_win_pvp_rank_1,	StringKey.game_win_pvp_rank_2, 
                                                    StringKey.game_win_pvp_rank_3, StringKey.game_win_pvp_rank_4};

    public override void Init(int panelDepth, PopupParam param)
    {
        // Used to compare against isTutorial: close is shown outside the tutorial, and retry is
        // shown during it.
        const bool on = true;

        base.Init(panelDepth, param);

        m_blurType = StageManager.BlurType.Weak;

        m_resultParam = (PVPGameResultParam)param;

        InitRank(m_resultParam.rank);

        if (m_goAni != null)
        {
            // The win animation plays from its start only for the PvpGameWin popup type and is
            // hidden otherwise.
            if (m_popupType == PopupManager.PopupType.PvpGameWin)
            {
                m_goAni.gameObject.SetActive(true);
                m_goAni.Play("LobbyAni_win_popup", -1, 0f);
            }
            else
            {
                m_goAni.gameObject.SetActive(false);
            }
        }

        if (m_goEffect != null)
        {
            m_goEffect.gameObject.SetActive(true);
            m_goEffect.Play();
        }

        m_goNickName.text = UserData.Inst.nickName;

        // 튜토리얼인지 여부 확인
        m_goClose.SetActive(UserData.Inst.dynamic.isTutorial == !on);
        m_goRetry.SetActive(UserData.Inst.dynamic.isTutorial == on);

        StartCoroutine("CoUpdateDiff");

        m_goAddFriend.Init();
    }

    /// <summary>
    /// Team4가 아닐때만 Rank 표시할 수 있게
    /// rank가 1~4일때만 rank쪽 이미지 표시
    /// </summary>
    public void InitRank(int rank)
    {
        if (m_goRank == null)
        {
            return;
        }

        // Reads m_resultParam, so Init must set it before calling this.
        if (m_resultParam.rank == 0 || m_resultParam.slotType == GameSlotType.SlotType.Team4)
        {
            m_goRank.gameObject.SetActive(false);
            return;
        }

        int rankIndex = rank - 1;

        // Rank 3 gives index 2 and the third key. Rank 5 gives index 4, which is out of range, so
        // the image is hidden.
        if (rankIndex >= 0 && rankIndex <= RankSpriteNameKey.Length - 1)
        {
            m_goRank.gameObject.SetActive(true);
            m_goRankNum.spriteName = ExLocalization.Instance.GetString(RankSpriteNameKey[rankIndex]);
            m_goRankNum.MakePixelPerfect();
        }
        else
        {
            m_goRank.gameObject.SetActive(false);
        }
    }


    public override void ClosePopup()
    {
        base.ClosePopup();

        if (m_goEffect != null)
        {
            m_goEffect.Stop();
            m_goEffect.gameObject.SetActive(false);
        }
    }

    IEnumerator CoUpdateDiff()
    {
        // 이전 값으로 표시하고 0.5초뒤에 시작하자
        m_goRankPoint.SetParam(m_resultParam.fromEloNum);
        m_goCoin.SetParam(m_resultParam.fromCoin);

        // 아이콘도 현재 것을 보여주다가 다 끝나면 바꾸자
        m_goIconEloGrade.Init(IconEloGrade.State.Round, Const.Inst.GetEloGrade(m_resultParam.fromEloNum));

        // 차이는 숨기자
        m_goRankPointDiff.gameObject.SetActive(false);
        m_goCoinDiff.gameObject.SetActive(false);

        // Holds the old values on screen for 0.5 seconds before counting starts.
        yield return new WaitForSeconds(0.5f);


        // For example, going from 1200 to 1185 gives -15, which is shown in the loss color.
        int eloNumDiff = m_resultParam.toEloNum - m_resultParam.fromEloNum;
        int coinDiff = m_resultParam.toCoin - m_resultParam.fromCoin;

        // Index 0 colors gains and index 1 colors losses.
        Color diffAdd = ColorManager.Inst.resultDiffColor[0];
        Color diffMinus = ColorManager.Inst.resultDiffColor[1];

        if (eloNumDiff != 0)
        {
            m_goRankPointDiff.gameObject.SetActive(true);
            m_goRankPointDiff.color = eloNumDiff > 0 ? diffAdd : diffMinus;
            m_goRankPointDiff.SetParam(eloNumDiff);

            m_goTweenDiff[(int)DiffTween.RankPoint].gameObject.SetActive(true);
            m_goTweenDiff[(int)DiffTween.RankPoint].PlayTweenOpenAnim();

            int startCount = m_resultParam.fromEloNum;
            int diff = eloNumDiff;
            UILabel target = m_goRankPoint;

            float startTime = Time.time;
            while (true)
            {
                yield return new WaitForEndOfFrame();
                // fill is the fraction of DiffDuration elapsed, clamped to 0..1. With from 1200,
                // diff -15 and fill 0.5, the value is 1192.5, which the int cast truncates to
                // 1192. The loop ends on the frame fill reaches 1, so the last value shown is
                // exactly toEloNum.
                float fill = (Time.time - startTime) / DiffDuration;
                if (fill < 0)
                    fill = 0;
                else if (fill > 1)
                    fill = 1;

                int count = (int)(startCount + diff * fill);
                target.SetParam(count);

                if (fill == 1)
                {
                    break;
                }
            }

            yield return new WaitForSeconds(0.5f);

        }

        // Starts only after the rank-point count and its 0.5-second pause have finished.
        if (coinDiff != 0)
        {
            m_goCoinDiff.gameObject.SetActive(true);
            m_goCoinDiff.color = coinDiff > 0 ? diffAdd : diffMinus;
            m_goCoinDiff.SetParam(coinDiff);

            m_goTweenDiff[(int)DiffTween.Coin].gameObject.SetActive(true);
            m_goTweenDiff[(int)DiffTween.Coin].PlayTweenOpenAnim();

            int startCount = m_resultParam.fromCoin;
            int diff = coinDiff;
            UILabel target = m_goCoin;

            float startTime = Time.time;
            while (true)
            {
                yield return new WaitForEndOfFrame();
                // Same counting as rank points: the clamped fill ends exactly on toCoin.
                float fill = (Time.time - startTime) / DiffDuration;
                if (fill < 0)
                    fill = 0;
                else if (fill > 1)
                    fill = 1;

                int count = (int)(startCount + diff * fill);
                target.SetParam(count);

                if (fill == 1)
                {
                    break;
                }
            }

            yield return new WaitForSeconds(0.5f);
        }

        // OK를 누르건, RetryPopup이 뜨건 상관없이, 
        // Icon 등급이 변경되었느냐를 판단해서 갱신할 수 있도록
        {
            Const.EloGrade oldGrade = Const.Inst.GetEloGrade(m_resultParam.fromEloNum);
            Const.EloGrade newGrade = Const.Inst.GetEloGrade(m_resultParam.toEloNum);
            // The icon changes only when the old and new Elo values fall in different grades.
            if(oldGrade != newGrade)
            {
                m_goIconEloGrade.Init(IconEloGrade.State.Round, Const.Inst.GetEloGrade(m_resultParam.toEloNum));
            }
        }
    }

    #region delegate
    public void OnClickedRetry()
    {
        // Retry is recorded before the close, which reads m_return.
        m_return = (int)ReturnPVPGameResult.Retry;
        ClosePopup();
    }
    #endregion
}
