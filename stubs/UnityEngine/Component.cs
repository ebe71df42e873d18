// Stand-in for the Unity engine API: Component, Behaviour and MonoBehaviour (messages, coroutines, Invoke).
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

		public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, value, options);
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.BroadcastMessage(methodName, parameter, options);
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		// Toggling a script on an active object calls OnEnable / OnDisable.
		public bool enabled
		{
			get => m_enabled;
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (this is MonoBehaviour mb) { if (value) mb.Wake(); else mb.Sleep(false); }
			}
		}

		public bool isActiveAndEnabled => m_enabled && gameObject.live;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, onEnabled, started;
		// The script's place in the scene when FrameLoop last listed the scene's scripts.
		internal int order;

		// Awake once, then OnEnable, when the object is live in the scene.
		internal void Wake()
		{
			// While FrameLoop.hold is set, Awake and OnEnable are skipped rather than queued, so
			// such scripts wake only when Wake is called again, and Unity has no such hold.
			if (FrameLoop.hold || !gameObject.live || destroyed) return;
			if (!awoken) { awoken = true; Send("Awake"); }
			if (m_enabled && !onEnabled && gameObject.live) { onEnabled = true; FrameLoop.toggled.Add(this); Send("OnEnable"); }
		}

		internal void Sleep(bool stopCoroutines)
		{
			if (stopCoroutines) StopAllCoroutines();
			if (onEnabled) { onEnabled = false; FrameLoop.toggled.Add(this); Send("OnDisable"); }
		}

		internal void Send(string message)
		{
			var m = FrameLoop.Method(GetType(), message, 0);
			if (m != null) FrameLoop.Call(this, m, null);
		}

		public Coroutine StartCoroutine(IEnumerator routine) => Begin(routine, null);
		public Coroutine StartCoroutine(string methodName) => ByName(methodName, Array.Empty<object>());
		public Coroutine StartCoroutine(string methodName, object value) => ByName(methodName, new[] { value });

		Coroutine ByName(string methodName, object[] args)
		{
			var m = FrameLoop.Method(GetType(), methodName, args.Length, true);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Begin((IEnumerator)FrameLoop.Call(this, m, args), methodName);
		}

		// Runs the coroutine at once up to its first yield, like Unity.
		Coroutine Begin(IEnumerator routine, string methodName)
		{
			if (!gameObject.live) { Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!"); return null; }
			var c = new Coroutine { owner = this, routine = routine, method = methodName };
			FrameLoop.coroutines.Add(c);
			c.Resume();
			return c;
		}

		public void StopCoroutine(string methodName) { foreach (var c in FrameLoop.coroutines.ToArray()) if (c.owner == this && c.method == methodName) c.Stop(); }
		public void StopCoroutine(IEnumerator routine) { foreach (var c in FrameLoop.coroutines.ToArray()) if (c.owner == this && c.routine == routine) c.Stop(); }
		public void StopCoroutine(Coroutine routine) => routine?.Stop();
		public void StopAllCoroutines() { foreach (var c in FrameLoop.coroutines.ToArray()) if (c.owner == this) c.Stop(); }

		public void Invoke(string methodName, float time) => FrameLoop.invokes.Add((this, methodName, Time.time + time));
	}
}
