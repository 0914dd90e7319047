// Stand-in for the Unity engine: Resources (reads the host's Resources folder), TextAsset, textures, materials, shaders, meshes,
// animation clips. Assets that have no file are blank placeholder objects; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		static readonly string[] s_textExt = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };
		static readonly string[] s_imageExt = { ".png", ".jpg", ".jpeg" };
		static readonly string[] s_audioExt = { ".wav", ".ogg", ".mp3" };

		// Unity's asset paths ignore case; the folder on disk may not.
		static string FindFile(string path, string[] exts)
		{
			var dir = EngineHost.ResourcesPath;
			var parts = path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || !Directory.Exists(dir)) return null;
			for (int i = 0; i < parts.Length - 1; i++)
			{
				var next = Path.Combine(dir, parts[i]);
				if (!Directory.Exists(next)) next = Array.Find(Directory.GetDirectories(dir), d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
				if (next == null) return null;
				dir = next;
			}
			var name = parts[parts.Length - 1];
			foreach (var e in exts) if (File.Exists(Path.Combine(dir, name + e))) return Path.Combine(dir, name + e);
			foreach (var f in Directory.GetFiles(dir))
				foreach (var e in exts)
					if (string.Equals(Path.GetFileName(f), name + e, StringComparison.OrdinalIgnoreCase)) return f;
			return null;
		}

		public static Object Load(string path) { return Load(path, null); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		/// <summary>
		/// Unity returns null when no asset is found, but here a missing path still yields a
		/// placeholder: a new GameObject, a component on one, a blank Texture2D or a default
		/// instance. Only a missing TextAsset, an abstract type or a prefab lacking the component
		/// gives null.
		/// </summary>
		public static Object Load(string path, Type type)
		{
			if (path == null) return null;
			string text = FindFile(path, s_textExt), image = FindFile(path, s_imageExt), audio = FindFile(path, s_audioExt);
			// The project's Data folder holds text: a missing file there is a missing TextAsset (null), elsewhere a prefab placeholder.
			bool dataPath = path.StartsWith("Data/", StringComparison.OrdinalIgnoreCase);
			if (type == null || type == typeof(Object))
				type = text != null || dataPath ? typeof(TextAsset) : image != null ? typeof(Texture2D) : audio != null ? typeof(AudioClip) : typeof(GameObject);
			if (type == typeof(TextAsset) && text == null) return null;
			if (type == typeof(Texture)) type = typeof(Texture2D);
			if (type == typeof(Renderer)) type = typeof(MeshRenderer);
			if (type == typeof(Collider)) type = typeof(BoxCollider);
			string key = path + "|" + type.FullName;
			Object o;
			if (s_cache.TryGetValue(key, out o) && !o.m_destroyed) return o;
			string name = Path.GetFileName(path);
			Func<GameObject> prefab;
			if (type == typeof(TextAsset)) o = new TextAsset(File.ReadAllBytes(text));
			else if ((type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) && EngineHost.s_prefabs.TryGetValue(path, out prefab))
			{
				var root = prefab();
				o = type == typeof(GameObject) ? (Object)root : root.GetComponent(type);
				if ((object)o == null) return null;
			}
			else if (type == typeof(GameObject)) o = new GameObject(name, true);
			else if (typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract) return null;
				o = new GameObject(name, true).AddComponent(type);
			}
			else if (type == typeof(Texture2D))
			{
				var t = new Texture2D(2, 2);
				if (image != null) t.LoadImage(File.ReadAllBytes(image));
				o = t;
			}
			else if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
			else o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			s_cache[key] = o;
			return o;
		}
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static Object[] LoadAll(string path, Type type)
		{
			var l = new List<Object>();
			var dir = Path.Combine(EngineHost.ResourcesPath, path);
			if (Directory.Exists(dir))
				foreach (var f in Directory.GetFiles(dir))
				{
					var rel = Path.Combine(path, Path.GetFileNameWithoutExtension(f));
					var o = Load(rel, type == typeof(Object) ? null : type);
					if ((object)o != null && type.IsInstanceOfType(o) && !l.Contains(o)) l.Add(o);
				}
			return l.ToArray();
		}
		public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }
		public static Object LoadAssetAtPath(string assetPath, Type type) { return null; }
		public static Object GetBuiltinResource(Type type, string path) { return Load("builtin/" + path, type); }
		public static T GetBuiltinResource<T>(string path) where T : Object { return (T)GetBuiltinResource(typeof(T), path); }
		public static Object[] FindObjectsOfTypeAll(Type type) { return StandInLoop.FindObjects(type, true).ToArray(); }
		/// <summary>
		/// Does nothing here, unlike Unity, which unloads the asset; later Load calls keep
		/// returning the cached object.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		/// <summary>
		/// Returns an operation that is already done and frees nothing; in Unity the unload runs
		/// over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_done = true }; }
	}

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;
		public TextAsset() { m_bytes = new byte[0]; }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
		public byte[] bytes { get { return m_bytes; } }
		public override string ToString() { return text; }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ATC_RGB4 = 35, ATC_RGBA8 = 36 }
	public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Shadowmap, RGB565, ARGB4444, ARGB1555, Default, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		internal int m_width, m_height;
		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] m_pixels;
		public TextureFormat format { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.format = format; Resize(width, height); }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height, format, mipmap) { }
		internal Texture2D() : this(2, 2) { }
		public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); t.SetPixels(Filled(16, Color.white)); return t; } }
		static Color[] Filled(int n, Color c) { var a = new Color[n]; for (int i = 0; i < n; i++) a[i] = c; return a; }
		public bool Resize(int w, int h) { m_width = w; m_height = h; m_pixels = new Color[Math.Max(0, w * h)]; return true; }
		public bool Resize(int w, int h, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(w, h); }
		/// <summary>
		/// Coordinates are always clamped here, whatever wrapMode says; Unity clamps or repeats
		/// them by the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) { x = Mathf.Clamp(x, 0, m_width - 1); y = Mathf.Clamp(y, 0, m_height - 1); return m_pixels.Length == 0 ? Color.clear : m_pixels[y * m_width + x]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = c; }
		public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
		public Color[] GetPixels(int x, int y, int w, int h) { var r = new Color[w * h]; for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) r[j * w + i] = GetPixel(x + i, y + j); return r; }
		public void SetPixels(Color[] colors) { Array.Copy(colors, m_pixels, Math.Min(colors.Length, m_pixels.Length)); }
		public void SetPixels(int x, int y, int w, int h, Color[] colors) { for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) SetPixel(x + i, y + j, colors[j * w + i]); }
		public Color32[] GetPixels32() { return Array.ConvertAll(m_pixels, c => (Color32)c); }
		public void SetPixels32(Color32[] colors) { SetPixels(Array.ConvertAll(colors, c => (Color)c)); }
		/// <summary>
		/// Does nothing here; Unity uploads the pixel changes to the GPU, though GetPixel reads
		/// them back either way.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, false); }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			// Writes opaque black over the destination area instead of copying from
			// RenderTexture.active as Unity does.
			for (int j = 0; j < (int)source.height; j++) for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.black);
		}
		public void Compress(bool highQuality) { }

		// Reads the size of a PNG or JPEG image; the pixels stay blank (nothing is drawn).
		public bool LoadImage(byte[] data)
		{
			int w = 0, h = 0;
			if (data != null && data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			else if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 9 < data.Length;)
				{
					if (data[i] != 0xFF) { i++; continue; }
					byte m = data[i + 1];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
					{ h = (data[i + 5] << 8) | data[i + 6]; w = (data[i + 7] << 8) | data[i + 8]; break; }
					if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
					i += 2 + ((data[i + 2] << 8) | data[i + 3]);
				}
			}
			if (w <= 0 || h <= 0) { Resize(8, 8); SetPixels(Filled(64, new Color(1f, 0f, 1f))); return false; }
			Resize(w, h);
			return true;
		}

		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = m_height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < m_width; x++) { Color32 c = m_pixels[y * m_width + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			var ihdr = new byte[13];
			Be(ihdr, 0, m_width); Be(ihdr, 4, m_height); ihdr[8] = 8; ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Be(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data)
		{
			var len = new byte[4]; Be(len, 0, data.Length); s.Write(len, 0, 4);
			var td = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, td, 0); Array.Copy(data, 0, td, 4, data.Length);
			s.Write(td, 0, td.Length);
			uint crc = 0xFFFFFFFF;
			foreach (var b in td) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1; }
			var cb = new byte[4]; Be(cb, 0, (int)~crc); s.Write(cb, 0, 4);
		}
	}

	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;
		public static RenderTexture active { get; set; }
		public RenderTexture(int width, int height, int depth) { m_width = width; m_height = height; this.depth = depth; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
		public bool Create() { return true; }
		public void Release() { }
		public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			var rt = s_pool.Find(r => r.m_width == width && r.m_height == height && r.depth == depthBuffer && r.format == format);
			if ((object)rt != null) { s_pool.Remove(rt); return rt; }
			return new RenderTexture(width, height, depthBuffer, format);
		}
		public static void ReleaseTemporary(RenderTexture temp) { if ((object)temp != null && !s_pool.Contains(temp)) s_pool.Add(temp); }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
		/// <summary>
		/// Returns a new Shader for any name; Unity returns null when no shader of that name is
		/// found, so callers' null checks never trigger here.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static int PropertyToID(string name) { int id; if (!s_ids.TryGetValue(name, out id)) { id = s_ids.Count + 1; s_ids[name] = id; } return id; }
		internal static string IdName(int id) { foreach (var kv in s_ids) if (kv.Value == id) return kv.Key; return "#" + id; }
		/// <summary>
		/// Always true here; Unity reports whether the shader can run on the current hardware.
		/// </summary>
		public bool isSupported { get { return true; } }
		/// <summary>
		/// Fixed at 2000 here; Unity reads the queue declared by the shader.
		/// </summary>
		public int renderQueue { get { return 2000; } }
	}

	// Keeps the values that are set; they are read back, nothing is rendered.
	public class Material : Object
	{
		[NonSerialized] Dictionary<string, object> m_props = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; m_props = new Dictionary<string, object>(source.m_props); renderQueue = source.renderQueue; m_name = source.m_name; }
		public Material(string contents) { shader = new Shader { name = contents }; }
		internal Material() { }
		internal Material CloneProps() { var m = (Material)ShallowClone(); m.m_props = new Dictionary<string, object>(m_props); return m; }
		T Get<T>(string n, T def) { object v; return m_props.TryGetValue(n, out v) && v is T ? (T)v : def; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		/// <summary>
		/// Unity answers from the shader's declared properties; here a name counts only if it has
		/// been set, plus _Color and _MainTex, which always count.
		/// </summary>
		public bool HasProperty(string n) { return m_props.ContainsKey(n) || n == "_Color" || n == "_MainTex"; }
		public bool HasProperty(int id) { return HasProperty(Shader.IdName(id)); }
		public void SetFloat(string n, float v) { m_props[n] = v; }
		public void SetFloat(int id, float v) { SetFloat(Shader.IdName(id), v); }
		public float GetFloat(string n) { return Get(n, 0f); }
		public float GetFloat(int id) { return GetFloat(Shader.IdName(id)); }
		public void SetInt(string n, int v) { m_props[n] = (float)v; }
		public int GetInt(string n) { return (int)Get(n, 0f); }
		public void SetColor(string n, Color v) { m_props[n] = v; }
		public void SetColor(int id, Color v) { SetColor(Shader.IdName(id), v); }
		public Color GetColor(string n) { return Get(n, Color.white); }
		public Color GetColor(int id) { return GetColor(Shader.IdName(id)); }
		public void SetVector(string n, Vector4 v) { m_props[n] = v; }
		public void SetVector(int id, Vector4 v) { SetVector(Shader.IdName(id), v); }
		public Vector4 GetVector(string n) { return Get(n, Vector4.zero); }
		public void SetTexture(string n, Texture v) { m_props[n] = v; }
		public void SetTexture(int id, Texture v) { SetTexture(Shader.IdName(id), v); }
		public Texture GetTexture(string n) { return Get<Texture>(n, null); }
		public Texture GetTexture(int id) { return GetTexture(Shader.IdName(id)); }
		public void SetTextureScale(string n, Vector2 v) { m_props[n + "_ST_scale"] = v; }
		public Vector2 GetTextureScale(string n) { return Get(n + "_ST_scale", Vector2.one); }
		public bool SetPass(int pass) { return true; }
		public void CopyPropertiesFromMaterial(Material m) { foreach (var kv in m.m_props) m_props[kv.Key] = kv.Value; }
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
		public void SetFloat(string n, float v) { m_props[n] = v; }
		public void SetFloat(int id, float v) { m_props[Shader.IdName(id)] = v; }
		public void SetColor(string n, Color v) { m_props[n] = v; }
		public void SetColor(int id, Color v) { m_props[Shader.IdName(id)] = v; }
		public void SetVector(string n, Vector4 v) { m_props[n] = v; }
		public void SetVector(int id, Vector4 v) { m_props[Shader.IdName(id)] = v; }
		public void SetTexture(string n, Texture v) { m_props[n] = v; }
		public void SetTexture(int id, Texture v) { m_props[Shader.IdName(id)] = v; }
		public float GetFloat(string n) { object v; return m_props.TryGetValue(n, out v) && v is float ? (float)v : 0f; }
		public float GetFloat(int id) { return GetFloat(Shader.IdName(id)); }
		public Vector4 GetVector(string n) { object v; return m_props.TryGetValue(n, out v) && v is Vector4 ? (Vector4)v : Vector4.zero; }
		public void Clear() { m_props.Clear(); }
		public void AddFloat(string n, float v) { SetFloat(n, v); }
		public void AddFloat(int id, float v) { SetFloat(id, v); }
		public void AddColor(string n, Color v) { SetColor(n, v); }
		public void AddColor(int id, Color v) { SetColor(id, v); }
		public void AddVector(string n, Vector4 v) { SetVector(n, v); }
		public void AddVector(int id, Vector4 v) { SetVector(id, v); }
		public void AddTexture(string n, Texture v) { SetTexture(n, v); }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (var v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>
		/// Topology and submesh are ignored here: the indices simply replace triangles, whereas
		/// Unity keeps them per submesh with their topology.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh) { triangles = indices; }
	}

	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

	public sealed class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public Bounds localBounds { get; set; }
	}
	/// <summary>
	/// Always empty here; Unity lists the clips the controller uses.
	/// </summary>
	public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips { get { return new AnimationClip[0]; } } }
}
