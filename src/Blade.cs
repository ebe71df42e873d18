/*
 * Runs a skill that, after a short wind-up, shows a slash and reduces the blocks on one or more
 * diagonal lines of the grid by a percentage. Init stores the block grid, line count and percent,
 * loads the attack effect once, and restarts ShowAndAttack, which plays the visuals, applies the
 * discount and clears isPlaying when done.
 */
using System.Collections;
using UnityEngine;

public class Blade : MonoBehaviour
{
	BlockList m_blockList;

	public GameObject m_goAttack;
	public TweenScale m_goTweenScale;
	public TweenAlpha m_goTweenAlpha;
	public GameObject m_parentEffect;
	EffectParticle m_effectAttack = null;
	int m_lineCount;
	int m_percent;

	bool m_isPlaying = false;

	public bool isPlaying
	{
		get { return m_isPlaying; }
	}

	public void Init(BlockList blockList, int lineCount, int percent)
	{
		m_blockList = blockList;
		if (m_effectAttack == null)
		{
			Const.Inst.LoadEffect(Const.EffectType.SkillBladeAttack, m_parentEffect, blockList.effectDepthTop, out m_effectAttack);
		}

		m_lineCount = lineCount;
		m_percent = percent;

		m_effectAttack.gameObject.SetActive(false);
		m_goAttack.SetActive(false);
		m_isPlaying = true;

		// Restarting the coroutine lets a new Init replace an attack that is still running.
		StopCoroutine("ShowAndAttack");

		StartCoroutine("ShowAndAttack");
	}

	IEnumerator ShowAndAttack()
	{
		// The 0.4-second wind-up comes before anything is shown. The discount lands 0.2 seconds
		// after the slash appears.
		yield return new WaitForSeconds(0.4f);

		m_goAttack.SetActive(true);
		m_goTweenScale.enabled = true;
		m_goTweenScale.ResetToBeginning();
		m_goTweenAlpha.enabled = true;
		m_goTweenAlpha.ResetToBeginning();
		m_effectAttack.gameObject.SetActive(true);
		m_effectAttack.Play();

		SoundManager.Inst.PlaySfx(Const.SoundType.SkillBladeCut);

		yield return new WaitForSeconds(0.2f);

		//1줄일 경우 1
		//2줄일 경우 0
		//3줄일 경우 0
		//4줄일 경우 -1
		int startY = 1 - (m_lineCount / 2);

		for (int j = 0; j < m_lineCount; j++)
		{
			for (int i = 0; i < 7; i++)
			{
				int y = startY + j + i;
				if (y < 0 || y >= 9)
					continue;
				m_blockList.SetBlockDiscountPercent(i, y, m_percent, false);
			}
		}

		// The slash stays on for 1 second before the object hides itself and reports that it is no
		// longer playing.
		yield return new WaitForSeconds(1.0f);

		m_goAttack.SetActive(false);
		gameObject.SetActive(false);
		m_isPlaying = false;
	}
}
