/*
 * Shows a received reward. Init reads a RewardItemParam, sets the amount and the item and glow
 * sprites, and picks the label key and glow colours and sprites for cash or coin. It then plays a
 * sound and starts CoPlayEffect, which waits until Contents has scaled past 0.6 on x and then
 * plays the child TweenController's close animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RewardItemPopup : Popup
{
    public Transform Contents;

    public UILabel m_goItemNum;
    public UILabel m_goItemGet;

    public UISprite m_goItem;
    public UISprite m_goGlow;
    public UISprite m_goGlow00;
    public UISprite m_goGlow01;
    /// <summary>
    /// Indexed by the Item enum, so entry 0 is for cash and entry 1 for coin; each list needs at
    /// least two entries.
    /// </summary>
    public List<Color> glow00ColorList, glow01ColorList;

    public List<UISprite> m_glowBoxList;
    public List<UISprite> m_glowStarList;
    public UISprite m_glowGrade;

    TweenController m_animation;

    RewardItemParam m_param;

    /// <summary>
    /// These arrays follow the Item enum order; glowGrade is indexed directly in Init with the same
    /// order.
    /// </summary>
    string[] glowBox = { "reward_glow_box_ruby", "reward_glow_box_coin" };
    string[] glowGrade = { "grade_up3_glow", "grade_up2_glow" };
    string[] glowStart = { "reward_glow_star_ruby", "reward_glow_star_coin" };
    enum Item { cash, coin };
    public override void Awake()
    {
        base.Awake();

        m_animation = GetComponentInChildren<TweenController>();

        // The effect stays hidden until CoPlayEffect enables it, and OnDisable hides it again so
        // each opening starts hidden.
        m_animation.gameObject.SetActive(false);
    }
    void OnDisable()
    {
        m_animation.gameObject.SetActive(false);
    }

    void InitListItem(Item item)
    {
        m_goGlow00.color = glow00ColorList[(int)item];
        m_goGlow01.color = glow01ColorList[(int)item];

        for (int i = 0; i < m_glowBoxList.Count; ++i)
        {
            m_glowBoxList[i].spriteName = glowBox[(int)item];
        }

        for (int i = 0; i < m_glowStarList.Count; ++i)
        {
            m_glowStarList[i].spriteName = glowStart[(int)item];
        }
    }

    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);

        // The cast throws if Init is given a different PopupParam type.
        m_param = (RewardItemParam)param;

        m_goItemNum.SetParam(m_param.itemNum);
        m_goItem.spriteName = m_param.itemSpriteName;
        m_goGlow.spriteName = m_param.itemGlowSpriteName;

        
        if (m_param.isCash)
        {
            m_goItemGet.SetKey(Const.StringKey(247));
            InitListItem(Item.cash);
            m_glowGrade.spriteName = glowGrade[0];
        }
        else
        {
            m_goItemGet.SetKey(Const.StringKey(248));
            InitListItem(Item.coin);
            m_glowGrade.spriteName = glowGrade[1];
        }

        SoundManager.Inst.PlaySfx(Const.SoundType.DailyRewardsCoin);

        StartCoroutine("CoPlayEffect");
        
    }

    IEnumerator CoPlayEffect()
    {
        bool isPlaying = true;

        // Polls once per frame; if Contents never grows past 0.6 on x, the effect never starts.
        while (isPlaying)
        {
            if (Contents.localScale.x > 0.6f)
            {
                isPlaying = false;
            }
            yield return null;
        }

        m_animation.SetTweenCloseAnimDuration(0.7f);
        m_animation.gameObject.SetActive(true);
        // Rewinding before playing makes each opening replay the close animation from its start.
        m_animation.ResetTweenCloseAnim();
        m_animation.enabled = true;
        m_animation.PlayTweenCloseAnim();
    }
}
