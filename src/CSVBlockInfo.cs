using UnityEngine;

/// <summary>
/// One row of the block table. param holds the per-block values, such as the candidate keys of a
/// random box.
/// </summary>
public class CSVBlockInfo
{
	public const int ParamCount = 4;

	public int key;
	private SecInt m_blockType = new SecInt( 0 );	public int blockType { get { return m_blockType.Data; } set { m_blockType.Data = value; } }
	private SecInt m_blockIndex = new SecInt( 0 );	public int blockIndex { get { return m_blockIndex.Data; } set { m_blockIndex.Data = value; } }
	public int blockTextKey;
	public int demolitionManType;
	public SecInt[] param = new SecInt[ ParamCount ];
	public string prefabName = string.Empty;
	public string specialBgName = string.Empty;
	public string specialIconName = string.Empty;

	public CSVBlockInfo()
	{
		for( int i = 0; i < ParamCount; ++i )
		{
			param[i] = new SecInt( 0 );
		}
	}

	private GameObject m_prefab = null;
	public GameObject prefab
	{
		get
		{
			// Loaded on first use and cached; a failed load is retried on the next access. A blank
			// block has no prefab name and no prefab.
			if( m_prefab == null && prefabName.Length > 0 )
			{
				m_prefab = ResourceManager.Inst.LoadResource( "Prefabs/Block/" + prefabName, typeof( GameObject ) ) as GameObject;
				if( m_prefab == null )
				{
					Debug.LogError( "[CSV] CSVBlockInfo, invalid prefab : " + prefabName );
				}
			}
			return m_prefab;
		}
	}
}
