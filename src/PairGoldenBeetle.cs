/*
 * Animates a golden beetle flying between two board points and then turns the target box into the
 * pair's block. Init starts StartPlay, which plays the open-wing clip, aims the sprite and
 * launches two position tweens; OnCallbackTweenEnd then runs StopPlay, which closes the wings,
 * plays the attack effect and calls BlockList.ChangeBlock. isPlaying goes false a frame after the
 * change, and the object switches itself off two seconds later through LateUpdate. One fly sound
 * is shared by all beetles through static counters.
 */
using UnityEngine;

public class PairGoldenBeetle : MonoBehaviour
{
    enum AnimationStep
    {
        OpenWing    = 0,
        Fly         = 1,
        CloseWing   = 2,
    }

    struct PlayParam
    {
        public Vector3 from;
        public Vector3 to;
        public BlockBoxPair pair;
        public BlockBox target;
    }

    private BlockList       m_blockList;

    public  GameObject      m_parentEffect;
    public  GameObject      m_parentAnimation;

    public  GameObject      m_prefabAnimation;
    private Animator        m_animator;
    private int             m_soundIdx = -1;

    public  TweenPosition   m_goTweenMove;
    public  TweenPosition   m_goTweenCurve;

    private string[]        AnimationTags = new string[]
    {
        "Ani_block_pair_goldenbeatle_openwing",
        "Ani_block_pair_goldenbeatle_fly",
        "Ani_block_pair_goldenbeatle_closewing"
    };

    private BlockBoxPair    m_pair;
    private BlockBox        m_target;

    private static  int     m_soundFlyCount = 0;
    private static  int     m_soundFlyIdx   = -1;

    private EffectParticle  m_effectAttack;

    private bool            m_isPlaying;
    public  bool            isPlaying { get { return m_isPlaying; } }

    private bool            m_isDisable;

    void Awake()
    {
        // The animation prefab is instanced once per component and stays hidden until StartPlay
        // shows it.
        GameObject go = NGUITools.AddChild(m_parentAnimation, m_prefabAnimation);
        m_animator = go.GetComponent<Animator>();
        m_animator.gameObject.SetActive(false);
    }

    /// <summary>
    /// Disabling mid-flight stops both coroutines and tweens and gives back this beetle's share of
    /// the fly sound, keeping the shared count balanced.
    /// </summary>
    void OnDisable()
    {
        SetDisable();
        StopSoundFly();
        m_isPlaying = false;
    }

    void LateUpdate()
    {
        // StopPlay only raises this flag; the object is switched off here on the next LateUpdate,
        // which in turn runs OnDisable.
        if (m_isDisable)
        {
            m_isDisable = false;
            this.gameObject.SetActive(false);
        }
    }

    void SetDisable()
    {
        m_animator.gameObject.SetActive(false);
        m_goTweenMove.enabled = false;
        m_goTweenCurve.enabled = false;
        // StopCoroutine by name stops only coroutines started through the string overload, as Init
        // and OnCallbackTweenEnd do; switching those calls to method references would leave these
        // lines without effect.
        StopCoroutine("StartPlay");
        StopCoroutine("StopPlay");
    }

    public void Init(BlockList blockList, Vector3 from, Vector3 to, BlockBoxPair pair, BlockBox target)
    {
        m_blockList = blockList;

        if (m_effectAttack == null)
        {
            Const.Inst.LoadEffect(Const.EffectType.BoxPairGoldenBeetleAttack, m_parentEffect, m_blockList.effectDepth, out m_effectAttack);
        }

        m_isPlaying = true;

        m_isDisable = false;
        m_effectAttack.gameObject.SetActive(false);

        this.transform.localPosition = from;

        PlayParam param;
        param.from = from;
        param.to = to;
        param.pair = pair;
        param.target = target;

        StartCoroutine("StartPlay", param);
    }

    System.Collections.IEnumerator StartPlay(PlayParam param)
    {
        m_pair = param.pair;
        m_target = param.target;

        m_animator.gameObject.SetActive(true);
        m_animator.Play(AnimationTags[(int)AnimationStep.OpenWing]);

        // The isActiveAndEnabled check ends the wait if this component is disabled, which does not
        // by itself stop a running coroutine.
        while (this.isActiveAndEnabled && Help.IsAnimatorPlaying(m_animator, AnimationTags[(int)AnimationStep.OpenWing]))
        {
            yield return null;
        }

        m_animator.Play(AnimationTags[(int)AnimationStep.Fly]);

        yield return new WaitForSeconds(0.2f);

        Vector3 diff = param.to - param.from;

        Vector2 start = new Vector2(0.0f, 1.0f);
        // Vector2.Angle gives an unsigned angle from straight up, so it is negated for rightward
        // targets: diff (100, 100) gives 45, becomes -45, and the z rotation turns the up-facing
        // sprite toward the upper right.
        float angle = Vector2.Angle(start, diff);
        if (diff.x > 0)
        {
            angle = -angle;
        }

        m_animator.gameObject.transform.localRotation = Quaternion.identity;
        m_animator.gameObject.transform.Rotate(new Vector3(0.0f, 0.0f, angle));

        float magnitude = diff.magnitude;
        // Flight time grows with distance at a fixed speed: a 747.5-unit trip takes 2 seconds.
        float duration = magnitude / 373.75f;

        m_goTweenMove.from = param.from;
        m_goTweenMove.to = param.to;
        m_goTweenMove.duration = duration;
        m_goTweenMove.enabled = true;
        m_goTweenMove.ResetToBeginning();

        // A second tween with the same duration moves between zero and a y of a quarter of the
        // distance, for example 100 for a 400-unit trip.
        float height = magnitude / 4.0f;
        m_goTweenCurve.from = new Vector3(0.0f, 0.0f, 0.0f);
        m_goTweenCurve.to = new Vector3(0.0f, height, 0.0f);
        m_goTweenCurve.duration = duration;
        m_goTweenCurve.enabled = true;
        m_goTweenCurve.ResetToBeginning();

        PlaySoundFly();
    }

    System.Collections.IEnumerator StopPlay()
    {
        StopSoundFly();

        m_animator.gameObject.transform.localRotation = Quaternion.identity;
        m_animator.Play(AnimationTags[(int)AnimationStep.CloseWing]);

        while (this.isActiveAndEnabled && Help.IsAnimatorPlaying(m_animator, AnimationTags[(int)AnimationStep.CloseWing]))
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.1f);

        m_effectAttack.gameObject.SetActive(true);
        m_effectAttack.Play();

        SoundManager.Inst.PlaySfx(Const.SoundType.BoxPairChange);

        yield return new WaitForSeconds(0.2f);

        // The target's current durations are read just before the change and passed through, so
        // the new block keeps them.
        int initDuration = m_target.initDuration;
        int duration = m_target.duration;
        int posX = (int)m_target.posInBlockList.x;
        int posY = (int)m_target.posInBlockList.y;

        m_blockList.ChangeBlock(posX, posY, m_pair.csvBlockInfo, initDuration, duration, false);

        yield return null;

        // isPlaying turns false one frame after the change, while the object stays visible two
        // more seconds before being flagged for deactivation.
        m_isPlaying = false;

        yield return new WaitForSeconds(2.0f);

        m_isDisable = true;
    }

    public void OnCallbackTweenEnd()
    {
        StartCoroutine("StopPlay");
    }

    void PlaySoundFly()
    {
        // Static counter: only the first active beetle starts the sound, and every beetle stores
        // the same shared index.
        if (m_soundFlyCount == 0)
        {
            m_soundFlyIdx = SoundManager.Inst.PlaySfx(Const.SoundType.BoxPairBeetle);
        }
        ++m_soundFlyCount;
        m_soundIdx = m_soundFlyIdx;
    }

    void StopSoundFly()
    {
        // An index of -1 means this beetle holds no share, so repeated calls, such as OnDisable
        // after StopPlay, decrement only once; the last holder stops the sound.
        if (m_soundIdx == -1) { return; }

        m_soundIdx = -1;
        --m_soundFlyCount;
        if (m_soundFlyCount < 0)
        {
            m_soundFlyCount = 0;
        }
        if (m_soundFlyCount == 0)
        {
            SoundManager.Inst.StopSfx(m_soundFlyIdx);
        }
    }
}
