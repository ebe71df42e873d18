/*
 * Sends a bee animation along a curved path to one grid cell and, on arrival, applies a discount
 * percent to the normal box there if an enabled one is found. Init turns the animation toward its
 * travel side and runs a straight tween plus a second tween that adds a y offset of random sign
 * over the same duration. It also starts the shared fly sound. OnCallbackTweenEnd starts
 * ShowEffectDiscount, which applies the discount, plays the attack effect and deactivates the
 * object. Static fields count flying bees so that one fly loop plays while any bee is in the air.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HiveBee : MonoBehaviour
{
    BlockList			m_blockList					= null;
    Vector2				m_posInBlockList            = Vector2.zero;                 // 블록 리스트에서의 위치.
    public GameObject	m_parentEffect              = null;                         // 이펙트 표기하는 위치
    public GameObject	m_parentAnimation           = null;                         // 애니메이션 표기하는 곳
    public GameObject	m_prefabAnimation           = null;                         // 애니메이션 
	int 				m_soundIdx					= -1;
    /// <summary>
    /// Static and shared by every HiveBee: the number of bees currently flying, and m_soundFlyIdx
    /// for the one loop they all share.
    /// </summary>
    static int          m_soundFlyCount             = 0;
    static int			m_soundFlyIdx				= -1;

    TweenController	    m_animation                 = null;                         // 애니메이션
    public TweenPosition m_goTweenMove              = null;                         // 움직이는 트윈
    public TweenPosition m_goTweenCurve             = null;                         // 곡선으로 움직이는 트윈.
    float               m_param                     = 0;

    EffectParticle      m_effectAttack              = null;              // (공격모션)공격 이펙트 - 연기 재생.
    bool m_isPlaying = false;                                                       // 진행중?
    public bool isPlaying{
        get{
            return m_isPlaying;
        }
    }

    /// <summary>
    /// Instantiates the animation child from the prefab once per component and keeps it hidden
    /// until Init shows it.
    /// </summary>
    void Awake()
    {
        GameObject obj = NGUITools.AddChild(m_parentAnimation, m_prefabAnimation);
        m_animation = obj.GetComponent<TweenController>();
        m_animation.gameObject.SetActive(false);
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
            Const.Inst.LoadEffect (Const.EffectType.BoxHiveBeeAttack, m_parentEffect, m_blockList.effectDepth, out m_effectAttack);
        }

        float angle = 0;
        Vector3 dir = to - from;
        
        Vector2 left = new Vector2(0, 1);
        // When flying right the animation is mirrored with a 180-degree turn about the y axis;
        // otherwise it is left unrotated.
        if (dir.x > 0)
        {
            angle = 180f;
        }
        m_animation.gameObject.transform.localRotation = Quaternion.identity;
        m_animation.gameObject.transform.Rotate(new Vector3(0f, angle, 0f));

        m_param = param;
        m_posInBlockList = posInBlockList;
        m_animation.gameObject.SetActive(true);
        m_animation.PlayTweenOpenAnim();
        PlaySoundFly();

        float distance = dir.magnitude;
        // Uses the same 287.5 units per second as the other flyers, so 575 units takes 2 seconds.
        float duration = distance / 287.5f;

        m_goTweenMove.from = from;
        m_goTweenMove.to = to;
        m_goTweenMove.duration = duration;
        m_goTweenMove.enabled = true;
        // 설정값 변경후 ResetToBeginning() 을 해줘야만 적용이 됩니다!
        m_goTweenMove.ResetToBeginning();
        
        // Random.Range with int bounds returns 0 or 1, so the arc bends either way with even odds.
        // For a 575-unit flight the offset target is 143.75 or -143.75.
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

        m_animation.gameObject.SetActive(false);
        StopSoundFly();
        
        List<BlockInfo> list = m_blockList.GetBlockBoxNormalEnableList((int)m_posInBlockList.x, (int)m_posInBlockList.x,
            (int)m_posInBlockList.y, (int)m_posInBlockList.y);
        if (list.Count > 0)
        {
            m_effectAttack.gameObject.SetActive(true);
            m_effectAttack.Play();
            // m_param is truncated to int before it is used as the discount percent.
            m_blockList.SetBlockDiscountPercent((int)m_posInBlockList.x, (int)m_posInBlockList.y, (int)m_param, false);

            yield return new WaitForSeconds(1f);
        }

        m_effectAttack.gameObject.SetActive(false);
        gameObject.SetActive(false);
        m_isPlaying = false;
    }

    // >> 사운드.
    void PlaySoundFly()
    {
        // Only the first bee to start flying plays the sound; later bees just add to the count and
        // copy its handle.
        if( m_soundFlyCount == 0 )
        {
            m_soundFlyIdx = SoundManager.Inst.PlaySfx( Const.SoundType.BoxHiveBee );
        }
        ++m_soundFlyCount;
        m_soundIdx = m_soundFlyIdx;
    }
    
    void StopSoundFly()
    {
        // A value of -1 means this bee is not counted, so a second call (from the coroutine and
        // then from OnDisable) does not decrement twice.
        if( m_soundIdx == -1 )
        {
            return;
        }

        m_soundIdx = -1;
        --m_soundFlyCount;
        if( m_soundFlyCount < 0 ) m_soundFlyCount = 0;
        // The shared loop stops only when the last counted bee stops.
        if( m_soundFlyCount == 0 )
        {
            SoundManager.Inst.StopSfx( m_soundFlyIdx );
        }
    }
    //<< 사운드
}
