/*
 * Moves a volcano fire projectile with a trail from one board cell to another and, on arrival,
 * spreads the volcano to the destination. Init loads its effects once, starts a distance-based
 * tween and shows the default effect and trail. OnCallbackTweenEnd runs ShowEffectDiscount, which
 * hides them, checks the destination and, if the check returns boxes, plays the attack, calls
 * ChangeBoxToBoxVolcano and then sets a discount percent from m_param. Unlike the other two flyers
 * it deactivates itself at the end of the coroutine, with no LateUpdate step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VolcanoFire : MonoBehaviour
{
    private BlockList               m_blockList;

    public  GameObject              m_parentEffect;

    public  TweenPosition           m_goTweenMove;

    private Vector2                 m_posInBlockListFrom = new Vector2();
    private Vector2                 m_posInBlockListTo = new Vector2();
    private float                   m_param;

    private EffectParticle          m_effectDefault;
    private EffectParticle          m_effectAttack;

    public  TrailRenderer           m_goTrail;
    private RenderQueueModifier     m_trailRenderQ;
    
    private bool                    m_isPlaying;
    
    public  bool                    isPlaying { get { return m_isPlaying; } }

    void OnDisable()
    {
        m_isPlaying = false;
    }

    public void Init(BlockList blockList, Vector3 from, Vector3 to, Vector2 posInBlockListFrom, Vector2 posInBlockListTo, float param)
    {
        m_blockList = blockList;

        if (m_effectDefault == null)
        {
            Const.Inst.LoadEffect(Const.EffectType.BoxVolcanoFireDefault, m_parentEffect, m_blockList.effectDepth, out m_effectDefault);
        }
        if (m_effectAttack == null)
        {
            Const.Inst.LoadEffect(Const.EffectType.BoxVolcanoFireAttack, m_parentEffect, m_blockList.effectDepth, out m_effectAttack);
        }

        // The trail's render queue modifier is found or added once, then set to the list's effect
        // depth with type back.
        if (m_trailRenderQ == null)
        {
            m_trailRenderQ = m_goTrail.gameObject.GetComponent<RenderQueueModifier>();
            if (m_trailRenderQ == null)
            {
                m_trailRenderQ = m_goTrail.gameObject.AddComponent<RenderQueueModifier>();
            }

            m_trailRenderQ.target = m_blockList.effectDepth;
            m_trailRenderQ.type = RenderQueueModifier.renderType.back;
        }
        
        m_param = param;
        m_posInBlockListFrom = posInBlockListFrom;
        m_posInBlockListTo = posInBlockListTo;

        Vector3 diff = to - from;
        float magnitude = diff.magnitude;
        // Slower than the beetle: 575 units take 2 seconds.
        float duration = magnitude / 287.5f;

        m_goTweenMove.from = from;
        m_goTweenMove.to = to;
        m_goTweenMove.duration = duration;
        m_goTweenMove.enabled = true;
        m_goTweenMove.ResetToBeginning();

        m_effectDefault.gameObject.SetActive(true);
        m_effectDefault.Play();

        m_goTrail.gameObject.SetActive(true);
        // Clear removes trail points left from the previous flight so no streak jumps from the old
        // position.
        m_goTrail.Clear();

        m_isPlaying = true;
    }

    public void OnCallbackTweenEnd()
    {
        StartCoroutine("ShowEffectDiscount");
    }

    IEnumerator ShowEffectDiscount()
    {
        yield return null;

        m_effectDefault.Stop();
        m_effectDefault.gameObject.SetActive(false);

        m_goTrail.Clear();
        m_goTrail.gameObject.SetActive(false);

        // The destination x and y are each passed twice, as both bounds of the query; when it
        // returns an empty list nothing happens beyond hiding the effects.
        List<BlockInfo> blockList = m_blockList.GetBlockBoxNormalEnableList((int)m_posInBlockListTo.x, (int)m_posInBlockListTo.x, (int)m_posInBlockListTo.y, (int)m_posInBlockListTo.y);
        
        if (blockList.Count > 0)
        {
            m_effectAttack.gameObject.SetActive(true);
            m_effectAttack.Play();

            SoundManager.Inst.PlaySfx(Const.SoundType.BoxVolcanoFireAttack);

            yield return new WaitForSeconds(0.5f);

            if (m_blockList.ChangeBoxToBoxVolcano((int)m_posInBlockListFrom.x, (int)m_posInBlockListFrom.y, (int)m_posInBlockListTo.x, (int)m_posInBlockListTo.y))
            {
                // m_param is truncated toward zero: 12.9 becomes a discount value of 12.
                m_blockList.SetBlockDiscountPercent((int)m_posInBlockListTo.x, (int)m_posInBlockListTo.y, (int)m_param, false);

                yield return new WaitForSeconds(0.5f);
            }
        }

        m_effectAttack.Stop();
        m_effectAttack.gameObject.SetActive(false);

        this.gameObject.SetActive(false);

        m_isPlaying = false;
    }
}
