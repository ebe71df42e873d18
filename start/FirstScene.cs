// The engine's part for the first scene: it creates the scene's objects with their real classes,
// and fills their inspector fields the way the scene and prefab files would: a field of a
// component type points at the owner's ancestor of that class, or gets a child carrying it; a
// prefab field (m_prefab...) gets an object held outside the scene carrying the class its name
// names; prefabs loaded by path (blocks, effects, skill cuts) are made the same way; tweens call
// the tween-end handlers their names name. Scenes and art are not written: atlases and fonts are
// blank.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

public static class FirstScene
{
	public static string ApiUrl = "http://127.0.0.1:8080/";
	public static string LogUrl = "http://127.0.0.1:8080/";
	public static NetworkManager.GameServerType ServerType = NetworkManager.GameServerType.Release;

	// The class each popup prefab carries, in PopupType order, where the type's name does not say it.
	static readonly Dictionary<string, Type> PopupClass = new Dictionary<string, Type>
	{
		{ "NoticeSimple", typeof(Notice) }, { "PvpGameWin", typeof(PVPGameResultPopup) }, { "PvpGameLose", typeof(PVPGameResultPopup) },
		{ "CardPackResultTest", typeof(CardPackResultPopup) }, { "NickNameFreeChange", typeof(NickNamePopup) },
		{ "FriendFrienlyMatch", typeof(FriendFriendlyMatchPopup) }, { "PremiumPackagePurchase", typeof(PremiumPackageResultPopup) },
		{ "OptionChina", typeof(OptionPopup) },
	};

	// Prefab fields ("Class.field" or "field") and numbered prefab paths (their name without the number) whose name
	// does not name the class their prefab carries.
	static readonly Dictionary<string, Type> PrefabClass = new Dictionary<string, Type>
	{
		{ "m_prefabAudio", typeof(WaitAndCallback) }, { "m_prefabGameCloseShuter", typeof(GameCloseShutter) },
		{ "m_prefabPressedSkillCard", typeof(SkillCard) }, { "m_prefabBallCannon", typeof(Ball) },
		{ "m_prefabBlackOutBubl", typeof(TweenController) }, { "LanguagePopup.m_prefab", typeof(LanguageItem) },
		{ "UIImageLabel.m_prefab", typeof(UIImageChar) }, { "BlockCoin", typeof(BlockItem) },
		{ "m_prefabAttendNormalItem", typeof(AttendItem) }, { "m_prefabAttendSpecialItem", typeof(AttendItem) },
		{ "EloGradePopup.m_prefabItem", typeof(EloGradeItem) }, { "GameCut", typeof(GameSkillCut) },
	};

	// Inspector arrays ("Class.field") whose length the code checks: a number, or the Max of the
	// class's nested enum of that name. Other arrays get DefaultLength entries.
	static readonly Dictionary<string, object> ArrayLength = new Dictionary<string, object>
	{
		{ "FadeInOutManager.m_goMatchMode", (int)GameSlotType.SlotType.Max }, { "FadeInOutManager.m_goMatchGameStageInOut", (int)GameSlotType.SlotType.Max },
		{ "Notice.m_goButton", "Type" }, { "StageInfoPopup.m_goSkillLocked", Const.SkillSlotMax }, { "CardPackResultPopup.m_goState", "State" },
		{ "FriendPopup.m_goTabOn", "Tab" }, { "FriendPopup.m_goTabOff", "Tab" }, { "AttendPopup.m_parentAttendNormal", 4 }, { "AttendPopup.m_parentAttendSpecial", 4 },
		{ "GameStage.m_goGameSlotOthers", Const.MaxOppSlotMax }, { "AtlasManager.m_gameBgs", 1 }, { "AtlasManager.m_skillIcons", 1 },
		{ "BlockItem.m_goIcon", (int)Const.ItemType.Max }, { "BlockItem.m_radius", (int)Const.ItemType.Max },
		{ "FadeInOutMatchUserInfo.m_parentSkillCard", Const.SkillSlotMax }, { "GameSlotUIOther.m_goStateUI", 7 },
		{ "GameSlotUIOther.m_goGameFrame", "GameFrame" }, { "GameSlotUIOther.m_goGameTeam", "TeamIcon" },
		{ "BlockBoxCandyJelly.m_goIcons", "Type" }, { "BlockBoxDrill.m_icon", "Direction" }, { "BlockBoxRandomPirate.m_icon", "State" },
		{ "BoxIcon.m_effectType", "Effect" }, { "BoxIcon.m_effectPos", "Effect" }, { "ChapterComboAttack.m_goType", "EffectType" },
		{ "ChapterStageItem.m_goStar", Const.StageStarMax }, { "ChapterStageItem.m_goState", "State" }, { "CountItemPos.m_goState", "State" },
		{ "IconStar.m_iconStar", "Status" }, { "MineSoldier.m_tweenState", "State" }, { "PageSkill.m_tweenSkillInfoMove", "SkillInfoMoveState" },
		{ "PageSkill.m_tweenFocusSkillSlotMove", "SkillInfoMoveState" }, { "SkillCard.m_goGrade", 4 }, { "SkillCardPackShowCard.m_goTweenState", "State" },
		{ "SkillCharCut.m_goTweenSkillCut", 3 }, { "SkillCharCut.m_parent00", 1 }, { "SkillCharCut.m_parent01", 2 }, { "SkillCharCut.m_parent02", 3 },
		{ "TutorialGameInput.m_goStep", "Step" }, { "UFO.m_ufoBeamCreate", GameValue.BBTAN_BLOCK_COUNT_X },
		{ "UserBallShotPos.m_goCannonMon", "CannonMonState" }, { "PageSkill.m_goInvenSkillBgTile", 6 },
		{ "PageMenu.m_goMenu", (int)LobbyStage.Page.Max }, { "PageMenu.m_goSelected", (int)LobbyStage.Page.Max }, { "PageMenu.m_button", (int)LobbyStage.Page.Max }, { "UserBallShotPos.m_goCannon", "CannonState" },
		{ "GameSkillList.m_goGameSkillSlot", SkillData.MaxSkillCount },
	};
	const int DefaultLength = 4;

	// Collider fields that carry a shape: a box block's square and a special's triangle are polygons, its round one a circle.
	static readonly Dictionary<string, Type> ColliderClass = new Dictionary<string, Type>
	{
		{ "BlockBox.m_collider", typeof(PolygonCollider2D) }, { "BlockBoxSpecialOther.m_colliderTriangle", typeof(PolygonCollider2D) },
		{ "BlockBoxSpecialOther.m_colliderCircle", typeof(CircleCollider2D) },
	};
	const float HalfCell = GameValue.BBTAN_BLOCK_X_SIZE / 2f, BallRadius = 15;

	// Objects ("Class.field") that the code reads one component of a class from for each value of the class's nested enum.
	static readonly Dictionary<string, (Type, string)> Components = new Dictionary<string, (Type, string)>
	{
		{ "PageSkill.m_goSkillInfoMoveTarget", (typeof(TweenPosition), "SkillInfoMoveState") }, { "PageSkill.m_goFocusSkillSlotMoveTarget", (typeof(TweenPosition), "SkillInfoMoveState") },
	};

	static readonly Type[] Scripts = typeof(StageManager).Assembly.GetTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract).ToArray();
	static readonly Dictionary<(Type, string), GameObject> Prefabs = new Dictionary<(Type, string), GameObject>();
	static UIAtlas BlankAtlas;
	static UIFont BlankFont;

	public static void Register()
	{
		FrameLoop.RegisterScene(0, "Main", Build);
	}

	public static void Build()
	{
		Prefabs.Clear();
		BlankAtlas = FrameLoop.Prefab("Atlas").AddComponent<UIAtlas>();
		BlankFont = FrameLoop.Prefab("Font").AddComponent<UIFont>();
		Resources.prefabs = PrefabAt;

		NetworkManager network = Root<NetworkManager>("NetworkManager");
		network.m_serverURL = ApiUrl;
		network.m_logURL = LogUrl;
		network.ServerType = ServerType;

		foreach (Type t in new[] { typeof(SystemManager), typeof(StageManager), typeof(ProtocolManager), typeof(UserData),
			typeof(QuestNavigationManager), typeof(AdwareManager), typeof(Prime31.IABManager), typeof(SoundManager), typeof(AtlasManager),
			typeof(FadeInOutManager), typeof(ExLocalization), typeof(FilterText), typeof(TCPSessionManager), typeof(AssetBundleManager),
			typeof(TapjoyUnity.Internal.TapjoyUnityInit) })
		{
			Root(t.Name, t);
		}

		GameServerManager gameServer = Root<GameServerManager>("GameServerManager");
		gameServer.m_gameSocket = gameServer.gameObject.AddComponent<GameSocket>();

		PopupManager popups = Root<PopupManager>("PopupManager");
		string[] popupTypes = Enum.GetNames(typeof(PopupManager.PopupType)).Where(n => n != "None" && n != "Max").ToArray();
		popups.m_prefabPopup = popupTypes.Select(n => Prefab(PopupClass.TryGetValue(n, out Type c) ? c : ScriptNamed(n, "Popup"))).ToArray();

		PageList pageList = Prefab(typeof(LobbyStage)).GetComponent<LobbyStage>().m_pageList;
		pageList.m_prefabPage = new[] { typeof(PageShop), typeof(PageSkill), typeof(PagePVP), typeof(PageStage), typeof(PageRank), typeof(PageTutorial) }
			.Select(t => Prefab(t)).ToArray();
		for (int i = 0; i < pageList.m_prefabPage.Length; i++) pageList.m_prefabPage[i].GetComponent<PageListPage>().m_page = (LobbyStage.Page)i;
		foreach (Type t in new[] { typeof(PageTop), typeof(Cash), typeof(Coin) }) { GameObject bar = Child(Prefab(typeof(LobbyStage)), t.Name); Fill(bar.AddComponent(t), bar); }
	}

	static T Root<T>(string name) where T : Component
	{
		return (T)Root(name, typeof(T));
	}

	static Component Root(string name, Type type)
	{
		GameObject go = new GameObject(name);
		Component c = go.AddComponent(type);
		Fill(c, go);
		return c;
	}

	/// <summary>
	/// A prefab carrying the class, made once per class (or per name given) and shared by every field that names it.
	/// </summary>
	public static GameObject Prefab(Type type, string name = null)
	{
		if (type == null)
			return FrameLoop.Prefab("Prefab");
		if (Prefabs.TryGetValue((type, name), out GameObject prefab))
			return prefab;
		prefab = FrameLoop.Prefab(name ?? type.Name);
		Prefabs[(type, name)] = prefab;
		Fill(prefab.AddComponent(type), prefab);
		return prefab;
	}

	/// <summary>
	/// Prefabs the game loads by path: blocks and skill cuts by the class their name names, effects as particles.
	/// </summary>
	static GameObject PrefabAt(string path)
	{
		if (path.StartsWith("Prefabs/Effect"))
			return Prefab(typeof(EffectParticle));
		string name = path.Substring(path.LastIndexOf('/') + 1);
		// An item's prefab, one for each kind, is named for the kind it carries (BlockItemLine_LR).
		if (name.StartsWith(nameof(BlockItem)) && Enum.TryParse(name.Substring(nameof(BlockItem).Length), out Const.ItemType kind))
		{
			GameObject item = Prefab(typeof(BlockItem), name);
			item.GetComponent<BlockItem>().m_initItemType = kind;
			return item;
		}
		return Prefab(PrefabClass.TryGetValue(name.TrimEnd("0123456789".ToCharArray()), out Type c) ? c : ScriptNamed(name));
	}

	static Type ScriptNamed(string name, string suffix = "")
	{
		if (string.IsNullOrEmpty(name))
			return null;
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

	static void Fill(Component owner, GameObject go)
	{
		// As the prefab nests them: the pages sit under the centring object inside the scroll view, placed by PageList itself.
		if (owner is PageList pages)
		{
			pages.m_goScrollView = Child(go, "m_goScrollView").AddComponent<UIScrollView>();
			Fill(pages.m_goScrollView, pages.m_goScrollView.gameObject);
			pages.m_goPanel = pages.m_goScrollView.panel;
			pages.m_goCenterOnChild = Child(pages.m_goScrollView.gameObject, "m_goCenterOnChild").AddComponent<UICenterOnChild>();
			pages.m_parentPage = pages.m_goCenterOnChild.gameObject;
		}
		// An item's trigger circle is on the item itself, where its OnTriggerEnter2D is.
		if (owner is BlockItem)
			go.AddComponent<CircleCollider2D>().isTrigger = true;
		Fill((object)owner, go);
		// What the code looks up on these objects rather than through a field.
		if (owner is Ball)
		{
			go.AddComponent<Rigidbody2D>();
			go.tag = "Ball";
			GameObject collider = Child(go, "collider");
			collider.AddComponent(owner is BallIron ? typeof(BallIronCollider) : typeof(BallCollider)).tag = "Ball";
			// The normal ball's size (BallInfo.csv: 30); the iron ball (48) passes through and only triggers.
			CircleCollider2D circle = collider.AddComponent<CircleCollider2D>();
			circle.radius = owner is BallIron ? 24 : BallRadius;
			circle.isTrigger = owner is BallIron;
		}
		else if (owner is BlockBox box && box.m_collider != null)
		{
			if (owner is BlockBoxSlime slime)
			{
				UnityEngine.Object.DestroyImmediate(box.m_collider.gameObject);
				box.m_collider = slime.m_goColliderCircle;
				Array.Fill(slime.m_colliderRadius, HalfCell);
			}
			foreach (Collider2D c in go.GetComponentsInChildren<Collider2D>(true))
			{
				c.tag = "BlockBox";
				c.gameObject.AddComponent<BlockBoxCollider>();
				(c as PolygonCollider2D)?.SetPath(0, c.name == "m_colliderTriangle" ? new[] { new Vector2(-HalfCell, -HalfCell), new Vector2(HalfCell, -HalfCell), new Vector2(-HalfCell, HalfCell) }
					: new[] { new Vector2(-HalfCell, -HalfCell), new Vector2(HalfCell, -HalfCell), new Vector2(HalfCell, HalfCell), new Vector2(-HalfCell, HalfCell) });
				if (c is CircleCollider2D round) round.radius = HalfCell;
			}
		}
		else if (owner is BlockItem item)
			Array.Fill(item.m_radius, GameValue.BBTAN_BLOCK_X_SIZE / 3f);
		else if (owner is GameSlot slot)
			Board(slot);
		else if (owner is GameStage stage)
			for (int i = 0; i < stage.m_goGameSlotOthers.Length; i++)
			{
				// The other boards are drawn small, at the scale their balls' speed is set for.
				stage.m_goGameSlotOthers[i].transform.localPosition = new Vector3((i + 1) * 2 * GameValue.BBTAN_MAP_WIDTH, 0, 0);
				stage.m_goGameSlotOthers[i].transform.localScale = Vector3.one * UserBallOther.BallSpeedScale;
			}
		else if (owner is Popup)
		{
			go.AddComponent<UIPanel>();
			if (owner is RewardItemPopup)
				Child(go, "animation").AddComponent<TweenController>();
		}
		else if (owner is WaitAndCallback)
			go.AddComponent<AudioSource>();
		// The fog's art, which PoisonFog fades out before it goes.
		else if (owner is PoisonFog)
		{
			GameObject art = Child(go, "fog");
			Fill(art.AddComponent<UISprite>(), art);
		}
		else if (owner is UISprite sprite)
			sprite.atlas = BlankAtlas;
		else if (owner is UIGrid grid)
			grid.maxPerLine = 4;
		else if (owner is UIScrollView)
			go.AddComponent<UIPanel>();
		else if (owner is FadeInOutManager fade)
			// Each slot type's match intro has a panel per player.
			for (int i = 0; i < fade.m_goMatchMode.Length; i++)
				Array.Resize(ref fade.m_goMatchMode[i].m_userInfo, GameSlotType.SlotCount[i]);
		// A page's collider is one unit wide: PageList stretches it to the page width, so the page spans it.
		else if (owner is PageListPage page)
			page.m_goPageCollider.AddComponent<BoxCollider>().gameObject.AddComponent<UIWidget>().SetDimensions(1, 1920);
	}

	static void Fill(object owner, GameObject go)
	{
		for (Type t = owner.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
					continue;
				object made = Make(t, t.Name + "." + f.Name, f.Name, f.FieldType, f.GetValue(owner), owner, go);
				if (made != null)
					f.SetValue(owner, made);
			}
		}
	}

	static object Make(Type declaring, string key, string name, Type type, object value, object owner, GameObject go)
	{
		if (value is UnityEngine.Object o && o != null)
			return null;
		if (type == typeof(GameObject))
		{
			// A list's parent lays its items out as a grid.
			if (name.StartsWith("m_parent"))
			{
				GameObject parent = Child(go, name);
				Fill(parent.AddComponent<UIGrid>(), parent);
				return parent;
			}
			if (Components.TryGetValue(key, out (Type type, string states) parts))
			{
				GameObject target = Child(go, name);
				Type states = declaring.GetNestedType(parts.states, BindingFlags.Public | BindingFlags.NonPublic);
				for (int i = 0; i < (int)Enum.Parse(states, "Max"); i++)
					JoinTweenEnd(owner, name, (UITweener)target.AddComponent(parts.type), Enum.GetName(states, i));
				return target;
			}
			if (!name.StartsWith("m_prefab") && !name.StartsWith("prefab"))
				return Child(go, name);
			Type carried = PrefabClass.TryGetValue(key, out Type c) || PrefabClass.TryGetValue(name, out c) ? c
				: ScriptNamed(name.Substring(name.StartsWith("m_prefab") ? 8 : 6));
			return Prefab(carried);
		}
		if (type == typeof(UIAtlas))
			return BlankAtlas;
		if (type == typeof(UIFont))
			return BlankFont;
		if (typeof(Component).IsAssignableFrom(type))
		{
			if (type.IsAbstract || type == typeof(Component) || type == typeof(MonoBehaviour) || type == typeof(Behaviour))
				return null;
			// A reference to the owner's own ancestor, as a child's back-pointer to its slot or page
			// (a Transform field is a part of its own).
			bool own = type == typeof(UIScrollView) && name.Contains("Vertical") || type == typeof(Transform);
			for (Transform up = go.transform; up != null && !own; up = up.parent)
			{
				Component ancestor = up.gameObject.GetComponent(type);
				if (ancestor != null)
					return ancestor;
			}
			GameObject child = Child(go, name);
			if (type == typeof(Transform))
				return child.transform;
			Component made = child.AddComponent(ColliderClass.TryGetValue(key, out Type shape) ? shape : Kind(type, owner));
			Fill(made, child);
			if (made is UITweener tween)
				JoinTweenEnd(owner, name, tween);
			// The pages' lists scroll up and down; only the page list itself (made in Fill) scrolls sideways.
			if (made is UIScrollView scrollView)
				scrollView.movement = UIScrollView.Movement.Vertical;
			return made;
		}
		// Inspector lists are serialised as arrays are.
		bool list = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value == null;
		if (type.IsArray && (value == null || ((Array)value).Length == 0) || list)
		{
			Type element = list ? type.GetGenericArguments()[0] : type.GetElementType();
			bool objects = typeof(UnityEngine.Object).IsAssignableFrom(element);
			int n = !ArrayLength.TryGetValue(key, out object length) ? DefaultLength : length is int count ? count
				: (int)Enum.Parse(declaring.GetNestedType((string)length, BindingFlags.Public | BindingFlags.NonPublic), "Max");
			if (value != null && n == 0)
				return null;
			Array array = Array.CreateInstance(element, n);
			for (int i = 0; i < n && objects; i++)
				array.SetValue(Make(declaring, key, name + i, element, null, owner, go), i);
			return list ? Activator.CreateInstance(type, array) : array;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && (value == null || ((System.Collections.IList)value).Count == 0)
			&& type.GetGenericArguments()[0] != typeof(EventDelegate))	// an empty event list stays empty
		{
			Array items = (Array)Make(declaring, key, name, type.GetGenericArguments()[0].MakeArrayType(), null, owner, go);
			return Activator.CreateInstance(type, items);
		}
		if (value == null && type.IsClass && type.GetCustomAttribute<SerializableAttribute>() != null && type.Assembly == typeof(StageManager).Assembly
			&& type.GetConstructor(Type.EmptyTypes) != null)
		{
			object plain = Activator.CreateInstance(type);
			Fill(plain, go);
			return plain;
		}
		return null;
	}

	/// <summary>
	/// Joins the owner's tween-end handler to the tween its name names, as the prefab does: OnCallbackTweenEnd[Stem] for the
	/// field m_go[Tween][Stem][Move][Target]; for the tween of a state, OnCallbackTweenEnd[Stem]...[Word] where the state's
	/// name starts with Word. A joined tween waits until the code plays it.
	/// </summary>
	static void JoinTweenEnd(object owner, string field, UITweener tween, string state = null)
	{
		string stem = Regex.Replace(field, "^m_go(Tween)?|(Move)?(Target)?$", "");
		foreach (MethodInfo m in owner.GetType().GetMethods())
		{
			Match handler = Regex.Match(m.Name, "^OnCallbackTweenEnd" + stem + (state == null ? "$" : "\\w*?([A-Z][a-z]*)$"));
			if (handler.Success && (state == null || state.StartsWith(handler.Groups[1].Value)) && m.GetParameters().Length == 0)
			{
				tween.onFinished.Add(new EventDelegate((MonoBehaviour)owner, m.Name));
				tween.enabled = false;
			}
		}
	}

	/// <summary>
	/// The player's own slot carries the MySelf kind of a part (UserBallMySelf, GameSlotUIMySelf), the others the Other kind.
	/// </summary>
	static Type Kind(Type type, object owner)
	{
		string kind = owner.GetType().Name.Contains("MySelf") ? "MySelf" : owner.GetType().Name.Contains("Other") ? "Other" : null;
		Type kindType = kind == null ? null : Scripts.FirstOrDefault(t => t.Name == type.Name + kind && type.IsAssignableFrom(t));
		return kindType ?? type;
	}

	/// <summary>
	/// The board in the slot: its center at the slot's origin, the cells from the top left corner, the ball
	/// launched from the bottom wall's middle, the walls around it and the hidden wall a little above the launch
	/// line that lets a ball end at the bottom once it has left it.
	/// </summary>
	static void Board(GameSlot slot)
	{
		float w = GameValue.BBTAN_MAP_WIDTH / 2, h = GameValue.BBTAN_MAP_HEIGHT / 2;
		slot.m_blockList.transform.localPosition = new Vector3(-w + GameValue.BBTAN_BLOCK_X_START + HalfCell, h - GameValue.BBTAN_BLOCK_Y_START - HalfCell, 0);
		slot.m_goUserBall.transform.localPosition = slot.m_goUserBallShotPos.transform.localPosition = new Vector3(0, -h + BallRadius, 0);
		Wall(slot, "WallLeft", new Vector2(-w, -h), new Vector2(-w, h));
		Wall(slot, "WallRight", new Vector2(w, -h), new Vector2(w, h));
		Wall(slot, "WallTop", new Vector2(-w, h), new Vector2(w, h));
		Wall(slot, "WallBottom", new Vector2(-w, -h), new Vector2(w, -h));
		Wall(slot, "WallHidden", new Vector2(-w, -h + 4 * BallRadius), new Vector2(w, -h + 4 * BallRadius)).AddComponent<WallHidden>();
	}

	static GameObject Wall(GameSlot slot, string tag, Vector2 from, Vector2 to)
	{
		GameObject wall = Child(slot.gameObject, tag);
		wall.tag = tag;
		EdgeCollider2D edge = wall.AddComponent<EdgeCollider2D>();
		edge.points = new[] { from, to };
		edge.isTrigger = tag == "WallHidden";
		return wall;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}
}
