/*
 * Chooses the UI language and keeps one shared string table for it. The singleton first reads one
 * string TextAsset per language. It then restores the language saved under the "Language"
 * preference, or else uses the device's system language. SetLanguage saves the chosen language and
 * rebuilds ResourceStringInfo, which reads its file name back through Instance. It then broadcasts
 * "OnLocalize" so that ExLocalize components refresh. Toggling m_showKey at runtime rebuilds the
 * table so that every key maps to itself.
 */
using UnityEngine;
using System;

public class ExLocalization : MonoBehaviour
{
	public enum Language : int
	{
		Invalid = -1,
		English = 0,
		Korean,
		Japanese,
		ChineseSimplified,

		Max,
	}

	//-------------------------------------------------------
	// Static Define

	private static ExLocalization m_instance = null;

	/// <summary>
	/// Indexed by the Language value, so the array order must follow the enum order.
	/// </summary>
	public static string[]	LanguageCountryCode =
	{
		"us",	// Language.English
		"kr",	// Language.Korean
		"jp",	// Language.Japanese
		"cn",	// Language.ChineseSimplified
	};

	/// <summary>
	/// Saved under the "Language" preference and matched back by index when loading, so the order
	/// must also follow the enum.
	/// </summary>
	public static string[]	Language_PlayerPrefs =
	{
		"English",	// Language.English
		"Korean",	// Language.Korean
		"Japanese",	// Language.Japanese
		"ChineseS",	// Language.ChineseSimplified
	};

	//-------------------------------------------------------
	// Inspector

	public bool m_showKey = false;
	/// <summary>
	/// Holds the m_showKey value handled last, so LateUpdate can spot an Inspector toggle.
	/// </summary>
	private bool m_lastShowKey = false;

	//-------------------------------------------------------
	// Member

	private string[]	StringInfoFileName	= new string[]
	{
		// Language.English
		"StringInfo_Eng",
		
		// Language.Korean
		"StringInfo_Kor",

		// Language.Japanese
		"StringInfo_Jp",

		// Language.ChineseSimplified
		"StringInfo_Szh",
	};

	/// <summary>
	/// Stays Invalid until SetLanguage accepts a language whose TextAsset loaded.
	/// </summary>
	private Language			m_language	= Language.Invalid;

	private ResourceStringInfo	m_stringInfo	= new ResourceStringInfo();

	private TextAsset[]			m_LanguageTextAssets	= null;
	
	private bool				m_isLoad = false;

	//-------------------------------------------------------
	// Property

	// Instance
	public static ExLocalization Instance
	{
		get
		{
			// Couldn't find any Instance, so try in level
			if( m_instance == null )
			{
				// Reuses a component already in the scene; only when none exists does it create a
				// new GameObject for it.
				m_instance = FindObjectOfType(typeof(ExLocalization)) as ExLocalization;
				// Create if we couldn't find in level!
				if( m_instance == null )
				{
					GameObject tempObject = new GameObject("ExLocalization");
					m_instance = tempObject.AddComponent<ExLocalization>();
				}
			}
			
			// Forced Load
			if( !m_instance.isLoad )
			{
				m_instance.Load();
			}
			
			return m_instance;
		}
	}

	/// <summary>
	/// The input is lowercased and matched against LanguageCountryCode, so the index equals a
	/// Language value. For example, "KR" gives 1 (Korean), and an unknown code gives -1, matching
	/// Language.Invalid.
	/// </summary>
	public static int GetLangugaeCodeByCountryCode(string countryCode)
	{
		string code = countryCode.ToLower();
		for(int i = 0 ; i < LanguageCountryCode.Length ; ++i)
		{
			if(string.Compare(code , LanguageCountryCode[i]) == 0)
			{
				return i;
			}
		}

		return -1;
	}

	// CurrentLanguage
	public Language	CurrentLanguage
	{
		get { return m_language; }
	}

	public string CurrentStringInfoFileName
	{
		get { return StringInfoFileName[(int)m_language]; }
	}

	// isLoad
	public bool isLoad
	{
		get { return m_isLoad; }
	}

	//-------------------------------------------------------
	// Behaviour Method

	private void Awake()
	{
		// The first instance to wake becomes the singleton, but Load runs on every instance.
		if( m_instance == null )
		{
			m_instance = this;
		}

		Load();
	}

	void LateUpdate ()
	{
		if(m_lastShowKey != m_showKey)
		{
			// Rebuilds the table under the new m_showKey setting. Labels skip OnLocalize when
			// their stored language is unchanged, so the code then switches to a neighbouring
			// language and back to force them all to redraw.
			Load(m_LanguageTextAssets[(int)m_language]);

			int lang = (int)m_language;
			int tempLang = (int)m_language;
			// Picks the next language, or the previous one at the end of the enum. Korean (1)
			// gives 2; ChineseSimplified (3) gives min(3,4)=3, which equals lang, so it steps back
			// to 2.
			tempLang = Mathf.Min((int)Language.ChineseSimplified , tempLang + 1);
			
			if(lang == tempLang)
			{
				tempLang = Mathf.Max(0 , tempLang - 1);
			}

			SetLanguage((Language)tempLang);
			SetLanguage((Language)lang);

			m_lastShowKey = m_showKey;
		}
	}

	//-------------------------------------------------------
	// Method

	public void Reload()
	{
		m_LanguageTextAssets	= null;
		m_isLoad				= false;

		Load();

		// SetLanguage ignores a request for the current language, so m_language is cleared first
		// to force the table rebuild and the broadcast.
		Language	lang	= m_language;
		m_language			= Language.Invalid;
		SetLanguage(lang);
	}

	private void Load()
	{
		if(m_isLoad)
		{
			return;
		}

		// Set before SetLanguage runs because ResourceStringInfo.Load reaches Instance, and a
		// false flag there would re-enter Load.
		m_isLoad = true;

		if(Language_PlayerPrefs.Length != (int)Language.Max)
		{
			Debug.LogError("[ExLocalization] Language Name Length is Error!");
		}

		if(StringInfoFileName.Length != (int)Language.Max)
		{
			Debug.LogError("[ExLocalization] LanguageFile Name Length is Error!");
		}
		
		// 앱 실행되고 한번만 불러옴
		if(m_LanguageTextAssets == null)
		{
			m_LanguageTextAssets	= new TextAsset[(int)Language.Max];
			
			// Str file Load
			for(int i = 0 ; i < (int)Language.Max ; ++i)
			{
				string resPath = "String/" + StringInfoFileName[i];

				TextAsset asset = ResourceManager.Inst.LoadResource(resPath , typeof(TextAsset)) as TextAsset;
				// A missing file leaves a null slot, and SetLanguage then refuses that language.
				if(asset == null)
				{
					Debug.LogError("[ExLocalization] Invalid String File : " + resPath);
					continue;
				}

				m_LanguageTextAssets[(int)i]	= asset;
			}
			
			// A matching saved name wins and returns early, skipping the system-language choice.
			if(SecurityPlayerPrefs.HasKey("Language"))
			{
				string	language_Key	= SecurityPlayerPrefs.GetString("Language" , string.Empty);
				for(int i=0 ; i < (int)Language.Max ; ++i)
				{
					if(language_Key == Language_PlayerPrefs[i])
					{
						SetLanguage((Language)i);
						Debug.Log("[ExLocalization::Awake]PlayerPrefsLanguage : " + m_language);
						return;
					}
				}
			}
			// Load Last Language Type
			switch (UnityEngine.Application.systemLanguage)
			{
				case SystemLanguage.English:
					SetLanguage(Language.English);
					break;
				case SystemLanguage.Korean:
					SetLanguage(Language.Korean);
					break;
				case SystemLanguage.ChineseSimplified:
					SetLanguage(Language.ChineseSimplified);
					break;
				// Any other system language falls back to English.
				default:
					SetLanguage (Language.English);
					break;
			}

			Debug.Log("[ExLocalization::Awake]Unity Editor Load Start Language : " + m_language);
		}
	}

	private void OnDestroy()
	{
		if(m_instance == this)
		{
			m_instance = null;
		}
	}

	/// <summary>
	/// Rebuilds the table from CurrentStringInfoFileName, then notifies every UI object under
	/// UIRoot.
	/// </summary>
	private void Load(TextAsset asset)
	{
		ReloadStringInfo();
		
		UIRoot.Broadcast("OnLocalize", this);
	}

	private void ReloadStringInfo()
	{
		m_stringInfo.Reset();
		m_stringInfo.Load(m_showKey);
	}

	public string GetString(string key)
	{
		// A missing key returns the key itself, so untranslated text shows its key.
		if (m_stringInfo.Data.ContainsKey(key)) return m_stringInfo.Data[key];

		return key;
	}

	public void SetLanguage(Language language)
	{
		Debug.Log("[ExLocalization::CurrentLanguage] Language : " + m_language + " -> " + language);
		
		if(m_language == language)
		{
			return;
		}

		// Rejects Invalid and Max, so only real languages are used as indexes.
		if(language < Language.English || Language.Max <= language)
		{
			Debug.Log("[ExLocalization::CurrentLanguage] Set Fail! Invalid Language : " + language);
			return;
		}

		TextAsset lastLanguage =m_LanguageTextAssets[(int)language];
		if(lastLanguage == null)
		{
			Debug.Log("[ExLocalization::CurrentLanguage] Invalid TextAsset : " + language);
			return;
		}
		
		//결정된 언어를 저장/
		m_language = language;
			
		SecurityPlayerPrefs.SetString("Language" , Language_PlayerPrefs[(int)m_language]);
		SecurityPlayerPrefs.Save();
		Debug.Log("[ExLocalization::SetLanguage] Language " + m_language);
		
		Load (m_LanguageTextAssets[(int)m_language]);
	}
}
