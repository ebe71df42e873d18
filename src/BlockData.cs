/// <summary>
/// Holds a block key, start duration and six int parameters; Copy overwrites them from another
/// instance, copying array elements into the existing array.
/// </summary>
public class BlockData
{
    public int blockInfoKey;
    public int initDuration;
    public int[] param;

    public BlockData()
    {
        param = new int[6];
    }

    public void Copy(BlockData data)
    {
        blockInfoKey = data.blockInfoKey;
        initDuration = data.initDuration;

        for (int Loop = 0; Loop < 6; ++Loop)
        {
            param[Loop] = data.param[Loop];
        }
    }
}
