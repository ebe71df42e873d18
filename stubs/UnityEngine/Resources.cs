// Stand-in for the Unity engine API: Resources (files under Resources.root), TextAsset and AssetBundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(byte[] bytes) { this.bytes = bytes; }
		public byte[] bytes { get; }
		public string text => Encoding.UTF8.GetString(bytes);
	}

	public static class Resources
	{
		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

		// Not Unity API: the start program registers the prefabs that Load returns, or supplies them by path.
		public static void Register(string path, Object asset) => registered[path] = asset;
		public static Func<string, GameObject> prefabs;

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (registered.TryGetValue(path, out var asset) && systemTypeInstance.IsInstanceOfType(asset)) return asset;
			if (systemTypeInstance == typeof(GameObject)) return prefabs?.Invoke(path);
			if (systemTypeInstance == typeof(TextAsset))
			{
				// Unity paths carry no file extension.
				string dir = Path.GetDirectoryName(Path.Combine(root, path)), name = Path.GetFileName(path);
				string file = Directory.Exists(dir) ? Directory.GetFiles(dir, name + ".*").Where(f => !f.EndsWith(".meta")).FirstOrDefault() : null;
				return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = name };
			}
			var placeholder = (Object)Activator.CreateInstance(systemTypeInstance, true);
			placeholder.name = Path.GetFileName(path);
			return placeholder;
		}

		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
	}

	// Loads no assets: a bundle exists when its file does.
	public class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path, uint crc) => File.Exists(path) ? new AssetBundle() : null;
		public Object LoadAsset(string name) => null;
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
