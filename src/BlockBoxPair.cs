/*
 * Runs a paired box. When enabled, it registers its grid position with the block list, and when
 * disabled it removes it. A discount flagged sharePair is applied locally and also handed to the
 * block list for the partner. At each next-turn end, duration grows by a CSV percentage of the
 * initial duration. SetChangeBoxToPair starts a coroutine that flies a beetle to a target box and
 * holds next-turn end until it finishes.
 */
using UnityEngine;
using System.Collections;

public class BlockBoxPair : BlockBoxSpecial {
	public GameObject m_goIcon;
	public TweenScale m_goTweenIcon;

	bool m_isWaitNextTurnEnd;

	/// <summary>
	/// Percentage of the initial duration added each next-turn end, read from CSV param 0.
	/// </summary>
	int m_incPercent;

	//=========================================================================
	// 쌍둥이 박스. 둘중 하나 깨지면 다른 하나도 같이 깨짐.
	//=========================================================================

	//=========================================================================
	// function
	//=========================================================================
	protected override void OnDisable() {
		base.OnDisable();
		m_isWaitNextTurnEnd = false;
		// The null check covers a disable before Init has ever assigned the block list.
		if(m_blockList != null) {
			m_blockList.RemoveBlockBoxPair(m_posInBlockList);
		}
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect) {
		m_effectDestroyType = Const.EffectType.BoxDestroy;
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);
		m_incPercent = m_csvBlockInfo.param[0].Data;
		m_isWaitNextTurnEnd = false;
	}

	//=========================================================================
	// 턴
	//=========================================================================
	public override void StartNextTurnEnd() {
		base.StartNextTurnEnd();

		// Integer division truncates. Example: initDuration 15 and 10 percent give 150 / 100 = 1
		// added.
		int incDuration = m_initDuration * m_incPercent / 100;
		SetDuration(m_duration + incDuration);
	}

	//=========================================================================
	// 체력 감소
	//=========================================================================
	public override void Discount(int discount, bool ballHit, bool sharePair, bool electric) {
		// The base receives sharePair as false, so sharing happens only through the block list
		// call below.
		base.Discount(discount, ballHit, false, electric);
		if(sharePair) {
			m_blockList.DiscountBlockBoxPair(m_posInBlockList, discount);
		}
	}

	//=========================================================================
	// 블록 생성
	//=========================================================================
	public override void SetStatusEnable() {
		base.SetStatusEnable();
		int x = (int)m_posInBlockList.x;
		int y = (int)m_posInBlockList.y;
		m_blockList.AddBlockBoxPair(x, y);
	}

    public override void SetStatusDurationZero() {
        base.SetStatusDurationZero();
		SoundManager.Inst.PlaySfx(Const.SoundType.BoxDestroy);
    }

	public void SetChangeBoxToPair(BlockBox target) {
		m_isWaitNextTurnEnd = true;
		// Turn end is held from here until the coroutine clears the flag.
		StartCoroutine("UpdateChangeBoxToPair", target);
	}

	public override bool IsEndNextTurnEnd() {
		if(m_isWaitNextTurnEnd)	return false;
		return base.IsEndNextTurnEnd();
	}

	IEnumerator UpdateChangeBoxToPair(BlockBox target) {
		yield return new WaitForSeconds(0.5f);

		m_goIcon.SetActive(false);

		Vector2 posInBlockList = target.posInBlockList;
		Vector3 from = transform.localPosition;
		// The target grid index is scaled by 122 per cell, with y negated for downward rows.
		Vector3 to = new Vector3(122f * posInBlockList.x,
								-122f * posInBlockList.y,
								0);
		m_blockList.ShowPairGoldenBeetle(from, to, this, target);
		// Waits frame by frame until the block list reports the beetle animation finished.
		while(m_blockList.isPlayingPairGoldenBeetle) {
			yield return null;
		}

		// Resets the icon tween to its start scale and replays it as the icon reappears.
		m_goTweenIcon.transform.localScale = m_goTweenIcon.from;
		m_goTweenIcon.enabled = true;
		m_goTweenIcon.ResetToBeginning();
		m_goIcon.SetActive(true);
		m_isWaitNextTurnEnd = false;
	}
}
