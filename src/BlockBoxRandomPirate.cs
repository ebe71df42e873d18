/*
 * Implements a pirate box that hides its icons when SetStatusDurationZero runs and then, at the
 * next turn end, runs one attack chosen from up to four CSV block entries named in its own params:
 * a cannon routine or a poison fog routine. Init resolves those entries into m_csvStateList and
 * picks a random starting state. StartTurnEnd launches the attack coroutine, and IsEndTurnEnd
 * holds the turn until that coroutine sets m_discountStep to End. StartNextTurnEnd switches to a
 * different state with an effect and holds IsEndNextTurnEnd for 0.2 seconds. The current state
 * also serves as an index into m_csvStateList and is saved and loaded through the param array.
 */
using UnityEngine;
using System.Collections.Generic;

// 해적 - 랜덤
public class BlockBoxRandomPirate : BlockBoxSpecial
{
    /// <summary>
    /// Set by SetHide. While true it gates the attack in StartTurnEnd, and IsEnableDiscount refuses
    /// further hits.
    /// </summary>
    bool m_hide;

    /// <summary>
    /// None means the attack has not started, Doing means its coroutine is running, and End means
    /// it finished or was skipped. Only Init resets the step to None, so each Init allows at most
    /// one attack.
    /// </summary>
    enum DiscountStep
    {
        None,
        Doing,
        End,
    }

    DiscountStep m_discountStep;
    
    /// <summary>
    /// A state's name chooses the turn-end step in GetTurnEndStep, but its number chooses the CSV
    /// entry and the icon. The order of the param slots therefore decides which entry each state
    /// runs.
    /// </summary>
    public enum State
    {
        Invalid = -1,

        Cannon,		    // 일정턴마다 목재장애물 일정비율 제거기능
        CannonBig,      // 일정턴마다 돌장애물 일정비율 제거기능
        PoisonFog,		// 일정턴마다 독구름 깔기

        Max,
    };

    /// <summary>
    /// Holds one icon per State, indexed by the state's number. Awake logs an error when the length
    /// differs from Max, and every loop here walks exactly Max entries.
    /// </summary>
    public BoxIcon[] m_icon;

    /// <summary>
    /// Set from StartNextTurnEnd until UpdateWaiting finishes its wait. IsEndNextTurnEnd holds the
    /// turn while it is set.
    /// </summary>
    bool m_isWaitNextTurnEnd;
    State m_currState = State.Invalid;
    /// <summary>
    /// Holds the entries resolved in Init. Keys that are not found are skipped, so the list can
    /// hold fewer than four entries, and later entries shift down to fill the gap.
    /// </summary>
    List<CSVBlockInfo> m_csvStateList = new List<CSVBlockInfo>();

    EffectParticle m_effectChange;

    protected override void Awake()
    {
        base.Awake();

        if (m_icon.Length != (int)(State.Max))
        {
            Debug.LogError(string.Format("[BlockBoxRandomPirate] Check m_icon.Length {0}/{1}", m_icon.Length, (int)(State.Max)));
        }
    }

    void OnEnable()
    {
        SetHide(false);
    }

    protected override void OnDisable()
    {
        base.OnDisable();   

        // Clearing both flags here means a disabled box cannot hold up either turn-end check.
        m_discountStep = DiscountStep.End;
        m_isWaitNextTurnEnd = false;
    }

	public override void Init(BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect)
    {
		base.Init(blockList, x, y, csv, initDuration, showCreateEffect);

        for (int i = 0; i < (int)(State.Max); ++i)
        {
            m_icon[i].Init(blockList);
        }

        if (m_effectChange == null)
        {
            // The effect is loaded only on the first Init, and later Init calls reuse the same
            // instance.
            Const.Inst.LoadEffect(Const.EffectType.BoxRandomPirateChange, m_effectParent, m_blockList.effectDepth, out m_effectChange);
        }

        m_csvStateList.Clear();
        // Treats up to four param slots as CSV block keys and appends each resolved entry in slot
        // order.
        for(int i = 0; i < 4; ++i)
        {
            if (m_csvBlockInfo.param[0].Data == 0)
            {
                continue;
            }

            CSVBlockInfo data = null;

            if(CSVManager.Inst.blockInfo.TryGetValue(m_csvBlockInfo.param[i].Data, out data) == false)
            {
                continue;
            }

            m_csvStateList.Add(data);
        }

        if(m_csvStateList.Count == 0)
        {
            Debug.LogError(string.Format("[BlockBoxRandomPirate] m_csvStateList.Count == 0, Check CSVBlockInfo param key:{0}", csv.key));
            // With Invalid, StartTurnEnd ends the attack at once.
            m_currState = State.Invalid;
        }
        else
        {
            // Range excludes its upper bound. With three entries, each of Cannon, CannonBig and
            // PoisonFog is equally likely; with one entry the state is always Cannon, whatever
            // that entry holds.
            SetState((State)(UnityEngine.Random.Range(0, m_csvStateList.Count)));
        }

        m_effectChange.gameObject.SetActive(false);

        m_discountStep = DiscountStep.None;
    }

	private void SetHide(bool hide)
	{
		m_hide = hide;
		
		if (m_hide)
		{
            for (int i = 0; i < (int)(State.Max); ++i)
            {
                m_icon[i].SetHide();
            }
		}
		else
		{
            for (int i = 0; i < (int)(State.Max); ++i)
            {
                m_icon[i].SetShow();
            }
		}
	}

    public override void SetStatusDurationZero()
    {
        base.SetStatusDurationZero();

        SetHide(true);
    }

    /// <summary>
    /// Starts the single attack only after the box is hidden and before any attack has run. The
    /// chosen entry's blockType and blockIndex, not the state name, select the coroutine, which is
    /// started by a string name that must match a method below.
    /// </summary>
    public override void StartTurnEnd()
    {
        base.StartTurnEnd();

        if (m_hide == true && m_discountStep == DiscountStep.None)
        {
            m_discountStep = DiscountStep.Doing;
            // State is used as an index into the CSV list, so a state outside the list ends the
            // attack at once.
            if ((int)m_currState < 0 || (int)m_currState >= m_csvStateList.Count)
            {
                m_discountStep = DiscountStep.End;
                return;
            }
            CSVBlockInfo csvTarget = m_csvStateList[(int)m_currState];

            if (csvTarget.blockType == (int)Const.BlockType.BoxOtherSpecial && csvTarget.blockIndex == 18)
            {
                StartCoroutine("DiscountBlockByCannon", csvTarget);
            }
            else if (csvTarget.blockType == (int)Const.BlockType.BoxOtherSpecial && csvTarget.blockIndex == 19)
            {
                StartCoroutine("ShowPoisonFog", csvTarget);
            }
            else
            {
                Debug.LogError(string.Format("[BlockBoxRandomPirate] Invalid csvTarget.blockType, csvTarget.blockIndex key : {0}", csvTarget.key));                    
            }
        }
    }

    /// <summary>
    /// While hidden, the turn end waits until the attack step reaches End; a visible box defers to
    /// the base check.
    /// </summary>
    public override bool IsEndTurnEnd()
    {
        if (m_hide == true && m_discountStep != DiscountStep.End)
        {
            return false;
        }

        return base.IsEndTurnEnd();
    }

    public override bool IsEnableDiscount()
    {
        if (m_hide == true)
        {
            return false;
        }

        return base.IsEnableDiscount();
    }

    public override void LoadFromParam(int[] param)
    {
        base.LoadFromParam(param);

        // Reads the state from the next slot after the base fields. m_paramIdx is shared with the
        // base class, so SaveToParam must write in the same order.
        m_currState = (State)param[m_paramIdx];
        m_paramIdx++;
    }

    public override void SaveToParam(int[] param)
    {
        base.SaveToParam(param);

        param[m_paramIdx] = (int)m_currState;
        m_paramIdx++;
    }

    /// <summary>
    /// Candidates are every state other than the current one, among the first min(Max, list count)
    /// states. Example: with two entries and Cannon current, the only candidate is CannonBig; with
    /// one entry there is no candidate and the state stays unchanged.
    /// </summary>
    IEnumerator<YieldInstruction> UpdateWaiting()
    {
        List<State> nextState = new List<State>();
        // Candidates are limited to states that have a CSV list entry, so the branch below runs
        // only when the list holds another state.
        for (int i = 0; i < Mathf.Min((int)(State.Max), m_csvStateList.Count); ++i)
        {            
            if (m_currState == (State)i)
            {
                continue;
            }

            nextState.Add((State)i);
        }

        if(nextState.Count > 0)
        {
            int rand = UnityEngine.Random.Range(0, nextState.Count); 
            SetState(nextState[rand]);

            m_effectChange.gameObject.SetActive(true);
            m_effectChange.Play();

			SoundManager.Inst.PlaySfx(Const.SoundType.BoxPirateChange);
		}

        // This wait runs even when no state changed, so the hold always lasts 0.2 seconds.
        yield return new WaitForSeconds(0.2f);
        m_isWaitNextTurnEnd = false;
    }

    public override void StartNextTurnEnd()
    {
        m_isWaitNextTurnEnd = true;
        // The flag is set before the coroutine starts, so the hold is already in place when the
        // coroutine begins running.
        StartCoroutine("UpdateWaiting");
    }

    public override bool IsEndNextTurnEnd()
    {
        if (m_isWaitNextTurnEnd == true)
        {
            return false;
        }

        return base.IsEndNextTurnEnd();
    }

    /// <summary>
    /// Stores the state and activates only the icon whose index equals it. Callers pass values from
    /// 0 to Max-1.
    /// </summary>
    void SetState(State state)
    {
        m_currState = state;
        
        for (int i = 0; i < (int)(State.Max); ++i)
        {
            m_icon[i].gameObject.SetActive(i == (int)state);
        }
    }

    IEnumerator<YieldInstruction> ShowPoisonFog(CSVBlockInfo csv)
    {
        // The chosen entry's param[0] is the turn count passed on to the fog call below.
        int turn = csv.param[0].Data;

        m_icon[(int)m_currState].SetStartAttack();
        
        SoundManager.Inst.PlaySfx(Const.SoundType.BoxPirateDestroy);

        // If fog is already showing, the attack ends at once, with no new fog and no 3-second
        // wait.
        if (m_blockList.gameSlot.IsShowPoisonFog() == false)
        {
            // 다음 턴도 포함
            m_blockList.gameSlot.ShowPoisonFog(turn + 1, 0.0f);

			yield return new WaitForSeconds(3.0f);
		}

        m_discountStep = DiscountStep.End;
    }

    IEnumerator<YieldInstruction> DiscountBlockByCannon(CSVBlockInfo csvTarget)
    {
        m_icon[(int)m_currState].SetStartAttack();

        SoundManager.Inst.PlaySfx(Const.SoundType.BoxPirateDestroy);

        m_blockList.gameSlot.ShowCannon(csvTarget);

        // Polls every 0.2 seconds until the slot reports the cannon finished, then waits 1.3
        // seconds more before marking the attack End.
        while (m_blockList.gameSlot.IsShowCannon())
        {
            yield return new WaitForSeconds(0.2f);
        }

        yield return new WaitForSeconds(1.3f);

        m_discountStep = DiscountStep.End;
    }

    /// <summary>
    /// Invalid and any other unmatched state fall through to the base step.
    /// </summary>
    public override Block.TurnEndStep GetTurnEndStep()
    {
        switch (m_currState)
        {
		case State.Cannon:
		case State.CannonBig:
			return Block.TurnEndStep.StepCannon;

		case State.PoisonFog:
			return Block.TurnEndStep.StepPoisonFog;
        }


        return base.GetTurnEndStep();
    }

    /// <summary>
    /// Returns the largest hit count among the cannon-routine entries. Each count is param[1]
    /// percent of the boxes that GetBlockBoxNormalEnableList returns for the whole board, rounded
    /// up. Example: 17 boxes at 30 percent gives ceil(5.1) = 6. When there are no cannon entries
    /// the result is 0.
    /// </summary>
    public int GetAttackCountMax()
    {
        List<BlockInfo> blockList = m_blockList.GetBlockBoxNormalEnableList(0, Const.BlockListWidth - 1, 0, Const.BlockListHeight - 1);

        int count = 0;
        for (int i = 0; i < m_csvStateList.Count; ++i)
        {
            // 대포의 경우 최대치 연산
            CSVBlockInfo csv = m_csvStateList[i];
            if (csv.blockType == (int)Const.BlockType.BoxOtherSpecial && csv.blockIndex == 18)
            {
                int percent = csv.param[1].Data;
                int value = Mathf.CeilToInt(blockList.Count * percent / 100f);
                count = Mathf.Max(count, value);
            }
        }

        return count;
    }
}
