// Stand-in for the Unity engine (UnityEngine): the object model. Unity cannot be had here; this
// holds only what the game calls, with Unity's lookup and activation rules and its == for
// destroyed objects. Scene content that is not written is a blank placeholder (see ENGINE.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string _name = string.Empty;
		public virtual string name { get { return _name; } set { _name = value; } }
		internal bool destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return o is Object u ? this == u : (o == null && destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }
		/// <summary>
		/// Gives only the name, where Unity's ToString also appends the object's type in brackets.
		/// </summary>
		public override string ToString() { return name; }

		public static void Destroy(Object o) { Destroy(o, 0f); }
		public static void Destroy(Object o, float delay) { if (!(o is null)) Engine.ScheduleDestroy(o, delay); }
		/// <summary>
		/// allowDestroyingAssets is ignored in this stub, while Unity refuses to destroy an asset
		/// unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object o, bool allowDestroyingAssets = false) { if (!(o is null)) Engine.DestroyNow(o); }
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o is Component c ? c.gameObject : o as GameObject;
			if (go != null) go.transform.root.gameObject.keep = true;
		}
		public static Object Instantiate(Object original) { return Engine.Clone(original); }
		/// <summary>
		/// Only the position is applied and the rotation argument is ignored, while Unity sets
		/// both.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Engine.Clone(original);
			GameObject go = copy is Component c ? c.gameObject : copy as GameObject;
			if (go != null) go.transform.position = position;
			return copy;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original); }
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in Engine.AllObjects())
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is T t) return t;
			return null;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, keep, prefab;
		public string tag = "Untagged";
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool asPrefab)
		{
			this.name = name;
			prefab = asPrefab;
			transform = new Transform();
			transform.Attach(this);
			components.Add(transform);
			if (!asPrefab) Engine.roots.Add(this);
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { return active && !destroyed && !prefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (!was && activeInHierarchy) Engine.Activate(this);
			if (was && !activeInHierarchy) Engine.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) { return Engine.Add(this, type, false); }

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components) if (c is T t) return t;
			// With no matching component the stub asks Engine.Placeholder, where Unity's
			// GetComponent gives null.
			return Engine.Placeholder(this, typeof(T)) as T;
		}
		public T[] GetComponents<T>() where T : class { return components.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() where T : class
		{
			T found = Engine.Subtree(this, false).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
			return found ?? Engine.Placeholder(this, typeof(T)) as T;
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
		{
			return Engine.Subtree(this, includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();
		}
		public void SendMessage(string methodName) { Engine.SendMessage(this, methodName); }

		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.AllObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[0]) continue;
				Transform t = go.transform;
				for (int i = 1; i < parts.Length && t != null; i++)
					t = t.children.FirstOrDefault(ch => ch.name == parts[i] && ch.gameObject.activeInHierarchy);
				if (t != null) return t.gameObject;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.AllObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T[] GetComponents<T>() where T : class { return gameObject.GetComponents<T>(); }
		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		// Children that the scene does not hold here, so Find answers null for them (Engine.Lacks).
		internal readonly HashSet<string> lacking = new HashSet<string>();
		Transform _parent;
		public Vector3 localPosition, localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		internal void Attach(GameObject go) { gameObject = go; }

		/// <summary>
		/// The world position is only the parent's position plus the local one, with parent
		/// rotation and scale left out, unlike Unity.
		/// </summary>
		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.position + localPosition; }
			set { localPosition = _parent == null ? value : value - _parent.position; }
		}
		/// <summary>
		/// Always equals localRotation whatever the parent, where Unity composes the parents'
		/// rotations.
		/// </summary>
		public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
		public Transform root { get { return _parent == null ? this : _parent.root; } }

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		/// <summary>
		/// worldPositionStays is ignored and localPosition is kept, so the world position moves,
		/// which Unity does only when the argument is false.
		/// </summary>
		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			if (_parent == newParent) return;
			bool was = gameObject.activeInHierarchy;
			if (_parent != null) _parent.children.Remove(this); else Engine.roots.Remove(gameObject);
			_parent = newParent;
			if (_parent != null) _parent.children.Add(this);
			else if (!gameObject.prefab) Engine.roots.Add(gameObject);
			if (!was && gameObject.activeInHierarchy) Engine.Activate(gameObject);
			if (was && !gameObject.activeInHierarchy) Engine.Deactivate(gameObject);
		}

		public Transform GetChild(int index) { return children[index]; }
		public Transform FindChild(string name) { return Find(name); }

		// A path that the scene does not hold is made of blank active children.
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = t.children.FirstOrDefault(c => c.name == part);
				if (next == null && t.lacking.Contains(part)) return null;
				// Unity's Find gives null for a missing child, but here one is created unless its
				// name is listed in lacking.
				if (next == null)
				{
					next = new GameObject(part, t.gameObject.prefab).transform;
					next.SetParent(t);
				}
				t = next;
			}
			return t;
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		internal bool awoken, started;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (value && awoken && gameObject.activeInHierarchy) Engine.Message(this, "OnEnable");
				if (!value && awoken) Engine.Message(this, "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public bool useGUILayout;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }
		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction
	{
		internal virtual bool KeepWaiting { get { return false; } }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		readonly float _until;
		/// <summary>
		/// The wait counts from construction, while Unity counts from the yield, so a stored
		/// instance ends early here.
		/// </summary>
		public WaitForSeconds(float seconds) { _until = Time.time + seconds; }
		internal override bool KeepWaiting { get { return Time.time < _until; } }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal string methodName;
		internal object waitingFor;
		internal int steppedIn;
		internal bool done;
		readonly Func<bool> _finished;
		internal Coroutine() { }
		// A coroutine that ends when the outside work ends (an HTTP request).
		public Coroutine(Func<bool> finished) { _finished = finished; }
		internal override bool KeepWaiting { get { return _finished != null ? !_finished() : !done; } }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
