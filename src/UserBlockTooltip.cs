/*
 * Tracks how many times each block tooltip has been used, keyed by block text key. Load builds one
 * BlockTooltip per distinct key from the block table, skipping null rows and key -1, and reads
 * each use count from SecurityPlayerPrefs; Save writes the counts back under the same key names. A
 * tooltip counts as used once its count reaches m_tooltipCount, and a key not in the list also
 * counts as used.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockTooltip
{
    private int m_blockTextKey = 0;
    /// <summary>
    /// A use count rather than a flag; AddUsed increments it.
    /// </summary>
    private int m_isUsed = 0;

    public BlockTooltip()
    {
        Reset();
    }

    public int blockTextKey { get { return m_blockTextKey; } set { m_blockTextKey = value; } }
    public int isUsed { get { return m_isUsed; } set { m_isUsed = value; } }

    private void Reset()
    {
        m_blockTextKey = 0;
        m_isUsed = 0;
    }

    public void Init(int blockTextKey, int isUsed)
    {
        m_blockTextKey = blockTextKey;
        m_isUsed = isUsed;
    }
}

public class UserBlockTooltip
{
    /// <summary>
    /// IsUsedToolTip returns true once a tooltip's count reaches this value.
    /// </summary>
    private int m_tooltipCount = 1;
    private List<BlockTooltip> m_blockTooltips = new List<BlockTooltip>();
    public List<BlockTooltip> blockTooltips { get { return m_blockTooltips; } }

    public void Load()
    {
        m_blockTooltips.Clear();

        foreach( var pair in CSVManager.Inst.blockInfo )
        {
            CSVBlockInfo csv = pair.Value;
            if (csv == null)
                continue;

            // Not Implementation Text -1
            if (csv.blockTextKey == -1)
                continue;

            // Block Text Key Duplicate
            if (IsDuplicate(csv.blockTextKey))
                continue;

            // The key name pads to two digits, so text key 7 gives "BlockToolTip_used07"; Save
            // uses the same format, and the two must stay in step.
            int isUsed = SecurityPlayerPrefs.GetInt(string.Format("BlockToolTip_used{0:00}", csv.blockTextKey), 0);

            BlockTooltip blockTooltip = new BlockTooltip();
            blockTooltip.Init(csv.blockTextKey, isUsed);

            m_blockTooltips.Add(blockTooltip);
        }
    }

    private bool IsDuplicate(int blockTextKey)
    {
        for (int i = 0; i < m_blockTooltips.Count; ++i)
        {
            if (m_blockTooltips[i].blockTextKey == blockTextKey)
                return true;
        }

        return false;
    }

    public void Save()
    {
        for (int i = 0; i < m_blockTooltips.Count; ++i)
        {
            SecurityPlayerPrefs.SetInt(string.Format("BlockToolTip_used{0:00}", m_blockTooltips[i].blockTextKey), m_blockTooltips[i].isUsed);
        }
    }

    /// <summary>
    /// Clears only the in-memory list; counts already stored in prefs are left as they are.
    /// </summary>
    public void Reset()
    {
        m_blockTooltips.Clear();
    }

    private int FindTooltip(int blockTextKey)
    {
        for (int i = 0; i < m_blockTooltips.Count; ++i)
        {
            if (m_blockTooltips[i].blockTextKey == blockTextKey)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Keys not in the list are ignored.
    /// </summary>
    public void AddUsed(int blockTextKey)
    {
        int index = FindTooltip(blockTextKey);
        if (index != -1)
            m_blockTooltips[index].isUsed++;
    }

    public bool IsUsedToolTip(int blockTextKey)
    {
        // Block이 없으면 실행되면 안된다..
        int index = FindTooltip(blockTextKey);
        if (index != -1)
        {
            if (m_blockTooltips[index].isUsed >= m_tooltipCount)
                return true;
            return false;
        }

        // A key that isn't in the list reports true.
        return true;
    }
}
