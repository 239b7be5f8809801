// Stand-in for the Unity 4 engine's player loop: lifecycle messages, frames, coroutines, Instantiate, Destroy and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>What the host program calls to play the engine's part.</summary>
	public static partial class Engine
	{
		static readonly List<GameObject> scene = new List<GameObject>();
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static List<GameObject> loading;
		static int pendingLevel = -1;
		static float fixedTime;

		internal static bool BuildingTemplate;
		public static bool Quitting { get; internal set; }

		/// <summary>Builds a prefab: objects made inside <paramref name="build"/> are templates that get no messages.</summary>
		public static GameObject Prefab(string name, Func<GameObject> build)
		{
			BuildingTemplate = true;
			try { GameObject go = build(); go.name = name; prefabs[name] = go; return go; }
			finally { BuildingTemplate = false; }
		}
		public static GameObject FindPrefab(string name) { prefabs.TryGetValue(name, out GameObject go); return go; }
		public static void RegisterScene(int index, string name, Action build) { scenes[index] = new KeyValuePair<string, Action>(name, build); }

		/// <summary>Forgets every scene object, prefab and scene (tests start from nothing).</summary>
		public static void Reset()
		{
			foreach (GameObject go in scene.Concat(prefabs.Values)) { go.destroyed = true; go.components.ForEach(c => c.destroyed = true); }
			scene.Clear(); prefabs.Clear(); scenes.Clear(); toDestroy.Clear(); coroutines.Clear();
			pendingLevel = -1; Quitting = false; Application.loadedLevel = -1; Time.Reset(); Input.Reset();
			ResetParts();
		}
		static void ResetParts() { GUIHost.Reset(); Network.Shutdown(); }

		internal static void Register(GameObject go)
		{
			if (go.template) return;
			scene.Add(go);
			loading?.Add(go);
		}
		public static IEnumerable<GameObject> SceneObjects() { return scene.Where(go => !go.destroyed).ToArray(); }

		// ---- messages ----
		static MethodInfo Method(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return methods[(type, name)] = m;
		}

		/// <summary>Calls a message by name, with or without its parameter; an exception is logged and the frame goes on.</summary>
		internal static object Call(Component c, string name, object arg, bool hasArg)
		{
			MethodInfo m = Method(c.GetType(), name);
			if (m == null) return null;
			try
			{
				ParameterInfo[] ps = m.GetParameters();
				object[] args = ps.Length == 0 ? null : new[] { hasArg ? arg : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
				return m.Invoke(c, args);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}
		internal static void Send(Component c, string name) { Send(c, name, null, false); }
		internal static void Send(Component c, string name, object arg, bool hasArg)
		{
			if (!(c is MonoBehaviour mb)) return;
			if (Call(c, name, arg, hasArg) is IEnumerator routine) StartCoroutine(mb, routine);
		}
		internal static bool Live(Component c) { return c is MonoBehaviour mb && !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy; }

		/// <summary>Sends a message to every live behaviour of the scene (OnServerInitialized, OnLevelWasLoaded, ...).</summary>
		public static void Broadcast(string name) { Broadcast(name, null, false); }
		public static void Broadcast(string name, object arg) { Broadcast(name, arg, true); }
		static void Broadcast(string name, object arg, bool hasArg)
		{
			foreach (GameObject go in SceneObjects())
				foreach (Component c in go.components.ToArray())
					if (Live(c)) Send(c, name, arg, hasArg);
		}
		static void EachLive(string name) { Broadcast(name, null, false); }

		// ---- lifecycle ----
		internal static void Awaken(GameObject go, Component c)
		{
			if (go.template || loading != null || !go.activeInHierarchy) return;
			Wake(c);
		}
		static void Wake(Component c)
		{
			if (c.awoken || c.destroyed) return;
			c.awoken = true;
			Send(c, "Awake");
			if (c is Behaviour b && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy) Send(c, "OnEnable");
		}
		static void WakeAll(IEnumerable<GameObject> objects)
		{
			foreach (GameObject go in objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components.ToArray()) Wake(c);
		}
		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			if (go.template || loading != null) return;
			foreach (GameObject g in go.Hierarchy(true).ToArray())
			{
				if (nowActive != g.activeInHierarchy) continue;
				foreach (Component c in g.components.ToArray())
				{
					if (nowActive) { if (!c.awoken) Wake(c); else if (c is Behaviour b && b.enabled) Send(c, "OnEnable"); }
					else if (c.awoken && c is Behaviour b && b.enabled) Send(c, "OnDisable");
				}
			}
		}

		// ---- destroy ----
		internal static void DestroyLater(Object obj) { if (obj != null && !toDestroy.Contains(obj)) toDestroy.Add(obj); }
		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				bool active = go.activeInHierarchy;
				Component[] parts = go.components.ToArray();
				foreach (Component c in parts) DestroyComponent(c, active);
				foreach (Component c in parts) c.destroyed = true;
				go.transform.SetParentLocal(null);
				go.destroyed = true;
				scene.Remove(go);
				prefabs.Where(p => p.Value == go).Select(p => p.Key).ToList().ForEach(k => prefabs.Remove(k));
			}
			else if (obj is Component c) { DestroyComponent(c, c.gameObject.activeInHierarchy); c.destroyed = true; c.gameObject.components.Remove(c); }
			else obj.destroyed = true;
		}
		static void DestroyComponent(Component c, bool active)
		{
			if (c.destroyed) return;
			if (c.awoken && active && c is Behaviour b && b.enabled) Send(c, "OnDisable");
			if (c.awoken) Send(c, "OnDestroy");
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}
		internal static void StopCoroutines(MonoBehaviour owner) { foreach (Coroutine co in coroutines.Where(c => c.owner == owner)) co.done = true; }

		static bool Waiting(Coroutine co, bool endOfFrame)
		{
			if (co.atEndOfFrame != endOfFrame) return true;
			if (co.waitUntil > Time.time) return true;
			if (co.waitFor is Coroutine other && !other.done) return true;
			if (co.waitFor is WWW www && !www.isDone) return true;
			return false;
		}
		static void Step(Coroutine co)
		{
			co.atEndOfFrame = false; co.waitUntil = 0; co.waitFor = null;
			while (co.stack.Count > 0)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.done = true; return; }
				if (!more) { co.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				if (y is WaitForSeconds w) co.waitUntil = Time.time + w.seconds;
				else if (y is WaitForEndOfFrame) co.atEndOfFrame = true;
				else co.waitFor = y;
				return;
			}
			co.done = true;
		}
		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
				if (!Waiting(co, endOfFrame)) Step(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		// ---- instantiate ----
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original is Component comp)
			{
				GameObject copy = (GameObject)Clone(comp.gameObject, position, rotation);
				return copy.GetComponent(comp.GetType());
			}
			if (!(original is GameObject source)) return original;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			bool wasTemplate = BuildingTemplate;
			BuildingTemplate = true;
			GameObject root;
			try { root = CloneObject(source, null, map); }
			finally { BuildingTemplate = wasTemplate; }
			root.name = source.name + "(Clone)";
			if (position.HasValue) root.transform.position = position.Value;
			if (rotation.HasValue) root.transform.rotation = rotation.Value;
			foreach (var pair in map.ToArray())
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
			foreach (var pair in map.ToArray())
				if (pair.Value is GameObject made) { made.template = wasTemplate; if (!wasTemplate) Register(made); }
			if (!wasTemplate && loading == null) WakeAll(root.Hierarchy(false));
			return root;
		}
		static GameObject CloneObject(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, activeFlag = source.activeFlag };
			map[source] = go; map[source.transform] = go.transform;
			go.transform.SetParentLocal(parent);
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType());
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children) CloneObject(child.gameObject, go.transform, map);
			return go;
		}
		static IEnumerable<FieldInfo> Serialized(Type type)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						yield return f;
		}
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Serialized(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
		}
		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
			if (value is Object) return map.TryGetValue(value, out object mapped) ? mapped : value;
			if (map.TryGetValue(value, out object done)) return done;
			Type type = value.GetType();
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				map[value] = copy;
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && type.IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (object item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			if (type.IsValueType || !type.IsSerializable || value is Delegate) return value;
			object obj = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			map[value] = obj;
			CopyFields(value, obj, map);
			return obj;
		}

		// ---- scenes ----
		internal static void RequestLevel(int index) { pendingLevel = index; }
		internal static int LevelIndex(string name) { return scenes.Where(s => s.Value.Key == name).Select(s => s.Key).DefaultIfEmpty(-1).First(); }
		/// <summary>Loads a scene now: destroys what is not kept, builds the scene, wakes it and sends OnLevelWasLoaded.</summary>
		public static void LoadScene(int index)
		{
			foreach (GameObject go in SceneObjects().Where(g => g.transform.parent == null && !g.transform.root.gameObject.keepOnLoad)) DestroyNow(go);
			SceneLoading(index);
			Application.loadedLevel = index;
			Application.loadedLevelName = scenes.TryGetValue(index, out var s) ? s.Key : null;
			loading = new List<GameObject>();
			try { s.Value?.Invoke(); }
			finally { var made = loading; loading = null; WakeAll(made); }
			Broadcast("OnLevelWasLoaded", index);
		}

		// ---- frames ----
		/// <summary>Runs one frame of <paramref name="deltaTime"/> seconds (null: the real time since the last frame).</summary>
		public static void Frame(float? deltaTime = null)
		{
			Time.BeginFrame(deltaTime);
			BeforeFrame();
			foreach (GameObject go in SceneObjects())
				foreach (Component c in go.components.ToArray())
					if (Live(c) && !c.started) { c.started = true; Send(c, "Start"); }
			fixedTime += Time.deltaTime;
			// The loop runs as many fixed steps as fit into the frame's deltaTime, with no upper
			// limit, unlike Unity, which caps the time one frame adds with Time.maximumDeltaTime.
			// A long frame therefore runs more FixedUpdate calls here than it would in Unity.
			while (fixedTime >= Time.fixedDeltaTime)
			{
				fixedTime -= Time.fixedDeltaTime;
				EachLive("FixedUpdate");
				PhysicsStep();
			}
			EachLive("Update");
			RunCoroutines(false);
			EachLive("LateUpdate");
			GUIPasses();
			RunCoroutines(true);
			foreach (Object obj in toDestroy.ToArray()) DestroyNow(obj);
			toDestroy.Clear();
			Input.EndFrame();
			if (pendingLevel >= 0) { int level = pendingLevel; pendingLevel = -1; LoadScene(level); }
		}
		static partial void BeforeFrame();
		static partial void SceneLoading(int index);
		static partial void PhysicsStep();

		static void GUIPasses()
		{
			GUIHost.RunPasses(() =>
			{
				foreach (GameObject go in SceneObjects())
					foreach (Component c in go.components.ToArray())
						if (Live(c)) Send(c, "OnGUI");
			});
		}
	}
}
