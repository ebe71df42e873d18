/*
 * Scene singleton that exposes two UIAtlas arrays, game backgrounds and skill icons, set in the
 * inspector and returned through read-only properties.
 */
using UnityEngine;

public class AtlasManager : MonoBehaviour 
{
	public UIAtlas[] m_gameBgs;
	public UIAtlas[] m_skillIcons;


	static AtlasManager m_inst = null;
	public static AtlasManager Inst
	{
		get
		{
			// Found lazily by the GameObject name "AtlasManager"; if no such object exists, Find
			// returns null and the GetComponent call throws.
			if (m_inst == null)
			{
				GameObject go = GameObject.Find("AtlasManager");
				m_inst = go.GetComponent<AtlasManager>();
			}

			return m_inst;
		}
	}

	public UIAtlas[] gameBgs
	{
		get
		{
			return m_gameBgs;
		}
	}

	public UIAtlas[] skillIcons
	{
		get
		{
			return m_skillIcons;
		}
	}
}
