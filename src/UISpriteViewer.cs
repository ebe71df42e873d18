/*
 * Holds inspector settings for browsing an atlas: load, save, reload and left or right step flags,
 * an atlas and a sprite widget, and a list of SpriteView entries with name, position and preview
 * flags.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SpriteView
{
	public bool noPreview			= false;
	public bool current				= false;
	public string spriteName		= string.Empty;
	public Vector3 pos				= new Vector3();
}

[ExecuteInEditMode]
public class UISpriteViewer : MonoBehaviour
{
	public bool  m_load				= false;
	public bool  m_save				= false;

	public UIAtlas m_goAtlas		= null;
	public bool  m_reloadAtlas		= false;
	private string m_atlasName;
	public UISprite m_goSprite		= null;

	public bool  m_left				= false;
	public bool  m_right			= false;
	private int  m_index			= 0;

	public List<SpriteView> m_spriteList;
}
