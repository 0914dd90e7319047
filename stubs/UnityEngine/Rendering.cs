// Stand-in for the Unity engine: cameras (projection computed), renderers, colliders, physics, animation, particles, lights,
// GL, GUI, GUILayout, Gizmos. Members keep their values; nothing is drawn or played.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's camera, renderer, collider, physics, animation, particle, GUI and GL
	/// classes with plain fields. Camera projection and viewport conversions, collider raycasts
	/// against world bounds, and animation state timing are computed. Drawing, emission and layout
	/// calls do nothing.
	/// </summary>
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum BlendOperation { Add, Subtract, ReverseSubtract, Min, Max }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float orthographicSize = 5f;
		public bool orthographic;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture;
		float m_aspect = -1f;

		/// <summary>
		/// Unlike Unity, which returns only an enabled camera tagged MainCamera, this stub falls
		/// back to the first enabled untagged camera named "Main Camera" when no camera is tagged.
		/// </summary>
		public static Camera main
		{
			get
			{
				Camera named = null;
				foreach (var c in allCameras)
				{
					if (c.gameObject.CompareTag("MainCamera")) return c;
					if ((object)named == null && c.gameObject.tag == "Untagged" && c.gameObject.name == "Main Camera") named = c;
				}
				return named;
			}
		}
		/// <summary>
		/// Always null in this stub, whereas in Unity it holds the rendering camera during render
		/// callbacks.
		/// </summary>
		public static Camera current { get { return null; } }
		public static Camera[] allCameras { get { return Array.FindAll(Array.ConvertAll(FindObjectsOfType(typeof(Camera)), o => (Camera)o), c => c.enabled); } }

		public float aspect { get { return m_aspect > 0f ? m_aspect : (pixelHeight > 0 ? pixelWidth / pixelHeight : 1f); } set { m_aspect = value; } }
		float TargetW { get { return (object)targetTexture != null ? targetTexture.width : Screen.width; } }
		float TargetH { get { return (object)targetTexture != null ? targetTexture.height : Screen.height; } }
		public Rect pixelRect
		{
			get { return new Rect(rect.x * TargetW, rect.y * TargetH, rect.width * TargetW, rect.height * TargetH); }
			set { rect = new Rect(value.x / TargetW, value.y / TargetH, value.width / TargetW, value.height / TargetH); }
		}
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }
		/// <summary>
		/// Always zero here, whereas Unity reports how fast the camera is moving.
		/// </summary>
		public Vector3 velocity { get { return Vector3.zero; } }

		Matrix4x4 m_projection; bool m_customProjection;
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_customProjection) return m_projection;
				if (orthographic) { float w = orthographicSize * aspect; return Matrix4x4.Ortho(-w, w, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane); }
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set { m_projection = value; m_customProjection = true; }
		}
		public Matrix4x4 cameraToWorldMatrix { get { return Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1, 1, -1)); } }
		/// <summary>
		/// The setter ignores its value, so a custom view matrix never takes effect; in Unity it
		/// replaces the matrix until it is reset.
		/// </summary>
		public Matrix4x4 worldToCameraMatrix { get { return cameraToWorldMatrix.inverse; } set { } }

		Vector3 ToLocal(Vector3 p) { return Quaternion.Inverse(transform.rotation) * (p - transform.position); }
		Vector3 FromLocal(Vector3 l) { return transform.position + transform.rotation * l; }
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			var l = ToLocal(p);
			float hy = orthographic ? orthographicSize : l.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float hx = hy * aspect;
			return new Vector3(hx != 0f ? (l.x / hx + 1f) * 0.5f : 0.5f, hy != 0f ? (l.y / hy + 1f) * 0.5f : 0.5f, l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float hy = orthographic ? orthographicSize : v.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float hx = hy * aspect;
			return FromLocal(new Vector3((v.x * 2f - 1f) * hx, (v.y * 2f - 1f) * hy, v.z));
		}
		public Vector3 ViewportToScreenPoint(Vector3 v) { var r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		public Vector3 ScreenToViewportPoint(Vector3 s) { var r = pixelRect; return new Vector3(r.width != 0 ? (s.x - r.x) / r.width : 0f, r.height != 0 ? (s.y - r.y) / r.height : 0f, s.z); }
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
		public Ray ViewportPointToRay(Vector3 v)
		{
			if (orthographic) return new Ray(ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)), transform.forward);
			var o = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			return new Ray(o, o - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }
		public void Render() { }
		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; orthographic = other.orthographic;
			orthographicSize = other.orthographicSize; depth = other.depth; cullingMask = other.cullingMask; clearFlags = other.clearFlags;
			backgroundColor = other.backgroundColor; rect = other.rect; targetTexture = other.targetTexture;
			transform.position = other.transform.position; transform.rotation = other.transform.rotation;
		}
	}

	public class Renderer : Component
	{
		[NonSerialized] Material m_instance;
		internal Material[] m_materials = new Material[0];
		public bool enabled = true;
		[NonSerialized] MaterialPropertyBlock m_block;

		public Material sharedMaterial { get { return m_materials.Length > 0 ? m_materials[0] : null; } set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; m_instance = null; } }
		public Material[] sharedMaterials { get { return (Material[])m_materials.Clone(); } set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); m_instance = null; } }
		public Material material
		{
			get
			{
				if ((object)m_instance != null && m_materials.Length > 0 && (object)m_materials[0] == m_instance) return m_instance;
				var shared = sharedMaterial;
				m_instance = (object)shared == null ? new Material((Shader)null) : shared.CloneProps();
				if ((object)shared != null) m_instance.m_name = shared.m_name + " (Instance)";
				if (m_materials.Length == 0) m_materials = new Material[1];
				m_materials[0] = m_instance;
				return m_instance;
			}
			set { sharedMaterial = value; }
		}
		public Material[] materials
		{
			get { for (int i = 0; i < m_materials.Length; i++) if ((object)m_materials[i] != null && !m_materials[i].m_name.EndsWith(" (Instance)")) { var n = m_materials[i].CloneProps(); n.m_name += " (Instance)"; m_materials[i] = n; } return (Material[])m_materials.Clone(); }
			set { sharedMaterials = value; }
		}
		/// <summary>
		/// isVisible is always false here, whereas Unity reports whether any camera sees the
		/// renderer. Likewise, bounds is a zero-size box at the transform's position instead of the
		/// mesh's world bounding box.
		/// </summary>
		public bool isVisible { get { return false; } }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public void SetPropertyBlock(MaterialPropertyBlock block) { m_block = block; }
		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.Clear();
			if (m_block != null) foreach (var kv in m_block.m_props) dest.m_props[kv.Key] = kv.Value;
		}
	}
	public class MeshRenderer : Renderer { }
	public class TrailRenderer : Renderer { public float time = 5f; public float startWidth = 1f; public float endWidth = 1f; public bool autodestruct; }
	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Returns the shared mesh itself, so an edit reaches every user of that mesh; Unity's mesh
		/// getter first gives this filter its own copy.
		/// </summary>
		public Mesh mesh { get { if ((object)sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Collider : Component
	{
		public bool enabled = true;
		internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }
		public Bounds bounds
		{
			get
			{
				var lb = LocalBounds; var m = transform.localToWorldMatrix;
				var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
				var e = lb.extents;
				for (int i = 0; i < 8; i++) b.Encapsulate(m.MultiplyPoint3x4(lb.center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
				return b;
			}
		}
		/// <summary>
		/// Unlike Unity, which hits the collider's actual shape and reports that surface's normal,
		/// this stub tests against the world bounding box and gives the reversed ray direction as
		/// the normal.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float d;
			if (!enabled || !gameObject.activeInHierarchy || !bounds.IntersectRay(ray, out d) || d > distance) return false;
			hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, normal = -ray.direction, collider = this };
			return true;
		}
	}
	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }
		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
	}
	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal override Bounds LocalBounds { get { return new Bounds(center, Vector3.one * radius * 2f); } }
	}
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;
		internal override Bounds LocalBounds { get { return (object)sharedMesh != null ? sharedMesh.bounds : new Bounds(); } }
	}


	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return (object)collider != null ? collider.transform : null; } }
	}

	// Casts hit the colliders of the object tree (their bounds), nearest first; there are no rigid bodies.
	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static bool Raycast(Vector3 origin, Vector3 direction) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, distance, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, distance, layerMask); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(new Ray(origin, direction), out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { return Raycast(new Ray(origin, direction), out hitInfo, distance, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) { return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask); }
		public static bool Raycast(Ray ray) { RaycastHit h; return Raycast(ray, out h, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, float distance) { RaycastHit h; return Raycast(ray, out h, distance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, float distance, int layerMask) { RaycastHit h; return Raycast(ray, out h, distance, layerMask); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			var hits = RaycastAll(ray, distance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}
		public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Ray ray, float distance) { return RaycastAll(ray, distance, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				RaycastHit hit;
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out hit, distance))
					hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
		/// <summary>
		/// Linecast always reports no hit and OverlapSphere always returns an empty array, whereas
		/// Unity tests them against the scene's colliders.
		/// </summary>
		public static bool Linecast(Vector3 start, Vector3 end) { return false; }
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
		public static Collider[] OverlapSphere(Vector3 position, float radius) { return new Collider[0]; }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) { return new Collider[0]; }
	}


	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	// A state's time runs with the game time while it plays; no pose is computed.
	public sealed class AnimationState
	{
		internal Animation m_owner; internal float m_start, m_baseTime; internal bool m_enabled;
		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; } = 1f;
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return (object)clip != null ? clip.length : 0f; } }
		public bool enabled { get { return m_enabled; } set { if (value && !m_enabled) m_start = Time.time; if (!value && m_enabled) m_baseTime = time; m_enabled = value; } }
		public float time
		{
			get { return m_enabled ? m_baseTime + (Time.time - m_start) * speed : m_baseTime; }
			set { m_baseTime = value; m_start = Time.time; }
		}
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
		internal bool Running
		{
			get
			{
				if (!m_enabled) return false;
				var w = wrapMode == WrapMode.Default ? m_owner.wrapMode : wrapMode;
				if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) return true;
				return speed >= 0f ? time < length : time > 0f;
			}
		}
		public void AddMixingTransform(Transform mix) { }
		public void AddMixingTransform(Transform mix, bool recursive) { }
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		[NonSerialized] List<AnimationState> m_states;
		[NonSerialized] bool m_on;
		// The clips added to the component, kept with it as the asset keeps them (an instance has its own states).
		List<AnimationClip> m_clips = new List<AnimationClip>();
		List<string> m_clipNames = new List<string>();
		public AnimationClip clip;
		public bool playAutomatically = true;
		// As in the engine: the default clip of an animation set to play automatically starts when it is enabled.
		internal void Refresh() { bool on = isActiveAndEnabled; if (on && !m_on && playAutomatically) Play(); m_on = on; }
		public WrapMode wrapMode;
		public Bounds localBounds;
		List<AnimationState> States
		{
			get
			{
				if (m_states == null)
				{
					m_states = new List<AnimationState>();
					if ((object)clip != null) m_states.Add(new AnimationState { m_owner = this, name = clip.name, clip = clip, wrapMode = clip.wrapMode });
					for (int i = 0; i < m_clips.Count; i++) m_states.Add(new AnimationState { m_owner = this, name = m_clipNames[i], clip = m_clips[i], wrapMode = m_clips[i].wrapMode });
				}
				return m_states;
			}
		}
		public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }
		public bool isPlaying { get { return States.Exists(s => s.Running); } }
		public bool IsPlaying(string name) { var s = this[name]; return s != null && s.Running; }
		public bool Play() { return Play(PlayMode.StopSameLayer); }
		public bool Play(PlayMode mode) { return (object)clip != null && Play(clip.name, mode); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			var s = this[animation];
			if (s == null) { Debug.Log("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
			foreach (var o in States) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.enabled = false; o.time = 0f; }
			s.enabled = false; s.time = s.speed < 0f ? s.length : 0f; s.enabled = true;
			return true;
		}
		/// <summary>
		/// Unlike Unity, CrossFade ignores fadeLength and switches at once. Blend ignores the
		/// weight and fade, and PlayQueued starts the clip at once instead of after the current
		/// one.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
		public void Blend(string animation) { var s = this[animation]; if (s != null) s.enabled = true; }
		public void Blend(string animation, float targetWeight) { Blend(animation); }
		public void Blend(string animation, float targetWeight, float fadeLength) { Blend(animation); }
		public AnimationState PlayQueued(string animation) { Play(animation); return this[animation]; }
		public void Stop() { foreach (var s in States) { s.enabled = false; s.time = 0f; } }
		public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
		public void Rewind() { foreach (var s in States) s.time = 0f; }
		public void Rewind(string name) { var s = this[name]; if (s != null) s.time = 0f; }
		public void Sample() { }
		public void AddClip(AnimationClip clip, string newName)
		{
			if ((object)clip == null) return;
			RemoveClip(newName);
			States.Add(new AnimationState { m_owner = this, name = newName, clip = clip, wrapMode = clip.wrapMode });
			m_clips.Add(clip); m_clipNames.Add(newName);
		}
		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName); }
		public void RemoveClip(string clipName) { States.RemoveAll(s => s.name == clipName); for (int i = m_clipNames.Count - 1; i >= 0; i--) if (m_clipNames[i] == clipName) { m_clips.RemoveAt(i); m_clipNames.RemoveAt(i); } }
		public void RemoveClip(AnimationClip clip) { States.RemoveAll(s => (object)s.clip == clip); for (int i = m_clips.Count - 1; i >= 0; i--) if ((object)m_clips[i] == clip) { m_clips.RemoveAt(i); m_clipNames.RemoveAt(i); } }
		public AnimationClip GetClip(string name) { var s = this[name]; return s == null ? null : s.clip; }
		public int GetClipCount() { return States.Count; }
		public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }
	}

	public class Animator : Behaviour
	{
		[NonSerialized] readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
		public float speed = 1f;
		T Get<T>(string n) { object v; return m_params.TryGetValue(n, out v) && v is T ? (T)v : default(T); }
		public void SetFloat(string name, float value) { m_params[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
		/// <summary>
		/// Play and CrossFade do nothing in this stub, whereas Unity moves the Animator to the
		/// named state.
		/// </summary>
		public void Play(string stateName) { }
		public void Play(string stateName, int layer) { }
		public void Play(string stateName, int layer, float normalizedTime) { }
		public void CrossFade(string stateName, float transitionDuration) { }
	}

	// Emits nothing: the settings are kept, and the system counts as playing between Play and Stop for its duration.
	public class ParticleSystem : Component
	{
		public float duration = 5f;
		public bool loop = true;
		public bool playOnAwake = true;
		public float startLifetime = 5f;
		public float startSpeed = 5f;
		public bool enableEmission = true;
		public float time;
		[NonSerialized] bool m_playing, m_paused;
		[NonSerialized] float m_playStart;
		public bool isPlaying { get { return m_playing && !m_paused && (loop || Time.time - m_playStart < duration + startLifetime); } }
		public bool isPaused { get { return m_paused; } }
		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren) { return isPlaying; }
		public void Play() { Play(true); }
		public void Play(bool withChildren) { if (!m_paused) m_playStart = Time.time; m_playing = true; m_paused = false; if (withChildren) foreach (var p in Children()) p.Play(false); }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { m_playing = false; m_paused = false; if (withChildren) foreach (var p in Children()) p.Stop(false); }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { if (m_playing) m_paused = true; if (withChildren) foreach (var p in Children()) p.Pause(false); }
		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Emit(int count) { }
		public void Simulate(float t) { }
		public void Simulate(float t, bool withChildren) { }
		public void Simulate(float t, bool withChildren, bool restart) { }
		IEnumerable<ParticleSystem> Children() { foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if ((object)p != this) yield return p; }
	}




	public class GUIElement : Behaviour
	{
		public bool HitTest(Vector3 screenPosition) { return GetScreenRect().Contains(screenPosition); }
		public bool HitTest(Vector3 screenPosition, Camera camera) { return HitTest(screenPosition); }
		public virtual Rect GetScreenRect() { return new Rect(); }
		public Rect GetScreenRect(Camera camera) { return GetScreenRect(); }
	}
	public sealed class GUIText : GUIElement
	{
		public string text = "";
		public Material material;
		public int fontSize;
		public Color color = Color.white;
		public float lineSpacing = 1f;
		public bool richText = true;
	}
	public sealed class GUITexture : GUIElement
	{
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;
		public override Rect GetScreenRect()
		{
			var p = transform.position;
			return new Rect(p.x * Screen.width + pixelInset.x, p.y * Screen.height + pixelInset.y, transform.localScale.x * Screen.width + pixelInset.width, transform.localScale.y * Screen.height + pixelInset.height);
		}
	}
	public sealed class TextMesh : Component
	{
		public string text = "";
		public int fontSize;
		public float lineSpacing = 1f;
		public Color color = Color.white;
		public bool richText = true;
	}


	public static class GL
	{
		public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1;
		static readonly Stack<Matrix4x4> s_stack = new Stack<Matrix4x4>();
		public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;
		static Matrix4x4 s_projection = Matrix4x4.identity;
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex(Vector3 v) { }
		public static void TexCoord(Vector3 v) { }
		public static void Color(Color c) { }
		public static void PushMatrix() { s_stack.Push(modelview); s_stack.Push(s_projection); }
		public static void PopMatrix() { if (s_stack.Count >= 2) { s_projection = s_stack.Pop(); modelview = s_stack.Pop(); } }
		public static void LoadIdentity() { modelview = Matrix4x4.identity; }
		public static void LoadProjectionMatrix(Matrix4x4 m) { s_projection = m; }
		public static void MultMatrix(Matrix4x4 m) { modelview = modelview * m; }
		public static void Viewport(Rect r) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void Flush() { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawRay(Ray r) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}

	public sealed class GUILayoutOption { }

	// Immediate-mode GUI: draws nothing; buttons are never pressed.
	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static bool changed { get; set; }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
		public static void Label(Rect position, string text) { }
		public static void Box(Rect position, string text) { }
		public static bool Button(Rect position, string text) { return false; }
		public static string TextField(Rect position, string text) { return text; }
		public static bool Toggle(Rect position, bool value, string text) { return value; }
		public static float HorizontalSlider(Rect position, float value, float left, float right) { return value; }
		/// <summary>
		/// Returns clientRect unchanged and never calls func, whereas Unity calls the window
		/// function to draw the window's contents.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return clientRect; }
		public static void DragWindow() { }
		public static void DragWindow(Rect position) { }
		public static void BringWindowToFront(int windowID) { }
	}
	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(Texture image, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return false; }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static float HorizontalSlider(float value, float left, float right, params GUILayoutOption[] options) { return value; }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void Space(float pixels) { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
	}



	public static class GeometryUtility
	{
		// The six planes (left, right, bottom, top, near, far) of the camera's view, normals pointing inward.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
			Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
			Vector4[] rows = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
			var planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				var n = new Vector3(rows[i].x, rows[i].y, rows[i].z);
				float len = n.magnitude;
				planes[i] = new Plane(n / len, rows[i].w / len);
			}
			return planes;
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (var plane in planes)
			{
				Vector3 n = plane.normal, c = bounds.center, e = bounds.extents;
				float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
				if (plane.GetDistanceToPoint(c) + r < 0f)
					return false;
			}
			return true;
		}
	}
}
