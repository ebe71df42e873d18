// Stand-in for the Unity engine's player loop (not Unity API): start/ and the tests drive frames with it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class FrameLoop
	{
		// Simulated seconds per frame.
		public static float step = 1 / 30f;
		// When true each frame waits so simulated unscaled time never runs ahead of the real clock; the time
		// frames ran ahead while it was false is not waited for.
		public static bool pace;
		static double ranAhead;

		internal static readonly List<GameObject> objects = new List<GameObject>(), prefabs = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<(MonoBehaviour mb, string name, float at)> invokes = new List<(MonoBehaviour, string, float)>();
		internal static readonly List<Object> doomed = new List<Object>();
		internal static bool inFrame, hold;
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static readonly Dictionary<(Type, string, int, bool), MethodInfo> methods = new Dictionary<(Type, string, int, bool), MethodInfo>();

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
			{
				Time.frameCount++;
				Time.unscaledDeltaTime = step;
				Time.deltaTime = step * Time.timeScale;
				Time.scaled += Time.deltaTime;
				Time.unscaled += step;
				double ahead = Time.unscaled - ranAhead - clock.Elapsed.TotalSeconds;
				if (!pace && ahead > 0) ranAhead += ahead;
				else if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
				inFrame = true;
				// As in Unity, no fixed step runs while the time scale is 0.
				if (Time.timeScale > 0)
				{
					Phase("FixedUpdate");
					Physics2DWorld.Step(Time.deltaTime);
				}
				Phase("Start");
				Phase("Update");
				foreach (var v in invokes.ToArray())
					if (v.at <= Time.time && invokes.Remove(v) && !v.mb.destroyed)
					{
						var m = Method(v.mb.GetType(), v.name, 0);
						if (m == null) Debug.LogError("Invoke: no method " + v.name);
						else Call(v.mb, m, null);
					}
				Resume(false);
				Phase("LateUpdate");
				Resume(true);
				while (doomed.Count > 0)
				{
					var list = doomed.ToArray();
					doomed.Clear();
					foreach (var o in list) DestroyNow(o);
				}
				inFrame = false;
				Input.EndFrame();
				SceneManager.LoadPending();
			}
		}

		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; !condition(); i++)
			{
				if (i >= maxFrames) return false;
				Step();
			}
			return true;
		}

		public static void RegisterScene(int buildIndex, string name, Action build) => SceneManager.scenes[buildIndex] = (name, build);

		// A GameObject held outside the scene, like a prefab asset: none of its scripts runs until it is instantiated.
		public static GameObject Prefab(string name)
		{
			var g = new GameObject(name, false);
			prefabs.Add(g);
			return g;
		}

		public static void Pause(bool pause) => Broadcast("OnApplicationPause", pause);
		public static void Focus(bool focus) => Broadcast("OnApplicationFocus", focus);
		public static void Quit() => Broadcast("OnApplicationQuit");

		// Destroys every scene object and prefab and resets the clock, so each test starts from nothing.
		public static void Reset()
		{
			Clear();
			foreach (var p in prefabs.ToArray()) Kill(p);
			prefabs.Clear();
			objects.Clear();
			changed = true;
			coroutines.Clear();
			invokes.Clear();
			Physics2DWorld.Reset();
			SceneManager.Reset();
			Time.scaled = Time.unscaled = Time.deltaTime = Time.unscaledDeltaTime = 0;
			Time.timeScale = 1;
			Time.frameCount = 0;
			step = 1 / 30f;
			inFrame = hold = false;
			Input.EndFrame();
			clock.Restart();
			ranAhead = 0;
		}

		// Tears down every scene object (with OnDisable / OnDestroy).
		internal static void Clear()
		{
			foreach (var g in objects.ToArray())
				if (g.transform.m_parent is null) Kill(g);
			doomed.Clear();
		}

		internal static void WakeAll()
		{
			foreach (var g in objects.ToArray())
				if (g.transform.m_parent is null) g.Refresh();
		}

		// Per message the scene's enabled scripts whose class has its method ("Start": all of them), in scene order.
		// Made again when the scene's objects or their components change; scripts enabled or disabled since are
		// put in or taken out by their place in the scene. A list is replaced, not changed, so a phase going
		// through one sees it as it was when the phase began.
		internal static bool changed = true;
		internal static readonly List<MonoBehaviour> toggled = new List<MonoBehaviour>();
		static readonly Dictionary<string, List<MonoBehaviour>> receivers = new Dictionary<string, List<MonoBehaviour>>();
		static readonly Comparer<MonoBehaviour> byOrder = Comparer<MonoBehaviour>.Create((a, b) => a.order.CompareTo(b.order));

		static bool Receives(MonoBehaviour mb, string message) => message == "Start" || Method(mb.GetType(), message, 0) != null;

		static void Phase(string message)
		{
			if (changed)
			{
				changed = false;
				toggled.Clear();
				receivers.Clear();
				var enabled = receivers["Start"] = new List<MonoBehaviour>();
				int order = 0;
				foreach (var g in objects)
					foreach (var c in g.components)
						if (c is MonoBehaviour mb)
						{
							mb.order = order++;
							if (mb.onEnabled) enabled.Add(mb);
						}
			}
			else if (toggled.Count > 0)
			{
				foreach (var key in new List<string>(receivers.Keys))
				{
					var copy = new List<MonoBehaviour>(receivers[key]);
					foreach (var mb in toggled)
					{
						int at = copy.BinarySearch(mb, byOrder);
						bool want = mb.onEnabled && Receives(mb, key);
						if (at >= 0 && !want) copy.RemoveAt(at);
						else if (at < 0 && want) copy.Insert(~at, mb);
					}
					receivers[key] = copy;
				}
				toggled.Clear();
			}
			if (!receivers.TryGetValue(message, out var list))
				receivers[message] = list = receivers["Start"].FindAll(mb => Receives(mb, message));
			foreach (var mb in list)
				if (mb.onEnabled && mb.started == (message != "Start"))
				{
					if (message == "Start") mb.started = true;
					mb.Send(message);
				}
		}

		static void Resume(bool endOfFrame)
		{
			foreach (var c in coroutines.ToArray())
				if (!c.done && c.Ready(endOfFrame)) c.Resume();
		}

		static void Broadcast(string message, params object[] args)
		{
			var list = new List<MonoBehaviour>();
			foreach (var g in objects)
				if (g.live)
					foreach (var c in g.components)
						if (c is MonoBehaviour mb && mb.awoken) list.Add(mb);
			foreach (var mb in list)
			{
				var m = Method(mb.GetType(), message, args.Length);
				if (m != null) Call(mb, m, args);
			}
		}

		internal static void SetScene(GameObject g, bool scene)
		{
			if (g.inScene == scene) return;
			g.inScene = scene;
			if (scene) objects.Add(g); else objects.Remove(g);
			changed = true;
			foreach (var t in g.transform.children) SetScene(t.gameObject, scene);
		}

		internal static void DestroyNow(Object o)
		{
			if (o is GameObject g) Kill(g);
			else if (o is MonoBehaviour mb) Kill(mb);
			else if (o is Component c) { if (!(c is Transform)) { c.destroyed = true; c.gameObject.components.Remove(c); changed = true; } }
			else if (o != null) o.destroyed = true;
		}

		static void Kill(MonoBehaviour mb)
		{
			if (mb.dying || mb.destroyed) return;
			mb.dying = true;
			mb.Sleep(true);
			if (mb.awoken) mb.Send("OnDestroy");
			mb.destroyed = true;
			mb.gameObject.components.Remove(mb);
			changed = true;
			invokes.RemoveAll(v => ReferenceEquals(v.mb, mb));
		}

		static void Kill(GameObject g)
		{
			if (g.dying || g.destroyed) return;
			var all = new List<GameObject>();
			Collect(g, all);
			foreach (var x in all) x.dying = true;
			g.Refresh();
			foreach (var x in all)
				foreach (var c in x.components.ToArray())
					if (c is MonoBehaviour mb && mb.awoken && !mb.dying) { mb.dying = true; mb.Send("OnDestroy"); }
			g.transform.m_parent?.children.Remove(g.transform);
			g.transform.m_parent = null;
			foreach (var x in all)
			{
				x.destroyed = true;
				foreach (var c in x.components) c.destroyed = true;
				if (x.inScene) objects.Remove(x);
			}
			changed = true;
			invokes.RemoveAll(v => v.mb.destroyed);
		}

		static void Collect(GameObject g, List<GameObject> all)
		{
			all.Add(g);
			foreach (var t in g.transform.children) Collect(t.gameObject, all);
		}

		// A message method found by name on the script's class or its bases, public or not, as Unity does.
		internal static MethodInfo Method(Type type, string name, int args, bool coroutine = false)
		{
			var key = (type, name, args, coroutine);
			if (methods.TryGetValue(key, out var r)) return r;
			for (var t = type; r == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int n = m.GetParameters().Length;
					if (m.Name == name && !m.IsGenericMethodDefinition && (args < 0 ? n <= 1 : n == args)
						&& (!coroutine || typeof(IEnumerator).IsAssignableFrom(m.ReturnType))) { r = m; break; }
				}
			return methods[key] = r;
		}

		// Like Unity, an exception in one script is logged and the others go on.
		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { Debug.LogException(e); return null; }
		}
	}
}
