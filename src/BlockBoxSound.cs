/*
 * Implements a sound-wave box that, when a ball hits it, discounts itself through the base class
 * and then discounts every enabled box inside a square around it, playing a hit tween and effect.
 * Init reads the square's half-width from param[0] and the discount amount from param[1] and
 * resets the hit visuals, and Discount uses both values.
 */
using UnityEngine;
using System.Collections.Generic;

// 음파 상자
public class BlockBoxSound : BlockBoxSpecial
{
    // CSV BlockInfo param[0]	: 범위
    // CSV BlockInfo param[1]	: 와인드 할인 값
    // csv - csv_block.tsv 에 [box_sound], [box_special] 참조.

    int m_paramBlockRange;
    int m_paramDiscount;

	public TweenScale m_goTweenHit;
	public Const.EffectType m_effectHit;

	EffectParticle m_goEffectHit;

    protected override void Awake()
    {
        base.Awake();
        m_ballHitSound = Const.SoundType.BoxSoundHit;
    }
    public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
    {
        m_effectDestroyType = Const.EffectType.BoxSoundDestroy;
        base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

        m_paramBlockRange = m_csvBlockInfo.param[0].Data;
        m_paramDiscount = m_csvBlockInfo.param[1].Data;

		if (m_goEffectHit == null)
		{
			Const.Inst.LoadEffect(m_effectHit, m_effectParent, m_blockList.effectDepth, out m_goEffectHit);
		}

		// Puts the tween back at its start scale and leaves it stopped, so the first hit plays it
		// from the beginning.
		m_goTweenHit.gameObject.transform.localScale = m_goTweenHit.from;
		m_goTweenHit.enabled = false;

		m_goEffectHit.Stop();
		m_goEffectHit.gameObject.SetActive(false);
	}

    public override void Discount(int discount, bool ballHit, bool sharePair, bool electric)
    {
        base.Discount(discount, ballHit, sharePair, electric);

        if(ballHit == true)
        {
            // Clamps the square to the board edges. Example: at x=1 with range 2, the columns run
            // from 0 to 3.
            int min_x = Mathf.Max((int)m_posInBlockList.x - m_paramBlockRange, 0);
            int max_x = Mathf.Min((int)m_posInBlockList.x + m_paramBlockRange, (int)Const.BlockListWidth - 1);
            int min_y = Mathf.Max((int)m_posInBlockList.y - m_paramBlockRange, 0);
            int max_y = Mathf.Min((int)m_posInBlockList.y + m_paramBlockRange, (int)Const.BlockListHeight - 1);

			// The tween and effect are restarted only when they are not already running, so rapid
			// hits do not cut them off midway.
			if (m_goTweenHit.isActiveAndEnabled == false)
			{
				m_goTweenHit.enabled = true;
				m_goTweenHit.ResetToBeginning();
			}

			if (m_goEffectHit.IsPlaying() == false)
			{
				m_goEffectHit.gameObject.SetActive(true);
				m_goEffectHit.Play();
			}

            List<BlockInfo> list = m_blockList.GetBlockBoxEnableList(min_x, max_x, min_y, max_y);
            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i].block != null)
                {
                    int _x = (int)list[i].block.posInBlockList.x;
                    int _y = (int)list[i].block.posInBlockList.y;

                    // The box's own cell falls inside the square and is skipped, so the box is not
                    // discounted a second time.
                    if ((int)m_posInBlockList.x == _x && (int)m_posInBlockList.y == _y)
                    {
                        continue;
                    }

                    m_blockList.SetBlockDiscount(_x, _y, m_paramDiscount, false);
                }                
            }
        }
    }
}
