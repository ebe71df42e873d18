/*
 * Flies a small angel to a grid cell along a curved path and, on arrival, places a block described
 * by a CSV entry there, but only when the cell holds no enabled normal box. Init looks up the
 * CSVBlockInfo by key and starts the flight effect, the shared fly sound, a straight tween and a
 * random-sign curve tween of equal duration. OnCallbackTweenEnd starts ShowEffectDiscount, which
 * stops the flight visuals, changes the block, plays a creation sound chosen by blockIndex, and
 * deactivates the object. Static fields count flying angels so one fly loop plays while any of
 * them is in the air.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MiniAngel : MonoBehaviour
{
    BlockList			m_blockList					= null;
    Vector2				m_posInBlockList            = Vector2.zero;                 // 블록 리스트에서의 위치.
    public GameObject	m_parentEffect              = null;                         // 이펙트 표기하는 위치
    public GameObject	m_goAnimation               = null;                         // 애니메이션 표기하는 곳
    public TweenPosition m_goTweenMove              = null;                         // 움직이는 트윈
    public TweenPosition m_goTweenCurve             = null;                         // 곡선으로 움직이는 트윈.
	int 				m_soundIdx					= -1;
    /// <summary>
    /// Static across all MiniAngels: the number flying now and the handle of the one shared fly
    /// loop.
    /// </summary>
    static int          m_soundFlyCount             = 0;
    static int			m_soundFlyIdx				= -1;
    CSVBlockInfo        m_csvBlockInfo              = null;

    /// <summary>
    /// Init does not load this effect, so it must already be set when Init runs, unlike
    /// m_effectAttack, which Init loads once.
    /// </summary>
    public EffectParticle m_effectDefault               = null;              // 날라갈 때.
    EffectParticle      m_effectAttack              = null;              // 공격 이펙트 - 연기 재생.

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
    public void Init(BlockList blockList, Vector3 from, Vector3 to, Vector2 posInBlockList, int csvBlockInfoKey)
    {
        m_blockList = blockList;

        if (m_effectAttack == null) {
            Const.Inst.LoadEffect (Const.EffectType.BoxAngelMiniAttack, m_parentEffect, m_blockList.effectDepth, out m_effectAttack);
        }

        Vector3 dir = to - from;

        // 각도 계산.
        Vector2 left = new Vector2(0, 1);
        float angle = Vector2.Angle(left, dir);
        if (dir.x > 0)
        {
            angle = -angle;
        }

        // A missing key leaves m_csvBlockInfo null and logs an error that names the key.
        CSVManager.Inst.blockInfo.TryGetValue(csvBlockInfoKey, out m_csvBlockInfo);
        if(m_csvBlockInfo == null) Debug.LogError("[MiniAngel] Invalid CSVBlockInfo : " + csvBlockInfoKey);

        m_posInBlockList = posInBlockList;
        m_goAnimation.SetActive(true);
        m_effectDefault.gameObject.SetActive(true);
        m_effectDefault.Play();
        
        PlaySoundFly();

		float distance = dir.magnitude;
        float duration = distance / 287.5f;

        m_goTweenMove.from = from;
        m_goTweenMove.to = to;
        m_goTweenMove.duration = duration;
        m_goTweenMove.enabled = true;
        // 설정값 변경후 ResetToBeginning() 을 해줘야만 적용이 됩니다!
        m_goTweenMove.ResetToBeginning();

        // Random.Range(0, 2) yields 0 or 1, so the curve bends to either side. A distance of 575
        // gives a 2-second flight and an offset target of 143.75 or -143.75.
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
        // The angel acts only when the cell has no enabled normal box. If one is there, it goes
        // straight to cleanup without the one-second wait.
        if (list.Count == 0)
        {
            SoundManager.Inst.PlaySfx(Const.SoundType.BoxAngelAttack);
            m_effectAttack.gameObject.SetActive(true);
            m_effectAttack.Play();

            // Replaces the cell's block using the CSV entry. The creation sound that follows is
            // chosen by blockIndex: 0, 2 and 1 each have their own sound, and any other value
            // plays none.
            m_blockList.ChangeBlock((int)m_posInBlockList.x, (int)m_posInBlockList.y, m_csvBlockInfo, 1, 1, true);

            // >>----------------------
            // 블럭 생성 sfx
            // key 에 따라 타입 파악 
            if(m_csvBlockInfo.blockIndex == 0){
                SoundManager.Inst.PlaySfx(Const.SoundType.SkillCreateRandom);
            }else if(m_csvBlockInfo.blockIndex == 2){
                SoundManager.Inst.PlaySfx(Const.SoundType.SkillCreateLineUD);
            }else if(m_csvBlockInfo.blockIndex == 1){
                SoundManager.Inst.PlaySfx(Const.SoundType.SkillCreateLineLR);
            }
            // <<-----------------------


            yield return new WaitForSeconds(1f);
        }

        m_effectAttack.gameObject.SetActive(false);
        gameObject.SetActive(false);
        m_isPlaying = false;
    }

    // >> 사운드.
    void PlaySoundFly()
    {
        // The first angel to fly starts the loop; each later one only adds to the count and copies
        // the shared handle.
        if( m_soundFlyCount == 0 )
        {
            m_soundFlyIdx = SoundManager.Inst.PlaySfx( Const.SoundType.BoxAngelFly );
        }
        ++m_soundFlyCount;
        m_soundIdx = m_soundFlyIdx;
    }
    
    void StopSoundFly()
    {
        // A value of -1 marks an angel that is not counted, so a call from OnDisable after the
        // coroutine has already stopped the sound leaves the count unchanged.
        if( m_soundIdx == -1 )
        {
            return;
        }

        m_soundIdx = -1;
        --m_soundFlyCount;
        if( m_soundFlyCount < 0 ) m_soundFlyCount = 0;
        // The shared loop stops only when no counted angel remains.
        if( m_soundFlyCount == 0 )
        {
            SoundManager.Inst.StopSfx( m_soundFlyIdx );
        }
    }
    //<< 사운드
}
