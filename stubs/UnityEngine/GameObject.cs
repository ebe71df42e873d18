// Stand-in for the Unity engine API: GameObject (components, activation, look-ups, SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool m_active = true, inScene;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		/// <summary>
		/// With scene false, the object stays out of FrameLoop.objects and its live is false, so
		/// Find never returns it and its scripts never wake, and Unity has no such objects.
		/// </summary>
		internal GameObject(string name, bool scene)
		{
			m_name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			if (inScene = scene) { FrameLoop.objects.Add(this); FrameLoop.changed = true; }
		}

		public Transform transform { get; }
		public GameObject gameObject => this;
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf => m_active;
		public bool activeInHierarchy => m_active && (transform.m_parent is null || transform.m_parent.gameObject.activeInHierarchy);
		// Scripts of this object get messages (in the scene, active, not being destroyed).
		internal bool live => inScene && !dying && activeInHierarchy;

		public void SetActive(bool value)
		{
			if (m_active == value) return;
			m_active = value;
			Refresh();
		}

		// Wakes or puts to sleep the scripts of this object and its children after a change of state.
		internal void Refresh()
		{
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour mb) { if (live) mb.Wake(); else mb.Sleep(true); }
			foreach (var t in transform.children.ToArray()) t.gameObject.Refresh();
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType)
		{
			// RequireComponent attributes are never read here, so no required components are
			// added, while Unity's AddComponent adds them along with the new one.
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			FrameLoop.changed = true;
			(c as MonoBehaviour)?.Wake();
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in components) if (c is T t) return t;
			return default;
		}
		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			if (!includeInactive && !activeInHierarchy) return default;
			var r = GetComponent<T>();
			for (int i = 0; r == null && i < transform.children.Count; i++) r = transform.children[i].gameObject.GetComponentInChildren<T>(includeInactive);
			return r;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}
		void Collect<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			list.AddRange(components.OfType<T>());
			foreach (var t in transform.children) t.gameObject.Collect(list, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.m_parent)
				if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T c) return c;
			return default;
		}

		// Active scene objects by name; "a/b" matches b under a parent a, "/a" only a root object.
		public static GameObject Find(string name)
		{
			var parts = name.Split('/');
			foreach (var g in FrameLoop.objects)
				if (g.live && Matches(g.transform, parts)) return g;
			return null;
		}
		static bool Matches(Transform t, string[] parts)
		{
			for (int i = parts.Length - 1; i >= 0; i--, t = t.m_parent)
			{
				if (parts[i].Length == 0) return i == 0 && t is null;
				if (t is null || t.gameObject.m_name != parts[i]) return false;
			}
			return true;
		}

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool any = false;
			foreach (var g in GetComponentsInChildren<Transform>()) any |= g.gameObject.Deliver(methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		// Calls the method by name (any access, 0 or 1 parameter) on every script of this object.
		bool Deliver(string methodName, object value)
		{
			bool any = false;
			foreach (var c in components.ToArray())
			{
				var m = c is MonoBehaviour ? FrameLoop.Method(c.GetType(), methodName, -1) : null;
				if (m == null) continue;
				any = true;
				FrameLoop.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
			}
			return any;
		}
	}
}
