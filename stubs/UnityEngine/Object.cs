// Stand-in for the Unity engine API: UnityEngine.Object (fake-null equality, Destroy, Find, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		readonly int id = ++lastId;
		internal string m_name;
		internal bool destroyed, dying;

		public string name
		{
			get => this is Component c && c.gameObject != null ? c.gameObject.m_name : m_name;
			set { if (this is Component c && c.gameObject != null) c.gameObject.m_name = value; else m_name = value; }
		}

		public int GetInstanceID() => id;
		public override int GetHashCode() => id;
		public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

		// Like Unity: a destroyed object compares equal to null.
		public static bool operator ==(Object x, Object y) => x is null ? y is null || y.destroyed : y is null ? x.destroyed : ReferenceEquals(x, y);
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object exists) => exists != null;

		// Deferred to the end of the current frame, as in Unity.
		public static void Destroy(Object obj) { if (obj) FrameLoop.doomed.Add(obj); }
		public static void DestroyImmediate(Object obj) => FrameLoop.DestroyNow(obj);

		public static Object FindObjectOfType(Type type)
		{
			foreach (var g in FrameLoop.objects)
				if (g.live)
					foreach (var c in g.components)
						if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		// Clones the GameObject (or the component's GameObject) with its children and components, then copies
		// every field of each component. References into the cloned hierarchy are remapped to the clones.
		public static T Instantiate<T>(T original, Transform parent = null, bool worldPositionStays = false) where T : Object
		{
			// Only a GameObject or a Component can be cloned here; Unity also clones other
			// objects, such as a ScriptableObject, which here throws on the null Component
			// instead.
			var src = original as GameObject ?? (original as Component).gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var root = Clone(src, map);
			root.m_name = src.m_name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) Copy(c, pair.Value, map);
			if (parent != null)
				root.transform.SetParent(parent, worldPositionStays);
			else
			{
				FrameLoop.SetScene(root, true);
				root.Refresh();
			}
			return (T)map[original];
		}

		static GameObject Clone(GameObject g, Dictionary<object, object> map)
		{
			var n = new GameObject(g.m_name, false) { m_active = g.m_active, layer = g.layer, tag = g.tag };
			var t = n.transform;
			t.localPosition = g.transform.localPosition; t.localRotation = g.transform.localRotation; t.localScale = g.transform.localScale;
			map[g] = n; map[g.transform] = t;
			foreach (var c in g.components)
			{
				if (c is Transform) continue;
				var k = (Component)Activator.CreateInstance(c.GetType(), true);
				k.gameObject = n;
				if (k is Behaviour b) b.m_enabled = ((Behaviour)c).m_enabled;
				n.components.Add(k);
				map[c] = k;
			}
			foreach (var child in g.transform.children)
			{
				var ct = Clone(child.gameObject, map).transform;
				ct.m_parent = t;
				t.children.Add(ct);
			}
			return n;
		}

		static void Copy(object from, object to, Dictionary<object, object> map)
		{
			// Every field declared below the engine's base classes is copied, private and
			// [NonSerialized] ones too, while Unity copies only the fields it serializes (public
			// or [SerializeField]).
			for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(to, Remap(f.GetValue(from), map, f.GetValue(to)));
		}

		// The clone's value, as Unity's serializer makes it: arrays, lists and [Serializable] classes are copied
		// (shared state between clones is avoided); a type it cannot serialize keeps the clone's own value.
		static object Remap(object v, Dictionary<object, object> map, object keep)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (map.TryGetValue(v, out var m)) return m;
			if (v is Object) return v;
			var type = v.GetType();
			if (v is Array a && a.Rank == 1)
			{
				var na = (Array)a.Clone();
				map[v] = na;
				if (!type.GetElementType().IsValueType)
					for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map, na.GetValue(i)), i);
				return na;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(type);
				map[v] = nl;
				foreach (var x in (IList)v) nl.Add(Remap(x, map, x));
				return nl;
			}
			if (!type.IsDefined(typeof(SerializableAttribute), false) || (type.Namespace ?? "").StartsWith("System") || v is Delegate) return keep;
			var n = type.GetConstructor(Type.EmptyTypes) == null ? RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type);
			map[v] = n;
			Copy(v, n, map);
			return n;
		}
	}
}
