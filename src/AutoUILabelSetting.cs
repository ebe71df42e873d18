using System;
using UnityEngine;

/// <summary>
/// UILabel 에 Font 를 셋팅하는 버튼임.
/// Atlas 단위로 변경됨에 따라 Font 데이터가 상실하게 됨.
/// </summary>
public class AutoUILabelSetting : MonoBehaviour
{
    public UIFont[] setedFont;
    public UIFont[] matchFont;
    
	void Start () 
    {
	}

	void Update () 
    {
	}

    /// <summary>
    /// Returns the font paired by position with the set font of the same name, or null when none
    /// matches.
    /// </summary>
    public UIFont GetMatchFont(string name)
    {
        int j = 0;
        for(int i=0; i<setedFont.Length;i++)
        {
            if (name.CompareTo(setedFont[i].name) == 0)
            {
                break;
            }

            j++;
        }

        if (j >= setedFont.Length)
        {
            Debug.LogWarning("[AutoUILabelSetting::GetmatchFont] Not Match Font : " + name);
            return null;
        }

        // matchFont needs at least as many entries as setedFont.
        return matchFont[j];
    }
}
