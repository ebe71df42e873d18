// Stand-in for the NGUI UI library: NGUITools, RealTime, EventDelegate, UIRoot and UICamera.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class NGUITools
{
	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	// Reads a file saved under the persistent data folder; null when it is not there.
	public static byte[] Load(string fileName)
	{
		string path = Application.persistentDataPath + "/" + fileName;
		return File.Exists(path) ? File.ReadAllBytes(path) : null;
	}

	// Instantiates the prefab under the parent with a reset local transform and the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		// Instantiated at the root, so it wakes at once, then moved under the parent.
		GameObject go = Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static void DestroyImmediate(Object obj)
	{
		if (obj != null) Object.DestroyImmediate(obj);
	}

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform) SetLayer(child.gameObject, layer);
	}
}

// Unscaled clock: keeps running while Time.timeScale is changed.
public static class RealTime
{
	public static float time { get { return Time.realtimeSinceStartup; } }
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	// A serialized binding: a method of the target found by name.
	public MonoBehaviour target;
	public string methodName;
	Callback mCallback;

	public EventDelegate(Callback call) { mCallback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	public void Execute()
	{
		if (mCallback != null) mCallback();
		else if (target != null && !string.IsNullOrEmpty(methodName))
		{
			MethodInfo mi = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
			if (mi != null) mi.Invoke(target, null);
		}
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate del in list.ToArray()) del.Execute();
	}

	// Adds the callback unless the list already holds it.
	public static void Add(List<EventDelegate> list, Callback callback)
	{
		foreach (EventDelegate del in list) if (del.mCallback == callback) return;
		list.Add(new EventDelegate(callback));
	}
}

public class UIRoot : MonoBehaviour
{
	// The screen height the layout is designed for.
	public const int DEFAULT_HEIGHT = 1280;

	// Actual screen height over the design height.
	public static float multiRatio { get { return (float)Screen.height / DEFAULT_HEIGHT; } }

	// Sends the message to every component of every active object in the loaded scenes.
	public static void Broadcast(string funcName, object param)
	{
		for (int i = 0; i < SceneManager.sceneCount; ++i)
			foreach (GameObject go in SceneManager.GetSceneAt(i).GetRootGameObjects())
				go.BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
	}
}

// Touch state of the event being delivered (OnPress / OnDrag / OnScroll are sent by whoever feeds input).
public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
	}

	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;

	void Awake()
	{
		if (currentCamera == null) currentCamera = GetComponent<Camera>();
	}
}
