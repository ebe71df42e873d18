/*
 * Lazily created singleton that keeps loaded asset bundles keyed by path. LoadResource lowercases
 * its path before the lookup, so bundles registered under mixed-case paths are never found. An
 * unregistered path falls straight back to Resources.Load. A registered path whose bundle or asset
 * is missing first queues a notice whose callback goes to login, then still falls back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourceManager
{
	private class AssetBundleInfo
	{
		public int			version;
		public string		name;
		public AssetBundle	assetBundle;
	}

	private Dictionary<string, AssetBundleInfo> m_assetBundleList = new Dictionary<string, AssetBundleInfo>();
	
	static ResourceManager m_inst = null;
	public static ResourceManager Inst {
		get
		{
			if(m_inst == null) m_inst = new ResourceManager();
			return m_inst;
		}
	}

	private ResourceManager()
	{}

	/// <summary>
	/// Unload(true) also destroys objects already loaded from each bundle.
	/// </summary>
	public void UnloadAssetBundles()
	{
		foreach (var bundle in m_assetBundleList) {
			bundle.Value.assetBundle.Unload (true);
		}
		m_assetBundleList.Clear();
	}

	/// <summary>
	/// A path registered again is overwritten in place rather than added twice.
	/// </summary>
	public void AddAssetBundleList(string name, string path, int version, AssetBundle assetBundle)
	{
		if (m_assetBundleList.ContainsKey (path) == true) {
			m_assetBundleList[path].version = version;
			m_assetBundleList[path].name = name;
			m_assetBundleList[path].assetBundle = assetBundle;
		} else {
			AssetBundleInfo info = new AssetBundleInfo(); 
			info.version = version;
			info.name = name;
			info.assetBundle = assetBundle;
			
			m_assetBundleList.Add(path, info);
		}
	}

	public int GetAssetBundleListCount()
	{
		return m_assetBundleList.Count;
	}

	public UnityEngine.Object LoadResource( string path, System.Type systemTypeInstance )
	{
		string newPath = path.ToLower ();
		AssetBundleInfo assetInfo;
		if (m_assetBundleList.TryGetValue(newPath, out assetInfo)) {

			AssetBundle assetBundle = assetInfo.assetBundle;
			
			if (assetBundle != null)
			{
				// Loads by the stored asset name; the type argument applies only to the Resources
				// fallback.
				UnityEngine.Object asset = assetBundle.LoadAsset(assetInfo.name);

				if (asset != null)
				{
					return asset;
				}
			}

			// These two numbers only fill the localized message's format arguments.
			int pingTime = 10;
			int bytesLength = 3;
			string msgKey = string.Format (ExLocalization.Instance.GetString(Const.StringKey(255)),pingTime, bytesLength);
			PopupManager.Inst.AddNoticeSimpleText (Notice.Type.Ok, msgKey, new Popup.Callback (StageManager.Inst.CallbackGotoLogin), true);
		}
		// The fallback uses the path as given, not the lowercased key.
		return Resources.Load(path,systemTypeInstance);
	}
}
