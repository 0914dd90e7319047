// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform (a real object tree).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
	public enum Space { World, Self }

	public class Object
	{
		static int s_nextId;
		[NonSerialized] int m_id = ++s_nextId;
		[NonSerialized] internal bool m_destroyed;
		internal string m_name = "";
		public HideFlags hideFlags { get; set; }

		public string name
		{
			get { var c = this as Component; return (object)c != null && (object)c.m_gameObject != null ? c.m_gameObject.m_name : m_name; }
			set { var c = this as Component; if ((object)c != null && (object)c.m_gameObject != null) c.m_gameObject.m_name = value; else m_name = value; }
		}
		public int GetInstanceID() { return m_id; }
		internal Object ShallowClone() { var o = (Object)MemberwiseClone(); o.m_id = ++s_nextId; o.m_destroyed = false; return o; }

		static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }
		public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); if (an || bn) return an && bn; return ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && m_destroyed); }
		public override int GetHashCode() { return m_id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) StandInLoop.QueueDestroy(obj, t); }
		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) StandInLoop.DestroyNow(obj); }
		/// <summary>
		/// The allowDestroyingAssets flag is ignored, so assets are destroyed like any other
		/// object; Unity refuses to destroy an asset unless this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? ((target is Component) ? ((Component)target).gameObject : null);
			if ((object)go != null) go.transform.root.gameObject.m_dontDestroy = true;
		}
		public static Object Instantiate(Object original) { return StandInLoop.Clone(original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			var o = StandInLoop.Clone(original);
			var t = o is GameObject ? ((GameObject)o).transform : (o is Component ? ((Component)o).transform : null);
			if ((object)t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)StandInLoop.Clone(original); }
		public static Object FindObjectOfType(Type type) { var a = StandInLoop.FindObjects(type, false); return a.Count > 0 ? a[0] : null; }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type) { return StandInLoop.FindObjects(type, false).ToArray(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return StandInLoop.FindObjects(typeof(T), false).ConvertAll(o => (T)o).ToArray(); }
		public static Object[] FindSceneObjectsOfType(Type type) { return FindObjectsOfType(type); }
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal Transform m_transform;
		[NonSerialized] internal List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal string m_tag = "Untagged";
		internal int m_layer;
		[NonSerialized] internal bool m_dontDestroy;
		[NonSerialized] internal bool m_isAsset;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false) { foreach (var t in components) AddComponent(t); }
		internal GameObject(string name, bool asset)
		{
			m_name = name;
			m_isAsset = asset;
			m_transform = (Transform)StandInLoop.Construct(typeof(Transform), this);
			m_components.Add(m_transform);
			if (!asset) StandInLoop.s_objects.Add(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_isAsset || m_destroyed) return false;
				for (var t = m_transform; (object)t != null; t = t.m_parent)
				{
					if (!t.m_gameObject.m_activeSelf) return false;
					if (t.m_gameObject.m_isAsset) return false;
				}
				return true;
			}
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value) { if (m_activeSelf == value) return; m_activeSelf = value; StandInLoop.Refresh(this); }
		public void SetActiveRecursively(bool state) { SetAll(m_transform, state); StandInLoop.Refresh(this); }
		static void SetAll(Transform t, bool state) { t.m_gameObject.m_activeSelf = state; foreach (var c in t.m_children) SetAll(c, state); }
		/// <summary>
		/// Any string is accepted, unlike Unity, which throws when the tag is not defined in the
		/// tag manager.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value; } }
		/// <summary>
		/// Any int is stored, while Unity rejects layers outside 0 to 31 with an error.
		/// </summary>
		public int layer { get { return m_layer; } set { m_layer = value; } }
		public bool isStatic { get; set; }
		public bool CompareTag(string t) { return m_tag == t; }

		public Component AddComponent(Type type) { return StandInLoop.AddComponent(this, type); }
		public T AddComponent<T>() where T : Component { return (T)StandInLoop.AddComponent(this, typeof(T)); }
		public Component AddComponent(string className) { var t = StandInLoop.FindType(className); return t == null ? null : AddComponent(t); }

		public Component GetComponent(Type type) { foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c; return null; }
		public T GetComponent<T>() { foreach (var c in m_components) if (c is T && !c.m_destroyed) return (T)(object)c; return default(T); }
		public Component GetComponent(string type) { foreach (var c in m_components) if (!c.m_destroyed && StandInLoop.IsNamed(c.GetType(), type)) return c; return null; }
		public Component[] GetComponents(Type type) { var l = new List<Component>(); foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) l.Add(c); return l.ToArray(); }
		public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in m_components) if (c is T && !c.m_destroyed) l.Add((T)(object)c); return l.ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { var l = new List<Component>(); StandInLoop.Collect(m_transform, type, includeInactive, l, true); return l.Count > 0 ? l[0] : null; }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { var l = new List<Component>(); StandInLoop.Collect(m_transform, type, includeInactive, l, false); return l.ToArray(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<Component>(); StandInLoop.Collect(m_transform, typeof(T), includeInactive, l, false); return l.ConvertAll(c => (T)(object)c).ToArray(); }
		public Component GetComponentInParent(Type type) { for (var t = m_transform; (object)t != null; t = t.m_parent) if (t.m_gameObject.activeInHierarchy) { var c = t.m_gameObject.GetComponent(type); if ((object)c != null) return c; } return null; }
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { var l = new List<T>(); for (var t = m_transform; (object)t != null; t = t.m_parent) if (includeInactive || t.m_gameObject.activeInHierarchy) l.AddRange(t.m_gameObject.GetComponents<T>()); return l.ToArray(); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { StandInLoop.Send(methodName, value, options, new List<GameObject> { this }); }
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object value) { BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { var l = new List<GameObject>(); StandInLoop.Subtree(m_transform, l); StandInLoop.Send(methodName, value, options, l); }
		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { var l = new List<GameObject>(); for (var t = m_transform; (object)t != null; t = t.m_parent) l.Add(t.m_gameObject); StandInLoop.Send(methodName, value, options, l); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				var path = name.TrimStart('/');
				int i = path.IndexOf('/');
				string first = i < 0 ? path : path.Substring(0, i);
				foreach (var go in StandInLoop.s_objects.ToArray())
					if (!go.m_destroyed && (object)go.m_transform.m_parent == null && go.m_name == first && go.activeInHierarchy)
					{
						if (i < 0) return go;
						var t = go.m_transform.Find(path.Substring(i + 1));
						if ((object)t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			foreach (var go in StandInLoop.s_objects.ToArray()) if (!go.m_destroyed && go.m_name == name && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { var a = FindGameObjectsWithTag(tag); return a.Length > 0 ? a[0] : null; }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return StandInLoop.s_objects.FindAll(g => !g.m_destroyed && g.m_tag == tag && g.activeInHierarchy).ToArray(); }
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			// The mesh carries only a name and no vertices, unlike Unity's built-in primitive
			// meshes.
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
			go.AddComponent<MeshRenderer>();
			// Capsule and Cylinder fall through to a MeshCollider here, whereas Unity gives both a
			// CapsuleCollider.
			if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
			else if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
			else go.AddComponent<MeshCollider>();
			return go;
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject m_gameObject;
		public Component() { m_gameObject = StandInLoop.s_constructingFor; StandInLoop.s_constructingFor = null; }
		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return (object)m_gameObject == null ? null : m_gameObject.m_transform; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
		public bool CompareTag(string t) { return m_gameObject.CompareTag(t); }
		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
		public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { m_gameObject.GetComponents(results); }
		public Component GetComponentInChildren(Type type) { return m_gameObject.GetComponentInChildren(type); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return m_gameObject.GetComponentInChildren(type, includeInactive); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type) { return m_gameObject.GetComponentsInChildren(type); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component GetComponentInParent(Type type) { return m_gameObject.GetComponentInParent(type); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>() { return m_gameObject.GetComponentsInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return m_gameObject.GetComponentsInParent<T>(includeInactive); }
		public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { m_gameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object value) { m_gameObject.BroadcastMessage(methodName, value); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, value, options); }
		public void SendMessageUpwards(string methodName) { m_gameObject.SendMessageUpwards(methodName); }
		public void SendMessageUpwards(string methodName, object value) { m_gameObject.SendMessageUpwards(methodName, value); }
		/// <summary>
		/// Unity's Component also has a SendMessageUpwards(string, SendMessageOptions) overload,
		/// which this stub does not provide.
		/// </summary>
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, value, options); }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		public bool enabled { get { return m_enabled; } set { if (m_enabled == value) return; m_enabled = value; if ((object)m_gameObject != null) StandInLoop.RefreshOne(this); } }
		public bool isActiveAndEnabled { get { return m_enabled && (object)m_gameObject != null && m_gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_awake, m_started, m_onEnabled;
		public bool useGUILayout { get; set; }
		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return StandInLoop.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = StandInLoop.FindMessage(GetType(), methodName, true);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var e = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null) as IEnumerator;
			return e == null ? null : StandInLoop.StartCoroutine(this, e, methodName);
		}
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
		public void StopCoroutine(string methodName) { StandInLoop.StopCoroutines(this, c => c.m_method == methodName); }
		public void StopCoroutine(IEnumerator routine) { StandInLoop.StopCoroutines(this, c => c.m_routine == routine); }
		public void StopCoroutine(Coroutine routine) { StandInLoop.StopCoroutines(this, c => c == routine); }
		public void StopAllCoroutines() { StandInLoop.StopCoroutines(this, c => true); }
		public void Invoke(string methodName, float time) { StandInLoop.s_invokes.Add(new StandInLoop.Invocation { owner = this, method = methodName, due = Time.time + time, rate = -1f }); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { StandInLoop.s_invokes.Add(new StandInLoop.Invocation { owner = this, method = methodName, due = Time.time + time, rate = repeatRate }); }
		public void CancelInvoke() { StandInLoop.s_invokes.RemoveAll(i => i.owner == (object)this); }
		public void CancelInvoke(string methodName) { StandInLoop.s_invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName); }
		public bool IsInvoking() { return StandInLoop.s_invokes.Exists(i => i.owner == (object)this); }
		public bool IsInvoking(string methodName) { return StandInLoop.s_invokes.Exists(i => i.owner == (object)this && i.method == methodName); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;
		[NonSerialized] internal Transform m_parent;
		[NonSerialized] internal List<Transform> m_children = new List<Transform>();
		public bool hasChanged { get; set; }

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; hasChanged = true; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var m = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return (object)m_parent == null ? m : m_parent.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }
		public Vector3 position
		{
			get { return (object)m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { localPosition = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return (object)m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { localRotation = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return (object)m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }
		public Vector3 TransformVector(Vector3 v) { return localToWorldMatrix.MultiplyVector(v); }
		public Vector3 InverseTransformVector(Vector3 v) { return worldToLocalMatrix.MultiplyVector(v); }

		public void Translate(Vector3 t) { Translate(t, Space.Self); }
		public void Translate(Vector3 t, Space relativeTo) { position += relativeTo == Space.World ? t : TransformDirection(t); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Translate(Vector3 t, Transform relativeTo) { position += (object)relativeTo == null ? t : relativeTo.TransformDirection(t); }
		public void Rotate(Vector3 euler) { Rotate(euler, Space.Self); }
		public void Rotate(Vector3 euler, Space relativeTo)
		{
			var q = Quaternion.Euler(euler);
			if (relativeTo == Space.Self) localRotation = m_localRotation * q;
			else rotation = rotation * (Quaternion.Inverse(rotation) * q * rotation);
		}
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
		public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void RotateAround(Vector3 axis, float angle) { Rotate(axis, angle * Mathf.Rad2Deg, Space.World); }
		public void RotateAroundLocal(Vector3 axis, float angle) { Rotate(axis, angle * Mathf.Rad2Deg, Space.Self); }
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d.sqrMagnitude > 1E-10f) rotation = Quaternion.LookRotation(d, worldUp); }

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p == (object)m_parent) return;
			for (var t = p; (object)t != null; t = t.m_parent) if ((object)t == this) { Debug.LogError("Cannot make a transform a child of itself"); return; }
			Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
			if ((object)m_parent != null) m_parent.m_children.Remove(this);
			m_parent = p;
			if ((object)p != null) p.m_children.Add(this);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				var ps = (object)p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
			}
			StandInLoop.Refresh(m_gameObject);
		}
		public Transform root { get { var t = this; while ((object)t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		/// <summary>
		/// A root transform always reports 0, while Unity returns its position among the scene's
		/// root objects.
		/// </summary>
		public int GetSiblingIndex() { return (object)m_parent == null ? 0 : m_parent.m_children.IndexOf(this); }
		/// <summary>
		/// Does nothing for a root transform, unlike Unity, which reorders root objects within the
		/// scene.
		/// </summary>
		public void SetSiblingIndex(int i) { if ((object)m_parent == null) return; var l = m_parent.m_children; l.Remove(this); l.Insert(Mathf.Clamp(i, 0, l.Count), this); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public void DetachChildren() { foreach (var c in m_children.ToArray()) c.SetParent(null, true); }
		public bool IsChildOf(Transform p) { for (var t = this; (object)t != null; t = t.m_parent) if ((object)t == p) return true; return false; }
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform found = null;
				foreach (var c in t.m_children) if (!c.m_destroyed && c.m_gameObject.m_name == part) { found = c; break; }
				if ((object)found == null) return null;
				t = found;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
	}
}
