/*
 * Implements a box that, after a set number of turns, turns into a normal box, and that changes
 * how ball hits damage it: a sword multiplies the damage and a shield takes none. Init reads the
 * turn count and the key of the normal box from CSV params, then loads the effects and sounds for
 * the special type. Each turn end, StartNextTurnEnd either spends a turn and runs UpdateWaiting,
 * which may hand the box over to a target cell, or runs ChangeToNormalBox to replace it.
 * IsEndNextTurnEnd holds the turn open until m_step reaches Complete.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 검 또는 방패
/// </summary>
public class BlockBoxSwordShield : BlockBoxSpecial
{
	/// <summary>
	/// Per-turn phase read by IsEndNextTurnEnd: None and Wait hold the turn open, and Complete
	/// defers to the base class.
	/// </summary>
	enum NextTurnEndStep
	{
		None = -1,
		Wait,
		Complete
	}
	private NextTurnEndStep m_step = NextTurnEndStep.None;
	public CSVBlockInfo csvBlockInfoNormal{ get { return m_csvBlockInfoNormal; } }
	/// <summary>
	/// Block info this box becomes when its turns run out; its key comes from csv.param[1] in Init
	/// or from saved params, and its blockType picks the duration colors.
	/// </summary>
	private CSVBlockInfo m_csvBlockInfoNormal;
	public int leftTurn { get{ return m_leftTurn;} }
	private int m_leftTurn;
	private EffectParticle m_effectHit;
	private EffectParticle m_effectDefault;

	private EffectParticle m_effectReady;
	private Const.SoundType m_soundHit;
	private Const.SoundType m_soundStart;
	private Const.SoundType m_soundRemove;

	// icon
	public GameObject m_goIcon;
	/// <summary>
	/// Threshold compared with gameSlot.waitBallTime in IsIgnoreBlock; it is read from system
	/// values only while still zero, so later Init calls on a reused object keep the first value.
	/// </summary>
	private float m_plusIgnoreWaitTime;

	/// <summary>
	/// Grid cell set by SetChangeTarget; Vector2.zero means no pending hand-off, and UpdateWaiting
	/// resets it to zero after using it.
	/// </summary>
	private Vector2 m_targetPosInBlockList = Vector2.zero;

    protected override void OnDisable()
	{
		base.OnDisable();

		m_step = NextTurnEndStep.None;
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
        m_effectDestroyType = Const.EffectType.BoxDestroy;

        base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		// effect
		if(m_specialType == Const.BoxSpecialType.Sword){
			Const.Inst.LoadEffect(Const.EffectType.BoxSwordDefault, m_effectParent, m_blockList.effectDepth, out m_effectDefault);
			Const.Inst.LoadEffect(Const.EffectType.BoxSwordHit, m_effectParent, m_blockList.effectDepth, out m_effectHit);
			Const.Inst.LoadEffect(Const.EffectType.BoxSwordReady, m_effectParent, m_blockList.effectDepth, out m_effectReady);
			m_ballHitSound = Const.SoundType.BoxSwordHit;
			m_soundStart = Const.SoundType.BoxSwordStart;
			m_soundRemove = Const.SoundType.BoxSwordRemove;
		}else if(m_specialType == Const.BoxSpecialType.Shield){
			Const.Inst.LoadEffect(Const.EffectType.BoxShieldDefault, m_effectParent, m_blockList.effectDepth, out m_effectDefault);
			Const.Inst.LoadEffect(Const.EffectType.BoxShieldHit, m_effectParent, m_blockList.effectDepth, out m_effectHit);
			Const.Inst.LoadEffect(Const.EffectType.BoxShieldReady, m_effectParent, m_blockList.effectDepth, out m_effectReady);
			
			m_ballHitSound = Const.SoundType.BoxShieldHit;
			m_soundStart = Const.SoundType.BoxShieldStart;
			m_soundRemove = Const.SoundType.BoxShieldRemove;
		}else{
			Debug.LogError("[BoxSwordShield] Invalid SpecialType : " + m_specialType);
		}

		// csv.param[0] holds the remaining turn count and csv.param[1] the normal block key;
		// TryGetValue leaves the field null on a missing key, and the next line reads it, so the
		// key must exist.
		int blockInfoKey = csv.param[1].Data;
		CSVManager.Inst.blockInfo.TryGetValue(blockInfoKey, out m_csvBlockInfoNormal);
		InitBoxColor((Const.BlockType)m_csvBlockInfoNormal.blockType);
		
		m_step = NextTurnEndStep.None;
		m_leftTurn = csv.param[0].Data;
		m_goIcon.SetActive(true);

		m_effectDefault.gameObject.SetActive(true);
		m_effectDefault.Play();

		m_effectHit.gameObject.SetActive(false);
		m_effectReady.gameObject.SetActive(false);


		// m_plusIgnoreWaitTime
		if(m_plusIgnoreWaitTime == 0f){
			m_plusIgnoreWaitTime = CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.BoxPlusIgnoreWaitTime);
		}
	}
	public void SetIconDisable()
	{
		m_goIcon.SetActive(false);
		m_effectDefault.Stop();
	}
	/// <summary>
	/// Restores saved values without replaying Init's effects; setting Complete lets the turn end
	/// pass straight to the base check.
	/// </summary>
	public void InitParam( int leftTurn, int blockInfoNormalKey)
	{
		m_step = NextTurnEndStep.Complete;
		m_leftTurn = leftTurn; 

		CSVManager.Inst.blockInfo.TryGetValue(blockInfoNormalKey, out m_csvBlockInfoNormal);

		SetDurationUI();
	}

	/// <summary>
	/// Colors the duration label like the box type this block will turn into; BoxTriangle shares
	/// the Normal colors, and unknown types also fall back to Normal after logging an error.
	/// </summary>
	private void InitBoxColor(Const.BlockType blockType)
	{
		BoxColor boxColor;

		ChapterColor chapterColor = ColorManager.Inst.GetChapterColor();
		switch(blockType){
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
			Debug.LogError("[BlockBoxSwordShield] BlockType is not in BlockBox, check BlockType : " + blockType);
			break;
		}

		m_goDuration.SetColor(boxColor.duration, boxColor.durationOutline, Color.white);
	}

	/// <summary>
	/// Only ball hits are changed: a sword multiplies the hit by m_csvBlockInfo.param[2] (discount
	/// 1 with param 3 gives 3), and a shield passes 0. Other damage sources pass through unchanged.
	/// </summary>
	public override void Discount(int discount, bool ballHit, bool sharePair, bool electric)
	{
		if(ballHit){

			if(m_specialType == Const.BoxSpecialType.Sword){
				int swordDiscount = discount * m_csvBlockInfo.param[2].Data;
				base.Discount(swordDiscount, ballHit, sharePair, electric);

			}else if(m_specialType == Const.BoxSpecialType.Shield){
				base.Discount(0, ballHit, sharePair, electric);

			}else{
				Debug.LogError("[BoxSwordShield] Invalid SpecialType : " + m_specialType);	
			}

		}else{
			base.Discount(discount, ballHit, sharePair, electric);
		}
	}

	/// <summary>
	/// A shield becomes ignorable once the slot's waitBallTime reaches the threshold, e.g.
	/// threshold 5 and waitBallTime 5.2 returns true without asking the base.
	/// </summary>
	public override bool IsIgnoreBlock()
	{
		// shield, waitBallTime over
		if(m_specialType == Const.BoxSpecialType.Shield &&
			m_blockList.gameSlot.waitBallTime >= m_plusIgnoreWaitTime)
		{
			return true;
		}

		return base.IsIgnoreBlock();
	}

	public override void CollisionBall(Ball ball)
	{
		base.CollisionBall(ball);

		m_effectHit.gameObject.SetActive(true);
		if(m_effectHit.IsPlaying() == false){
			m_effectHit.Play();
		}
	}

	public override void LoadFromParam(int[] param)
	{
		base.LoadFromParam(param);

		// m_paramIdx is a cursor shared with the base class: base fields are read first, then this
		// key, matching the write order in SaveToParam.
		int blockInfoKey = param[m_paramIdx++];
		
		CSVManager.Inst.blockInfo.TryGetValue(blockInfoKey, out m_csvBlockInfoNormal);
		InitBoxColor((Const.BlockType)m_csvBlockInfoNormal.blockType);

		// update ui
		SetDurationUI();
	}
	public override void SaveToParam(int[] param)
	{
		base.SaveToParam(param);
		
		param[m_paramIdx++] = m_csvBlockInfoNormal.key;
	}

	public void SetChangeTarget(Vector2 targetPosInBlockList)
	{
		m_targetPosInBlockList = targetPosInBlockList;
	}
	public void ChangeBoxNormal()
	{
		// Coroutines here are started by name, so renaming ChangeToNormalBox or UpdateWaiting
		// breaks these calls without a compile error.
		StartCoroutine("ChangeToNormalBox");
	}
	private IEnumerator ChangeToNormalBox()
	{
		yield return new WaitForSeconds(0.33f);
		m_effectReady.gameObject.SetActive(true);
		m_effectReady.Play();
		SoundManager.Inst.PlaySfx(m_soundRemove);


		yield return new WaitForSeconds(0.6f);

		// Replaces this box in the block list with a block of the stored normal info; m_step is
		// not set to Complete on this path.
		m_blockList.ChangeBlockBox(this, csvBlockInfoNormal);
	}

	private IEnumerator UpdateWaiting()
	{
		yield return new WaitForSeconds(0.33f);
		
		m_effectReady.gameObject.SetActive(true);
		m_effectReady.Play();
		SoundManager.Inst.PlaySfx(m_soundStart);

		yield return new WaitForSeconds(0.8f);

		if(m_targetPosInBlockList != Vector2.zero){
			// change 
			SetIconDisable();

			Vector3 from = this.transform.localPosition;
			
			int x = (int)m_targetPosInBlockList.x;
			int y = (int)m_targetPosInBlockList.y;
			// Grid cell to local position: cell (2,3) gives (244, -366, 0), so rows go downward.
			Vector3 to = new Vector3(122 * x, -122 * y, 0);

			// Hides the icon, then hands the move from this box to the target cell over to the
			// block list.
			m_blockList.ShowSwordShield(from, to, this, m_targetPosInBlockList);

			m_targetPosInBlockList = Vector2.zero;
		}

		// Marks the turn-end work as done, so IsEndNextTurnEnd can defer to the base class.
		m_step = NextTurnEndStep.Complete;
	}

	public override void StartNextTurnEnd()
	{
		m_step = NextTurnEndStep.None;
		m_step = NextTurnEndStep.Wait;
		// With turns left, one is spent and UpdateWaiting runs; at zero the box turns into the
		// normal box. Example: leftTurn 1 drops to 0 and waits; on the next turn it changes.
		if(m_leftTurn > 0){
            m_leftTurn--;
			StartCoroutine("UpdateWaiting");
		}else{
            StartCoroutine("ChangeToNormalBox");
		}
	}

	public override bool IsEndNextTurnEnd()
	{
		switch(m_step){
		case NextTurnEndStep.None:
			return false;
		case NextTurnEndStep.Wait:
			return false;
		case NextTurnEndStep.Complete:
			return base.IsEndNextTurnEnd();
		default:
			return base.IsEndNextTurnEnd();
		}
	}

	public override void SetStatusDurationZero ()
	{
		base.SetStatusDurationZero ();

		m_effectDefault.Stop();
		m_effectDefault.gameObject.SetActive(false);
	}

	/// <summary>
	/// Reads param[1] of this box's own block info, not of the normal block info.
	/// </summary>
	public int GetSwordShieldCount()
	{
		int swordShieldCount = m_csvBlockInfo.param[1].Data;
		return swordShieldCount;
	}
}
