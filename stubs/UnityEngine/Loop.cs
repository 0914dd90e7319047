// Stand-in for the Unity engine: the player loop (lifecycle messages, coroutines, Invoke, destroys, level loads),
// Time, yield instructions, and EngineHost (the host side that Unity itself would be; not a Unity type).
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	// Not a Unity type: the host side that the Unity player would be. The start program registers the scene builders
	// and runs the frame loop through it.
	public static class EngineHost
	{
		static string s_resources;
		public static string ResourcesPath
		{
			get { return s_resources ?? System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Resources"); }
			set { s_resources = value; Resources.s_cache.Clear(); }
		}
		public static void RegisterScene(string name, Action build) { if (!StandInLoop.s_scenes.ContainsKey(name)) StandInLoop.s_sceneOrder.Add(name); StandInLoop.s_scenes[name] = build; }
		public static void RunFrames(int frames)
		{
			for (int i = 0; i < frames && !StandInLoop.s_quit; i++) StandInLoop.Frame();
		}
		// The prefabs that the scenes' assets hold: Resources.Load asks here before it hands out a blank placeholder.
		internal static readonly Dictionary<string, Func<GameObject>> s_prefabs = new Dictionary<string, Func<GameObject>>(StringComparer.OrdinalIgnoreCase);
		public static void RegisterPrefab(string path, Func<GameObject> build) { s_prefabs[path] = build; }
		// A prefab's root: an asset, not in the scene; its children and components stay asleep until it is instantiated.
		public static GameObject NewPrefab(string name) { return new GameObject(name, true); }
		// The project's script execution order (a setting of the host): in objects that wake together, a type's Awake and
		// OnEnable run after those of a lower order (0 unless set).
		public static void SetExecutionOrder(string typeName, int order) { StandInLoop.s_order[typeName] = order; }
		// A tap on the touch screen at a screen point: pressed in the next frame, released in the one after.
		public static void Tap(Vector2 position) { Input.Feed(position); }
		// The player is closed: every behaviour gets OnApplicationQuit, as Unity's player sends it.
		public static void Quit() { StandInLoop.s_quit = true; StandInLoop.SendQuit(); }
		// The host's name resolution for WWW: a host name that the code calls, answered at another address ("host:port").
		public static readonly Dictionary<string, string> Hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	}

	public static class Time
	{
		/// <summary>
		/// Every frame advances time by this fixed 1/30 s, scaled by timeScale for time and
		/// deltaTime, whatever the wall clock does; Unity measures each frame's real duration
		/// instead. At timeScale 1, time is 0.1 after three frames.
		/// </summary>
		internal const float FrameStep = 1f / 30f;
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		/// <summary>
		/// This stub returns deltaTime unchanged, while Unity smooths it over recent frames; with
		/// the fixed step the two only differ when timeScale changes between frames.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		/// <summary>
		/// This advances by the same fixed step on every frame, not by wall-clock time as in Unity,
		/// so it stands still between frames.
		/// </summary>
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - StandInLoop.s_levelLoadTime; } }
		/// <summary>
		/// This equals time here because the stub has no fixed-step loop; in Unity fixedTime
		/// advances in whole fixedDeltaTime steps and can lag time by up to one step.
		/// </summary>
		public static float fixedTime { get { return time; } }
		/// <summary>
		/// This can be set but nothing in this stub reads it, since no physics step runs; in Unity
		/// it sets the interval between FixedUpdate calls.
		/// </summary>
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.333f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
		public static int renderedFrameCount { get { return frameCount; } }
		/// <summary>
		/// This is stored but ignored, and the step stays 1/30 s. In Unity, a value above zero
		/// makes each frame's time step 1/captureFramerate.
		/// </summary>
		public static int captureFramerate { get; set; }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal float m_seconds; public WaitForSeconds(float seconds) { m_seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	/// <summary>
	/// Step gives WaitForFixedUpdate no special case, so it falls to the default kind and the
	/// coroutine resumes after the next frame's Update, like yield return null. Unity resumes it
	/// after the next physics step.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner; internal IEnumerator m_routine; internal string m_method;
		internal bool m_done; internal int m_kind; internal int m_frame; internal float m_until; internal object m_wait;
	}
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_done;
		public bool isDone { get { return m_done; } }
		/// <summary>
		/// Progress jumps from 0 straight to 1 when DoLoads finishes the load; Unity reports
		/// intermediate values while a scene loads.
		/// </summary>
		public float progress { get { return m_done ? 1f : 0f; } }
		public int priority { get; set; }
		/// <summary>
		/// This is stored but never read, and DoLoads activates the scene either way. Unity holds a
		/// load with this set to false at 0.9 progress and does not activate the scene.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
	}

	internal static class StandInLoop
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		internal static readonly List<string> s_sceneOrder = new List<string>();
		internal static readonly Dictionary<string, int> s_order = new Dictionary<string, int>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> s_invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<PendingLoad> s_loads = new List<PendingLoad>();
		internal static GameObject s_constructingFor;
		internal static bool s_quit;
		internal static float s_levelLoadTime;
		static int s_suspend, s_endOfFrames;

		internal class Invocation { public MonoBehaviour owner; public string method; public float due, rate; }
		class PendingLoad { public string name; public bool additive; public AsyncOperation op; }

		// ---- frame loop ----
		internal static void Frame()
		{
			DoLoads();
			Input.NextFrame();
			Time.frameCount++;
			float dt = Time.FrameStep;
			Time.unscaledDeltaTime = dt; Time.unscaledTime += dt; Time.realtimeSinceStartup += dt;
			Time.deltaTime = dt * Time.timeScale; Time.time += Time.deltaTime;
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (var mb in System.Linq.Enumerable.OrderBy(Behaviours(), Order))
					if (mb.m_onEnabled && !mb.m_started && !mb.m_destroyed) { any = true; mb.m_started = true; CallStart(mb); }
				if (!any) break;
			}
			// Update and LateUpdate run in component order, not sorted by the execution order that
			// the Start pass uses, and no FixedUpdate pass runs at all. Unity applies script
			// execution order to every message and calls FixedUpdate on its own fixed-step
			// schedule.
			foreach (var mb in Behaviours()) if (mb.m_onEnabled && mb.m_started && !mb.m_destroyed) Call(mb, "Update");
			RunInvokes();
			RunCoroutines(0);
			foreach (var mb in Behaviours()) if (mb.m_onEnabled && mb.m_started && !mb.m_destroyed) Call(mb, "LateUpdate");
			s_endOfFrames++;
			RunCoroutines(1);
			RunDestroys();
			if (s_quit) SendQuit();
		}

		internal static void SendQuit() { foreach (var mb in Behaviours()) if (!mb.m_destroyed) Call(mb, "OnApplicationQuit"); }

		static List<MonoBehaviour> Behaviours()
		{
			var l = new List<MonoBehaviour>();
			foreach (var go in s_objects.ToArray()) foreach (var c in go.m_components) { var mb = c as MonoBehaviour; if ((object)mb != null) l.Add(mb); }
			return l;
		}

		static void CallStart(MonoBehaviour mb)
		{
			var m = FindMessage(mb.GetType(), "Start", false);
			if (m == null) return;
			try
			{
				var r = m.Invoke(mb, null) as IEnumerator;
				if (r != null) StartCoroutine(mb, r, "Start");
			}
			catch (Exception e) { Debug.LogException(Unwrap(e)); }
		}

		internal static bool Call(MonoBehaviour mb, string name, params object[] args)
		{
			var m = FindMessage(mb.GetType(), name, args.Length > 0);
			if (m == null) return false;
			try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : args); }
			catch (Exception e) { Debug.LogException(Unwrap(e), mb); }
			return true;
		}

		internal static Exception Unwrap(Exception e) { while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException; return e; }

		static readonly Dictionary<string, MethodInfo> s_messages = new Dictionary<string, MethodInfo>();
		internal static MethodInfo FindMessage(Type type, string name, bool allowArg)
		{
			string key = type.AssemblyQualifiedName + ":" + name + ":" + allowArg;
			MethodInfo found;
			if (s_messages.TryGetValue(key, out found)) return found;
			for (var t = type; t != null && t.Assembly != typeof(StandInLoop).Assembly && found == null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == 0 || (allowArg && n == 1)) { found = m; if (n == 0 && !allowArg) break; }
				}
			s_messages[key] = found;
			return found;
		}

		internal static void Send(string name, object value, SendMessageOptions options, List<GameObject> targets)
		{
			bool received = false;
			foreach (var go in targets)
			{
				if (go.m_destroyed || !go.activeInHierarchy) continue;
				foreach (var c in go.m_components.ToArray())
				{
					var mb = c as MonoBehaviour;
					if ((object)mb == null || mb.m_destroyed) continue;
					var m = FindMessage(mb.GetType(), name, true);
					if (m == null) continue;
					received = true;
					try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value }); }
					catch (Exception e) { Debug.LogException(Unwrap(e), mb); }
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver && targets.Count > 0)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		// ---- lifecycle ----
		internal static Component Construct(Type type, GameObject go)
		{
			var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
			var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			s_constructingFor = go;
			try { if (ctor != null) ctor.Invoke(c, null); }
			catch (Exception e) { Debug.LogException(Unwrap(e)); }
			finally { s_constructingFor = null; }
			c.m_gameObject = go;
			return c;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == typeof(Transform) || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent: cannot add " + type.Name);
				return null;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (rt != null && (object)go.GetComponent(rt) == null) AddComponent(go, rt);
			var c = Construct(type, go);
			go.m_components.Add(c);
			var mb = c as MonoBehaviour;
			if ((object)mb != null) RefreshOne(mb);
			return c;
		}

		internal static void Refresh(GameObject go)
		{
			if (s_suspend > 0 || (object)go == null || go.m_destroyed) return;
			var all = new List<Behaviour>();
			Behaviours(go, all);
			foreach (var b in System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(all, Order))) RefreshOne(b);
		}

		static int Order(Behaviour b) { int order; return s_order.TryGetValue(b.GetType().Name, out order) ? order : 0; }

		static void Behaviours(GameObject go, List<Behaviour> all)
		{
			foreach (var c in go.m_components.ToArray()) { var b = c as Behaviour; if ((object)b != null) all.Add(b); }
			foreach (var t in go.m_transform.m_children.ToArray()) Behaviours(t.m_gameObject, all);
		}

		internal static void RefreshOne(Behaviour b)
		{
			if (b is Animation && s_suspend == 0) ((Animation)b).Refresh();
			var mb = b as MonoBehaviour;
			if ((object)mb == null || s_suspend > 0 || mb.m_destroyed) return;
			bool active = mb.m_gameObject.activeInHierarchy;
			if (active && !mb.m_awake)
			{
				mb.m_awake = true;
				Call(mb, "Awake");
				if (mb.m_destroyed) return;
				active = mb.m_gameObject.activeInHierarchy;
			}
			bool want = active && mb.m_enabled;
			if (want == mb.m_onEnabled) return;
			mb.m_onEnabled = want;
			if (!active) StopCoroutines(mb, c => true);
			Call(mb, want ? "OnEnable" : "OnDisable");
		}

		internal static void QueueDestroy(Object obj, float t) { s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

		static void RunDestroys()
		{
			var due = s_destroyQueue.FindAll(p => p.Value <= Time.time);
			s_destroyQueue.RemoveAll(p => p.Value <= Time.time);
			foreach (var p in due) if (!p.Key.m_destroyed) DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object obj)
		{
			var go = obj as GameObject;
			if ((object)go != null)
			{
				var all = new List<GameObject>();
				Subtree(go.m_transform, all);
				foreach (var g in all) foreach (var c in g.m_components.ToArray()) EndComponent(c);
				if ((object)go.m_transform.m_parent != null) go.m_transform.m_parent.m_children.Remove(go.m_transform);
				go.m_transform.m_parent = null;
				foreach (var g in all) { g.m_destroyed = true; foreach (var c in g.m_components) c.m_destroyed = true; s_objects.Remove(g); }
				return;
			}
			var comp = obj as Component;
			if ((object)comp != null)
			{
				if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
				EndComponent(comp);
				comp.m_destroyed = true;
				if ((object)comp.m_gameObject != null) comp.m_gameObject.m_components.Remove(comp);
				return;
			}
			obj.m_destroyed = true;
		}

		static void EndComponent(Component c)
		{
			var mb = c as MonoBehaviour;
			if ((object)mb == null || mb.m_destroyed) return;
			StopCoroutines(mb, x => true);
			s_invokes.RemoveAll(i => i.owner == (object)mb);
			if (mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, "OnDisable"); }
			if (mb.m_awake) Call(mb, "OnDestroy");
			mb.m_destroyed = true;
		}

		internal static void Subtree(Transform t, List<GameObject> into)
		{
			into.Add(t.m_gameObject);
			foreach (var c in t.m_children.ToArray()) Subtree(c, into);
		}

		internal static void Collect(Transform t, Type type, bool includeInactive, List<Component> into, bool first)
		{
			if (!includeInactive && !t.m_gameObject.activeInHierarchy) return;
			foreach (var c in t.m_gameObject.m_components)
				if (type.IsInstanceOfType(c) && !c.m_destroyed) { into.Add(c); if (first) return; }
			foreach (var ch in t.m_children.ToArray()) { Collect(ch, type, includeInactive, into, first); if (first && into.Count > 0) return; }
		}

		internal static List<Object> FindObjects(Type type, bool includeInactive)
		{
			var l = new List<Object>();
			foreach (var go in s_objects.ToArray())
			{
				if (go.m_destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(go)) l.Add(go);
				foreach (var c in go.m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) l.Add(c);
			}
			if (includeInactive) foreach (var a in Resources.s_cache.Values) if ((object)a != null && !a.m_destroyed && type.IsInstanceOfType(a)) l.Add(a);
			return l;
		}

		internal static bool IsNamed(Type t, string name)
		{
			for (; t != null; t = t.BaseType) if (t.Name == name || t.FullName == name) return true;
			return false;
		}

		internal static Type FindType(string name)
		{
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
			{
				var t = a.GetType(name, false) ?? a.GetType("UnityEngine." + name, false);
				if (t != null) return t;
			}
			return null;
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original)
		{
			if ((object)original == null || original.m_destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			var comp = original as Component;
			var go = original as GameObject ?? ((object)comp != null ? comp.m_gameObject : null);
			if ((object)go == null)
			{
				var o = original is Material ? ((Material)original).CloneProps() : original.ShallowClone();
				o.m_name = original.m_name + "(Clone)";
				return o;
			}
			var map = new Dictionary<Object, Object>();
			GameObject copy;
			s_suspend++;
			try
			{
				copy = CloneTree(go.m_transform, null, map);
				foreach (var kv in map) if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map);
			}
			finally { s_suspend--; }
			copy.m_name = go.m_name + "(Clone)";
			Refresh(copy);
			return (object)comp != null ? map[comp] : copy;
		}

		static GameObject CloneTree(Transform t, Transform parent, Dictionary<Object, Object> map)
		{
			var src = t.m_gameObject;
			var go = new GameObject(src.m_name);
			go.m_activeSelf = src.m_activeSelf; go.m_tag = src.m_tag; go.m_layer = src.m_layer;
			map[src] = go; map[t] = go.m_transform;
			if ((object)parent != null) { go.m_transform.m_parent = parent; parent.m_children.Add(go.m_transform); }
			foreach (var c in src.m_components)
				if (!(c is Transform) && !c.m_destroyed) { var n = Construct(c.GetType(), go); go.m_components.Add(n); map[c] = n; }
			foreach (var ch in t.m_children) if (!ch.m_destroyed) CloneTree(ch, go.m_transform, map);
			return go;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (var t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f)) f.SetValue(to, CloneValue(f.GetValue(from), map, 0));
		}

		static bool IsSerialized(FieldInfo f)
		{
			if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral) return false;
			if (f.DeclaringType.Assembly == typeof(StandInLoop).Assembly) return true;
			if (f.IsInitOnly) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return CanSerialize(f.FieldType, 0);
		}

		static bool CanSerialize(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.Assembly == typeof(StandInLoop).Assembly && t.IsValueType) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && depth == 0 && CanSerialize(t.GetElementType(), 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return depth == 0 && CanSerialize(t.GetGenericArguments()[0], 1);
			if (t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
			return (t.Attributes & TypeAttributes.Serializable) != 0;
		}

		static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			var o = v as Object;
			if ((object)o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 7) return v;
			var arr = v as Array;
			if (arr != null)
			{
				var n = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) n.SetValue(CloneValue(arr.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var src = (IList)v; var n = (IList)Activator.CreateInstance(t);
				foreach (var e in src) n.Add(CloneValue(e, map, depth + 1));
				return n;
			}
			if (t.IsValueType || t.Assembly == typeof(StandInLoop).Assembly || (t.Attributes & TypeAttributes.Serializable) == 0 || t.IsGenericType) return v;
			object copy;
			try { copy = Activator.CreateInstance(t, true); } catch { copy = RuntimeHelpers.GetUninitializedObject(t); }
			for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f)) f.SetValue(copy, CloneValue(f.GetValue(v), map, depth + 1));
			return copy;
		}

		// ---- coroutines and Invoke ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if ((object)owner.m_gameObject != null && !owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_owner = owner, m_routine = routine, m_method = method };
			s_coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (var c in s_coroutines.ToArray()) if (c.m_owner == (object)owner && !c.m_done && which(c)) { c.m_done = true; s_coroutines.Remove(c); }
		}

		static void Step(Coroutine c)
		{
			object y;
			try
			{
				if (!c.m_routine.MoveNext()) { Finish(c); return; }
				y = c.m_routine.Current;
			}
			catch (Exception e) { Debug.LogException(Unwrap(e), c.m_owner); Finish(c); return; }
			if (c.m_done) return;
			c.m_frame = Time.frameCount; c.m_wait = null; c.m_kind = 0;
			if (y is WaitForSeconds) { c.m_kind = 1; c.m_until = Time.time + ((WaitForSeconds)y).m_seconds; }
			else if (y is WaitForEndOfFrame) { c.m_kind = 2; c.m_until = s_endOfFrames; }
			else if (y is Coroutine || y is AsyncOperation || y is WWW) { c.m_kind = 3; c.m_wait = y; }
			else if (y is IEnumerator)
			{
				c.m_kind = 3;
				c.m_wait = StartCoroutine(c.m_owner, (IEnumerator)y, null);
			}
		}

		static void Finish(Coroutine c) { c.m_done = true; s_coroutines.Remove(c); }

		static bool Ready(Coroutine c, int phase)
		{
			switch (c.m_kind)
			{
				case 1: return phase == 0 && Time.time + 1E-05f >= c.m_until && Time.frameCount > c.m_frame;
				case 2: return phase == 1 && s_endOfFrames > c.m_until;
				case 3:
					var w = c.m_wait;
					if (w == null) return phase == 0 && Time.frameCount > c.m_frame;
					if (w is Coroutine) return ((Coroutine)w).m_done;
					if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
					return ((WWW)w).isDone;
				default: return phase == 0 && Time.frameCount > c.m_frame;
			}
		}

		static void RunCoroutines(int phase)
		{
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (var c in s_coroutines.ToArray())
				{
					if (c.m_done) continue;
					if (c.m_owner.m_destroyed) { Finish(c); continue; }
					if (Ready(c, phase)) { any = true; Step(c); }
				}
				if (!any) break;
			}
		}

		static void RunInvokes()
		{
			foreach (var inv in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(inv)) continue;
				if (inv.owner.m_destroyed) { s_invokes.Remove(inv); continue; }
				if (Time.time + 1E-05f < inv.due) continue;
				if (inv.rate > 0f) inv.due += inv.rate; else s_invokes.Remove(inv);
				if (!Call(inv.owner, inv.method)) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
			}
		}

		// ---- levels ----
		internal static AsyncOperation QueueLoad(string name, bool additive)
		{
			var p = new PendingLoad { name = name, additive = additive, op = new AsyncOperation() };
			s_loads.Add(p);
			return p.op;
		}
		internal static bool Loading { get { return s_loads.Count > 0; } }

		static void DoLoads()
		{
			while (s_loads.Count > 0)
			{
				var p = s_loads[0];
				s_loads.RemoveAt(0);
				Action build;
				if (!s_scenes.TryGetValue(p.name, out build))
				{
					Debug.LogError("Level '" + p.name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
					p.op.m_done = true;
					continue;
				}
				if (!p.additive)
				{
					foreach (var go in s_objects.ToArray())
						if (!go.m_destroyed && (object)go.m_transform.m_parent == null && !go.m_dontDestroy) DestroyNow(go);
					foreach (var q in s_destroyQueue.ToArray()) if (q.Key.m_destroyed) s_destroyQueue.Remove(q);
				}
				Application.s_loadedLevelName = p.name;
				Application.s_loadedLevel = s_sceneOrder.IndexOf(p.name);
				s_levelLoadTime = Time.time;
				// As in a player, the scene's objects all exist before the first Awake is sent.
				var existing = new HashSet<GameObject>(s_objects);
				s_suspend++;
				try { build(); }
				catch (Exception e) { Debug.LogException(Unwrap(e)); }
				finally { s_suspend--; }
				foreach (var go in s_objects.ToArray())
					if (!go.m_destroyed && !existing.Contains(go)) Refresh(go);
				p.op.m_done = true;
				foreach (var mb in Behaviours())
					if (!mb.m_destroyed && mb.m_gameObject.activeInHierarchy) Call(mb, "OnLevelWasLoaded", Application.s_loadedLevel);
			}
		}
	}
}
