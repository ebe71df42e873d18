/*
 * One user's panel on the matching screen. Init loads the flag, name, rating icon and skill cards
 * and resets the tweens. FadeIn then waits, opens the panel and runs a random gauge fill, keeping
 * isFadeIn true for the whole sequence. FadeOut fills the gauge to full and plays the close
 * tweens. Init must come before FadeIn so that a reused panel starts from its reset state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FadeInOutMatchUserInfo : MonoBehaviour
{
    public enum UserInfoSort
    {
        Left,
        Right
    }
    /// <summary>
    /// Right reverses the skill card order and moves the flag and rating icon to the left of the
    /// name.
    /// </summary>
    public UserInfoSort m_sort;

    public IconEloGrade m_goIconEloGrade;
    public GameObject m_goFlag;    
    public UITexture m_goFlagTexture;
    public UILabel m_goName;
    /// <summary>
    /// For Right, with a name 100 wide, the icon goes to x = -232 and the flag to x = -159.
    /// </summary>
    const float FromFlagToNamePosX = 59;
    const float FromEloGradeToNamePosX = 132;
    /// <summary>
    /// Read from the icon's current position on each Init, so the y value is kept.
    /// </summary>
    float EloGradePosY;

    public GameObject[] m_parentSkillCard;
    public GameObject m_prefabSkillCard;
    public UISprite m_goGauge;
    public TweenFill m_goGaugeFill;

    public TweenController[] m_goFadeInOut;

    /// <summary>
    /// Filled on the first Init and reused by later calls.
    /// </summary>
    SkillCard[] m_skillCard = new SkillCard[(int)Const.SkillSlotMax];
    bool m_isFadeIn;

    public bool isFadeIn
    {
        get { return m_isFadeIn; }
    }

    void Awake()
    {
        if (m_parentSkillCard.Length != (int)Const.SkillSlotMax)
        {
            Debug.LogError(string.Format("[MatchUserInfo] Error m_parentSkillCard.Length != Const.SkillSlotMax {0}/{1}", m_parentSkillCard.Length, (int)Const.SkillSlotMax) );
        }
    }

    public void Init(GameUserInfo gameUserInfo)
    {
        // The flag texture is picked by the user's country code.
        string path = string.Format("Textures/Flags/{0}", gameUserInfo.countryCode);
        Texture texture = ResourceManager.Inst.LoadResource(path, typeof(Texture)) as Texture;
        m_goFlagTexture.mainTexture = texture;
        m_goName.text = gameUserInfo.nickName;
        
        // IconEloGrade
        // flag, iconelograde, name (순서). 1P는 Left, 2P는 Right, OB는 Left로 간주
        EloGradePosY = m_goIconEloGrade.transform.localPosition.y;
        m_goIconEloGrade.Init(IconEloGrade.State.Box, Const.Inst.GetEloGrade(gameUserInfo.eloNum));

        // SkillCard 생성 혹은 재사용
        for (int i=0; i<(int)Const.SkillSlotMax; i++)
        {
            if (m_skillCard[i] == null)
            {
                // A new card becomes a child of its slot parent and takes that parent's layer.
                GameObject obj = NGUITools.AddChild(m_parentSkillCard[i], m_prefabSkillCard);
                NGUITools.SetLayer(obj, m_parentSkillCard[i].layer);
                m_skillCard[i] = obj.GetComponent<SkillCard>();
            }                        

            SkillData _skill = new SkillData();
            _skill.Init(gameUserInfo.skillId[i], 0, gameUserInfo.skillLevel[i]);            
            // For Right, the first slot gets index SkillSlotMax-1 and the last gets 0.
            int idx = m_sort == UserInfoSort.Left ? i : (int)Const.SkillSlotMax - 1 - i;
            m_skillCard[i].Init(_skill, SkillCard.State.GameSkillSlot, true, false, 0, idx);
        }
        
        if (m_sort == UserInfoSort.Right)
        {
            // The name's printed width is measured after its text is set, so the icon and flag are
            // placed relative to the actual name length.
            float width = m_goName.printedSize.x;
            m_goIconEloGrade.transform.localPosition = new Vector3(-FromEloGradeToNamePosX - width, EloGradePosY, 0.0f);
            m_goFlag.transform.localPosition = new Vector3(-FromFlagToNamePosX - width, 0.0f, 0.0f);            
        }

        for (int i = 0; i < m_goFadeInOut.Length; i++)
        {
            // The open tweens and the gauge are reset so a reused panel starts from the beginning.
            m_goFadeInOut[i].ResetTweenOpenAnim();
        }
        m_goGauge.fillAmount = 0.0f;
    }

    public void FadeIn()
    {
        StartCoroutine("CoUpdateFadeIn");
    }

    public void FadeOut()
    {
        StartCoroutine("CoUpdateFadeOut");
    }

    IEnumerator CoUpdateFadeIn()
    {
        // Stays true for 1 s, plus the longest open tween, plus the gauge delay and duration.
        m_isFadeIn = true;        
        yield return new WaitForSeconds(1.0f);
        SoundManager.Inst.PlaySfx(Const.SoundType.MatchingSlide);

        float waitTime = 0.0f;
        for (int i=0; i<m_goFadeInOut.Length; i++)
        {
            m_goFadeInOut[i].PlayTweenOpenAnim();
            waitTime = Mathf.Max(waitTime, m_goFadeInOut[i].GetPlayingTimeOpenAnim());
        }
        yield return new WaitForSeconds(waitTime);

        // The gauge fills from a random 0–0.2 to 0.9; with a 0.7 s duration, the wait below is 0.9
        // s.
        m_goGaugeFill.from = Random.Range(0.0f, 0.2f);
        m_goGaugeFill.to = 0.9f;            
        m_goGaugeFill.delay = 0.2f;
        m_goGaugeFill.duration = Random.Range(0.6f, 0.9f);
        m_goGaugeFill.enabled = true;
        m_goGaugeFill.ResetToBeginning();

        yield return new WaitForSeconds(m_goGaugeFill.duration + m_goGaugeFill.delay);
        m_isFadeIn = false;
    }

    IEnumerator CoUpdateFadeOut()
    {        
        // The fill tween is disabled so it stops writing, then the gauge is set to full.
        m_goGaugeFill.enabled = false;
        m_goGauge.fillAmount = 1.0f;
        yield return new WaitForSeconds(0.1f);

        // The close tweens start 0.1 s later, and nothing waits for them to end.
        for (int i = 0; i < m_goFadeInOut.Length; i++)
        {
            m_goFadeInOut[i].PlayTweenCloseAnim();
        }
    }
}
