/*
 * Describes one board cell: its block type, the CSV row it came from, a start duration and the
 * displayed Block, if any. A null CSV always yields Blank. Reset only clears the fields, while
 * Release also hands a shown block back to its list.
 */
using UnityEngine;

/// <summary>
/// Being a struct, each method changes only the instance it is called on; a copy read out of a
/// collection leaves the stored value untouched.
/// </summary>
public struct BlockInfo
{
    public Const.BlockType          blockType;
    public CSVBlockInfo             csvBlockInfo;
    public int                      initDuration;
    public Block                    block;

    public void Init(CSVBlockInfo csv, int duration)
    {
        if (csv == null)
        {
            blockType = Const.BlockType.Blank;
            csvBlockInfo = null;
            initDuration = duration;
            block = null;
            return;
        }

        blockType = (Const.BlockType)csv.blockType;
        csvBlockInfo = csv;
        initDuration = duration;
        block = null;
    }

    /// <summary>
    /// Unlike Init, this keeps initDuration and block, so a shown block stays attached while its
    /// type and CSV are swapped.
    /// </summary>
    public void SetBlockInfo(CSVBlockInfo csv)
    {
        if (csv == null)
        {
            blockType = Const.BlockType.Blank;
            csvBlockInfo = null;
            return;
        }

        csvBlockInfo = csv;
        blockType = (Const.BlockType)csv.blockType;
    }

    public GameObject GetBlockPrefab()
    {
        if (csvBlockInfo == null)
        {
            Debug.LogError("[BlockInfo] GetBlockPrefab Invalid csv : " + blockType);
            return null;
        }
        return csvBlockInfo.prefab;
    }

    // NOTE : 중지(대기) 상태로 두고 csv만 몇개 조합해서 교체할때 사용. Release부르면 안됨
    public void Reset()
    {
        blockType = Const.BlockType.Blank;
        csvBlockInfo = null;
        initDuration = 0;
        block = null;
    }

    // NOTE : 실제 화면에 표시되고 있는 상태에서 제거할때 사용
    public void Release()
    {
        if (block != null)
        {
            block.blockList.ReleaseBlock(block);
            block = null;
        }

        blockType = Const.BlockType.Blank;
        csvBlockInfo = null;
        initDuration = 0;
    }

    public override string ToString()
    {
        return string.Format("BlockInfo : {0}, {1}, {2}, {3}", blockType, csvBlockInfo, initDuration, block);
    }
}
