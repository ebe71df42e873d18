/*
 * Loads a word list from the Filter/filter_words resource, one entry per non-empty line, and
 * checks or masks text against it. Instance reuses any FilterText in the scene or creates one, and
 * makes sure the list is loaded. Matching runs on a lower-cased copy of the input, so entries
 * match only as they are stored. Masking writes one ♡ for each character of each match.
 */
using UnityEngine;
using System.Collections.Generic;

public class FilterText : MonoBehaviour
{
    static FilterText m_instance = null;
    
    /// <summary>
    /// Set before reading the asset, so Load runs at most once per instance.
    /// </summary>
    private bool m_isLoad = false;

    //해당 내용은 보지마시오.
    private List<string> m_filterText = new List<string>();

    const string FilterChangeWord = "♡";

    public static FilterText Instance
    {
        get
        {
            // The lookup tries a scene object first and creates a new GameObject only when none
            // exists.
            if (m_instance == null)
            {
                m_instance = FindObjectOfType(typeof(FilterText)) as FilterText;
                if (m_instance == null)
                {
                    GameObject go = new GameObject("FilterText");
                    m_instance = go.AddComponent<FilterText>();
                }
            }
            
            if (!m_instance.isLoad)
            {
                m_instance.Load();
            }
            return m_instance;
        }
    }

    public bool isLoad
    {
        get { return m_isLoad; }
    }

    void Awake()
    {
        // The first instance to wake becomes the static instance, but each instance loads its own
        // list.
        if (m_instance == null)
            m_instance = this;

        Load();          
    }

    private void Load()
    {
        if (m_isLoad)
            return;

        m_isLoad = true;

        string path = string.Format("Filter/filter_words");
        TextAsset asset = ResourceManager.Inst.LoadResource(path, typeof(TextAsset)) as TextAsset;

        if (asset == null)
            Debug.LogError("[ExLocalization] FilterText Path Error : " + path);

        // Entries are split on '\n' only, and empty lines are skipped.
        string[] lines = asset.text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            if (string.IsNullOrEmpty(lines[i]))
                continue;

            m_filterText.Add(lines[i]);
        }
    }

    void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    public bool IsHasFilterText(string text)
    {
        // Returns at the first entry found anywhere inside the text.
        string tmpText = text.ToLower();

        for (int i = 0; i < m_filterText.Count; i++)
        {
            if (tmpText.Contains(m_filterText[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 욕설/비속어가 포함되어 있다면, 해당 단어를 딴 글자로 치환합니다.
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public string ChangeFillterText(string text)
    {
        string tmpText = text.ToLower();
        string result = text;

        for (int i = 0; i < m_filterText.Count; i++)
        {
            if (tmpText.Contains(m_filterText[i]))
            {
                // The first match is replaced, and i-- checks the same word again; for example,
                // "abab" with entry "ab" becomes "♡♡♡♡" after two passes.
                int idx = tmpText.IndexOf(m_filterText[i], 0);
                int count = m_filterText[i].Length;

                tmpText = tmpText.Remove(idx, count);
                // Both strings are edited at the same index so they stay aligned for the next
                // search.
                text = text.Remove(idx, count);
                string blank = string.Empty;

                for (int n = 0; n < count; n++)
                {
                    blank += FilterChangeWord;
                }

                tmpText = tmpText.Insert(idx, blank);
                text = text.Insert(idx, blank);

                result = text;

                i--;
            }
        }
        
        // Returns the input unchanged when nothing matches.
        return result;
    }
}
