/*
 * Holds per-slot-type settings for the FFA1–FFA4 and Team4 modes in a lazily created singleton.
 * The constructor reads one attacked-block spawn percent and one attack ratio per slot type from
 * CSV system values, using consecutive keys that start at the FFA1 key. Two static properties
 * likewise read and cache matching wait times on first use. The remaining methods map a slot type
 * to an index order for other players' slots, cap attacked-block counts, and pick team colours.
 */
using UnityEngine;
using STEnums;

public class GameSlotType 
{
	public enum SlotType
	{
		None = -1,

		FFA1 = 0,
		FFA2,
		FFA3,
		FFA4,

		Team4,

		Max,
	}
	/// <summary>
	/// Player count per slot type, indexed by (int)SlotType: FFA1 has 1 and Team4 has 4.
	/// </summary>
	public static int[] SlotCount = { 1, 2, 3, 4, 4 };

	public const int StagePVPTableSlotType_Tutorial01 = 100;
	public const int StagePVPTableSlotType_Tutorial02 = 101;

	private static GameSlotType m_inst = null;

	// 내 화면에는 하단 slot idx가 0으로 설정된다.
	// 다른 user의 화면에서는 하단 slot idx가 다를 수 있다.
	int[] GameOtherSlotIdx_FFA1		= new int[] {1, 0, 2};
	int[] GameOtherSlotIdx_FFA2		= new int[] {1, 0, 2};
	int[] GameOtherSlotIdx_FFA3		= new int[] {0, 1, 2};
	int[] GameOtherSlotIdx_FFA4		= new int[] {0, 1, 2};
	int[] GameOtherSlotIdx_Team4_MyTeamIdx_0	= new int[] {2, 0, 1};
	int[] GameOtherSlotIdx_Team4_MyTeamIdx_1	= new int[] {0, 1, 2};

	public static float[] SlotChangeAIWaitTime
	{
		get
		{
			if(m_slotChangeAIWaitTime == null)
			{
				m_slotChangeAIWaitTime = new float[(int)GameSlotType.SlotType.Max];
				for(int i=0; i<(int)(GameSlotType.SlotType.Max); ++i) 
				{
					// Reads one value per slot type from keys consecutive after MatchingTimeFFA1.
					// The array is built once and kept for later calls.
					m_slotChangeAIWaitTime[i] = CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.MatchingTimeFFA1 + i);
				}
			}
			return m_slotChangeAIWaitTime;
		}
	}
	static float[] m_slotChangeAIWaitTime = null;

	// PVP AI 에서 초보자수 받은 횟수 
	public static float[] SlotChangeAIWaitTimeBeginner
	{
		get
		{
			if(m_slotChangeAIWaitTimeBeginner == null)
			{
				// csv 에서 필요한 갯수가 몇갠줄알고 세팅을 csv 에세하는중..
				int BeginnerChangeTimeCount = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.MatchingChangeAITimeCount);
				m_slotChangeAIWaitTimeBeginner = new float[BeginnerChangeTimeCount];
				for(int i=0; i< BeginnerChangeTimeCount; ++i) 
				{
					m_slotChangeAIWaitTimeBeginner[i] = CSVManager.Inst.GetSystemValue((CSVSystemValue.Key)(CSVSystemValue.Key.MatchingChangeAITime1 + i));
				}
			}
			return m_slotChangeAIWaitTimeBeginner;
		}
	}
	static float[] m_slotChangeAIWaitTimeBeginner = null;

	// targetSlotType
	public int[] GetGameOtherSlotIdx(SlotType slotType, int mySelfTeamIdx)
	{
		switch(slotType)
		{
		case SlotType.FFA1:		return GameOtherSlotIdx_FFA1;
		case SlotType.FFA2:		return GameOtherSlotIdx_FFA2;
		case SlotType.FFA3:		return GameOtherSlotIdx_FFA3;
		case SlotType.FFA4:		return GameOtherSlotIdx_FFA4;
		case SlotType.Team4:
			if(mySelfTeamIdx == 0)		return GameOtherSlotIdx_Team4_MyTeamIdx_0;
			else 						return GameOtherSlotIdx_Team4_MyTeamIdx_1;
		}
		return null;
	}

	GameSlotType()
	{
		LoadSettingValue();
	}
	
	public static GameSlotType Inst
	{
		get 
		{ 
			if(m_inst==null) 
			{
				m_inst = new GameSlotType();
			}
			return m_inst;
		}
	}

	int[] m_attackedBlockInitDurationPercent = new int[(int)SlotType.Max];			// 맞는 블럭 출발 시간 간격
	int[] m_destroyAttackedBlockMulti = new int[(int)SlotType.Max];					// 공격으로 파괴되는 블럭 수 배율

	void LoadSettingValue() 
	{
		for(int i=0; i<(int)(SlotType.Max); ++i) 
		{
			// The key arithmetic needs the FFA1-through-Team4 keys to sit adjacent in the same
			// order as SlotType.
			int key = (int)(CSVSystemValue.Key.GameAttackedBlockSpawnPercent_FFA1 + i);
			int value = (int)CSVManager.Inst.GetSystemValue((CSVSystemValue.Key)key);
			m_attackedBlockInitDurationPercent[i] = value;
		}

		for(int i=0; i<(int)(SlotType.Max); ++i) 
		{
			int key = (int)(CSVSystemValue.Key.GlobalAttackRatio_FFA1 + i);
			int value = (int)CSVManager.Inst.GetSystemValue((CSVSystemValue.Key)key);
			m_destroyAttackedBlockMulti[i] = value;
		}
	}

	public int GetAttackedBlockCountByCombo(SlotType slotType, int combo) 
	{
		return CSVManager.Inst.GetComboToBlockCount(slotType, combo);
	}

	public Vector2 GetDiscountForDestroyAttackedBlock(int attackedCount, int attackAllCount) 
	{
		return GetDiscountForDestroyAttackedBlock(GameStage.Inst.slotType, attackedCount, attackAllCount);
	}

	Vector2 GetDiscountForDestroyAttackedBlock(SlotType slotType, int attackedCount, int attackAllCount) 
	{
		Vector2 result = Vector2.zero;
		int multi = m_destroyAttackedBlockMulti[(int)slotType];
		// A zero ratio is logged and treated as 1, so the division below stays valid.
		if(multi == 0) {
			Debug.LogError("[GameSession] Error m_destroyAttackedBlockMulti, Multi=0 SlotType : " + slotType);
			multi = 1; 
		}
		// stat is the number of attacks needed to cover attackedCount at multi blocks each,
		// rounded up. If attackAllCount covers stat, the result is (attackedCount, stat);
		// otherwise it is capped at (attackAllCount × multi, attackAllCount). With multi 3 and
		// attackedCount 10, stat is 4: attackAllCount 5 gives (10, 4) and attackAllCount 2 gives
		// (6, 2).
		int stat = Mathf.CeilToInt(1.0f * attackedCount / multi);
		if(attackAllCount >= stat) {
			result.x = attackedCount;
			result.y = stat;
		} else {
			result.x = attackAllCount * multi;
			result.y = attackAllCount;
		}
		return result;
	}

	public int GetAttackedBlockInitDurationPercent() 
	{
		// Reads the value for the current stage's slot type.
		return m_attackedBlockInitDurationPercent[(int)GameStage.Inst.slotType];
	}

	public Color GetTeamColor(SlotType slotType, int teamIdx) 
	{
		// Only Team4 indexes teamColor by teamIdx; every FFA type shares FFAColor.
		if(slotType == SlotType.Team4) {
			return ColorManager.Inst.teamColor[teamIdx];
		} 
		return ColorManager.Inst.FFAColor;
	}
}
