/*
 * Plays the grade-change result animation after a PVP match. Init stores the from/to grades and
 * the owning popup, resets the icon slots, loads a particle effect the first time only, and then
 * starts CoShowGradeEffect. The coroutine sets up icons, labels and colors for a drop (m_from >
 * m_to) or a rise, waits, plays the open tweens with a sound, and plays the particle briefly on a
 * rise. When a reward applies, it shows one reward item group and sends a log; otherwise the
 * object hides itself. m_isPlaying is true while the sequence runs and is cleared on the no-reward
 * path or when the object is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PVPResultGradeEffect : MonoBehaviour
{
    /// <summary>
    /// 세팅 참조
    /// </summary>
    public List<GameObject> m_goIcon;
    /// <summary>
    /// The coroutine indexes this list at 0, 1 and 2, so it needs at least three entries. Slot 0
    /// gets the target grade on a drop, slot 1 gets it on a rise, and slot 2 gets the starting
    /// grade in both cases.
    /// </summary>
    public List<IconEloGrade> m_goIconEloGrade;
    public TweenPosition m_goTweenGradeCurr;
    public TweenPosition m_goTweenGradeUp;
    public UILabel m_labelGradeLeftText;
    public UISprite m_labelGradeLeftBand;
    /// <summary>
    /// Index 0 is used for a drop and index 1 for a rise, and m_colorGradeRightBand uses the same
    /// pairing, so each list needs two entries.
    /// </summary>
    public List<Color> m_colorGradeRightText;
    public UILabel m_labelGradeRightText;
    public List<Color> m_colorGradeRightBand;
    public UISprite m_labelGradeRightBand;
    public TweenController m_tweenGrade;
    public TweenController m_tweenItem;
    public TweenController m_tweenItemRewardEnable;

    // Item
    public GameObject m_goItemCoin;
    public GameObject m_goItemCash;
    public GameObject m_goItemSkill;
    public GameObject m_goItemCardPack;
    public UISprite m_goIconCoin;
    public UISprite m_goIconCash;
    public UISprite m_goIconSkill;
    public UISprite m_goIconCardPack;

    /// <summary>
    /// Set true when the coroutine starts. It is cleared by OnDisable and by the no-reward path, so
    /// outside code can poll isPlaying to wait for the sequence.
    /// </summary>
    bool m_isPlaying = false;
    public bool isPlaying
    {
        get { return m_isPlaying; }
        set { m_isPlaying = value; }
    }

    /// <summary>
    /// The two grades are compared with &gt; to choose the direction, so the EloGrade enum order
    /// decides what counts as a drop. m_to is also cast to int to index the color and grade-reward
    /// tables.
    /// </summary>
    Const.EloGrade m_from;
    Const.EloGrade m_to;
    EloGradeChangePopup m_parent;

    /// <summary>
    /// These values index m_goIcon, so m_goIcon must list its objects in this order. Max is never
    /// used as an index here.
    /// </summary>
    public enum GradeIcon
    {
        GradeDown,
        GradeUp,
        GradeCurr,
        GradeItem,

        Max,
    }

    public List<TweenAlpha> m_goTweenAlphaNextGrade;

    public GameObject m_goEffectDepth;
    public GameObject m_goEffectParent;
    /// <summary>
    /// Filled by LoadEffect on the first Init and reused after that. It stays inactive except
    /// during the 0.8 s play on a grade rise.
    /// </summary>
    private EffectParticle m_goEffectGradeUp;

    /// <summary>
    /// Deactivating the GameObject stops its running coroutines, so the sequence might never reach
    /// its own reset; clearing the flag here keeps isPlaying from staying true.
    /// </summary>
    void OnDisable()
    {
        m_isPlaying = false;
    }

    /// <summary>
    /// Turns every slot on except GradeItem, which stays hidden until the coroutine reveals it
    /// after the grade animation. The coroutine then hides either GradeUp or GradeDown, depending
    /// on the direction.
    /// </summary>
    void InitIcon()
    {
        for (var i = 0; i < m_goIcon.Count; i++)
        {
            if (i == (int)GradeIcon.GradeItem) // item은 기본으로 끄고, 보상 받는경우만 On. timing 맞추기 위해서 처리
            {
                m_goIcon[i].SetActive(false);
            }
            else
            {
                m_goIcon[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Starts a coroutine, so the object must be active when this is called. Inside the coroutine,
    /// isRewardOn is forced to false when the grade dropped.
    /// </summary>
    public void Init(CSVGradeRewardInfo csv, Const.EloGrade from, Const.EloGrade to, EloGradeChangePopup parent, bool isRewardOn)
    {
        m_parent = parent;
        m_from = from;
        m_to = to;

        InitIcon();

        //이펙트 


        if (m_goEffectGradeUp == null)
        {
            // Runs only while the field is null, so later Init calls reuse the same effect
            // instance.
            Const.Inst.LoadEffect(Const.EffectType.GradeUp, m_goEffectParent, m_goEffectDepth, out m_goEffectGradeUp);
        }

        // Hidden right away so that it appears only during the rise branch of the coroutine.
        m_goEffectGradeUp.gameObject.SetActive(false);

        StartCoroutine(CoShowGradeEffect(csv, isRewardOn));
    }

    IEnumerator CoShowGradeEffect(CSVGradeRewardInfo csv, bool isRewardOn)
    {
        m_isPlaying = true;

        // TweenPosition은 Play 이벤트 때 from-to로 값을 세팅해서 StartPos값을 from으로 사용하면 원하는 값이 나오지 않음
        // 시작이 왼쪽인 경우
        if (m_from > m_to)
        {
            // A drop never grants a reward, so the item slot stays hidden and the object hides
            // itself at the end of the sequence.
            isRewardOn = false;

            m_goIcon[(int)GradeIcon.GradeUp].SetActive(false);
            m_goIconEloGrade[0].Init(IconEloGrade.State.Box, m_to);
            m_goIconEloGrade[2].Init(IconEloGrade.State.Box, m_from);
            // Moves the current-grade icon toward positive x on a drop and toward negative x on a
            // rise; the else branch differs only in the sign of the x target.
            m_goTweenGradeCurr.to = new Vector3(1000f, 0f, 0f);
            m_labelGradeRightText.color = m_colorGradeRightText[0];
            m_labelGradeRightBand.color = m_colorGradeRightBand[0];
            // The right label gets the Next key on a drop and the Previous key on a rise.
            m_labelGradeRightText.SetKey(Const.StringKey(Const.StringIndex.Next));
        }
        // 시작이 오른쪽인 경우
        else
        {
            m_goIcon[(int)GradeIcon.GradeDown].SetActive(false);
            m_goIconEloGrade[1].Init(IconEloGrade.State.Box, m_to);
            m_goIconEloGrade[2].Init(IconEloGrade.State.Box, m_from);
            m_goTweenGradeCurr.to = new Vector3(-1000f, 0f, 0f);
            m_labelGradeRightText.color = m_colorGradeRightText[1];
            m_labelGradeRightBand.color = m_colorGradeRightBand[1];
            m_labelGradeRightText.SetKey(Const.StringKey(Const.StringIndex.Previous));
        }

        // The left label and band show the target grade, with their colors and name key looked up
        // by its int value. Each of these tables therefore needs an entry at every grade index
        // that can be reached.
        m_labelGradeLeftText.color = ColorManager.Inst.gradeColor[(int)m_to];
        m_labelGradeLeftBand.color = ColorManager.Inst.gradeColorBg[(int)m_to];
        m_labelGradeLeftText.SetKey(CSVManager.Inst.gradeRewardInfo[(int)m_to].nameKey);

        // With a reward, both next-grade tweens fade to alpha 0; without one, they end at full
        // alpha.
        if (isRewardOn)
        {
            m_goTweenAlphaNextGrade[0].to = 0f;
            m_goTweenAlphaNextGrade[1].to = 0f;
        }
        else
        {
            m_goTweenAlphaNextGrade[0].to = 1f;
            m_goTweenAlphaNextGrade[1].to = 1f;
        }

        // Reset before the waits so the tween starts from its beginning when PlayTweenOpenAnim
        // runs.
        m_tweenGrade.Reset();

        // The lead-in is 0.25 s, or 1.25 s when the previous stage was a game.
        yield return new WaitForSeconds(0.25f);

        if (StageManager.Inst.prevStage == StageManager.StageType.Game)
        {
            yield return new WaitForSeconds(1f);
        }
        m_tweenGrade.PlayTweenOpenAnim();

        // Both branches take 2.0 s before the reward step. A drop waits 0.2 + 1.8 s; a rise waits
        // 1 + 0.8 + 0.2 s, with the particle shown during the middle 0.8 s.
        if (m_from > m_to)
        {
            yield return new WaitForSeconds(0.2f);
            SoundManager.Inst.PlaySfx(Const.SoundType.EmblemDown);
            yield return new WaitForSeconds(1.8f);
        }
        else
        {
            SoundManager.Inst.PlaySfx(Const.SoundType.EmblemUP);
            yield return new WaitForSeconds(1f);

            m_goEffectGradeUp.gameObject.SetActive(true);
            m_goEffectGradeUp.Play();

            yield return new WaitForSeconds(0.8f);

            m_goEffectGradeUp.Stop();
            m_goEffectGradeUp.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.2f);
        }

        if (isRewardOn)
        {
            // A name key of zero means this grade has no reward item, so the item slot stays
            // hidden but the log below is still sent.
            if (csv.itemNameKey != 0)
            {
                // Each handled category shows exactly one of the four item groups. PremiumPack,
                // Package and unknown categories only log an error, and the item slot is still
                // turned on below.
                switch ((Const.ItemCategory)csv.itemCategory)
                {
                    case Const.ItemCategory.Coin:
                        m_goItemCoin.gameObject.SetActive(true);
                        m_goItemCash.gameObject.SetActive(false);
                        m_goItemSkill.gameObject.SetActive(false);
                        m_goItemCardPack.gameObject.SetActive(false);
                        m_goIconCoin.spriteName = csv.iconName;
                        break;
                    case Const.ItemCategory.Cash:
                        m_goItemCoin.gameObject.SetActive(false);
                        m_goItemCash.gameObject.SetActive(true);
                        m_goItemSkill.gameObject.SetActive(false);
                        m_goItemCardPack.gameObject.SetActive(false);
                        m_goIconCash.spriteName = csv.iconName;
                        break;
                    case Const.ItemCategory.Skill:
                        m_goItemCoin.gameObject.SetActive(false);
                        m_goItemCash.gameObject.SetActive(false);
                        m_goItemSkill.gameObject.SetActive(true);
                        m_goItemCardPack.gameObject.SetActive(false);
                        CSVSkillInfo skillCsv;
                        // The skill icon takes its atlas and sprite from the skill table, keyed by
                        // itemIndex. On a missing key, the icon keeps whatever sprite it had
                        // before.
                        if (!CSVManager.Inst.skillInfo.TryGetValue(csv.itemIndex, out skillCsv))
                        {
                            Debug.LogError(string.Format("[AttendItem] Invalid SkillId:{0}", csv.itemIndex));
                        }
                        else
                        {
                            m_goIconSkill.atlas = skillCsv.iconAtlas;
                            m_goIconSkill.spriteName = skillCsv.iconName;
                        }
                        break;
                    case Const.ItemCategory.CardPack:
                        m_goItemCoin.gameObject.SetActive(false);
                        m_goItemCash.gameObject.SetActive(false);
                        m_goItemSkill.gameObject.SetActive(false);
                        m_goItemCardPack.gameObject.SetActive(true);
                        m_goIconCardPack.spriteName = csv.iconName;
                        break;
                    case Const.ItemCategory.PremiumPack:
                    case Const.ItemCategory.Package:
                        Debug.LogError(string.Format("[AttendItem] Invalid Reward ItemCategory CSVAttendReward Key({0}), ItemCategory({1})",
                            csv.key, csv.itemCategory));
                        break;
                    default:
                        Debug.LogError(string.Format("[AttendItem] Invalid Reward ItemCategory CSVAttendReward Key({0}), ItemCategory({1})",
                            csv.key, csv.itemCategory));
                        break;
                }

                m_goIcon[(int)GradeIcon.GradeItem].SetActive(true);

                // Both item tweens start together, right after the item slot is shown.
                m_tweenItem.PlayTweenOpenAnim();
                m_tweenItemRewardEnable.PlayTweenOpenAnim();
            }

            // 레벨업 로그 남기기
            StartCoroutine(GlobalLog.Inst.SendLevelupLog((int)m_to, (int)m_from));
        }
        else
        {
            // On the no-reward path, this clears the flag and hides the object, which also ends
            // this coroutine.
            m_isPlaying = false;
            gameObject.SetActive(false);
        }
    }

    public void OnClickedReward()
    {
        // Passes the starting grade, not the target grade.
        m_parent.GetRewardGradeUp(m_from);
    }

    public void OnClickedExitBtn()
    {
        gameObject.SetActive(false);
    }
}
