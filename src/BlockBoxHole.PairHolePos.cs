using UnityEngine;
using System.Collections.Generic;

public partial class BlockBoxHole
{
	/// <summary>
	/// Finds a blank cell for the pair hole. YMinMax: a random blank cell in rows param00..param01;
	/// XYPos: the cell (param00, param01), only if it is blank.
	/// </summary>
	public static bool TryGetPairHolePos(BlockList blockList, int posType, int param00, int param01, out Vector2 posInBlockList)
	{
		posInBlockList = Vector2.zero;
		List<Vector2> list;
		if(posType == (int)TargetPosType.XYPos)
		{
			list = blockList.GetBlockBlankPosList(param00, param00, param01, param01);
		}
		else
		{
			list = blockList.GetBlockBlankPosList(0, GameValue.BBTAN_BLOCK_COUNT_X - 1, param00, param01);
		}
		if(list.Count == 0)
		{
			return false;
		}
		posInBlockList = list[Random.Range(0, list.Count)];
		return true;
	}
}
