/*
 * Collects candy jelly boxes that share one jelly index; the group counts as initialised once Init
 * has set an index other than -1.
 */
using UnityEngine;

public class CandyJellyGroup
{
	private int m_jellyIdx = -1;
	private System.Collections.Generic.List<BlockBoxCandyJelly> m_list = new System.Collections.Generic.List<BlockBoxCandyJelly>();

	public int jellyIdx { get { return m_jellyIdx; } }
	public System.Collections.Generic.List<BlockBoxCandyJelly> list { get { return m_list; } }

	public void Init(int jellyIdx)
	{
		m_jellyIdx = jellyIdx;
	}

	public void Add(BlockBoxCandyJelly candyJelly)
	{
		list.Add(candyJelly);
	}

	public bool IsInit()
	{
		return (m_jellyIdx == -1)? false: true;
	}

	public override string ToString()
	{
		return string.Format("[CandyJellyGroup] jellyIdx:{0} list.Count:{1}", m_jellyIdx, m_list.Count);
	}
}
