/*
 * A guard special box that plays a create effect, shows its UI after 0.5 s, and reports IsUsed
 * true only 2 s later. It also plays a hit effect whenever a discount leaves it alive, and hides
 * that effect on destroy. Both particles are loaded once and reused on later Init calls.
 */
using UnityEngine;
using System.Collections;

public class BlockBoxGuard : BlockBoxSpecial
{
	EffectParticle m_goEffectCreate;
	EffectParticle m_goEffectHit;

	bool m_isUsed = false;
	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
		// Assigned before base.Init runs, so the guard destroy effect type is already set by the
		// time the base setup runs.
		m_effectDestroyType = Const.EffectType.BoxGuardDestroy;
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		if(m_goEffectCreate == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxGuardCreate, m_effectParent, m_blockList.effectDepth, out m_goEffectCreate);
		}
		if(m_goEffectHit == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.BoxGuardHit, m_effectParent, m_blockList.effectDepth, out m_goEffectHit);
		}

		// Reset here and set again at the end of UpdateCreate. Example: UI appears 0.5 s after
		// Init, and IsUsed turns true at 2.5 s.
		m_isUsed = false;
		StartCoroutine("UpdateCreate");
	}

	IEnumerator UpdateCreate()
	{
		m_goShowUI.SetActive(false);
		m_goEffectCreate.gameObject.SetActive(true);
		m_goEffectCreate.Play();
		yield return new WaitForSeconds(0.5f);
		m_goShowUI.SetActive(true);
		yield return new WaitForSeconds(2f);
		m_isUsed = true;
	}

	public override void Discount(int discount, bool ballHit, bool sharePair, bool electric)
	{
		base.Discount(discount, ballHit, sharePair, electric);
		// Checked after the base discount, so the hit effect plays only when the box survives the
		// hit.
		if(m_duration > 0)
		{
			m_goEffectHit.gameObject.SetActive(true);
			m_goEffectHit.Play();
		}
	}
	public override void ShowEffectDestroy()
	{
		base.ShowEffectDestroy();
		m_goEffectHit.gameObject.SetActive(false);
		m_goEffectHit.Stop();
	}
	public override bool IsUsed()
	{
		return m_isUsed;
	}
}
