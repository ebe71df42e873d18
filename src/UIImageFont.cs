/*
 * Draws characters as atlas sprites instead of font glyphs. UIImageFont is a lazily built
 * singleton that maps each supported char to a sprite name. UIImageChar asks it for those names
 * and sizes its NGUI sprites from the atlas entry scaled by m_spriteScale. GetWidth and GetHeight
 * let a caller measure a char before placing it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIImageChar : MonoBehaviour
{
	public UISprite m_goSprite = null;
	public UISprite m_goSpriteOutline = null;
	public UISprite m_goSpriteOutline02 = null;
	public float m_spriteScale = 1f;

	/// <summary>
	/// Measures whatever sprite m_goSprite currently shows, so it reflects the last Set rather than
	/// a given char; the result is truncated, so 25 * 1.5 = 37.5 gives 37.
	/// </summary>
	public int width
	{
		get { return (int)(m_goSprite.GetAtlasSprite().width * m_spriteScale); }
	}
	public int height
	{
		get { return (int)(m_goSprite.GetAtlasSprite().height * m_spriteScale); }
	}

	/// <summary>
	/// Measures a char through the atlas of m_goSprite without changing the widget; a char with no
	/// mapping yields 0 and so adds nothing to a label's total width.
	/// </summary>
	public int GetWidth(char value)
	{
		string spriteName = UIImageFont.Inst.GetSpriteName(value);
		if(spriteName == string.Empty) return 0;

		UISpriteData sprite = m_goSprite.atlas.GetSprite(spriteName);
		return (int)(sprite.width * m_spriteScale);
	}
	public int GetHeight(char value)
	{
		string spriteName = UIImageFont.Inst.GetSpriteName(value);
		if(spriteName == string.Empty) return 0;

		UISpriteData sprite = m_goSprite.atlas.GetSprite(spriteName);
		return (int)(sprite.height * m_spriteScale);
	}

	/// <summary>
	/// Layers take consecutive depths from the given base, outline02 first: with depth 5 and both
	/// outlines on they get 5, 6 and 7, and with neither the main sprite gets 5, so the main glyph
	/// draws above its outlines. A disabled outline is hidden and takes no depth. The outer layer
	/// uses the "_outline" variant of the sprite name and the inner one "_strok", so the atlas
	/// needs those entries for each mapped char.
	/// </summary>
	public void Set(int depth, char value, Color color, bool outline, Color outlineColor, bool outline02, Color outlineColor02)
	{
		string spriteName = UIImageFont.Inst.GetSpriteName(value);

		if(m_goSpriteOutline02 != null)
		{
			if(outline02)
			{
				m_goSpriteOutline02.spriteName = string.Format("{0}_outline", spriteName);
				m_goSpriteOutline02.color = outlineColor;
				m_goSpriteOutline02.width = (int)(m_goSprite.atlas.GetSprite(m_goSpriteOutline02.spriteName).width * m_spriteScale);
				m_goSpriteOutline02.height = (int)(m_goSprite.atlas.GetSprite(m_goSpriteOutline02.spriteName).height * m_spriteScale);
				m_goSpriteOutline02.depth = depth++;
				m_goSpriteOutline02.gameObject.SetActive(true);
			}
			else
			{
				m_goSpriteOutline02.gameObject.SetActive(false);
			}
		}
		
		if(m_goSpriteOutline != null)
		{
			if(outline)
			{
				m_goSpriteOutline.spriteName = string.Format("{0}_strok", spriteName);
				m_goSpriteOutline.color = outlineColor;
				m_goSpriteOutline.width = (int)(m_goSprite.atlas.GetSprite(m_goSpriteOutline.spriteName).width * m_spriteScale);
				m_goSpriteOutline.height = (int)(m_goSprite.atlas.GetSprite(m_goSpriteOutline.spriteName).height * m_spriteScale);
				m_goSpriteOutline.depth = depth++;
				m_goSpriteOutline.gameObject.SetActive(true);
			}
			else
			{
				m_goSpriteOutline.gameObject.SetActive(false);
			}
		}
		
		if(m_goSprite != null)
		{
			m_goSprite.spriteName = spriteName;
			m_goSprite.color = color;
			m_goSprite.width = (int)(m_goSprite.atlas.GetSprite(spriteName).width * m_spriteScale);
			m_goSprite.height = (int)(m_goSprite.atlas.GetSprite(spriteName).height * m_spriteScale);
			m_goSprite.depth = depth++;
			m_goSprite.gameObject.SetActive(true);
		}
	}

}

/// <summary>
/// Serializable pair linking one char to the atlas sprite that draws it.
/// </summary>
[System.Serializable]
public class ImageCharInfo
{
	public char value;
	public string spriteName;

	public ImageCharInfo(char value, string spriteName)
	{
		this.value = value;
		this.spriteName = spriteName;
	}
}

public class UIImageFont
{
	private static UIImageFont m_inst = null;
	/// <summary>
	/// The first access builds the instance and its table, and every later call shares them.
	/// </summary>
	public static UIImageFont Inst
	{
		get 
		{ 
			if(m_inst == null)
			{
				m_inst = new UIImageFont();
				m_inst.Load();
			}
			return m_inst; 
		}
	}

	private List<ImageCharInfo> m_imageCharInfo = new List<ImageCharInfo>();
	private Dictionary<char, string> m_list = new Dictionary<char, string>();

	/// <summary>
	/// Supports only the ten digits. A repeated char keeps its first sprite, and later entries are
	/// logged and skipped rather than overwriting it.
	/// </summary>
	private void Load()
	{
		m_imageCharInfo.Add(new ImageCharInfo('0',	"indi_block_count_0"));
		m_imageCharInfo.Add(new ImageCharInfo('1',	"indi_block_count_1"));
		m_imageCharInfo.Add(new ImageCharInfo('2',	"indi_block_count_2"));
		m_imageCharInfo.Add(new ImageCharInfo('3',	"indi_block_count_3"));
		m_imageCharInfo.Add(new ImageCharInfo('4',	"indi_block_count_4"));
		m_imageCharInfo.Add(new ImageCharInfo('5',	"indi_block_count_5"));
		m_imageCharInfo.Add(new ImageCharInfo('6',	"indi_block_count_6"));
		m_imageCharInfo.Add(new ImageCharInfo('7',	"indi_block_count_7"));
		m_imageCharInfo.Add(new ImageCharInfo('8',	"indi_block_count_8"));
		m_imageCharInfo.Add(new ImageCharInfo('9',	"indi_block_count_9"));

		for(int i = 0 ; i < m_imageCharInfo.Count ; ++i)
		{
			if(m_list.ContainsKey(m_imageCharInfo[i].value))
			{
				Debug.LogError(string.Format("[UIImageFont] already has char in ImageCharInfo[{0}] : {1}", i, m_imageCharInfo[i].value));
				continue;
			}
			
			m_list.Add(m_imageCharInfo[i].value, m_imageCharInfo[i].spriteName);
		}
	}

	/// <summary>
	/// For a char not in the table it logs an error and returns string.Empty, which the measuring
	/// methods treat as zero size.
	/// </summary>
	public string GetSpriteName(char value)
	{
		string spriteName = string.Empty;
		if(m_list.TryGetValue(value, out spriteName))
		{
			return spriteName;
		}
		else
		{
			Debug.LogError("[UIImageFont] Invalid char : " + value);
			spriteName = string.Empty;
		}

		return spriteName;
	}
}
