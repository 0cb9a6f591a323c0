// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform): objects, components, the hierarchy, activation and the messages that
// Unity sends by name. Nothing is drawn. Engine.cs runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		internal bool m_destroyed;
		string m_name = "";
		public virtual string name { get { return m_name; } set { m_name = value; } }

		// A destroyed object compares equal to null and converts to false, as in Unity.
		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
				return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && m_destroyed); }
		public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name; }

		// A prefab from Resources is instantiated by calling its factory again for a fresh copy.
		public static Object Instantiate(Object original)
		{
			GameObject prefab = original as GameObject;
			// Any other object, including a GameObject in the scene, throws here, whereas Unity
			// clones it.
			if (prefab == null || prefab.m_factory == null)
				throw new NotSupportedException("only prefabs registered with Resources can be instantiated");
			GameObject go = prefab.m_factory();
			go.name = prefab.name + "(Clone)";
			go.SetActive(true);
			return go;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			GameObject go = (GameObject)Instantiate((Object)original);
			go.transform.position = position;
			go.transform.localRotation = rotation;
			return (T)(Object)go;
		}
		public static void Destroy(Object obj) { Engine.Destroy(obj); }
		/// <summary>
		/// This stub's body is empty, whereas Unity keeps the object alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			// Only Engine.s_behaviours is searched, so objects that are not Behaviours, such as
			// Transforms, are not found here, whereas Unity's search would return them.
			return Engine.s_behaviours.ToArray().OfType<T>().Where(c => (c as Component).gameObject.activeInHierarchy).ToArray();
		}
		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
	}

	public class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Func<GameObject> m_factory;
		internal bool m_activeSelf = true, m_activeInHierarchy;
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.m_gameObject = this;
			m_components.Add(transform);
			Engine.s_objects.Add(this);
			m_activeInHierarchy = true;
		}
		// A prefab: kept out of the scene and never active; Instantiate calls the factory.
		internal GameObject(string name, Func<GameObject> factory)
		{
			this.name = name;
			m_factory = factory;
			m_activeSelf = false;
		}

		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return m_activeInHierarchy && !m_destroyed; } }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || m_factory != null)
				return;
			m_activeSelf = value;
			RefreshActive();
		}

		// Sends Awake and OnEnable when the object becomes active in the hierarchy for the first
		// time, OnEnable and OnDisable on later changes, down through the children.
		internal void RefreshActive()
		{
			Transform p = transform.parent;
			bool now = m_activeSelf && !m_destroyed && (p == null || p.gameObject.m_activeInHierarchy);
			if (now == m_activeInHierarchy)
				return;
			m_activeInHierarchy = now;
			foreach (Component c in m_components.ToArray()) {
				Behaviour b = c as Behaviour;
				if (b == null)
					continue;
				if (now) {
					b.WakeUp();
				} else if (b.m_enabled && b.m_awake) {
					Engine.Send(b, "OnDisable");
				}
			}
			foreach (Transform child in transform.m_children.ToArray())
				child.gameObject.RefreshActive();
		}

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(rc.m_Type) == null)
					AddComponent(rc.m_Type);
			Component c = (Component)Activator.CreateInstance(type);
			c.m_gameObject = this;
			if (c is Transform) {
				// A RectTransform takes the place of the plain Transform, as on a UI object.
				Transform old = transform;
				Transform t = (Transform)c;
				t.m_localPosition = old.m_localPosition;
				t.localScale = old.localScale;
				t.m_parent = old.m_parent;
				t.m_children.AddRange(old.m_children);
				foreach (Transform ch in t.m_children)
					ch.m_parent = t;
				if (t.m_parent != null)
					t.m_parent.m_children[t.m_parent.m_children.IndexOf(old)] = t;
				m_components[0] = t;
				transform = t;
				return t;
			}
			m_components.Add(c);
			if (c is Behaviour) {
				Engine.s_behaviours.Add((Behaviour)c);
				if (m_activeInHierarchy)
					((Behaviour)c).WakeUp();
			}
			return c;
		}

		public T GetComponent<T>() { return m_components.OfType<T>().FirstOrDefault(); }
		internal Component GetComponent(Type type) { return m_components.FirstOrDefault(c => type.IsInstanceOfType(c)); }

		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

		// Active objects only, this one first, as Unity does without includeInactive.
		public T[] GetComponentsInChildren<T>()
		{
			List<T> list = new List<T>();
			Collect(list);
			return list.ToArray();
		}
		void Collect<T>(List<T> list)
		{
			if (!activeInHierarchy)
				return;
			list.AddRange(m_components.OfType<T>());
			foreach (Transform child in transform.m_children)
				child.gameObject.Collect(list);
		}

		public void SendMessage(string methodName)
		{
			foreach (Component c in m_components.ToArray())
				Engine.Send(c, methodName);
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true, m_awake, m_started;
		public bool enabled
		{
			get { return m_enabled; }
			set {
				if (m_enabled == value)
					return;
				m_enabled = value;
				if (m_awake && gameObject.activeInHierarchy)
					Engine.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
		internal void WakeUp()
		{
			if (!m_awake) {
				m_awake = true;
				Engine.Send(this, "Awake");
			}
			if (m_enabled && gameObject.activeInHierarchy && !m_destroyed)
				Engine.Send(this, "OnEnable");
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal float m_wakeAt;
		internal bool m_done;
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	// Positions are composed by adding the parent's position; rotation and scale are kept but
	// not composed.
	public class Transform : Component
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent { get { return m_parent; } set { SetParent(value); } }
		public Transform root { get { return m_parent == null ? this : m_parent.root; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.position + m_localPosition; }
			set { m_localPosition = m_parent == null ? value : value - m_parent.position; }
		}
		/// <summary>
		/// This stub adds the offset straight to the local position and ignores rotation, whereas
		/// Unity by default moves the object along its own axes.
		/// </summary>
		public void Translate(float x, float y, float z) { m_localPosition += new Vector3(x, y, z); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 world = position;
			if (m_parent != null)
				m_parent.m_children.Remove(this);
			m_parent = p;
			if (p != null)
				p.m_children.Add(this);
			if (worldPositionStays)
				position = world;
			gameObject.RefreshActive();
		}
	}

	public class RectTransform : Transform { }
}
