/*
 * Fills an NGUI widget from the shared localization table, using a key plus up to six format
 * arguments. A label gets the text, or its parent UIInput's default text if it is that input's
 * label; a sprite gets the text as its sprite name. The last language applied is remembered, so an
 * "OnLocalize" broadcast refreshes only widgets that are out of date.
 */
using UnityEngine;

public class ExLocalize : MonoBehaviour
{
	//-------------------------------------------------------
	// Inspector

	/// <summary>
	/// Key whose value will replace the content of this label.
	/// </summary>

	public string m_key;

	//-------------------------------------------------------
	// Member

	// Parameter
	private static int ParamMax = 6;
	private object[] m_param = new object[ParamMax];

	ExLocalization.Language	m_language;
	bool					m_started;

	//-------------------------------------------------------
	// Method

	void OnLocalize (ExLocalization loc)
	{
		// Skips the work when this widget already shows the current language.
		if (m_language != loc.CurrentLanguage)
		{
			Localize();
		}
	}

	void OnEnable()
	{
		// Before Start runs, OnEnable leaves the work to Start; afterwards every re-enable
		// refreshes the widget.
		if (m_started && ExLocalization.Instance != null)
		{
			Localize();
		}
	}

	void Start ()
	{
		m_started = true;

		if (ExLocalization.Instance != null)
		{
			Localize();
		}
	}

	public void Localize ()
	{
		ExLocalization	loc				= ExLocalization.Instance;

		UIWidget		widget			= GetComponent<UIWidget>();
		UILabel			lbl				= widget as UILabel;
		UISprite		sp				= widget as UISprite;

		if(!string.IsNullOrEmpty(m_key))
		{
			string key = string.IsNullOrEmpty(m_key) ? string.Empty : loc.GetString(m_key);
			// The translated text is a format string over m_param: "Lv {0}" with 3 as the first
			// parameter gives "Lv 3". Unset parameters are null and format as empty, and a
			// placeholder above {5} makes string.Format throw.
			string final = string.Format(key, m_param);

			if (lbl != null)
			{
				UIInput	input	= NGUITools.FindInParents<UIInput>(lbl.gameObject);
				if (input != null && input.label == lbl)
				{
					input.defaultText = final;
				}
				else
				{
					lbl.text = final;
				}
			}
			else if(sp != null)
			{
				sp.spriteName = final;
			}
		}

		// Remember the language we're using
		m_language = loc.CurrentLanguage;
	}

	//-------------------------------------------------------
	public void SetKey(string key)
	{
		m_key = key;

		Localize();
	}

	//-------------------------------------------------------
	public void SetParam(object param00 , object param01 , object param02 , object param03 , object param04 ,object param05)
	{
		m_param[0] = param00;
		m_param[1] = param01;
		m_param[2] = param02;
		m_param[3] = param03;
		m_param[4] = param04;
		m_param[5] = param05;

		Localize();
	}
}
