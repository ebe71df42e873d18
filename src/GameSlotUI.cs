/*
 * Drives one player's slot overlay in a block game: the combo display, the incoming attacked-block
 * counter, the attack-offset effects and the close shutter. Awake caches transforms, reads the PVP
 * combo threshold and creates the shutter from its prefab. Init must run before the effect or
 * combo calls, because it loads the two offset effects and sets up the combo widget. After that,
 * callers push combo and attacked-block counts, and shutter and combo requests are passed straight
 * to those components. Several virtual hooks are empty here so that GameSlotUIMySelf and
 * GameSlotUIOther can add slot-specific behaviour.
 */
using UnityEngine;

[System.Serializable]
public class GameSlotUI : MonoBehaviour
{
    private bool                m_isMySelf;
	public GameObject	        m_effectDepthUI;
	public GameCombo	        m_goComboUI;
	public GameObject	        m_parentComboBlockEffect;
	protected Transform         m_transParentComboBlockEffect;
    public GameObject           m_goAttackedBlockListCenter;
    protected Transform         m_transAttackedBlockListCenter;
    public AttackedBlockList    m_goAttackedBlockList;
    public TweenPosition        m_goEffectAttackedByOther;
    public GameObject           m_parentSkillAttack;
    public UIGrid	            m_goGridSkillAttack;
    public GameObject           m_parentSkillPassiveCard;
    public UIGrid		        m_goGridSkillPassiveCard;
    public GameObject	        m_goFrameOpen;

    // shutter
    public GameObject		    m_parentGameCloseShutter;
    public GameObject		    m_prefabGameCloseShuter;
    protected GameCloseShutter  m_gameCloseShutter = null;

    /// <summary>
    /// Combo count at which the combo widget appears; -1 means it has not been read yet. The field
    /// is static, so the first Awake loads the CSV value and every slot shares it.
    /// </summary>
    private static int PvpComboEnableCount = -1;

    public GameObject effectDepthUI
    {
        get { return m_effectDepthUI; }
    }
    public GameCombo goComboUI
    {
        get { return m_goComboUI; }
    }
    public int comboGaugeCount
    {
        get { return m_goComboUI.comboGaugeCount; }
    }
    public GameObject parentComboBlockEffect
    {
        get { return m_parentComboBlockEffect; }
    }
    protected Transform transParentComboBlockEffect
    {
        get { return m_transParentComboBlockEffect; }
    }
    public GameObject goAttackedBlockListCenter
    {
        get { return m_goAttackedBlockListCenter; }
    }
    public Vector3 worldPosAttackedBlockListCenter
    {
        get { return m_transAttackedBlockListCenter.position; }
    }
    public AttackedBlockList goAttackedBlockList
    {
        get { return m_goAttackedBlockList; }
    }
    public GameObject parentSkillAttack
    {
        get { return m_parentSkillAttack; }
    }
    public UIGrid gridSkillAttack
    {
        get { return m_goGridSkillAttack; }
    }
    public GameObject parentSkillPassiveCard
    {
        get { return m_parentSkillPassiveCard; }
    }
	public UIGrid gridSkillPassiveCard
	{
		get { return m_goGridSkillPassiveCard; }
	}

    protected virtual void Awake()
    {
        // Cached once here so the position helpers below do not look up the transform on every
        // call.
        m_transParentComboBlockEffect = m_parentComboBlockEffect.transform;
        m_transAttackedBlockListCenter = m_goAttackedBlockListCenter.transform;

        if (PvpComboEnableCount == -1)
            PvpComboEnableCount = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.PvpComboEnableCount);

        // shutter
        if ( null == m_gameCloseShutter )
        {
            // Instantiates the shutter prefab under its parent; the null check skips this when a
            // shutter is already assigned.
            GameObject goShutter = NGUITools.AddChild( m_parentGameCloseShutter, m_prefabGameCloseShuter );
            m_gameCloseShutter = goShutter.GetComponent<GameCloseShutter>();
        }
    }

    public virtual void Init(GameSlot gameSlot, Const.EffectType attackedDiscount, Const.EffectType attackedDiscountByCreateBlock)
    {
        // Kept so that only the local player's slot plays the offset sounds in
        // ShowAttackedDiscount.
        m_isMySelf = gameSlot.isMySelf;

        if (Const.EffectType.None != attackedDiscount)
            Const.Inst.LoadEffect( attackedDiscount, goAttackedBlockListCenter, effectDepthUI, out m_effectAttackedDiscount );
        // Both offset effects start hidden; ShowAttackedDiscount activates and replays them on
        // demand.
        m_effectAttackedDiscount.gameObject.SetActive(false);

        if (Const.EffectType.None != attackedDiscountByCreateBlock)
            Const.Inst.LoadEffect( attackedDiscountByCreateBlock, goAttackedBlockListCenter, effectDepthUI, out m_effectAttackedDiscountByCreateBlock );
        m_effectAttackedDiscountByCreateBlock.gameObject.SetActive(false);

        // Starts the counter at zero; a count that does not rise above the current one plays no
        // creation sound or tween.
        SetAttackedBlockCount(0);

        // The combo widget is enabled only on the player's own slot in a PVP stage; other slots
        // get false.
        bool isShowCombo = false;
        if (GameStage.Inst.gameStrategy.isPVPStage && gameSlot.isMySelf)
            isShowCombo = true;

        m_goComboUI.Init(gameSlot, isShowCombo);
    }

    EffectParticle m_effectAttackedDiscount = null;
    EffectParticle m_effectAttackedDiscountByCreateBlock = null;
    /// <summary>
    /// Picks the effect by source: false plays the plain offset effect, true plays the one for
    /// offsets caused by created blocks. The sound plays only on the local player's slot.
    /// </summary>
    public void ShowAttackedDiscount(bool byCreated)
    {
        if(byCreated == false)
        {
            m_effectAttackedDiscount.gameObject.SetActive(true);
            m_effectAttackedDiscount.Play();

            if (m_isMySelf)
                SoundManager.Inst.PlaySfx( Const.SoundType.OffenseOffset );
        }
        else
        {
            m_effectAttackedDiscountByCreateBlock.gameObject.SetActive(true);
            m_effectAttackedDiscountByCreateBlock.Play();

            if (m_isMySelf)
                SoundManager.Inst.PlaySfx( Const.SoundType.OffenseCreateBlockBoxAttacked );
        }
    }

    /// <summary>
    /// Shows the combo only once it reaches the shared threshold. For example, with a threshold of
    /// 3, a combo of 2 resets and hides the widget, and a combo of 3 shows it with 3.
    /// </summary>
    public void SetCombo(int combo)
    {
        if (combo >= PvpComboEnableCount)
        {
            SetCombo(true, combo);
        }
        else
        {
            SetCombo(false, 0);
        }
    }

    /// <summary>
    /// false ignores the combo value and clears the widget before hiding it, so its next appearance
    /// starts fresh.
    /// </summary>
    private void SetCombo(bool isShowCombo, int combo)
    {
        if (isShowCombo)
        {
            m_goComboUI.gameObject.SetActive(true);
            m_goComboUI.SetCombo(combo);
        }
        else
        {
            m_goComboUI.Reset();
            m_goComboUI.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Any rise over the list's current count triggers the creation effect for the difference. For
    /// example, going from 2 to 10 passes 8. A drop or an equal count only updates the list.
    /// </summary>
    public void SetAttackedBlockCount(int count)
    {
        int currCount = m_goAttackedBlockList.currCount;
        if (currCount < count)
        {
            ShowEffectCreateAttackedBlock(count - currCount);
        }
        m_goAttackedBlockList.SetAttackedBlockCount(count);
    }

    /// <summary>
    /// Converts a world position into the local space of the combo block effect parent, so effects
    /// spawned under that parent land at the given world point.
    /// </summary>
    public Vector3 GetComboBlockEffectFromWorldPosToLocalPos(Vector3 worldPos)
    {
        return m_transParentComboBlockEffect.InverseTransformPoint(worldPos);
    }

    private void ShowEffectCreateAttackedBlock(int addCount)
    {
        // The sound plays for any increase; the tween below needs a larger jump.
        SoundManager.Inst.PlaySfx(Const.SoundType.OffenseWaitingRoom);

        // Only a jump of seven or more blocks at once restarts the attacked-by-other tween from
        // its first frame.
        if (addCount >= 7)
        {
            m_goEffectAttackedByOther.enabled = true;
            m_goEffectAttackedByOther.ResetToBeginning();
        }
    }

    /// <summary>
    /// Does nothing in this class; GameSlotUIMySelf overrides it to show or hide its lose panel.
    /// </summary>
    public virtual void SetShowGameOver(bool showGameOver, bool immediate)
    {
    }

    public virtual void SetShowShutter(GameCloseShutter.ShutterState state, int rankNum)
    {
        m_gameCloseShutter.SetState(state, rankNum);
    }

    public GameCloseShutter.ShutterState GetShutterState()
    {
        return m_gameCloseShutter.state;
    }

    public float GetShutterCloseTime()
    {
        return m_gameCloseShutter.closeTime;
    }

    /// <summary>
    /// Empty here; GameSlotUIMySelf overrides it to run the shutter-then-lose-panel sequence.
    /// </summary>
    public virtual void ShowGameCloseShutterAndGameOver(int rankNum)
    {
    }

    public virtual void SetGameLoseUI(bool showLoseUI, bool showShutter, int rankNum)
    {
    }

    public bool IsPlayingLoseUI()
    {
        return m_gameCloseShutter.isPlaying;
    }

    public virtual void InitGameFrame(GameSlotType.SlotType slotType, bool isTeamMySelf)
    {
    }

    public virtual void ShowLastLoseArrowAni(bool show, int stateIdx = 0)
    {
        
    }

    /// <summary>
    /// Base slots have no arrow animation, so this always reports false.
    /// </summary>
    public virtual bool IsPlayingLastLoseArrowAni()
    {
        return false;
    }

    /// <summary>
    /// Same as SetCombo(false, 0), but ignores the threshold.
    /// </summary>
    public void ResetCombo()
    {
        m_goComboUI.Reset();
        m_goComboUI.gameObject.SetActive(false);
    }
    public void CombineComboGauge()
    {
        m_goComboUI.CombineComboGauge();
    }
    public bool IsPlayingCombineComboGauge()
    {
        return m_goComboUI.IsPlayingCombineComboGauge();
    }
    public void SetComboClose()
    {
        m_goComboUI.SetComboClose();
    }

    /// <summary>
    /// Empty here; GameSlotUIMySelf overrides it to position and fill the skill card tooltip.
    /// </summary>
    public virtual void SetPressedSkillCardTooltip(SkillCard skillCard)
    {

    }
}
