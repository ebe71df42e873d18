/*
 * Flies a fireball effect from one position to another with a single tween and, on arrival, sets
 * fire infection on the normal box at the target grid cell if an enabled one is there. Init sets
 * up the tween and the flight effect. OnCallbackTweenEnd starts ShowEffectAttack, which applies
 * the result, waits 0.7 seconds only if a box was found, and then deactivates the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FireBall : MonoBehaviour
{
    BlockList           m_blockList                 = null;
    Vector2             m_posInBlockListFrom        = Vector2.zero;         // 아이콘 표기할 기준 위치값.
    Vector2             m_posInBlockListTo          = Vector2.zero;         // 아이콘 표기할 기준 위치값.
    public GameObject   m_parentEffect              = null;                 // 이펙트 표기하는 위치

    public TweenPosition m_goTweenMove              = null;                  // 움직이는 트윈
    float m_param                                   = 0;

    EffectParticle m_effectDefault                  = null;                 // 날라갈 때.
    bool m_isPlaying = false;                                               // 진행중?
    public bool isPlaying{
        get{
            return m_isPlaying;
        }
    }

    void Awake()
    {
        
    }

    void OnDisable()
    {
        m_isPlaying = false;
    }

    // 초기화.
    public void Init(BlockList blockList, Vector3 from, Vector3 to, Vector2 posInBlockListFrom, Vector2 posInBlockListTo, float param)
    {
        m_blockList = blockList;

        // The effect is loaded on the first Init only and reused after that.
        if (m_effectDefault == null) {
            Const.Inst.LoadEffect (Const.EffectType.FireBallDefault, m_parentEffect, m_blockList.effectDepth, out m_effectDefault);
        }
        
        m_param = param;
        m_posInBlockListFrom = posInBlockListFrom;
        m_posInBlockListTo = posInBlockListTo;

        Vector3 dir = to - from;

        float distance = dir.magnitude;

        // Travels at a constant 287.5 units per second, so a 575-unit flight lasts 2 seconds.
        float duration = distance / 287.5f;

        m_goTweenMove.from = from;
        m_goTweenMove.to = to;
        m_goTweenMove.duration = duration;
        m_goTweenMove.enabled = true;
        // 설정값 변경후 ResetToBeginning() 을 해줘야만 적용이 됩니다!
        m_goTweenMove.ResetToBeginning();

        m_effectDefault.gameObject.SetActive(true);
        m_effectDefault.Play();


        m_isPlaying = true;
    }

    //--------------
    // 끝에 도착.
    public void OnCallbackTweenEnd()
    {
        StartCoroutine("ShowEffectAttack");
    }

    /// <summary>
    /// Waits one frame before acting. Only the target cell m_posInBlockListTo is checked, never the
    /// cells along the path.
    /// </summary>
    IEnumerator ShowEffectAttack()
    {
        yield return null;

        m_effectDefault.Stop();
        m_effectDefault.gameObject.SetActive(false);

        List<BlockInfo> list = m_blockList.GetBlockBoxNormalEnableList((int)m_posInBlockListTo.x, (int)m_posInBlockListTo.x,
            (int)m_posInBlockListTo.y, (int)m_posInBlockListTo.y);
        if (list.Count > 0)
        {
            // Only the first matching block is used, and m_param is truncated to int, so 2.9
            // becomes 2.
            BlockBoxNormal boxNormal = (BlockBoxNormal)list[0].block;
            if (boxNormal != null)
                boxNormal.SetFireInfection((int)m_param);
            yield return new WaitForSeconds(0.7f);
        }

        gameObject.SetActive(false);
        m_isPlaying = false;
    }
}
