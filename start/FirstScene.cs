// The engine's part for the first scene: it creates the scene's objects with their real classes,
// and fills their inspector fields the way the scene and prefab files would: a field of a
// component type gets a child object carrying that class, and a prefab field (m_prefab...) gets an
// object held outside the scene carrying the class its name names. Scenes and art are not written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class FirstScene
{
	public static string ApiUrl = "http://127.0.0.1:8080/";
	public static NetworkManager.GameServerType ServerType = NetworkManager.GameServerType.Release;

	// The class each popup prefab carries, in PopupType order where the type's name does not say it.
	static readonly Dictionary<string, Type> PopupClass = new Dictionary<string, Type>
	{
		{ "NoticeSimple", typeof(Notice) }, { "PvpGameWin", typeof(PVPGameResultPopup) }, { "PvpGameLose", typeof(PVPGameResultPopup) },
		{ "CardPackResultTest", typeof(CardPackResultPopup) }, { "NickNameFreeChange", typeof(NickNamePopup) },
		{ "FriendFrienlyMatch", typeof(FriendFriendlyMatchPopup) }, { "PremiumPackagePurchase", typeof(PremiumPackageResultPopup) },
		{ "OptionChina", typeof(OptionPopup) },
	};

	// Inspector arrays whose length the code relies on.
	static readonly Dictionary<string, int> ArrayLength = new Dictionary<string, int>
	{
		{ "m_goMatchMode", (int)GameSlotType.SlotType.Max }, { "m_goMatchGameStageInOut", (int)GameSlotType.SlotType.Max },
	};

	static readonly Type[] Scripts = typeof(StageManager).Assembly.GetTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract).ToArray();
	static readonly Dictionary<Type, GameObject> Prefabs = new Dictionary<Type, GameObject>();
	const int MaxDepth = 4;

	public static void Register()
	{
		FrameLoop.RegisterScene(0, "Main", Build);
	}

	public static void Build()
	{
		Prefabs.Clear();
		List<GameObject> roots = new List<GameObject>();

		NetworkManager network = Root<NetworkManager>(roots, "NetworkManager");
		network.m_serverURL = ApiUrl;
		network.ServerType = ServerType;

		foreach (Type t in new[] { typeof(SystemManager), typeof(StageManager), typeof(ProtocolManager), typeof(UserData),
			typeof(QuestNavigationManager), typeof(AdwareManager), typeof(Prime31.IABManager), typeof(SoundManager), typeof(AtlasManager),
			typeof(FadeInOutManager), typeof(ExLocalization), typeof(FilterText), typeof(TCPSessionManager), typeof(AssetBundleManager),
			typeof(TapjoyUnity.Internal.TapjoyUnityInit) })
		{
			Root(roots, t.Name, t);
		}

		GameServerManager gameServer = Root<GameServerManager>(roots, "GameServerManager");
		gameServer.m_gameSocket = gameServer.gameObject.AddComponent<GameSocket>();

		PopupManager popups = (PopupManager)Component(new GameObject("PopupManager"), typeof(PopupManager), roots);
		string[] popupTypes = Enum.GetNames(typeof(PopupManager.PopupType)).Where(n => n != "None" && n != "Max").ToArray();
		popups.m_prefabPopup = popupTypes.Select(n => Prefab(PopupClass.TryGetValue(n, out Type c) ? c : ScriptNamed(n, "Popup"), 1)).ToArray();

		PageList pageList = (PageList)Prefab(typeof(LobbyStage), 0).GetComponent<LobbyStage>().m_pageList;
		pageList.m_prefabPage = new[] { typeof(PageShop), typeof(PageSkill), typeof(PagePVP), typeof(PageStage), typeof(PageRank), typeof(PageTutorial) }
			.Select(t => Prefab(t, 1)).ToArray();

		foreach (GameObject go in roots)
			go.SetActive(true);
	}

	static T Root<T>(List<GameObject> roots, string name) where T : Component
	{
		return (T)Root(roots, name, typeof(T));
	}

	static Component Root(List<GameObject> roots, string name, Type type)
	{
		return Component(new GameObject(name), type, roots);
	}

	static Component Component(GameObject go, Type type, List<GameObject> roots)
	{
		// Inactive while it is put together, as a scene is loaded whole before anything wakes.
		go.SetActive(false);
		roots.Add(go);
		Component c = go.AddComponent(type);
		Fill(c, go, 0);
		return c;
	}

	/// <summary>
	/// A prefab carrying the class, made once per class and shared by every field that names it.
	/// </summary>
	static GameObject Prefab(Type type, int depth)
	{
		if (type == null)
			return FrameLoop.Prefab("Prefab");
		if (Prefabs.TryGetValue(type, out GameObject prefab))
			return prefab;
		prefab = FrameLoop.Prefab(type.Name);
		Prefabs[type] = prefab;
		Fill(prefab.AddComponent(type), prefab, depth);
		return prefab;
	}

	static Type ScriptNamed(string name, string suffix = "")
	{
		Func<Type, bool>[] rules = {
			t => t.Name == name, t => t.Name == name + suffix,
			t => string.Equals(t.Name, name + suffix, StringComparison.OrdinalIgnoreCase), t => t.Name.EndsWith(name, StringComparison.Ordinal),
		};
		foreach (Func<Type, bool> rule in rules)
		{
			Type found = Scripts.FirstOrDefault(rule);
			if (found != null)
				return found;
		}
		return null;
	}

	static void Fill(object owner, GameObject go, int depth)
	{
		if (depth > MaxDepth)
			return;
		for (Type t = owner.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
					continue;
				object value = f.GetValue(owner);
				object made = Make(f.Name, f.FieldType, value, go, depth);
				if (made != null)
					f.SetValue(owner, made);
			}
		}
	}

	static object Make(string name, Type type, object value, GameObject go, int depth)
	{
		if (value is UnityEngine.Object o && o != null)
			return null;
		if (type == typeof(GameObject))
		{
			string key = name.StartsWith("m_prefab") ? name.Substring(8) : name.StartsWith("prefab") ? name.Substring(6) : null;
			return key != null ? Prefab(ScriptNamed(key), depth + 1) : Child(go, name);
		}
		if (typeof(Component).IsAssignableFrom(type))
		{
			if (type.IsAbstract || type == typeof(Component) || type == typeof(MonoBehaviour) || type == typeof(Behaviour))
				return null;
			GameObject child = Child(go, name);
			if (type == typeof(Transform))
				return child.transform;
			Component c = child.AddComponent(type);
			Fill(c, child, depth + 1);
			return c;
		}
		if (type.IsArray && value == null && (typeof(UnityEngine.Object).IsAssignableFrom(type.GetElementType())))
		{
			Array array = Array.CreateInstance(type.GetElementType(), ArrayLength.TryGetValue(name, out int n) ? n : 0);
			for (int i = 0; i < array.Length; i++)
				array.SetValue(Make(name + i, type.GetElementType(), null, go, depth), i);
			return array;
		}
		if (value == null && type.IsClass && type.GetCustomAttribute<SerializableAttribute>() != null && type.Assembly == typeof(StageManager).Assembly
			&& type.GetConstructor(Type.EmptyTypes) != null)
		{
			object plain = Activator.CreateInstance(type);
			Fill(plain, go, depth + 1);
			return plain;
		}
		return null;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}
}
