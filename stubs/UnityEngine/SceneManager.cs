// Stand-in for the Unity engine API: UnityEngine.SceneManagement; scenes are builders registered with FrameLoop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal int handle;
		public int buildIndex { get; internal set; }
		public string name { get; internal set; }
		public string path => "Assets/" + name + ".unity";
		public bool IsValid() => handle != 0;
		public GameObject[] GetRootGameObjects() => FrameLoop.objects.Where(g => g.transform.parent == null).ToArray();
	}

	public static class SceneManager
	{
		internal static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
		static Scene active;
		static int handles, pending = -1;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		public static int sceneCount => 1;
		public static Scene GetActiveScene() => active;
		public static Scene GetSceneAt(int index) => active;

		// Inside a frame the old scene goes at the end of it; outside (start program, tests) at once.
		public static void LoadScene(int sceneBuildIndex)
		{
			if (FrameLoop.inFrame) pending = sceneBuildIndex;
			else Load(sceneBuildIndex);
		}

		internal static void LoadPending()
		{
			int i = pending;
			pending = -1;
			if (i >= 0) Load(i);
		}

		internal static void Reset() { active = default; pending = -1; }

		// Like a scene load in Unity, every object of the new scene is built before any of them wakes.
		static void Load(int index)
		{
			if (!scenes.TryGetValue(index, out var s)) { Debug.LogError("Scene with build index " + index + " couldn't be loaded"); return; }
			var old = active;
			FrameLoop.Clear();
			if (old.IsValid()) sceneUnloaded?.Invoke(old);
			active = new Scene { handle = ++handles, buildIndex = index, name = s.name };
			FrameLoop.hold = true;
			try { s.build(); }
			finally { FrameLoop.hold = false; }
			FrameLoop.WakeAll();
			activeSceneChanged?.Invoke(old, active);
			sceneLoaded?.Invoke(active, LoadSceneMode.Single);
		}
	}
}
