/*
 * Flies a sword or shield icon from a sword-shield box to a target cell and moves the box's block
 * there. Init picks the matching start and stop effects and icon and runs StartPlay, which turns
 * the source box back into its normal block and tweens the icon. Once the tween has disabled
 * itself, StopPlay plays the stop effect and replaces the target's normal box with the original
 * sword-shield block. The object then switches itself off through LateUpdate.
 */
using UnityEngine;

public class SwordShield : MonoBehaviour
{
    struct PlayParam
    {
        public Vector3                  from;
        public Vector3                  to; 
        public BlockBox                 origin;
        public Const.BoxSpecialType     originSpecialType;
        public CSVBlockInfo             originCsv; 
        public CSVBlockInfo             originCsvNormal;

        public int                      originLeftTurn;
        public Vector2                  targetPos;
    }

    private BlockList               m_blockList;

    public  GameObject              m_parentEffect;
    public  GameObject              m_goIcon;
    public  GameObject              m_goIconSword;
    public  GameObject              m_goIconShield;
    public  TweenPosition           m_goTweenMove;

    private EffectParticle          m_effectStartSword;
    private EffectParticle          m_effectStopSword;
    private EffectParticle          m_effectStartShield;
    private EffectParticle          m_effectStopShield;

    private EffectParticle          m_effectStart;
    private EffectParticle          m_effectStop;

    private bool                    m_isPlaying;
    public  bool                    isPlaying { get { return m_isPlaying; } }

    private bool                    m_isDisable;

    void OnDisable()
    {
        SetDisable();
        m_isPlaying = false;
    }

    void LateUpdate()
    {
        if (m_isDisable)
        {
            m_isDisable = false;
            this.gameObject.SetActive(false);
        }
    }

    void SetDisable()
    {
        // These null checks cover a disable that comes before any Init has picked effects.
        if (m_effectStart != null)
        {
            m_effectStart.gameObject.SetActive(false);
        }
        if (m_effectStop != null)
        {
            m_effectStop.gameObject.SetActive(false);
        }

        m_goTweenMove.enabled = false;
        StopCoroutine("StartPlay");
        StopCoroutine("StopPlay");
    }

    public void Init(BlockList blockList, 
                     Vector3 from, Vector3 to, BlockBoxSwordShield boxSwordShield, 
                     Vector2 targetPos)
    { 
        m_blockList = blockList;         
        m_isPlaying = true;

        m_isDisable = false;
        this.transform.localPosition = from;

        PlayParam param;
        param.from = from;
        param.to = to;

        param.origin = boxSwordShield;
        // Type, CSV rows and leftTurn are copied out now because StartPlay changes this box back
        // to normal before they are needed.
        param.originSpecialType = boxSwordShield.specialType;
        param.originCsv = boxSwordShield.csvBlockInfo; 
        param.originCsvNormal = boxSwordShield.csvBlockInfoNormal;
        param.originLeftTurn = boxSwordShield.leftTurn;
        param.targetPos = targetPos;

        // 임시로 Hide된 상태일 수 있으니 항상 Enable
        m_goIcon.SetActive(true);

        // Effects for each type load lazily once; all four are hidden first so a leftover from an
        // earlier run of the other type never shows.
        if (param.originSpecialType == Const.BoxSpecialType.Sword)
        {
            if (m_effectStartSword == null)
            {
                Const.Inst.LoadEffect(Const.EffectType.BoxSwordStart, m_parentEffect, m_blockList.effectDepth, out m_effectStartSword);
            }
            if (m_effectStopSword == null)
            {
                Const.Inst.LoadEffect(Const.EffectType.BoxSwordStop, m_parentEffect, m_blockList.effectDepth, out m_effectStopSword);
            }

            if (m_effectStartShield != null) { m_effectStartShield.gameObject.SetActive(false); }
            if (m_effectStopShield  != null) { m_effectStopShield.gameObject.SetActive(false); }
            if (m_effectStartSword  != null) { m_effectStartSword.gameObject.SetActive(false); }
            if (m_effectStopSword   != null) { m_effectStopSword.gameObject.SetActive(false); }

            m_effectStart = m_effectStartSword;
            m_effectStop = m_effectStopSword;

            m_goIconSword.SetActive(true);
            m_goIconShield.SetActive(false);
        }
        else if (param.originSpecialType == Const.BoxSpecialType.Shield)
        {
            if (m_effectStartShield == null)
            {
                Const.Inst.LoadEffect(Const.EffectType.BoxShieldStart, m_parentEffect, m_blockList.effectDepth, out m_effectStartShield);
            }
            if (m_effectStopShield == null)
            {
                Const.Inst.LoadEffect(Const.EffectType.BoxShieldStop, m_parentEffect, m_blockList.effectDepth, out m_effectStopShield);
            }

            if (m_effectStartShield != null) { m_effectStartShield.gameObject.SetActive(false); }
            if (m_effectStopShield  != null) { m_effectStopShield.gameObject.SetActive(false); }
            if (m_effectStartSword  != null) { m_effectStartSword.gameObject.SetActive(false); }
            if (m_effectStopSword   != null) { m_effectStopSword.gameObject.SetActive(false); }

            m_effectStart = m_effectStartShield;
            m_effectStop = m_effectStopShield;

            m_goIconSword.SetActive(false);
            m_goIconShield.SetActive(true);
        }
        else
        {
            Debug.LogError("[SwordShield] Check boxSwordShield SpecialType : " + param.originSpecialType);
        }

        StartCoroutine("StartPlay", param);
    }

    System.Collections.IEnumerator StartPlay(PlayParam param)
    {
        // Relies on Init having set m_effectStart, which happens only for Sword or Shield.
        m_effectStart.gameObject.SetActive(true);
        m_effectStart.Play();

        if (param.originSpecialType == Const.BoxSpecialType.Sword)
        {
            SoundManager.Inst.PlaySfx(Const.SoundType.BoxSwordFly);
        }
        if (param.originSpecialType == Const.BoxSpecialType.Shield)
        {
            SoundManager.Inst.PlaySfx(Const.SoundType.BoxShieldFly);
        }

        Vector3 diff = param.to - param.from;

        // Only the sword is rotated to point along its path; the shield icon keeps its
        // orientation. Example: diff (-50, 50) gives 45, kept positive for a leftward target,
        // tilting the blade toward the upper left.
        if (param.originSpecialType == Const.BoxSpecialType.Sword)
        {
            Vector2 start = new Vector2(0.0f, 1.0f);
            float angle = Vector2.Angle(start, diff);
            if (diff.x > 0)
            {
                angle = -angle;
            }

            m_goIconSword.transform.localRotation = Quaternion.identity;
            m_goIconSword.transform.Rotate(new Vector3(0.0f, 0.0f, angle));
        }

        float SpeedPerSec = 1.0f;

        // The sword flies twice as fast as the shield: 862.5 units take 1 second for a sword and 2
        // for a shield.
        if (param.originSpecialType == Const.BoxSpecialType.Sword)
        {
            SpeedPerSec = 862.5f;
        }
        else if (param.originSpecialType == Const.BoxSpecialType.Shield)
        {
            SpeedPerSec = 431.25f;
        }

        float magnitude = diff.magnitude;
        float duration = magnitude / SpeedPerSec;

        m_goTweenMove.from = param.from;
        m_goTweenMove.to = param.to;
        m_goTweenMove.duration = duration;
        m_goTweenMove.enabled = true;
        m_goTweenMove.ResetToBeginning();

        // The source box becomes its normal block as soon as the flight starts.
        m_blockList.ChangeBlockBox(param.origin, param.originCsvNormal);

        // Polls each frame until the tween component turns itself off at the end of its run.
        while(m_goTweenMove.enabled)
        {
            yield return null;
        }

        StartCoroutine("StopPlay", param);
    }

    System.Collections.IEnumerator StopPlay(PlayParam param)
    {
        // Timing after arrival: a 0.1 s pause, then the stop effect and change sound; 0.4 s later
        // the start effect and icon hide, and 0.3 s after that the target cell is converted.
        yield return new WaitForSeconds(0.1f);

        m_effectStop.gameObject.SetActive(true);
        m_effectStop.Play();

        if (param.originSpecialType == Const.BoxSpecialType.Sword)
        {
            SoundManager.Inst.PlaySfx(Const.SoundType.BoxSwordChange);
        }
        if (param.originSpecialType == Const.BoxSpecialType.Shield)
        {
            SoundManager.Inst.PlaySfx(Const.SoundType.BoxShieldChange);
        }

        yield return new WaitForSeconds(0.4f);
        m_effectStart.Stop();
        m_effectStart.gameObject.SetActive(false);
        m_goIcon.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.3f);

        // SwordShield으로 변환
        CSVBlockInfo csvBlockInfoSwordShield = param.originCsv;
        int leftTurn = param.originLeftTurn;

        Vector2 targetPos = param.targetPos;
        // The grid is indexed row first, [y, x]; the cast requires the target cell to hold a
        // BlockBoxNormal and throws InvalidCastException otherwise.
        BlockBoxNormal preBoxNormal = (BlockBoxNormal)m_blockList.list[(int)targetPos.y, (int)targetPos.x].block;
        // This is also an explicit cast, so the null check below guards only a null return, not a
        // block of another type.
        BlockBoxSwordShield swordShield = (BlockBoxSwordShield)m_blockList.ChangeBlockBox(preBoxNormal, csvBlockInfoSwordShield);
        if (swordShield != null)
        {
            // preBoxNormal still refers to the box just replaced, so the key passed is that of the
            // normal block that was there.
            swordShield.InitParam(leftTurn, preBoxNormal.csvBlockInfo.key);
        }

        // Waits for the stop effect to finish before hiding it and flagging the object for
        // deactivation in LateUpdate.
        while(m_effectStop.IsPlaying())
        {
            yield return null;
        }
        m_effectStop.Stop();
        m_effectStop.gameObject.SetActive(false);

        m_isPlaying = false;
        m_isDisable = true;
    }
}
