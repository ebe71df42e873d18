/*
 * Effect row that maps a key to a prefab name and loads that prefab from "Prefabs/" on first use.
 */
using UnityEngine;

public class CSVEffectInfo
{
    public int key;
    public string prefabName = string.Empty;

    private GameObject m_prefab = null;
    /// <summary>
    /// Returns null for an empty name, and logs and returns null when loading fails. Only a
    /// successful load is cached, so a failed load is attempted again on the next read.
    /// </summary>
    public GameObject prefab
    {
        get
        {
            if (m_prefab == null && prefabName.Length > 0)
            {
                string resourcePath = "Prefabs/" + prefabName;
                GameObject obj = ResourceManager.Inst.LoadResource(resourcePath, typeof(GameObject)) as GameObject;
                if (obj == null)
                {
                    Debug.LogError("[CSV] LoadEffectInfo, invaild prefab : " + resourcePath);
                    return null;
                }

                m_prefab = obj;
            }

            return m_prefab;
        }
    }

}
