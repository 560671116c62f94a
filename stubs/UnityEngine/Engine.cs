// Stand-in for the Unity player's core loop (UnityEngine): object registry, lifecycle calls, coroutines, Invoke,
// SendMessage, Instantiate, Destroy and scene loading, driven one frame at a time by the start program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static bool buildingAsset;
		static List<GameObject> deferred;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly List<KeyValuePair<float, Object>> timedDestroy = new List<KeyValuePair<float, Object>>();
		static readonly List<Routine> routines = new List<Routine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
		static readonly Dictionary<string, GameObject> prefabAssets = new Dictionary<string, GameObject>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		internal static string pendingScene;
		/// <summary>Exceptions thrown by scripts, as Unity logs them and goes on.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		// ---- the host's side ----
		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		public static void RegisterPrefab(string name, Func<GameObject> build) { prefabs[name] = build; }
		public static bool IsLoadPending { get { return pendingScene != null; } }

		/// <summary>Forgets every object, scene and setting (between tests).</summary>
		public static void Clear()
		{
			foreach (GameObject g in objects.ToList()) { g.destroyed = true; foreach (Component c in g.components) c.destroyed = true; }
			objects.Clear(); kept.Clear(); toDestroy.Clear(); timedDestroy.Clear(); routines.Clear(); invokes.Clear();
			scenes.Clear(); prefabs.Clear(); prefabAssets.Clear(); pendingScene = null; deferred = null; Errors.Clear();
			Time.Reset(); Input.Reset(); GUI.Reset(); PlayerPrefs.DeleteAll(); Application.loadedLevelName = "";
			AndroidJavaObject.Calls.Clear(); AndroidJavaObject.Statics.Clear();
		}

		public static void LoadScene(string name) { pendingScene = name; LoadPending(); }

		/// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, OnGUI, end of frame.</summary>
		public static void Frame()
		{
			Time.Advance();
			Input.BeginFrame();
			foreach (Behaviour b in Live()) if (!b.started && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
			// FixedUpdate runs exactly once per frame here. Unity calls it zero or more times per
			// frame, once for each fixed timestep that has passed.
			foreach (Behaviour b in Live()) if (b.isActiveAndEnabled) Call(b, "FixedUpdate");
			foreach (Behaviour b in Live()) if (b.isActiveAndEnabled) Call(b, "Update");
			RunInvokes();
			ResumeRoutines(false);
			foreach (Behaviour b in Live()) if (b.isActiveAndEnabled) Call(b, "LateUpdate");
			GUI.BeginFrame();
			// Start comes before a behaviour's first OnGUI too (one enabled by an earlier OnGUI of this frame).
			foreach (Behaviour b in Live()) if (b.isActiveAndEnabled) { if (!b.started) { b.started = true; Call(b, "Start"); } Call(b, "OnGUI"); }
			GUI.EndFrame();
			ResumeRoutines(true);
			foreach (KeyValuePair<float, Object> d in timedDestroy.ToList()) if (d.Key <= Time.time) { timedDestroy.Remove(d); Destroy(d.Value); }
			foreach (Object o in toDestroy.ToList()) DestroyNow(o);
			toDestroy.Clear();
			LoadPending();
			Input.EndFrame();
		}

		/// <summary>Calls a message such as OnApplicationPause on every behaviour, as the player does on the app's events.</summary>
		public static void Notify(string name, params object[] args)
		{
			foreach (Behaviour b in Live())
			{
				MethodInfo m = FindMethod(b.GetType(), name, args.Length);
				if (m != null) Invoke(b, m, args);
			}
		}

		static void LoadPending()
		{
			if (pendingScene == null) return;
			string name = pendingScene;
			pendingScene = null;
			foreach (GameObject g in objects.Where(o => o.transform.parent == null && !kept.Contains(o)).ToList()) DestroyNow(g);
			Application.loadedLevelName = name;
			Time.LevelLoaded();
			Action build;
			// When the name is not in the table, this stub has already destroyed the roots that
			// are not kept and has already changed loadedLevelName. Unity logs the error and
			// leaves the current scene loaded.
			if (!scenes.TryGetValue(name, out build)) { Debug.LogError("Level '" + name + "' is not in the scene table"); return; }
			Defer(build);
		}

		/// <summary>Builds objects with their lifecycle held back, then wakes them all, as a scene load does.</summary>
		static void Defer(Action build)
		{
			List<GameObject> outer = deferred;
			deferred = new List<GameObject>();
			List<GameObject> made;
			try { build(); }
			finally { made = deferred; deferred = outer; }
			Wake(made);
		}

		static void Wake(List<GameObject> made)
		{
			foreach (GameObject g in made)
				foreach (Component c in g.components.ToList())
					if (c is MonoBehaviour) Call(c, "Main");
			foreach (GameObject g in made)
				if (g.activeInHierarchy)
					foreach (Component c in g.components.ToList()) Awaken(c);
		}

		// ---- registry ----
		internal static void Register(GameObject g)
		{
			if (g.isAsset) return;
			objects.Add(g);
			if (deferred != null) deferred.Add(g);
		}
		internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(o => !o.destroyed).ToList(); }
		internal static IEnumerable<Component> AllComponents() { return LiveObjects().SelectMany(o => o.components.Where(c => !c.destroyed)).ToList(); }
		static List<Behaviour> Live() { return AllComponents().OfType<Behaviour>().ToList(); }

		/// <summary>The live root objects in creation order (for printing the scene).</summary>
		public static IEnumerable<GameObject> Roots() { return LiveObjects().Where(o => o.transform.parent == null); }

		internal static Type FindType(string name)
		{
			Type t;
			if (types.TryGetValue(name, out t)) return t;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] all;
				try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
				t = all.FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
				if (t != null) break;
			}
			if (t == null) Debug.LogError("Can't add script behaviour '" + name + "': no such class");
			return types[name] = t;
		}
		internal static bool HasName(Type t, string name) { for (; t != null; t = t.BaseType) if (t.Name == name) return true; return false; }

		internal static Component AddComponent(GameObject g, Type t)
		{
			foreach (RequireComponent req in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (g.GetComponent(req.m_Type0) == null) AddComponent(g, req.m_Type0);
			Component c = (Component)Activator.CreateInstance(t, true);
			c.Attach(g);
			g.components.Add(c);
			if (!g.isAsset && deferred == null)
			{
				if (c is MonoBehaviour) Call(c, "Main");
				if (g.activeInHierarchy) Awaken(c);
			}
			return c;
		}

		static void Awaken(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null || b.awoken || c.destroyed) return;
			b.awoken = true;
			Call(b, "Awake");
			if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
		}

		internal static void SetActive(GameObject g, bool value)
		{
			bool was = g.activeInHierarchy;
			g.activeSelf_ = value;
			if (g.isAsset || was == g.activeInHierarchy) return;
			foreach (GameObject o in Tree(g))
				foreach (Component c in o.components.ToList())
				{
					Behaviour b = c as Behaviour;
					if (b == null) continue;
					if (value) { if (!b.awoken) Awaken(b); else if (b.enabled) Call(b, "OnEnable"); }
					else
					{
						if (b.awoken && b.enabled) Call(b, "OnDisable");
						StopCoroutines(b as MonoBehaviour, null);
					}
				}
		}

		static IEnumerable<GameObject> Tree(GameObject g)
		{
			yield return g;
			foreach (Transform c in g.transform.Children())
				if (c.gameObject.activeSelf) foreach (GameObject o in Tree(c.gameObject)) yield return o;
		}

		// ---- calling scripts ----
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static MethodInfo FindMethod(Type t, string name, int args)
		{
			string key = t.FullName + ":" + name + ":" + args;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type x = t; x != null && m == null; x = x.BaseType)
				m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == args && !mi.IsGenericMethod);
			return methods[key] = m;
		}

		internal static void Call(Component c, string name)
		{
			MethodInfo m = FindMethod(c.GetType(), name, 0);
			if (m != null) Invoke(c, m, null);
		}

		internal static object Invoke(Component c, MethodInfo m, object[] args)
		{
			try
			{
				object r = m.Invoke(c, args);
				if (r is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
				return r;
			}
			catch (TargetInvocationException e) { Report(e.InnerException); }
			return null;
		}

		internal static void Report(Exception e)
		{
			Errors.Add(e);
			Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		// ---- coroutines ----
		class Routine
		{
			public MonoBehaviour owner;
			public Stack<IEnumerator> stack = new Stack<IEnumerator>();
			public Coroutine handle = new Coroutine();
			public object wait;
			public float waitUntil;
			public bool endOfFrame, done;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e)
		{
			Routine r = new Routine { owner = owner };
			r.stack.Push(e);
			routines.Add(r);
			Advance(r);
			return r.handle;
		}

		static void Advance(Routine r)
		{
			r.wait = null; r.endOfFrame = false; r.waitUntil = 0;
			while (r.stack.Count > 0)
			{
				IEnumerator top = r.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Report(e); more = false; r.stack.Clear(); }
				if (!more) { if (r.stack.Count > 0) r.stack.Pop(); continue; }
				object cur = top.Current;
				if (cur is IEnumerator) { r.stack.Push((IEnumerator)cur); continue; }
				if (cur is WaitForSeconds) r.waitUntil = Time.time + ((WaitForSeconds)cur).seconds;
				else if (cur is WaitForEndOfFrame) r.endOfFrame = true;
				else r.wait = cur;
				return;
			}
			Finish(r);
		}

		static void Finish(Routine r) { r.done = true; r.handle.done = true; routines.Remove(r); }

		static void ResumeRoutines(bool endOfFrame)
		{
			foreach (Routine r in routines.ToList())
			{
				if (r.done) continue;
				if (r.owner.destroyed || r.owner.gameObject == null || r.owner.gameObject.destroyed) { Finish(r); continue; }
				if (r.endOfFrame != endOfFrame) continue;
				if (r.waitUntil > Time.time) continue;
				if (r.wait is WWW && !((WWW)r.wait).isDone) continue;
				if (r.wait is Coroutine && !((Coroutine)r.wait).done) continue;
				Advance(r);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			if (owner == null) return;
			foreach (Routine r in routines.Where(x => x.owner == (object)owner).ToList())
				if (name == null || r.stack.Any(e => e.GetType().Name.Contains("<" + name + ">"))) Finish(r);
		}

		/// <summary>True while a coroutine waits for a download.</summary>
		public static bool IsDownloading { get { return routines.Any(r => r.wait is WWW && !((WWW)r.wait).isDone); } }

		// ---- Invoke ----
		class Invocation { public MonoBehaviour owner; public string name; public float at, repeat; }

		internal static void Invoke(MonoBehaviour owner, string name, float time, float repeat)
		{
			invokes.Add(new Invocation { owner = owner, name = name, at = Time.time + time, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string name) { invokes.RemoveAll(i => i.owner == (object)owner && (name == null || i.name == name)); }
		internal static bool IsInvoking(MonoBehaviour owner, string name) { return invokes.Any(i => i.owner == (object)owner && i.name == name); }

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToList())
			{
				if (!invokes.Contains(i)) continue;
				if (i.owner.destroyed) { invokes.Remove(i); continue; }
				if (i.at > Time.time) continue;
				if (i.repeat >= 0) i.at += Math.Max(i.repeat, 0.0001f); else invokes.Remove(i);
				if (i.owner.isActiveAndEnabled || i.repeat < 0) Call(i.owner, i.name);
			}
		}

		// ---- destroy, keep, find ----
		internal static void Destroy(Object o) { if (!ReferenceEquals(o, null) && !toDestroy.Contains(o)) toDestroy.Add(o); }
		internal static void DestroyLater(Object o, float t) { timedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, o)); }

		internal static void DestroyNow(Object o)
		{
			if (ReferenceEquals(o, null) || o.destroyed) return;
			GameObject g = o as GameObject;
			if (g != null)
			{
				foreach (Transform c in g.transform.Children()) DestroyNow(c.gameObject);
				foreach (Component c in g.components.ToList()) if (!(c is Transform)) DestroyNow(c);
				if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
				g.destroyed = g.transform.destroyed = true;
				objects.Remove(g);
				kept.Remove(g);
				return;
			}
			Component comp = o as Component;
			if (comp is Transform && comp.owner != null && !comp.owner.destroyed) { DestroyNow(comp.owner); return; }
			if (comp != null)
			{
				Behaviour b = comp as Behaviour;
				if (b != null && b.awoken && !comp.owner.isAsset)
				{
					if (b.enabled && comp.owner.activeInHierarchy) Call(b, "OnDisable");
					Call(b, "OnDestroy");
				}
				StopCoroutines(comp as MonoBehaviour, null);
				invokes.RemoveAll(i => i.owner == (object)comp);
				if (!(comp is Transform)) comp.owner.components.Remove(comp);
			}
			o.destroyed = true;
		}

		internal static void KeepOnLoad(Object o)
		{
			GameObject g = o as GameObject ?? ((Component)o).gameObject;
			kept.Add(g.transform.root.gameObject);
		}

		internal static GameObject Find(string path)
		{
			string[] parts = path.TrimStart('/').Split('/');
			foreach (GameObject g in LiveObjects())
			{
				if (g.name != parts[0] || !g.activeInHierarchy) continue;
				if (path.StartsWith("/") && g.transform.parent != null) continue;
				Transform t = parts.Length == 1 ? g.transform : g.transform.Find(string.Join("/", parts.Skip(1)));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		// ---- prefabs and Instantiate ----
		internal static GameObject LoadPrefab(string name)
		{
			GameObject g;
			if (prefabAssets.TryGetValue(name, out g)) return g;
			Func<GameObject> build;
			if (!prefabs.TryGetValue(name, out build)) return null;
			bool was = buildingAsset;
			buildingAsset = true;
			try { g = build(); }
			finally { buildingAsset = was; }
			g.name = name.Substring(name.LastIndexOf('/') + 1);
			return prefabAssets[name] = g;
		}

		internal static Object Instantiate(Object original)
		{
			if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>();
			List<GameObject> made;
			List<GameObject> outer = deferred;
			deferred = new List<GameObject>();
			bool was = buildingAsset;
			buildingAsset = false;
			GameObject copy;
			try { copy = Clone(src, null, map); }
			finally { made = deferred; deferred = outer; buildingAsset = was; }
			copy.name = src.name + "(Clone)";
			foreach (KeyValuePair<object, object> p in map) if (p.Key is Component) CopyFields((Component)p.Key, (Component)p.Value, map);
			if (outer != null) outer.AddRange(made); else Wake(made);
			return original is GameObject ? (Object)copy : (Object)map[original];
		}

		static GameObject Clone(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject g = new GameObject(src.name);
			map[src] = g;
			g.layer = src.layer; g.tag = src.tag; g.activeSelf_ = src.activeSelf_;
			if (parent != null) g.transform.parent = parent;
			g.transform.localPosition = src.transform.localPosition;
			g.transform.localRotation = src.transform.localRotation;
			g.transform.localScale = src.transform.localScale;
			map[src.transform] = g.transform;
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.Attach(g);
				g.components.Add(n);
				map[c] = n;
			}
			foreach (Transform t in src.transform.Children()) Clone(t.gameObject, g.transform, map);
			return g;
		}

		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			if (from is Transform) return;
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool engineType = t.Namespace == "UnityEngine";
					// Private fields of script classes are never copied here, even when they are
					// marked SerializeField. Public fields marked NonSerialized are still copied.
					// Unity's Instantiate copies SerializeField private fields and does not copy
					// NonSerialized ones.
					if (!engineType && !f.IsPublic) continue;
					if (!engineType && !Serialized(f.FieldType)) continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			Behaviour fb = from as Behaviour, tb = to as Behaviour;
			if (fb != null) { tb.awoken = false; tb.started = false; tb.enabled = fb.enabled; }
			Renderer r = to as Renderer;
			if (r != null) r.ownMaterial = false;
		}

		static bool Serialized(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t) || (t.IsValueType && t.Namespace == "UnityEngine")) return true;
			if (t.IsArray) return Serialized(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
			return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t) && !t.IsInterface && t.Namespace != "System";
		}

		static object Remap(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			object m;
			if (map.TryGetValue(v, out m)) return m;
			System.Array a = v as System.Array;
			if (a != null && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
			{
				System.Array c = (System.Array)a.Clone();
				for (int i = 0; i < c.Length; i++) c.SetValue(Remap(c.GetValue(i), map), i);
				return c;
			}
			return v;
		}
	}

	static class Messages
	{
		internal static void Send(GameObject g, string method, object value, bool hasValue, SendMessageOptions options)
		{
			// Here the message still reaches the components of an inactive object. Unity sends no
			// messages to inactive objects.
			if (ReferenceEquals(g, null) || g.destroyed) return;
			bool received = false;
			foreach (Component c in g.components.ToList())
				if (c is MonoBehaviour && !c.destroyed) received |= Deliver(c, method, value, hasValue);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + method + " has no receiver!");
		}

		static bool Deliver(Component c, string method, object value, bool hasValue)
		{
			MethodInfo one = Engine.FindMethod(c.GetType(), method, 1), none = Engine.FindMethod(c.GetType(), method, 0);
			if (one == null && none == null) return false;
			if (one != null && (hasValue || none == null))
			{
				Type p = one.GetParameters()[0].ParameterType;
				object arg = value;
				if (arg == null) arg = p.IsValueType ? Activator.CreateInstance(p) : null;
				else if (!p.IsInstanceOfType(arg))
				{
					try { arg = p.IsEnum ? Enum.ToObject(p, arg) : Convert.ChangeType(arg, p, System.Globalization.CultureInfo.InvariantCulture); }
					catch (Exception) { if (none == null) { Debug.LogError("SendMessage " + method + ": wrong argument type"); return true; } arg = null; one = null; }
				}
				if (one != null) { Engine.Invoke(c, one, new[] { arg }); return true; }
			}
			Engine.Invoke(c, none, null);
			return true;
		}

		internal static void Upwards(GameObject g, string method, object value, bool hasValue, SendMessageOptions options)
		{
			bool any = false;
			for (Transform t = g.transform; t != null; t = t.parent)
				foreach (Component c in t.gameObject.components.ToList())
					if (c is MonoBehaviour && !c.destroyed) any |= Deliver(c, method, value, hasValue);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + method + " has no receiver!");
		}

		internal static void Broadcast(GameObject g, string method, object value, bool hasValue, SendMessageOptions options)
		{
			bool any = false;
			foreach (MonoBehaviour c in g.GetComponentsInChildren<MonoBehaviour>()) any |= Deliver(c, method, value, hasValue);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + method + " has no receiver!");
		}
	}
}
