/*
 * Builds one LanguageItem per entry of m_language in Awake, in array order, and repositions the
 * grid only on the first Init, because the rows are never rebuilt afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

public class LanguagePopup : Popup
{
	public GameObject m_parent;
	public GameObject m_prefab;
	public UIGrid	  m_grid;

	private List<LanguageItem> m_languages = new List<LanguageItem>();
	
	private bool m_isFirst = true;
	
	/// <summary>
	/// Order here sets the row order in the grid; only languages listed here get a button.
	/// </summary>
	private ExLocalization.Language[] m_language =  new ExLocalization.Language[]
	{
		ExLocalization.Language.ChineseSimplified,
		ExLocalization.Language.English,
		ExLocalization.Language.Korean,
	};

	public override void Awake ()
	{
		base.Awake();
		
		for(int i=0; i < m_language.Length; i++)
		{
			GameObject goItem = NGUITools.AddChild(this.m_parent,this.m_prefab);
			LanguageItem script = goItem.GetComponent<LanguageItem>();
			
			script.Init(m_language[i],this);
			
			m_languages.Add(script);
		}
	}
	
	public override void Init (int panelDepth, PopupParam param)
	{
		base.Init (panelDepth, param);
		
		if(m_isFirst == true)
		{
			m_grid.Reposition();
			m_isFirst = false;
		}
	}
}
