/*
 * One button in the language list. Its label key is the English-name key plus the language's enum
 * value, so language names must sit at consecutive keys; for example, if that key parses to K,
 * enum value 2 uses K + 2. Every frame the background switches to the disabled look for the
 * current language, and a click sets the language and calls the popup's OnClickedOk.
 */
using UnityEngine;

public class LanguageItem : MonoBehaviour
{	
	public GameObject m_goBgEnable;
	public GameObject m_goBgDisable;
	
	public UILabel[] m_goLanguage;
	
	private ExLocalization.Language m_lang;
	private LanguagePopup m_popup = null;
	
	private string TextKey_LangEnglish = Const.StringKey(900);

	public int renderHeight{ get { return m_goBgEnable.GetComponent<UISprite>().height; } }
	
	public void Init(ExLocalization.Language lang,LanguagePopup popup)
	{
		m_lang = lang;
		m_popup = popup;
		
		int index = TextKey_LangEnglish.ToInt() + (int)lang;
		
		for(int i=0; i < m_goLanguage.Length; i++)
		{
			m_goLanguage[i].SetKey(index.ToString());
		}
		
		UpdateUI();
	}

	void LateUpdate()
	{
		UpdateUI();
	}
	
	void UpdateUI()
	{
		m_goBgEnable.SetActive(!(m_lang == ExLocalization.Instance.CurrentLanguage));
		m_goBgDisable.SetActive(m_lang == ExLocalization.Instance.CurrentLanguage);
	}
	
	public void OnClicked()
	{
		ExLocalization.Instance.SetLanguage(m_lang);
		
		m_popup.OnClickedOk();
	}
}
