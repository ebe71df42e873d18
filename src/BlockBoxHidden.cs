/*
 * A box that can be hidden: its normal UI is swapped for m_goHideUI, and while hidden its collider
 * turns off whenever the game slot is pressed. It is hidden by SetStatusEnable and revealed by any
 * discount or by a turn update at row 7. The hidden flag is saved as one extra int after the base
 * params, and reveals play a show effect.
 */
using UnityEngine;
using System.Collections;

public class BlockBoxHidden : BlockBoxSpecial
{
	public GameObject m_goHideUI;
	public UIImageLabel m_goHideDuration;
	bool m_hide = false;

	EffectParticle m_goEffectShow;

	void OnEnable()
	{
		m_hide = false;
	}
	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		m_effectDestroyType = Const.EffectType.BoxDestroy;
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		if(m_goEffectShow == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxHiddenShow, m_effectParent, m_blockList.effectDepth, out m_goEffectShow);
		}
		m_goEffectShow.gameObject.SetActive(false);
	}
	protected override void LateUpdate()
	{
		base.LateUpdate();
		// Re-evaluated every frame, so the collider is enabled unless the box is hidden and the
		// slot is pressed at the same time.
		if(m_hide && m_blockList.gameSlot.isPressed)
		{
			m_collider.enabled = false;
		}
		else
		{
			m_collider.enabled = true;
		}
	}

	public override void LoadFromParam(int[] param)
	{
		base.LoadFromParam(param);

		SetDurationUI();
		// Reads the slot right after the base fields, matching SaveToParam's order; 1 means hidden
		// and any other value means shown.
		SetHide((param[m_paramIdx] == 1) ? true : false);
		m_paramIdx++;
	}
	public override void SaveToParam(int[] param)
	{
		base.SaveToParam(param);

		param[m_paramIdx] = (m_hide ? 1 : 0);
		m_paramIdx++;
	}

	void SetHide(bool hide)
	{
		m_hide = hide;
		m_goShowUI.SetActive(!m_hide);
		m_goHideUI.SetActive(m_hide);

		// Only revealing plays the effect, so loading a saved shown box also plays it.
		if(!m_hide)
		{
			m_goEffectShow.gameObject.SetActive(true);
			m_goEffectShow.Play();
		}
	}
	public override void SetStatusEnable()
	{
		base.SetStatusEnable();
		SetHide(true);
	}
	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero();
		StartCoroutine("UpdateDurationZeroUI");
	}
	IEnumerator UpdateDurationZeroUI()
	{
		// The 0.2 s delay lets the base zero-duration handling start before both UIs are hidden.
		yield return new WaitForSeconds(0.2f);
		m_goShowUI.SetActive(false);
		m_goHideUI.SetActive(false);
	}
	public override void UpdateNextTurn(int x, int y, bool firstTurn)
	{
		if(m_hide)
		{
			if(y == 7)
			{
				SetHide(false);
			}
		}
		base.UpdateNextTurn(x, y, firstTurn);
	}
	public override void Discount(int discount, bool ballHit, bool sharePair, bool electric)
	{
		base.Discount(discount, ballHit, sharePair, electric);
		// The base discount runs first, so the hit still counts while hidden; the same hit then
		// reveals the box.
		if(m_hide)
		{
			SetHide(false);
		}
	}


}
