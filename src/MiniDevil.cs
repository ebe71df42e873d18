/*
 * Flies a small devil to a grid cell along a curved path and, on arrival, calls Discount on the
 * box there with the negative of m_param percent of its initial duration. Init loads the attack
 * and duration effects once and starts the flight effect, the shared fly sound, a straight tween
 * and a random-sign curve tween of the same duration. OnCallbackTweenEnd starts
 * ShowEffectDiscount, which applies the change, plays the effects for one second when a box is
 * found, and deactivates the object. Static fields count flying devils so one fly loop plays while
 * any of them is in the air.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MiniDevil : MonoBehaviour
{
    BlockList			m_blockList					= null;
    Vector2				m_posInBlockList            = Vector2.zero;                 // 블록 리스트에서의 위치.
    public GameObject	m_parentEffect              = null;                         // 이펙트 표기하는 위치
    public GameObject	m_goAnimation               = null;                         // 애니메이션 표기하는 곳
    public TweenPosition m_goTweenMove              = null;                         // 움직이는 트윈
    public TweenPosition m_goTweenCurve             = null;                         // 곡선으로 움직이는 트윈.
    float               m_param                     = 0;
	int 				m_soundIdx					= -1;
    /// <summary>
    /// Static across all MiniDevils: the number flying now and the handle of the one shared fly
    /// loop.
    /// </summary>
    static int          m_soundFlyCount             = 0;
    static int			m_soundFlyIdx				= -1;
    
    /// <summary>
    /// Init does not load this effect, so it must already be set when Init runs.
    /// </summary>
    public EffectParticle m_effectDefault               = null;              // 날라갈 때.
    EffectParticle      m_effectAttack              = null;              // (공격모션)공격 이펙트 - 발싸.
    EffectParticle      m_effectBoxDurationInc      = null;              // (도착) 내구도 감소 연기.

    bool m_isPlaying = false;                                                       // 진행중?
    public bool isPlaying{
        get{
            return m_isPlaying;
        }
    }

    void OnDisable()
    {
        StopSoundFly();
        m_isPlaying = false;
    }

    // 초기화.
    public void Init(BlockList blockList, Vector3 from, Vector3 to, Vector2 posInBlockList, float param)
    {
        m_blockList = blockList;

        if (m_effectAttack == null) {
            Const.Inst.LoadEffect (Const.EffectType.BoxDevilMiniAttack, m_parentEffect, m_blockList.effectDepth, out m_effectAttack);
        }
        if (m_effectBoxDurationInc == null) {
            Const.Inst.LoadEffect (Const.EffectType.BoxDevilMiniDurationInc, m_parentEffect, m_blockList.effectDepth, out m_effectBoxDurationInc);
        }

        Vector3 dir = to - from;

        // 각도 계산.
        Vector2 left = new Vector2(0, 1);
        float angle = Vector2.Angle(left, dir);

        m_param = param;
        m_posInBlockList = posInBlockList;
        m_goAnimation.SetActive(true);
        m_effectDefault.gameObject.SetActive(true);
        m_effectDefault.Play();
        
        PlaySoundFly();

		float distance = dir.magnitude;
        // At 287.5 units per second, a 575-unit flight takes 2 seconds.
        float duration = distance / 287.5f;

        m_goTweenMove.from = from;
        m_goTweenMove.to = to;
        m_goTweenMove.duration = duration;
        m_goTweenMove.enabled = true;
        // 설정값 변경후 ResetToBeginning() 을 해줘야만 적용이 됩니다!
        m_goTweenMove.ResetToBeginning();

        // Random.Range(0, 2) yields 0 or 1, so the curve bends to either side; 575 units gives an
        // offset target of 143.75 or -143.75.
        float curveDist = distance / 4;
        int randInt = UnityEngine.Random.Range(0, 2);
        if (randInt == 0)
            curveDist = -curveDist;

        m_goTweenCurve.from = new Vector3(0f, 0f, 0f);
        m_goTweenCurve.to = new Vector3(0f, curveDist, 0f);
        m_goTweenCurve.duration = duration;
        m_goTweenCurve.enabled = true;
        // 설정값 변경후 ResetToBeginning() 을 해줘야만 적용이 됩니다!
        m_goTweenCurve.ResetToBeginning();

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

        m_goAnimation.SetActive(false);
        m_effectDefault.Stop();
        m_effectDefault.gameObject.SetActive(false);
        StopSoundFly();

        List<BlockInfo> list = m_blockList.GetBlockBoxNormalEnableList((int)m_posInBlockList.x, (int)m_posInBlockList.x,
            (int)m_posInBlockList.y, (int)m_posInBlockList.y);
        // The attack sound, the effects and the one-second wait happen only when the cell holds an
        // enabled normal box; otherwise cleanup runs right away.
        if (list.Count > 0)
        {
            SoundManager.Inst.PlaySfx(Const.SoundType.BoxDevilAttack);
            m_effectAttack.gameObject.SetActive(true);
            m_effectAttack.Play();

            BlockBox box = (BlockBox)list[0].block;
            if (box != null)
            {
                // Multiplying before dividing keeps integer precision. initDuration 50 with
                // m_param 20 gives 1000 / 100 = 10, so Discount receives -10; initDuration 7 with
                // 10 gives 0.
                int changeVal = box.initDuration * (int)m_param / 100;
                box.Discount(-changeVal, false);
            }

            m_effectBoxDurationInc.gameObject.SetActive(true);
            m_effectBoxDurationInc.Play();

            yield return new WaitForSeconds(1f);
        }

        m_effectAttack.gameObject.SetActive(false);
        m_effectBoxDurationInc.gameObject.SetActive(false);
        gameObject.SetActive(false);
        m_isPlaying = false;
    }

    // >> 사운드.
    void PlaySoundFly()
    {
        // The first devil to fly starts the loop; each later one only adds to the count and copies
        // the shared handle.
        if( m_soundFlyCount == 0 )
        {
            m_soundFlyIdx = SoundManager.Inst.PlaySfx( Const.SoundType.BoxDevilFly );
        }
        ++m_soundFlyCount;
        m_soundIdx = m_soundFlyIdx;
    }
    
    void StopSoundFly()
    {
        // A value of -1 marks a devil that is not counted, so the call from OnDisable after the
        // coroutine's call does not decrement twice.
        if( m_soundIdx == -1 )
        {
            return;
        }

        m_soundIdx = -1;
        --m_soundFlyCount;
        if( m_soundFlyCount < 0 ) m_soundFlyCount = 0;
        // The shared loop stops only when no counted devil remains.
        if( m_soundFlyCount == 0 )
        {
            SoundManager.Inst.StopSfx( m_soundFlyIdx );
        }
    }
    //<< 사운드
}
