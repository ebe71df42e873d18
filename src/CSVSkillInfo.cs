/*
 * Describes one skill row and resolves its assets and per-level data. The two prefab getters load
 * through ResourceManager on first read and cache the result. LoadLevelInfo must fill m_levelInfo
 * before levelMax or GetParam is read, because both index that array and it starts null.
 */
using UnityEngine;


public class CSVSkillInfo
{
    public int       key        = 0;
    public int       shopOrder  = 0;
    public int       nameKey    = 0;
    public int       statKey    = 0;

    private SecInt   m_skillType    = new SecInt( -1 );    public int   skillType      { get { return ( int )m_skillType.Data; }   set { m_skillType.Data    = value; }   }
    private SecInt   m_grade        = new SecInt( -1 );    public int   grade          { get { return ( int )m_grade.Data;     }   set { m_grade.Data      = value; }   }
    private SecInt   m_specialType  = new SecInt( -1 );    public int   specialType    { get { return ( int )m_specialType.Data; } set { m_specialType.Data = value; } }

    /// <summary>
    /// Any specialType other than 0 counts as locked, including the -1 default.
    /// </summary>
    public  bool   isLockedInStageMode  { get { return ( specialType != 0 ); }    }

    public string iconName          = string.Empty;
    /// <summary>
    /// iconNameDisable appends "_lock" to the icon name, so an icon named "fire" gives "fire_lock".
    /// </summary>
    public int    iconAtlasIdx      = 0;      public string   iconNameDisable { get { return string.Format( "{0}_lock", iconName ); } }
    public string previewURL        = string.Empty;
    public string previewURLChina   = string.Empty;

    /// <summary>
    /// The prefab fallbacks index this array by grade, so grade 1 gives prefab number 14.
    /// </summary>
    private int[]  TestPrefabDummy = {2,14,19,2};

    private GameObject  m_prefabInfoCut = null; // 뽑기결과 등을 표시하는 프리팹
    private GameObject  m_prefabGameCut = null; // 인게임 배치 씬 프리팹

    private CSVSkillLevelInfo[] m_levelInfo = null;

    public UIAtlas  iconAtlas       { get { return AtlasManager.Inst.skillIcons[iconAtlasIdx];    } }
    public GameObject   prefabInfoCut   
    {
        get {
            // The load runs only while the cache is null: after one success, later reads return
            // the cached object, and if both loads fail the next read tries again.
            if( m_prefabInfoCut == null )
            {
                // {0:00} pads the number to two digits, so skillType 3 gives
                // "Prefabs/Skill/SkillInfoCut03".
                string      prefabPath  = string.Format( "Prefabs/Skill/SkillInfoCut{0:00}", skillType );
                m_prefabInfoCut         = ResourceManager.Inst.LoadResource( prefabPath, typeof( GameObject ) ) as GameObject;

                // When no prefab exists for this skillType, the load is retried with the number
                // that TestPrefabDummy holds for this grade.
                if( m_prefabInfoCut == null )
                {
                    prefabPath          = string.Format( "Prefabs/Skill/SkillInfoCut{0:00}", TestPrefabDummy[ grade ] );
                    m_prefabInfoCut     = ResourceManager.Inst.LoadResource( prefabPath, typeof( GameObject ) ) as GameObject;
                }
            }

            return m_prefabInfoCut;
        }
    }
    public GameObject   prefabGameCut   
    {
        get { 
            // Uses the same lazy load, cache and fallback as prefabInfoCut, with GameCut prefab
            // names.
            if( m_prefabGameCut == null )
            {
                string      prefabPath  = string.Format( "Prefabs/Skill/GameCut{0:00}", skillType );
                m_prefabGameCut         = ResourceManager.Inst.LoadResource( prefabPath, typeof( GameObject ) ) as GameObject;

                if( m_prefabGameCut == null )
                {
                    prefabPath          = string.Format( "Prefabs/Skill/GameCut{0:00}", TestPrefabDummy[ grade ] );
                    m_prefabGameCut     = ResourceManager.Inst.LoadResource( prefabPath, typeof( GameObject ) ) as GameObject;
                }
            }

            return m_prefabGameCut;
        }
    }

    public int  levelMax    { get { return m_levelInfo[0].levelMax;    } }

    public void LoadLevelInfo()
    {
        CSVSkillLevelInfo   tableLevel  = null;
        // Level 1's row supplies levelMax, which sizes the array; skillType 3 gives key 31.
        int                 key         = CSVSkillLevelInfo.GetKey( skillType, 1 );
        if( CSVManager.Inst.skillLevelInfo.TryGetValue( key, out tableLevel ) == false )
        {
            Debug.LogError( "[CSVSkillInfo] Invalid SkillLevelInfo Key:" + key );
            return;
        }

        m_levelInfo = new CSVSkillLevelInfo[tableLevel.levelMax];

        for( int levelIdx = 0; levelIdx < tableLevel.levelMax; ++levelIdx )
        {
            int  level  = levelIdx + 1;
            key         = CSVSkillLevelInfo.GetKey( skillType, level );
            // Each level's row goes to index level-1; a missing key logs an error and stops,
            // leaving the later entries null.
            if( CSVManager.Inst.skillLevelInfo.TryGetValue( key, out m_levelInfo[levelIdx] ) == false )
            {
                Debug.LogError( "[CSVSkillInfo] Invalid SkillLevelInfo Key:" + key );
                return;
            }
        }
    }

    public SecInt[] GetParam( int level )
    {
        // Levels are 1-based; an out-of-range level is logged and then falls back to level 1's
        // params.
        int idx = level - 1;

        if( idx < 0 || idx >= m_levelInfo.Length )
        {
            Debug.LogError( "[CSVSkillInfo] Invalid Level:" + level );
            idx     = 0;
        }

        return m_levelInfo[idx].param;
    }

    public static int GetKey( int skillType )
    {
        return skillType;
    }
}
