// Stand-in for the Unity 4 engine's object model (Object, GameObject, Component, MonoBehaviour, Transform); the engine is not available here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	/// <summary>
	/// The constructor ignores its type argument, so in this stub AddComponent never adds the
	/// required component, unlike Unity, which adds it automatically when a component carrying this
	/// attribute is added.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type requiredComponent) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

	public class Object
	{
		static int nextId = 1;
		readonly int instanceId = nextId++;
		internal bool destroyed;
		string objectName;
		public virtual string name { get { return objectName; } set { objectName = value; } }

		public int GetInstanceID() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override int GetHashCode() { return instanceId; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj) { Engine.DestroyLater(obj); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
			}
			Array typed = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) typed.SetValue(found[i], i);
			return (Object[])typed;
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
	}

	public class Component : Object
	{
		internal GameObject owner;
		internal bool awoken, started;

		public GameObject gameObject { get { return owner; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }
		public Transform transform { get { return owner.transform; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }
		public AudioSource audio { get { return owner.audio; } }
		public Camera camera { get { return owner.camera; } }
		public Animation animation { get { return owner.animation; } }
		public Renderer renderer { get { return owner.renderer; } }
		public NetworkView networkView { get { return owner.networkView; } }
		public Collider collider { get { return owner.collider; } }
		public Rigidbody rigidbody { get { return owner.rigidbody; } }
		public Light light { get { return owner.light; } }

		public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T GetComponentInChildren<T>() where T : Component { return owner.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren(Type t) { return owner.GetComponentInChildren(t); }
		public T[] GetComponentsInChildren<T>() where T : Component { return owner.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return owner.GetComponentsInChildren<T>(includeInactive); }
		public T[] GetComponents<T>() where T : Component { return owner.GetComponents<T>(); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (awoken && owner != null && owner.activeInHierarchy && !destroyed)
					Engine.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return m_Enabled && owner != null && owner.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public bool useGUILayout = true;
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			object result = Engine.Call(this, methodName, value, value != null);
			return result is IEnumerator routine ? StartCoroutine(routine) : null;
		}
		public void StopAllCoroutines() { Engine.StopCoroutines(this); }
		public static void print(object message) { Debug.Log(message); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool template, keepOnLoad, activeFlag = true;
		public Transform transform { get; private set; }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			template = Engine.BuildingTemplate;
			transform = new Transform();
			Attach(transform);
			Engine.Register(this);
		}
		public GameObject(string name, params Type[] components) : this(name) { foreach (Type t in components) AddComponent(t); }

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeFlag; } }
		public bool activeInHierarchy { get { return activeFlag && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public bool isTemplate { get { return template; } }

		public void SetActive(bool value)
		{
			if (activeFlag == value) return;
			bool was = activeInHierarchy;
			activeFlag = value;
			if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			Attach(c);
			Engine.Awaken(this, c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		internal void Attach(Component c) { c.owner = this; components.Add(c); }

		/// <summary>Calls the method of that name, with or without the value, on every enabled behaviour of this object.</summary>
		public void SendMessage(string methodName, object value = null)
		{
			// In this stub, only enabled behaviours receive the message, and a message that no
			// component handles is silently dropped; Unity also delivers SendMessage to disabled
			// MonoBehaviours, and by default logs an error when no receiver is found.
			foreach (Component c in components.ToArray())
				if (c is Behaviour b && b.enabled && !c.destroyed) Engine.Send(c, methodName, value, value != null);
		}

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Light light { get { return GetComponent<Light>(); } }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed); }
		public T[] GetComponents<T>() where T : Component { return components.OfType<T>().Where(c => !c.destroyed).ToArray(); }

		internal IEnumerable<GameObject> Hierarchy(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform child in transform.children.ToArray())
				foreach (GameObject go in child.gameObject.Hierarchy(includeInactive)) yield return go;
		}
		public Component GetComponentInChildren(Type t)
		{
			foreach (GameObject go in Hierarchy(false)) { Component c = go.GetComponent(t); if (c != null) return c; }
			return null;
		}
		public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			return Hierarchy(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
		}

		/// <summary>
		/// This compares the whole name only, so a path such as "parent/child" never matches,
		/// unlike Unity, whose GameObject.Find treats a name containing '/' as a path through the
		/// hierarchy.
		/// </summary>
		public static GameObject Find(string name) { return Engine.SceneObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		/// <summary>
		/// A tag that was never defined just yields an empty array in this stub, unlike Unity,
		/// which throws an exception for an undefined tag.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.SceneObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray(); }
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				// Only world position and rotation are carried over; localScale is left as it was,
				// so the world scale follows the new parent, unlike Unity, which also keeps the
				// world scale when the parent changes.
				Vector3 pos = position; Quaternion rot = rotation;
				if (parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null) value.children.Add(this);
				position = pos; rotation = rot;
			}
		}
		/// <summary>Sets the parent and keeps the local values (as building a scene or prefab does).</summary>
		public void SetParentLocal(Transform value)
		{
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = value;
			if (value != null) value.children.Add(this);
		}
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
		public Transform Find(string name)
		{
			// Only direct children are searched, by exact name, unlike Unity's Transform.Find,
			// which treats a name containing '/' as a path down the hierarchy.
			foreach (Transform child in children) if (child.gameObject.name == name) return child;
			return null;
		}

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
		}
		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set
			{
				if (value.x == 0 && value.y == 0 && value.z == 0 && value.w == 0) value = Quaternion.identity;
				localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
			}
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 point) { return position + rotation * Vector3.Scale(lossyScale, point); }
		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (point - position), s = lossyScale;
			return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
		}
		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
		public void Rotate(Vector3 eulerAngles) { localRotation = localRotation * Quaternion.Euler(eulerAngles); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0) rotation = Quaternion.LookRotation(dir);
		}
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal bool done, atEndOfFrame;
		internal float waitUntil;
		internal object waitFor;
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		public static void Log(object message) { Application.Write(LogType.Log, message); }
		public static void LogWarning(object message) { Application.Write(LogType.Warning, message); }
		public static void LogError(object message) { Application.Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Application.Write(LogType.Exception, exception); }
		/// <summary>
		/// Nothing is paused here; the call is only logged, unlike Unity, where Debug.Break pauses
		/// the editor.
		/// </summary>
		public static void Break() { Application.Write(LogType.Log, "Debug.Break"); }
		/// <summary>
		/// DrawLine and DrawRay draw nothing in this stub, unlike Unity, which draws the line in
		/// the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}
}
