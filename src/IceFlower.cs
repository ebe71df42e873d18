/*
 * Flies an ice-flower icon straight to a grid cell and, on arrival, puts the normal box there into
 * an ice state using m_param. Init loads the flight and freeze effects once, turns the icon toward
 * the target, and starts a tween at 661.25 units per second. OnCallbackTweenEnd starts
 * ShowEffectDiscount, which swaps the effects, freezes the box if an enabled one is there, waits a
 * second only in that case, and deactivates the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IceFlower : MonoBehaviour
{
    BlockList			m_blockList					= null;
    Vector2				m_posInBlockList            = Vector2.zero;                 // 아이콘 표기할 기준 위치값.
    public GameObject	m_parentEffect              = null;                         // 이펙트 표기하는 위치
    public GameObject	m_goIcon                    = null;                         // 아이콘 표기하는 위치
    public TweenPosition m_goTweenMove              = null;                         // 아이콘 움직이는 트윈
    int                 m_param                     = 0;

    EffectParticle      m_effectDefault             = null;                         // 날라갈 때.
    EffectParticle      m_effectAttack              = null;                         // 얼릴 때.
    bool m_isPlaying = false;                                                       // 진행중?
    public bool isPlaying{
        get{
            return m_isPlaying;
        }
    }

    void OnDisable()
    {
        m_isPlaying = false;
    }

    // 초기화.
    public void Init(BlockList blockList, Vector3 from, Vector3 to, Vector2 posInBlockList, int param)
    {
        m_blockList = blockList;

        if (m_effectDefault == null) {
            Const.Inst.LoadEffect (Const.EffectType.BoxIceFlowerDefault, m_parentEffect, m_blockList.effectDepth, out m_effectDefault);
        }
        if (m_effectAttack == null) {
            Const.Inst.LoadEffect (Const.EffectType.BoxIceFlowerAttack, m_parentEffect, m_blockList.effectDepth, out m_effectAttack);
        }
        
        m_posInBlockList = posInBlockList;
        m_param = param;

        Vector3 dir = to - from;

        // 각도 계산.
        Vector2 left = new Vector2(0, 1);
        // Vector2.Angle gives an unsigned 0 to 180 degree angle from straight up. Negating it when
        // the target is to the right turns it into a signed z rotation: a flight with dir (1,0)
        // gives 90, then -90, turning the icon clockwise to face right.
        float angle = Vector2.Angle(left, dir);
        if (dir.x > 0)
        {
            angle = -angle;
        }

        // 아이콘 방향 틀어줌.
        m_goIcon.SetActive(true);
        m_goIcon.transform.localRotation = Quaternion.identity;
        m_goIcon.transform.Rotate(new Vector3(0f, 0f, angle));

        float distance = dir.magnitude;
        // At 661.25 units per second, a 1322.5-unit flight takes 2 seconds.
        float duration = distance / 661.25f;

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
        StartCoroutine("ShowEffectDiscount");
    }

    IEnumerator ShowEffectDiscount()
    {
        yield return null;

        m_goIcon.SetActive(false);
        m_effectDefault.gameObject.SetActive(false);
        m_effectDefault.Stop();

        // The freeze effect starts on arrival even when no box is there; in that case it is
        // switched off again in the same frame.
        m_effectAttack.gameObject.SetActive(true);
        m_effectAttack.Play();

        List<BlockInfo> list = m_blockList.GetBlockBoxNormalEnableList((int)m_posInBlockList.x, (int)m_posInBlockList.x,
            (int)m_posInBlockList.y, (int)m_posInBlockList.y);
        if (list.Count > 0)
        {
            // Only the first block returned for the cell is frozen.
            BlockBoxNormal box = (BlockBoxNormal)list[0].block;
            box.SetStateIce((int)m_param);
            yield return new WaitForSeconds(1f);
        }

        m_effectAttack.gameObject.SetActive(false);
        m_effectAttack.Stop();

        gameObject.SetActive(false);
        m_isPlaying = false;
    }
}
