/*
 * Shows one attack block in one of three looks (Empty, Normal or Double) and gives it a staggered
 * slide tween. Init sets the tween delay from the block's index, PlayAni restarts the tween from
 * its start, and StopAni halts it and puts the block back at local zero. SetType turns the
 * matching sprite arrays and create effects on or off. The create animation and particle play only
 * when the block leaves Empty.
 */
using UnityEngine;

public class AttackedBlock : MonoBehaviour
{
    public enum BlockType
    {
        Empty,
        Normal,
        Double,
        Max,
    }

    /// <summary>
    /// Starts as Empty, the enum's first value, so the first SetType to Normal or Double plays the
    /// create animation.
    /// </summary>
    BlockType m_type;
    public UISprite[] m_goIconNormal;
    public UISprite[] m_goIconDouble;
    public Animator m_goAniNormal;
    public Animator m_goAniDouble;
    public EffectParticle m_effectCreateNormal;
    public EffectParticle m_effectCreateDouble;

    public TweenPosition m_goTweenDefault;
    /// <summary>
    /// Seconds of delay per block index; for example, index 3 waits 0.45 s before sliding.
    /// </summary>
    const float TweenDefaultDelay = 0.15f;
    Transform m_tweenTrans;

    void Awake()
    {
        // Cached once so StopAni can reset the position without looking up the transform each
        // time.
        m_tweenTrans = m_goTweenDefault.transform;
    }

    /// <summary>
    /// Runs on every activation, so a reused block never resumes a half-played tween.
    /// </summary>
    void OnEnable()
    {
        // 활성화 시에는 강제로 정지 시켜둔다.
        m_goTweenDefault.enabled = false;
    }

    public void Init(int idx)
    {
        // Blocks 상위 GameObject가 Animation으로 Slide하는 애니메이션이다.
        // 내부적으로 TweenDefault를 전부 꺼두면, 하나씩 빠지는게 아니라, 상위 GameObject와 동시에 내려가게 된다.
        // 이를 피하기 위해 TweenDefault를 internal용으로 따로 둠.
        m_goTweenDefault.delay = TweenDefaultDelay * idx;
    }

    public void PlayAni()
    {        
        // Enabling and then calling ResetToBeginning replays the slide from its start, even after
        // an earlier run.
        m_goTweenDefault.enabled = true;
        m_goTweenDefault.ResetToBeginning();
    }

    public void StopAni()
    {        
        // The tween is disabled first so it cannot write the position back after the reset to
        // zero.
        m_goTweenDefault.enabled = false;
        m_tweenTrans.localPosition = Vector3.zero;
    }


    public void SetType(BlockType type)
    {
        // The previous type is kept to tell whether this call moves the block out of Empty.
        BlockType _old = m_type;
        m_type = type;

        // Max has no case, so SetType(Max) stores the type but leaves every sprite and effect as
        // it was.
        switch (type)
        {
            case BlockType.Empty:
                for (int i = 0; i < m_goIconNormal.Length; i++)
                {
                    m_goIconNormal[i].enabled = false;
                }
                for (int i = 0; i < m_goIconDouble.Length; i++)
                {
                    m_goIconDouble[i].enabled = false;
                }
                m_effectCreateNormal.gameObject.SetActive(false);
                m_effectCreateDouble.gameObject.SetActive(false);
                break;

            case BlockType.Normal:
                for (int i = 0; i < m_goIconNormal.Length; i++)
                {
                    m_goIconNormal[i].enabled = true;
                }
                for (int i = 0; i < m_goIconDouble.Length; i++)
                {
                    m_goIconDouble[i].enabled = false;
                }
                m_effectCreateNormal.gameObject.SetActive(true);
                m_effectCreateDouble.gameObject.SetActive(false);
                // Normal to Normal, or Double to Normal, only swaps the icons; the create
                // animation replays only when coming from Empty.
                if (_old == BlockType.Empty)
                {
                    // Layer -1 and normalized time 0 restart the state from its first frame.
                    m_goAniNormal.Play("Ani_combo_attack_block_create_01", -1, 0);
                    m_effectCreateNormal.Play();
                }
                break;

            case BlockType.Double:
                for (int i = 0; i < m_goIconNormal.Length; i++)
                {
                    m_goIconNormal[i].enabled = false;
                }
                for (int i = 0; i < m_goIconDouble.Length; i++)
                {
                    m_goIconDouble[i].enabled = true;
                }
                m_effectCreateNormal.gameObject.SetActive(false);
                m_effectCreateDouble.gameObject.SetActive(true);
                // Same rule as Normal, but it uses the Double animator and effect.
                if (_old == BlockType.Empty)
                {
                    m_goAniDouble.Play("Ani_combo_attack_block_create_01", -1, 0);
                    m_effectCreateDouble.Play();
                }
                break;
        }
    }
}
