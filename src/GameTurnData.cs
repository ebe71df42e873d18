/*
 * Holds one turn's state: counters, the ball start position, a 9×7 block grid and three skill-used
 * flags. Copy overwrites this instance from another in place, copying into its existing BlockData
 * objects rather than replacing them.
 */
using UnityEngine;

public class GameTurnData 
{
	public int turn;
	public int blockMapLineIdx;
	public int userDataCoin;
	public int boxCount;
	public int boxDestroyCount;
	public Vector2 ballStartPos = Vector2.zero;
	/// <summary>
	/// Indexed [y, x], rows first. The constructor fills every cell so that Copy can call into each
	/// one.
	/// </summary>
	public BlockData[,] blockDataList = new BlockData[GameValue.BBTAN_BLOCK_COUNT_Y, GameValue.BBTAN_BLOCK_COUNT_X];
	public bool[] skillUsed = new bool[3];

	public GameTurnData()
	{
		for(int y=0; y<GameValue.BBTAN_BLOCK_COUNT_Y; ++y)
		{
			for(int x=0; x<GameValue.BBTAN_BLOCK_COUNT_X; ++x)
			{
				blockDataList[y, x] = new BlockData();
			}
		}
	}

	public void Copy(GameTurnData data)
	{
		turn = data.turn;
		blockMapLineIdx = data.blockMapLineIdx;
		userDataCoin = data.userDataCoin;
		boxCount = data.boxCount;
		boxDestroyCount = data.boxDestroyCount;
		ballStartPos.x = data.ballStartPos.x;
		ballStartPos.y = data.ballStartPos.y;

		for(int y=0; y<GameValue.BBTAN_BLOCK_COUNT_Y; ++y)
		{
			for(int x=0; x<GameValue.BBTAN_BLOCK_COUNT_X; ++x)
			{
				blockDataList[y, x].Copy(data.blockDataList[y, x]);
			}
		}

		// Three matches the length of skillUsed.
		for(int i=0; i<3; ++i)
		{
			skillUsed[i] = data.skillUsed[i];
		}
	}

	/// <summary>
	/// Only turn and blockMapLineIdx are reset; coin, box counts, the grid and the skill flags keep
	/// their values.
	/// </summary>
	public void Reset()
	{
		turn = 0;
		blockMapLineIdx = -1;
	}

	public override string ToString()
	{
		return string.Format("turn={0}, blockMapLineIdx={1}, userDataCoin={2}, boxCount={3}, boxDestroyCount={4}, skillUsed[0]={5}, skillUsed[1]={6}, skillUsed[2]={7}",
			turn, blockMapLineIdx, userDataCoin, boxCount, boxDestroyCount, skillUsed[0], skillUsed[1], skillUsed[2]);
	}
}
