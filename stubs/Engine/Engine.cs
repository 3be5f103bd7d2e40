// Stand-in for the Unity engine (UnityEngine): the player loop. Messages called by name,
// coroutines, Invoke, Destroy at the end of the frame, scene loading and the frame driver that the
// start and the tests call. Not part of Unity's API: the host's side of the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
		static readonly Dictionary<string, int> sceneIndex = new Dictionary<string, int>();
		static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static object pendingLevel;
		static int frameCount;
		internal static bool quit;
		internal static int pendingWork;

		public static bool HasQuit { get { return quit; } }

		// The host registers each scene by build index and name, with the code that builds its content.
		public static void RegisterScene(int index, string name, Action build)
		{
			scenes[index] = (name, build);
			sceneIndex[name] = index;
		}

		// Empties the engine: no objects, timers, settings or scenes (a new boot).
		public static void Reset()
		{
			roots.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
			scenes.Clear(); sceneIndex.Clear(); pendingLevel = null; quit = false;
			Time.time = 0f; Time.deltaTime = 0f;
			Application.loadedLevelName = string.Empty; Application.loadedLevel = -1;
			PlayerPrefs.DeleteAll(); Resources.registered.Clear();
			UIToggle.all.Clear(); UIButton.current = null; UIProgressBar.current = null;
			Input.down.Clear(); UICamera.inputHasFocus = false; UITooltip.text = null;
		}

		public static void LoadScene(object level) { pendingLevel = level; }

		// One frame: Start, Update, coroutines, LateUpdate, end of frame, destroys and a pending load.
		public static void Frame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			frameCount++;
			foreach (Behaviour b in Behaviours())
				if (!b.started && b.awoken && Live(b)) { b.started = true; Message(b, "Start"); }
			foreach (Behaviour b in Behaviours()) if (b.started && Live(b)) Message(b, "Update");
			foreach (Invocation i in invokes.ToList())
			{
				if (Time.time < i.at || !invokes.Contains(i)) continue;
				if (i.repeat < 0f) invokes.Remove(i); else i.at += Math.Max(i.repeat, 0.001f);
				if (i.owner.destroyed) { invokes.Remove(i); continue; }
				Message(i.owner, i.method);
			}
			StepCoroutines(false);
			foreach (Behaviour b in Behaviours()) if (b.started && Live(b)) Message(b, "LateUpdate");
			StepCoroutines(true);
			FinishFrame();
		}

		// Runs frames for the given seconds: real time sleeps between frames, simulated time waits
		// only for outside work (an HTTP request) to end before the clock moves on.
		public static void Run(float seconds, bool realTime, float deltaTime = 1f / 30f)
		{
			float end = Time.time + seconds;
			while (Time.time < end && !quit)
			{
				DateTime start = DateTime.UtcNow;
				if (!realTime)
					for (int n = 0; pendingWork > 0 && n < 4000; n++) System.Threading.Thread.Sleep(2);
				Frame(deltaTime);
				if (realTime)
				{
					int left = (int)(deltaTime * 1000 - (DateTime.UtcNow - start).TotalMilliseconds);
					if (left > 0) System.Threading.Thread.Sleep(left);
				}
			}
		}

		static bool Live(Behaviour b) { return b.enabled && !b.destroyed && b.gameObject.activeInHierarchy; }

		// The app goes to the background (true) or comes back (false).
		public static void Pause(bool paused)
		{
			foreach (Behaviour b in Behaviours()) Message(b, "OnApplicationPause", paused);
		}

		static void FinishFrame()
		{
			Input.down.Clear();
			foreach (var d in destroyQueue.ToList())
				if (d.at <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
			if (pendingLevel == null) return;
			object level = pendingLevel;
			pendingLevel = null;
			int index = level is int i ? i : sceneIndex.TryGetValue((string)level, out int n) ? n : -1;
			if (!scenes.ContainsKey(index)) { Debug.LogError("Scene '" + level + "' couldn't be loaded"); return; }
			foreach (GameObject go in roots.ToList()) if (!go.keep) DestroyNow(go);
			Application.loadedLevel = index;
			Application.loadedLevelName = scenes[index].name;
			scenes[index].build();
			foreach (Behaviour b in Behaviours()) Message(b, "OnLevelWasLoaded", index);
		}

		internal static IEnumerable<GameObject> AllObjects()
		{
			return roots.ToList().SelectMany(r => Subtree(r, true));
		}

		internal static IEnumerable<GameObject> Subtree(GameObject go, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy) yield break;
			yield return go;
			foreach (Transform t in go.transform.children.ToList())
				foreach (GameObject g in Subtree(t.gameObject, includeInactive)) yield return g;
		}

		static List<Behaviour> Behaviours()
		{
			return AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Behaviour>().Where(b => b.enabled).ToList();
		}

		// ---- components ----
		internal static Component Add(GameObject go, Type type, bool fillFields, Action<Component> setup = null)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = go;
			go.components.Add(c);
			setup?.Invoke(c);
			if (fillFields) FillInspectorFields(c);
			if (go.activeInHierarchy) Wake(c);
			return c;
		}

		// What the scene would hold: a script added by the host, with the inspector references that
		// nothing sets filled by blank children named after the field.
		// The setup gives the script what the scene sets in the inspector, before its Awake.
		public static T AddScript<T>(GameObject go, Action<T> setup = null) where T : Component
		{
			return (T)Add(go, typeof(T), true, c => setup?.Invoke((T)c));
		}

		static int filling;

		static void FillInspectorFields(Component c)
		{
			// Only the game's scripts, and no deeper than a scene's nesting goes.
			if (c.GetType().Assembly == typeof(Engine).Assembly || filling > 2) return;
			filling++;
			try { FillFields(c); } finally { filling--; }
		}

		static void FillFields(Component c)
		{
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (f.GetValue(c) != null || f.IsDefined(typeof(HideInInspector), false)) continue;
				if (f.FieldType == typeof(GameObject))
					f.SetValue(c, c.transform.Find(f.Name).gameObject);
				else if (f.FieldType == typeof(Transform))
					f.SetValue(c, c.transform.Find(f.Name));
				else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
					f.SetValue(c, Placeholder(c.transform.Find(f.Name).gameObject, f.FieldType));
				else if (Asset(f.FieldType))
					f.SetValue(c, Activator.CreateInstance(f.FieldType));
				else if (f.FieldType.IsArray && Asset(f.FieldType.GetElementType()))
				{
					// Missing art: one blank asset.
					Array one = Array.CreateInstance(f.FieldType.GetElementType(), 1);
					one.SetValue(Activator.CreateInstance(f.FieldType.GetElementType()), 0);
					f.SetValue(c, one);
				}
				else if (f.FieldType.IsArray)
					f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
				else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
					f.SetValue(c, Activator.CreateInstance(f.FieldType));
			}
		}

		static bool Asset(Type t)
		{
			return typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject) && !t.IsAbstract;
		}

		// The host tells which children a scene or prefab object does not hold: Find answers null.
		public static void Lacks(Transform parent, params string[] names) { parent.lacking.UnionWith(names); }

		// The game's own components that only its code adds to an object, and whose absence it
		// tests: the host names them, and they are never placeholders.
		public static readonly HashSet<Type> addedByCode = new HashSet<Type>();

		// A component that the scene does not hold is a blank one added to the object.
		internal static Component Placeholder(GameObject go, Type type)
		{
			if (go.destroyed || type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type) || addedByCode.Contains(type)) return null;
			Component c = Add(go, type, true);
			// It stands for content that was there when its object was made: awake, and started
			// when its object is active.
			if (!go.prefab && c is Behaviour b)
			{
				if (!b.awoken) { b.awoken = true; Message(b, "Awake"); }
				if (go.activeInHierarchy && !b.started) { b.started = true; Message(b, "Start"); }
			}
			return c;
		}

		internal static void Wake(Component c)
		{
			if (!(c is Behaviour b) || b.awoken) return;
			b.awoken = true;
			Message(b, "Awake");
			if (b.enabled && !b.destroyed) Message(b, "OnEnable");
		}

		internal static void Activate(GameObject go)
		{
			foreach (GameObject g in Subtree(go, false).ToList())
				foreach (Component c in g.components.ToList())
					if (c is Behaviour b && b.awoken) { if (b.enabled) Message(b, "OnEnable"); }
					else Wake(c);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (GameObject g in Subtree(go, true).Where(g => g.active).ToList())
				foreach (Component c in g.components.ToList())
					if (c is Behaviour b && b.awoken && b.enabled) Message(b, "OnDisable");
			StopCoroutines(co => !co.owner.gameObject.activeInHierarchy);
		}

		// ---- messages ----
		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			if (methods.TryGetValue((type, name + argCount), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= argCount)
					.OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
			return methods[(type, name + argCount)] = m;
		}

		// Calls a message by name, as Unity does; an exception is logged and the frame goes on.
		internal static void Message(Component target, string name, params object[] args)
		{
			if (target.destroyed) return;
			MethodInfo m = FindMethod(target.GetType(), name, args.Length);
			if (m == null) return;
			try
			{
				object result = m.Invoke(target, args.Take(m.GetParameters().Length).ToArray());
				if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine, null);
			}
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
		}

		internal static void SendMessage(GameObject go, string name)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components.ToList()) Message(c, name);
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, methodName = name };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			StopCoroutines(c => c.owner == owner && (name == null || c.methodName == name));
		}

		internal static void StopCoroutines(Func<Coroutine, bool> which)
		{
			foreach (Coroutine co in coroutines.Where(which).ToList()) End(co);
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.done || (co.waitingFor is WaitForEndOfFrame) != endOfFrame || (!endOfFrame && co.steppedIn == frameCount)) continue;
				if (co.waitingFor is YieldInstruction y && y.KeepWaiting) continue;
				Step(co);
			}
		}

		static void Step(Coroutine co)
		{
			co.steppedIn = frameCount;
			while (!co.done)
			{
				if (co.owner.destroyed || co.stack.Count == 0) { End(co); return; }
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogError(e); End(co); return; }
				if (!more) { co.stack.Pop(); continue; }
				object current = top.Current;
				if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.waitingFor = current;
				return;
			}
		}

		static void End(Coroutine co) { co.done = true; coroutines.Remove(co); }

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + time, repeat = repeat });
		}

		internal class Invocation { public MonoBehaviour owner; public string method; public float at, repeat; }

		// ---- destroy and clone ----
		internal static void ScheduleDestroy(Object o, float delay) { destroyQueue.Add((o, Time.time + delay)); }

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go)
			{
				foreach (GameObject g in Subtree(go, true).Reverse().ToList())
				{
					foreach (Component c in g.components.ToList())
					{
						if (c is Behaviour b && b.awoken) Message(c, "OnDestroy");
						c.destroyed = true;
					}
					g.destroyed = true;
				}
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				roots.Remove(go);
				StopCoroutines(co => co.owner.destroyed);
				invokes.RemoveAll(i => i.owner.destroyed);
			}
			else if (o is Component c)
			{
				if (c is Behaviour b && b.awoken) Message(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
		}

		// Deep copy of an object with its children and its components' fields; references inside
		// the copied tree point at the copies. The copy stands at the root of the scene.
		internal static Object Clone(Object original)
		{
			GameObject source = original is Component comp ? comp.gameObject : (GameObject)original;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, map);
			foreach (var pair in map.ToList())
			{
				if (!(pair.Key is Component from) || from is Transform) continue;
				// What Unity serializes: public fields and [SerializeField] ones, lists and arrays copied.
				// Dictionaries are not serialized: the copy's start as its class makes them.
				for (Type t = from.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && !(f.GetValue(from) is IDictionary))
							f.SetValue(pair.Value, CopyValue(f.GetValue(from), map));
				if (from is Behaviour fb) ((Behaviour)pair.Value).enabled = fb.enabled;
			}
			foreach (GameObject g in Subtree(copy, true)) g.prefab = false;
			copy.name = source.name + "(Clone)";
			roots.Add(copy);
			if (copy.activeInHierarchy) Activate(copy);
			return map[original];
		}

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			if (v is Array a)
			{
				Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (object item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			return v;
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, true) { tag = source.tag, active = source.active };
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localScale = source.transform.localScale;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.lacking.UnionWith(source.transform.lacking);
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType());
				n.gameObject = copy;
				copy.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject cc = CopyTree(child.gameObject, map);
				cc.transform.SetParent(copy.transform);
			}
			return copy;
		}
	}
}
