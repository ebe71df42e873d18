/*
 * Gathers constants and lazily read CSV values for the block grid, the combo gauge and end-of-game
 * timings. The grid is 7 by 9 cells of 115 units with 7-unit gaps. ComboGaugeMax and
 * ComboGaugeStep are read from CSV on first access and then cached.
 */
using UnityEngine;
using STEnums;

public class GameValue 
{
	public const int BBTAN_BLOCK_COUNT_X = 7;
	public const int BBTAN_BLOCK_COUNT_Y = 9;

	public const int BBTAN_BLOCK_X_SIZE = 115;
	public const int BBTAN_BLOCK_Y_SIZE = 115;
	public const float BBTAN_BLOCK_X_START = 8.5f;		// block map의 왼쪽 위를 (0,0)으로 하고 Block Size 115의 중심의 첫 좌표
	public const float BBTAN_BLOCK_Y_START = 8.5f;
	public const int BBTAN_BLOCK_X_EMPTY = 7;	// x줄 만큼 blocklist 간격
	public const int BBTAN_BLOCK_Y_EMPTY = 7;

	/// <summary>
	/// Cell pitch includes the gap: 115 + 7 = 122 in each direction.
	/// </summary>
	public const int BBTAN_BLOCK_WIDTH = BBTAN_BLOCK_X_SIZE + BBTAN_BLOCK_X_EMPTY;
	public const int BBTAN_BLOCK_HEIGHT = BBTAN_BLOCK_Y_SIZE + BBTAN_BLOCK_Y_EMPTY;

	public const float BBTAN_MAP_WIDTH = 864f;
	public const float BBTAN_MAP_HEIGHT = 1108f;

	public static int ComboGaugeMax
	{
		get
		{
			// -1 marks the value as not yet read; a CSV value of -1 would therefore be re-read on
			// every access.
			if(_comboGaugeMax == -1)
			{
				_comboGaugeMax = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.ComboGaugeMax);
			}
			return _comboGaugeMax;
		}
	}
	static int _comboGaugeMax = -1;

	public static int[] ComboGaugeStep 
	{
		get 
		{
			if(_comboGaugeStep == null) 
			{
				// Three entries, matching ComboGaugeStepMax, read from keys consecutive after
				// ComboGaugeStep1.
				_comboGaugeStep = new int[3];
				for(int i=0; i<_comboGaugeStep.Length; ++i) 
				{
					_comboGaugeStep[i] = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.ComboGaugeStep1 + i);
				}
			}
			return _comboGaugeStep;
		}
	}
	static int[] _comboGaugeStep = null;

	/// <summary>
	/// Returns the first step whose threshold is at least count, or 3 when count exceeds all three.
	/// Results therefore range from 0 to ComboGaugeStepMax. With thresholds 10, 20 and 30, count 15
	/// gives 1 and count 31 gives 3.
	/// </summary>
	public static int GetComboGaugeStep(int count)
	{
		for(int i=0; i<(int)(GameValue.ComboGaugeStepMax); ++i)
		{
			if(count <= ComboGaugeStep[i]) 
			{
				return i;
			}
		}
		return (int)(GameValue.ComboGaugeStepMax);
	}

	public static int GetAttackedBlockCountByCombo(GameSlotType.SlotType slotType, int combo)
	{
		return CSVManager.Inst.GetComboToBlockCount(slotType, combo);
	}



	/**********   Game One Two   Start   **********/
	public const int GameSessionUserMin = 1;
	public const int GameSessionUserMax = 4;

	public const int GameWinRank = 1;

	public const int GameTeamLoseRank = 2;


	/**********   Game Update Speed   Start   **********/
	public const int ComboGaugeStepMax = 3;
	/**********   Game Update Speed   End   **********/



	/**********   Game Close Shutter   Start   **********/
	public const float GameLoseCloseShutterWaitTime = 0.3f;
	public const float GameLoseCloseShutterEffectTime = 0.25f;

	public const float GameLoseCloseLastTimeScale = 0.33f;
	public const float GameLoseCloseLastLoseArrowWaitTime = 0.5f;


	public const float GameWinLoseAfterCloseShutterWaitTime = 0.5f;

	/// <summary>
	/// Sized by ComboGaugeStepMax, with one icon name for each gauge step index from 0 to 2.
	/// </summary>
	public static string[] ComboIconStep = new string[ComboGaugeStepMax]
	{
		"indicator_attack_x1", "indicator_attack_x2", "indicator_attack_x3"
	};
	/**********   Game Close Shutter   End   **********/
}
