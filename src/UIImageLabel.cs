/*
 * Lays out a string as a row of UIImageChar objects instantiated from m_prefab under m_parent,
 * spaced by glyph width plus m_margin and shifted by m_pivot. The objects are pooled: SetText adds
 * objects only when the text grows and hides the surplus. Awake or Reset destroys every
 * UIImageChar under the parent to start from an empty pool.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UIImageLabel : MonoBehaviour 
{
	public GameObject m_parent = null;
	public GameObject m_prefab = null;
	public int m_depth = 0;

	public enum Pivot
	{
		Left,
		Center,
		Right
	}

	public Pivot m_pivot = Pivot.Center;
	public Color m_color = Color.white;
	public Color m_outlineColor = Color.white;
	public Color m_outline02Color = Color.white;

	public string m_text = string.Empty;
	private string m_lastText = string.Empty;

	public int m_margin = 0;
	public bool m_outline = false;
	public bool m_outline02 = false;

	public bool m_reset = false;

	private float m_width = 0;
	private List<UIImageChar> m_words = new List<UIImageChar>();

	/// <summary>
	/// Lays the text out again only when it differs from the last laid-out text, while the colour
	/// setters below always do.
	/// </summary>
	public string text
	{
		get { return m_text; }
		set 
		{ 
			m_text = value;
			if(m_lastText != m_text)
			{
				SetText(m_text);
			}
		}
	}

	public Pivot pivot { get { return m_pivot; } }

	public Color outlineColor { set { m_outlineColor = value; SetText(m_text); } }
	public Color outline02Color { set { m_outline02Color = value; SetText(m_text); } }

	public float width { get { return m_width; } }

	void Awake()
	{
		Reset();
	}

	void Reset()
	{
		m_text = string.Empty;
		m_lastText = string.Empty;

		m_width = 0f;

		for(int i = 0 ; i < m_words.Count ; ++i)
		{
			NGUITools.DestroyImmediate(m_words[i].gameObject);
		}
		m_words.Clear();

		UIImageChar[] components = m_parent.GetComponentsInChildren<UIImageChar>();
		for(int i = 0 ; i < components.Length ; ++i)
		{
			NGUITools.DestroyImmediate(components[i].gameObject);
		}
	}
	
	public void SetText(string text)
	{
		m_text = text;
		m_lastText = text;

		// Negative when the text got shorter, so nothing is added and the pool never shrinks.
		int wordCount = text.Length - m_words.Count;
		for(int i = 0 ; i < wordCount ; ++i)
		{
			GameObject go = NGUITools.AddChild(m_parent, m_prefab);
			NGUITools.SetLayer(go, m_parent.layer);
			m_words.Add(go.GetComponent<UIImageChar>());
		}

		// Each glyph adds its width plus margin, then one trailing margin is removed: widths 20
		// and 18 with margin 2 give 22 + 20 - 2 = 40. Empty text would leave minus the margin,
		// hence the clamp at zero.
		m_width = 0f;
		for(int i = 0 ; i < m_text.Length ; ++i)
		{
			m_width += m_words[i].GetWidth(m_text[i]) + m_margin;
		}
		m_width -= m_margin;
		if(m_width < 0f) m_width = 0f;

		Vector3 word_pos = new Vector3();

		// In that example Center starts at -20, so '1' sits at -20 and '2' at 2, and the row ends
		// at 20.
		switch(m_pivot)
		{
		case Pivot.Left:		word_pos.x = 0; break;
		case Pivot.Center:		word_pos.x -= width / 2; break;
		case Pivot.Right:		word_pos.x -= width; break;
		}

		for(int i = 0 ; i < m_words.Count ; ++i)
		{
			if(i < m_text.Length)
			{
				m_words[i].Set(m_depth, m_text[i], m_color, m_outline, m_outlineColor, m_outline02, m_outline02Color);
				m_words[i].gameObject.transform.localPosition = word_pos;
				m_words[i].gameObject.SetActive(true);
				
				word_pos.x += m_words[i].GetWidth(m_text[i]) + m_margin;
			}
			else
			{
				m_words[i].gameObject.SetActive(false);
			}
		}
	}

	public void SetColor(Color text, Color outline, Color outline02)
	{
		m_color = text;
		m_outlineColor = outline;
		m_outline02Color = outline02;
		SetText(m_text);
	}
}
