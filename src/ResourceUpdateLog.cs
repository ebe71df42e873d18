/*
 * Collects the lines of the latest asset-bundle update in memory and echoes each one to the Unity
 * console.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Text log of the last asset-bundle update.
/// </summary>
public class ResourceUpdateLog
{
	static ResourceUpdateLog m_inst = null;
	public static ResourceUpdateLog Inst
	{
		get
		{
			if (m_inst == null) m_inst = new ResourceUpdateLog();
			return m_inst;
		}
	}

	/// <summary>
	/// Lines are kept in the order added and are never written to disk. ClearLog empties them.
	/// </summary>
	private List<string> m_log = new List<string>();

	public void ClearLog()
	{
		m_log.Clear();
	}

	public void AddLog(string log)
	{
		m_log.Add(log);
		Debug.Log("[ResourceUpdateLog] " + log);
	}
}
