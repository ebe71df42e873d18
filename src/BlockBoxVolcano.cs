/*
 * Implements a box that, once its duration reaches zero, hides itself and sends fire to a random
 * set of nearby normal boxes. SetStatusDurationZero starts ChangeBoxVolcanoAndDiscount once. That
 * coroutine picks targets with GetFireCount, asks the block list to show a fire per target with
 * the discount percent, and waits until no fire is playing. While hidden, the box takes no damage
 * and holds the turn end until m_discountStep reaches End.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BlockBoxVolcano : BlockBoxSpecial
{
	private bool m_hide;

	// param
	private int m_paramDiscountPercent;
	private int m_paramBlockRange;
	private int m_paramTargetBlockCount;

	/// <summary>
	/// Target cells filled by GetFireCount when the fire coroutine runs.
	/// </summary>
	private List<Vector2> m_targetPosInBlockList;

	private enum DiscountStep
	{
		None = 0,
		Doing,
		End
	}
	/// <summary>
	/// None lets the fire sequence start, Doing covers its run, and End lets IsEndTurnEnd pass.
	/// OnDisable forces End so a disabled volcano stops holding the turn.
	/// </summary>
	private DiscountStep m_discountStep;

	protected override void Awake()
	{
		base.Awake();

		m_ballHitSound = Const.SoundType.BoxVolcanoHit;
	}
	void OnEnable()
	{
		SetHide (false);
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		m_discountStep = DiscountStep.End;
	}

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
	{
        m_effectDestroyType = Const.EffectType.BoxVolcanoDestroy;
        
        base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

		// param
		m_paramDiscountPercent	= m_csvBlockInfo.param[0].Data;
		m_paramBlockRange		= m_csvBlockInfo.param[1].Data;
		m_paramTargetBlockCount	= m_csvBlockInfo.param[2].Data;

		m_discountStep = DiscountStep.None;
	}

	private void SetHide(bool hide)
	{
		m_hide = hide;
		if(m_hide){
			m_goShowUI.SetActive(false);
		}else{
			m_goShowUI.SetActive(true);
		}
	}

	public override void SetStatusDurationZero ()
	{
		base.SetStatusDurationZero ();

		SoundManager.Inst.PlaySfx(Const.SoundType.BoxVolcanoDestroy);
		SetHide(true);
		
		// The step check starts the fire sequence only once per Init, even if the duration reaches
		// zero again.
		if(m_hide && m_discountStep == DiscountStep.None){
			m_discountStep = DiscountStep.Doing;
		 	StartCoroutine("ChangeBoxVolcanoAndDiscount");
		}
	}
	IEnumerator ChangeBoxVolcanoAndDiscount()
	{
		yield return null;

		// get count, target list
		int fireCount = GetFireCount(out m_targetPosInBlockList);

		// show fire
		Vector3 from = this.transform.localPosition;
		
		for(int i = 0; i < m_targetPosInBlockList.Count; i++){
			int x = (int)m_targetPosInBlockList[i].x;
			int y = (int)m_targetPosInBlockList[i].y;

			Vector3 to = new Vector3(122 * x, -122 * y, 0);

			// Each target gets its own fire from this box's position, carrying the discount
			// percent.
			m_blockList.ShowVolcanoFire(from, to, m_posInBlockList,
			                      new Vector2((float)x, (float)y), m_paramDiscountPercent);
		}
		
		// fire wait...
		yield return null;
		// One extra frame passes before the first poll of IsPlayingVolcanoFire, then the loop
		// waits until no volcano fire is playing.
		while (m_blockList.IsPlayingVolcanoFire() == true) {
			yield return null;
		}
		
		// release step
		m_discountStep = DiscountStep.End;
	}

	public int GetFireCount(out List<Vector2> posInBlockList)
	{
		posInBlockList = new List<Vector2>();

		int x = (int)m_posInBlockList.x;
		int y = (int)m_posInBlockList.y;

		// A square around the box, clamped to the grid: at (1,2) with range 2, x covers 0..3 and y
		// covers 0..4; the upper bounds are 6 and 8.
		int yStart = Mathf.Max(0, y - m_paramBlockRange);
		int yEnd = Mathf.Min(8, y + m_paramBlockRange);
		
		int xStart = Mathf.Max(0, x - m_paramBlockRange);
        int xEnd = Mathf.Min(6, x + m_paramBlockRange);
		
		List<BlockInfo> blockInfos = m_blockList.GetBlockBoxNormalEnableList(xStart, xEnd, yStart, yEnd);
		
		// cache list
		List<BlockBoxNormal> cacheList = new List<BlockBoxNormal>();
		for(int i = 0; i < blockInfos.Count; i++){
			// y
			if(yStart <= (int)blockInfos[i].block.posInBlockList.y){
				if((int)blockInfos[i].block.posInBlockList.y <= yEnd){
					
					// x
					if(xStart <= (int)blockInfos[i].block.posInBlockList.x){
						if((int)blockInfos[i].block.posInBlockList.x <= xEnd){
							
							// over block
							BlockBoxNormal boxNormal = (BlockBoxNormal)blockInfos[i].block;
							// Boxes in the ice state are skipped; the bounds checks above repeat
							// the range passed to GetBlockBoxNormalEnableList.
							if(boxNormal && boxNormal.IsStateIce() == false){
								cacheList.Add(boxNormal);
							}
						}
					}


				}
			}
		}
		
		///// result /////
		posInBlockList.Clear();
		
		// shuffle list
		BaseShuffle.ShuffleList<BlockBoxNormal>(cacheList);
		
		// add list
		int loop = Mathf.Min(cacheList.Count, m_paramTargetBlockCount);
		// Takes at most m_paramTargetBlockCount shuffled boxes: 5 candidates with a count of 3
		// give 3 random cells, and fewer candidates give fewer.
		for (int i = 0; i < loop; i++) {
			posInBlockList.Add(cacheList[i].posInBlockList);
		}
		
		// count
		return posInBlockList.Count;
	}

	/////////// override
	public override bool IsEndTurnEnd ()
	{
		if(m_hide && m_discountStep != DiscountStep.End){
			return false;
		}

		return base.IsEndTurnEnd ();
	}
	public override bool IsEnableDiscount()
	{
		if(m_hide){
			return false;
		}

		return base.IsEnableDiscount();
	}
}
