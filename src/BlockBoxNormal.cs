/*
 * Drives the standard box block: it colours the duration label by block type and plays hit and
 * default particle effects. It adds two states, ice and fire infection, that change how much a
 * ball hit removes. When an ice component is present, its state is saved and loaded as three extra
 * ints after the base params. Every LateUpdate it mirrors the game slot's blackout flag into its
 * sprites. After a delay set by Init or the create tween, LateUpdate also starts the default
 * effect once. A frozen box is destroyed with an iced effect and sound instead of the base ones.
 */
using UnityEngine;

public class BlockBoxNormal : BlockBox {
	public Const.EffectType m_effectTypeHit = Const.EffectType.BoxNormalHit;
	public Const.EffectType m_effectTypeDefault = Const.EffectType.BoxNormalDefault;

	public BoxStateIce m_stateIce;
	/// <summary>
	/// Loaded the first time a frozen box is destroyed. IsEndNextTurnEnd waits while it plays.
	/// </summary>
	protected EffectParticle m_effectDestoryIced;
	private EffectParticle m_goEffectHit;
	private EffectParticle m_goEffectDefault;

	private bool m_frozedDestroy;
	private bool m_fireInfection;
	private int m_fireInfectionParam;

	private EffectParticle m_effectFireInfectionAttack;

	//=========================================================================
	// 블랙아웃
	//=========================================================================
	private bool m_isBlackOut;
	public UISprite m_goBgSprite;
	public UISprite m_goBgBlackout;

	/// <summary>
	/// Seconds added after the create tween before the default effect starts.
	/// </summary>
	private const float EffectDefaultPlayTimeWait = 1f;
	/// <summary>
	/// Zero means no start is pending. Otherwise LateUpdate starts the default effect on the first
	/// frame after this Time.time.
	/// </summary>
	private float m_effectDefaultPlayTime;

    //=========================================================================
    // Process
    //=========================================================================
    private void OnEnable() {
        // The ice visual starts hidden and is shown only by SetStateIce.
        if(m_stateIce != null) m_stateIce.gameObject.SetActive(false);
    }

    public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect) {
		m_effectDestroyType = Const.EffectType.BoxDestroy;
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);
		if(m_goEffectHit == null) {
			Const.Inst.LoadEffect(m_effectTypeHit, m_effectParent, m_blockList.effectDepth, out m_goEffectHit);
		}
		if(m_goEffectDefault == null) {
			Const.Inst.LoadEffect(m_effectTypeDefault, m_effectParent, m_blockList.effectDepth, out m_goEffectDefault);
		}
		// Schedules the default effect for the next frame where time has advanced, unless
		// PlayCreateTween later pushes this time further out.
		m_effectDefaultPlayTime = Time.time;

		InitBoxColor((Const.BlockType)csv.blockType);

		m_frozedDestroy = false;
		m_fireInfection = false;
		m_fireInfectionParam = 0;
		if(m_effectDestoryIced != null) m_effectDestoryIced.gameObject.SetActive(false);
		if(m_effectFireInfectionAttack != null) m_effectFireInfectionAttack.gameObject.SetActive(false);
		m_goEffectHit.Stop();
		m_goEffectHit.gameObject.SetActive(false);
		m_goEffectDefault.Stop();
		m_goEffectDefault.gameObject.SetActive(false);

		// Applies the blackout state immediately. LateUpdate keeps it in sync afterwards.
		SetBlackOutUI(m_blockList.gameSlot.isBlackOut);
	}

	/// <summary>
	/// Box and BoxTriangle share the Normal colours. An unlisted type also falls back to Normal and
	/// logs an error.
	/// </summary>
	private void InitBoxColor(Const.BlockType blockType) {
		BoxColor boxColor;
		ChapterColor chapterColor = ColorManager.Inst.GetChapterColor();
		switch(blockType) {
		case Const.BlockType.Box:
		case Const.BlockType.BoxTriangle:
			boxColor = ColorManager.Inst.GetBoxColor(Const.BoxColorType.Normal);
			break;
		case Const.BlockType.BoxDouble:
			boxColor = ColorManager.Inst.GetBoxColor(Const.BoxColorType.Double);
			break;
		case Const.BlockType.BoxDoublePointFive:
			boxColor = ColorManager.Inst.GetBoxColor(Const.BoxColorType.DoublePointFive);
			break;
		case Const.BlockType.BoxHalf:
			boxColor = ColorManager.Inst.GetBoxColor(Const.BoxColorType.Half);
			break;
		case Const.BlockType.BoxAttacked:
			boxColor = ColorManager.Inst.GetBoxColor(Const.BoxColorType.Attacked);
			break;
		case Const.BlockType.BoxAttackedDouble:
			boxColor = ColorManager.Inst.GetBoxColor(Const.BoxColorType.AttackedDouble);
			break;
		default:
			boxColor = ColorManager.Inst.GetBoxColor(Const.BoxColorType.Normal);
			Debug.LogError("[BlockBoxNormal] BlockType is not in BlockBox, check BlockType : " + blockType);
			break;
		}
		m_goDuration.SetColor(boxColor.duration, boxColor.durationOutline, Color.white);
	}

	public override void LoadFromParam(int[] param) {
		base.LoadFromParam(param);
		// Reapplies the type colour after the base load. If the box is iced, SetStateIce below
		// overrides it with the iced colours.
		InitBoxColor((Const.BlockType)m_csvBlockInfo.blockType);
		SetDurationUI();
		if(m_stateIce != null) {
			// Three ints are always consumed: flag, turn max and step. When the flag is not 1, the
			// other two are skipped so the index stays aligned with SaveToParam. Example: [1,3,2]
			// gives SetStateIce(3), SetStep(2), and the index advances by 3.
			int m_stateIceParam = param[m_paramIdx];	m_paramIdx++;
			if(m_stateIceParam == 1) {
				SetStateIce(param[m_paramIdx]);		m_paramIdx++;
				m_stateIce.SetStep(param[m_paramIdx]);	m_paramIdx++;
			}
			else {
				m_paramIdx += 2;
			}
		}
	}

	public override void SaveToParam(int[] param) {
		base.SaveToParam(param);
		if(m_stateIce != null) {
			// Always writes three ints when an ice component exists, either [1, iceTurnMax, step]
			// or [0, 0, 0].
			if(m_stateIce.IsIced()) {
				param[m_paramIdx] = 1;							m_paramIdx++;
				param[m_paramIdx] = m_stateIce.iceTurnMax;	m_paramIdx++;
				param[m_paramIdx] = m_stateIce.step;			m_paramIdx++;
			}
			else {
				param[m_paramIdx] = 0;		m_paramIdx++;
				param[m_paramIdx] = 0;		m_paramIdx++;
				param[m_paramIdx] = 0;		m_paramIdx++;
			}
		}
	}

	public override void SetStatusDurationZero() {
		base.SetStatusDurationZero();
		// m_frozedDestroy is set by GetDiscount when a frozen box was hit.
		if(m_frozedDestroy)
			SoundManager.Inst.PlaySfx(Const.SoundType.BoxDestroyIced);
		else
			SoundManager.Inst.PlaySfx(Const.SoundType.BoxDestroy);

		if(m_fireInfection && m_effectFireInfectionAttack != null) {
			m_effectFireInfectionAttack.gameObject.SetActive(false);
		}
		m_goEffectDefault.Stop();
		m_goEffectDefault.gameObject.SetActive(false);
	}

	protected override int GetDiscount(int ballPower) {
		int discount = ballPower;
		// A frozen box takes its full remaining duration in one hit, and fire infection then
		// multiplies it. Example: power 3, duration 10, frozen, infection param 2 gives 20.
		// Unfrozen, the same hit gives 6.
		if(m_stateIce && m_stateIce.IsFrozen()) {
			m_frozedDestroy = true;
			discount = m_duration;
		}
		if(m_fireInfection) {
			discount *= m_fireInfectionParam;
		}
		return discount;
	}

	//=========================================================================
	// 턴
	//=========================================================================
	public override void StartNextTurnEnd() {
		base.StartNextTurnEnd();
		// Ice advances only on a live, iced box. Once it freezes, duration drops to 1, and the
		// next hit takes the full duration through GetDiscount.
		if(m_duration != 0 && m_stateIce && m_stateIce.IsIced()) {
			m_stateIce.SetNextTurn();
			if(m_stateIce.IsFrozen()) {
				SetDuration(1);
			}
		}
	}
	public override bool IsEndNextTurnEnd() {
		// Turn end is held while the iced destroy effect is still playing.
		if(m_effectDestoryIced != null && m_effectDestoryIced.IsPlaying()) return false;
		return base.IsEndTurnEnd();
	}

	//=========================================================================
	// 이펙트
	//=========================================================================
	public override void ShowEffectDestroy() {
		// A frozen box replaces the base destroy effect with the iced one.
		if(m_stateIce && m_stateIce.IsFrozen()) {
			if(m_effectDestoryIced == null) {
				Const.Inst.LoadEffect(Const.EffectType.BoxDestroyIced, m_effectParent, m_blockList.effectDepth, out m_effectDestoryIced);
			}
			m_effectDestoryIced.gameObject.SetActive(true);
			m_effectDestoryIced.Play();
		}
		else {
			base.ShowEffectDestroy();
		}
	}

	//=========================================================================
	// 얼음트랩
	//=========================================================================
	public void SetStateIce(int iceTurnMax) {
		if(m_stateIce == null) {
			Debug.LogError("[BlockBox] SetStateIce m_stateIce is null!!");
			return;
		}

		m_stateIce.gameObject.SetActive(true);
		m_stateIce.SetIce(iceTurnMax);
		// The iced colours overwrite the type colour set by InitBoxColor.
		m_goDuration.SetColor(ColorManager.Inst.boxIcedDurationOutlineColor.duration,
			ColorManager.Inst.boxIcedDurationOutlineColor.durationOutline,
				Color.white
		);
	}

	public bool IsStateIce() {
		// Logs and returns false when the box has no ice component.
		if(m_stateIce == null) {
			Debug.LogError("[BlockBox] SetStateIce m_stateIce is null!!");
			return false;
		}
		return m_stateIce.IsIced();
	}

	public void SetFireInfection(int param) {
		// Only the first infection takes effect, and later calls keep the original multiplier.
		if(!m_fireInfection) {
			m_fireInfection = true;
			m_fireInfectionParam = param;
			if(m_effectFireInfectionAttack == null) {
				Const.Inst.LoadEffect(Const.EffectType.FireBallAttack, m_effectParent, m_blockList.effectDepth, out m_effectFireInfectionAttack);
			}
			m_effectFireInfectionAttack.gameObject.SetActive(true);
			m_effectFireInfectionAttack.Play();
		}
	}

	protected override void LateUpdate() {
		base.LateUpdate();

		// The UI is rewritten only when the slot's blackout flag has changed.
		if(m_isBlackOut != m_blockList.gameSlot.isBlackOut) {
			SetBlackOutUI(m_blockList.gameSlot.isBlackOut);
		}

		if(m_effectDefaultPlayTime != 0 && Time.time > m_effectDefaultPlayTime) {
			// Reset first, so the default effect is started only once per schedule.
			m_effectDefaultPlayTime = 0;
			m_goEffectDefault.gameObject.SetActive(true);
			m_goEffectDefault.Play();
		}
	}

	void SetBlackOutUI(bool isBlackOut) {
		m_isBlackOut = isBlackOut;
		if(isBlackOut) {
			m_goBgBlackout.gameObject.SetActive(true);
			m_goBgSprite.gameObject.SetActive(false);
			m_goDuration.gameObject.SetActive(false);
		}
		else {
			m_goBgBlackout.gameObject.SetActive(false);
			m_goBgSprite.gameObject.SetActive(true);
			m_goDuration.gameObject.SetActive(true);
		}
	}

	//=========================================================================
	// change block
	//=========================================================================
	public override void Discount(int discount, bool ballHit, bool sharePair, bool electric) {
		base.Discount(discount, ballHit, sharePair, electric);

		// Same rule as for the hit effect: only live boxes hit by a ball, and no restart while it
		// is playing.
		if(ballHit && (m_duration > 0) && (!m_goEffectHit.IsPlaying())) {
			m_goEffectHit.gameObject.SetActive(true);
			m_goEffectHit.Play();
		}
	}

	public override bool PlayCreateTween(float duration, bool forward) {
		bool result = base.PlayCreateTween(duration, forward);
		if(result && forward) {
			// Example: a forward tween of 0.3 s starting at Time.time 5 schedules the default
			// effect for just after 6.3.
			m_effectDefaultPlayTime = Time.time + duration + BlockBoxNormal.EffectDefaultPlayTimeWait;
		}
		return result;
	}
}
