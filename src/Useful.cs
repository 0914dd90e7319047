using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Data;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The game's helpers: random picks, enum parsing, game plane geometry, the galaxy graph (paths,
/// distances, fuel), object lookups in the editor data, scene hierarchy helpers and sounds. Many
/// are extension methods. Random numbers come from UnityEngine.Random, so a seeded run repeats.
/// The game plane is the world's XZ plane: game (x, y) is world (x, 0, y).
/// </summary>
public static class Useful
{
    #region Random

    /// <summary>
    /// A uniformly picked element, or the default value when there is none.
    /// </summary>
    public static T Random<T>(this IList<T> list)
    {
        if (list.Count == 0)
            return default(T);
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// A uniformly picked element other than except (so a track does not play twice in a row);
    /// except itself when there is no other.
    /// </summary>
    public static T Random<T>(this IList<T> list, T except)
    {
        var others = list.Where(a => !EqualityComparer<T>.Default.Equals(a, except)).ToList();
        return others.Count > 0 ? others.Random() : except;
    }

    /// <summary>
    /// An element picked with probability proportional to its weight, or the default value when
    /// the sequence is empty.
    /// </summary>
    public static T WeightedRandom<T>(this IEnumerable<T> items, Func<T, float> weight)
    {
        var list = items.ToList();
        if (list.Count == 0)
            return default(T);
        float total = list.Sum(weight);
        float roll = UnityEngine.Random.value * total;
        foreach (var item in list)
        {
            roll -= weight(item);
            if (roll < 0f)
                return item;
        }
        return list[list.Count - 1];
    }

    /// <summary>
    /// A random value from min to max inclusive, in whole steps from min; e.g. 10, 30, 10 gives
    /// 10, 20 or 30.
    /// </summary>
    public static int RandomStep(int min, int max, int step)
    {
        if (step <= 0 || max <= min)
            return min;
        return min + step * UnityEngine.Random.Range(0, (max - min) / step + 1);
    }

    /// <summary>
    /// A value in [0, 1] whose density grows linearly from 1 at 0 to ratio at 1 (it falls when
    /// ratio is below 1); AsteroidsBase uses the ratio of the far and near visible areas.
    /// </summary>
    public static float RandomIncreasingP(float ratio)
    {
        float u = UnityEngine.Random.value;
        if (Mathf.Abs(ratio - 1f) < 1e-5f)
            return u;
        return (Mathf.Sqrt(1f + (ratio * ratio - 1f) * u) - 1f) / (ratio - 1f);
    }

    /// <summary>
    /// Shuffles the array in place and returns it.
    /// </summary>
    public static T[] Shuffle<T>(this T[] array)
    {
        for (int i = array.Length - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T t = array[i];
            array[i] = array[j];
            array[j] = t;
        }
        return array;
    }

    public static Vector2 RandomVector2OnUnitCircle()
    {
        float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
        return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
    }

    /// <summary>
    /// A unit vector at an angle (radians, from the x axis) between fromAngle and toAngle.
    /// </summary>
    public static Vector2 RandomVector2OnUnitSector(float fromAngle, float toAngle)
    {
        float angle = UnityEngine.Random.Range(fromAngle, toAngle);
        return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
    }

    /// <summary>
    /// A unit vector within a sector of sectorDegrees centred on direction.
    /// </summary>
    public static Vector2 RandomVector2InSector(Vector2 direction, float sectorDegrees)
    {
        float half = sectorDegrees * 0.5f * Mathf.Deg2Rad;
        return RotateBy(direction.normalized, UnityEngine.Random.Range(-half, half));
    }

    public static Vector3 RandomVector3OnUnitSphere()
    {
        return UnityEngine.Random.onUnitSphere;
    }

    public static Vector2 RandomVector2InsideRectangle(Rect rect)
    {
        return new Vector2(UnityEngine.Random.Range(rect.xMin, rect.xMax), UnityEngine.Random.Range(rect.yMin, rect.yMax));
    }

    /// <summary>
    /// A point on the rectangle's border, uniform along its perimeter.
    /// </summary>
    public static Vector2 RandomVector2OnRectangle(this Rect rect)
    {
        float d = UnityEngine.Random.Range(0f, 2f * (rect.width + rect.height));
        if (d < rect.width)
            return new Vector2(rect.xMin + d, rect.yMin);
        d -= rect.width;
        if (d < rect.height)
            return new Vector2(rect.xMax, rect.yMin + d);
        d -= rect.height;
        if (d < rect.width)
            return new Vector2(rect.xMax - d, rect.yMax);
        d -= rect.width;
        return new Vector2(rect.xMin, rect.yMax - d);
    }

    /// <summary>
    /// A point uniformly inside a convex polygon: a triangle of the fan from the first corner is
    /// picked by area, then a point inside it.
    /// </summary>
    public static Vector2 RandomVector2InsideConvexPolygon(Vector2[] polygon)
    {
        float total = ConvexPolygonArea(polygon);
        float roll = UnityEngine.Random.value * total;
        int last = polygon.Length - 2;
        int k = 1;
        for (; k < last; k++)
        {
            roll -= TriangleArea(polygon[0], polygon[k], polygon[k + 1]);
            if (roll < 0f)
                break;
        }
        float r1 = UnityEngine.Random.value, r2 = UnityEngine.Random.value;
        if (r1 + r2 > 1f)
        {
            r1 = 1f - r1;
            r2 = 1f - r2;
        }
        return polygon[0] + (polygon[k] - polygon[0]) * r1 + (polygon[k + 1] - polygon[0]) * r2;
    }

    [ThreadStatic] private static System.Random threadRng;

    /// <summary>
    /// A random generator of the calling thread, for code off the main thread.
    /// </summary>
    public static System.Random ThreadSafeRNG
    {
        get
        {
            if (threadRng == null)
                threadRng = new System.Random();
            return threadRng;
        }
    }

    /// <summary>
    /// The main thread copies SpaceTime.realtimeSinceStartup here each frame for network threads.
    /// </summary>
    public static volatile float ThreadSafeRealtimeSinceStartup;

    #endregion

    #region Collections, strings and enums

    /// <summary>
    /// The element with the greatest key (the first of equal ones), or the default value when the
    /// sequence is empty.
    /// </summary>
    public static T MaxBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key)
    {
        return MaxBy(source, key, Comparer<TKey>.Default);
    }

    public static T MaxBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key, IComparer<TKey> comparer)
    {
        return Best(source, key, (a, b) => comparer.Compare(a, b) > 0);
    }

    /// <summary>
    /// The element with the smallest key (the first of equal ones), or the default value when the
    /// sequence is empty.
    /// </summary>
    public static T MinBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key)
    {
        var comparer = Comparer<TKey>.Default;
        return Best(source, key, (a, b) => comparer.Compare(a, b) < 0);
    }

    private static T Best<T, TKey>(IEnumerable<T> source, Func<T, TKey> key, Func<TKey, TKey, bool> isBetter)
    {
        T best = default(T);
        TKey bestKey = default(TKey);
        bool any = false;
        foreach (var item in source)
        {
            TKey k = key(item);
            if (!any || isBetter(k, bestKey))
            {
                best = item;
                bestKey = k;
                any = true;
            }
        }
        return best;
    }

    public static T[] FillWithValue<T>(this T[] array, T value)
    {
        for (int i = 0; i < array.Length; i++)
            array[i] = value;
        return array;
    }

    /// <summary>
    /// The element at index wrapped around the array, so Length gives the first.
    /// </summary>
    public static T GetRingElement<T>(T[] array, int index)
    {
        int n = array.Length;
        return array[((index % n) + n) % n];
    }

    public static void Swap<T>(ref T a, ref T b)
    {
        T t = a;
        a = b;
        b = t;
    }

    /// <summary>
    /// Splits and trims each part; with RemoveEmptyEntries parts that are empty after trimming
    /// are left out too.
    /// </summary>
    public static string[] SplitNice(this string s, char[] separators, StringSplitOptions options)
    {
        var parts = s.Split(separators).Select(a => a.Trim());
        if (options == StringSplitOptions.RemoveEmptyEntries)
            parts = parts.Where(a => a.Length > 0);
        return parts.ToArray();
    }

    public static string removeStringPostfix(this string s, string postfix)
    {
        if (s != null && s.EndsWith(postfix, StringComparison.Ordinal))
            return s.Substring(0, s.Length - postfix.Length);
        return s;
    }

    public static string ToLowerFirstChar(string s)
    {
        if (string.IsNullOrEmpty(s))
            return s;
        return char.ToLowerInvariant(s[0]) + s.Substring(1);
    }

    /// <summary>
    /// Lower-case hex digits, two per byte.
    /// </summary>
    public static string ByteArrayToString(byte[] bytes)
    {
        var sb = new StringBuilder(bytes.Length * 2);
        foreach (byte b in bytes)
            sb.Append(b.ToString("x2"));
        return sb.ToString();
    }

    /// <summary>
    /// Number formatting with a dot for decimals, whatever the device's culture.
    /// </summary>
    public static readonly IFormatProvider NumberFormat = CultureInfo.InvariantCulture.NumberFormat;

    /// <summary>
    /// The member of T named by s, case ignored; throws for an unknown name.
    /// </summary>
    public static T EnumParse<T>(string s)
    {
        return (T)Enum.Parse(typeof(T), s, true);
    }

    /// <summary>
    /// The member of T named by s, case ignored, or null when s names none.
    /// </summary>
    public static T? TryEnumParse<T>(this string s) where T : struct
    {
        T value;
        if (s != null && Enum.TryParse(s, true, out value) && Enum.IsDefined(typeof(T), value))
            return value;
        return null;
    }

    /// <summary>
    /// The member of T with the same name as value.
    /// </summary>
    public static T CastEnum<T>(this Enum value)
    {
        return (T)Enum.Parse(typeof(T), value.ToString());
    }

    /// <summary>
    /// The same for an enum value held as an object.
    /// </summary>
    public static T CastEnum<T>(object value)
    {
        return CastEnum<T>((Enum)value);
    }

    /// <summary>
    /// The object-valued property of obj whose name equals key's text, case ignored.
    /// </summary>
    public static JObject GetPropertyCI<T>(this JObject obj, T key)
    {
        string name = key.ToString();
        var property = obj.Properties().First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        return (JObject)property.Value;
    }

    /// <summary>
    /// MurmurHash2 (32 bits) of the first length bytes.
    /// </summary>
    public static uint MurmurHash2(byte[] data, int length)
    {
        const uint m = 0x5bd1e995;
        const int r = 24;
        uint h = 0xc58f1a7b ^ (uint)length;
        int i = 0;
        while (length - i >= 4)
        {
            uint k = (uint)(data[i] | data[i + 1] << 8 | data[i + 2] << 16 | data[i + 3] << 24);
            k *= m;
            k ^= k >> r;
            k *= m;
            h *= m;
            h ^= k;
            i += 4;
        }
        switch (length - i)
        {
            case 3:
                h ^= (uint)(data[i + 2] << 16);
                goto case 2;
            case 2:
                h ^= (uint)(data[i + 1] << 8);
                goto case 1;
            case 1:
                h ^= data[i];
                h *= m;
                break;
        }
        h ^= h >> 13;
        h *= m;
        h ^= h >> 15;
        return h;
    }

    #endregion

    #region Files

    /// <summary>
    /// The folder of saves and downloaded data, ending with "/".
    /// </summary>
    public static string GetSavePath()
    {
        return NativePlugin.GetDocumentsDirectory();
    }

    /// <summary>
    /// Encoded data files are in the project's own hidden encoding, which is not read here: this
    /// always fails with an IOException (the callers treat it as a failed read).
    /// </summary>
    public static string ReadEncodedFile(string path, bool strict)
    {
        throw new IOException("Encoded data files can't be read here: " + path);
    }

    /// <summary>
    /// Writing the project's hidden encoding is not done here either: the file is not written
    /// (this is logged), so readers find no local copy and use the plain bundled one.
    /// </summary>
    public static void WriteEncodedFile(string path, string text)
    {
        Log.PrintWarning("Encoded data files are not written here: " + path);
    }

    #endregion

    #region Geometry

    public static Vector2 ToGamePlane(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    public static Vector3 FromGamePlane(this Vector2 v)
    {
        return new Vector3(v.x, 0f, v.y);
    }

    public static Vector2 ToXZ(Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    public static Vector2 ToXY(Vector3 v)
    {
        return new Vector2(v.x, v.y);
    }

    public static Vector3 Scale(this Vector3 v, float k)
    {
        return new Vector3(v.x * k, v.y * k, v.z * k);
    }

    public static Vector2 Mul(Vector2 a, Vector2 b)
    {
        return new Vector2(a.x * b.x, a.y * b.y);
    }

    public static Vector2 Div(Vector2 a, Vector2 b)
    {
        return new Vector2(a.x / b.x, a.y / b.y);
    }

    /// <summary>
    /// v turned a quarter turn counter-clockwise.
    /// </summary>
    public static Vector2 GetOrthogonal(this Vector2 v)
    {
        return new Vector2(-v.y, v.x);
    }

    public static float ToRad(float degrees)
    {
        return degrees * Mathf.Deg2Rad;
    }

    /// <summary>
    /// v turned counter-clockwise by angle radians.
    /// </summary>
    public static Vector2 RotateBy(this Vector2 v, float angle)
    {
        float c = Mathf.Cos(angle), s = Mathf.Sin(angle);
        return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
    }

    /// <summary>
    /// Whether point lies to the right of the line through origin along direction.
    /// </summary>
    public static bool ToTheRightOf(Vector2 point, Vector2 origin, Vector2 direction)
    {
        Vector2 d = point - origin;
        return direction.x * d.y - direction.y * d.x < 0f;
    }

    /// <summary>
    /// The rectangle shrunk by amount on every side.
    /// </summary>
    public static Rect Squeeze(this Rect rect, float amount)
    {
        return new Rect(rect.xMin + amount, rect.yMin + amount, rect.width - 2f * amount, rect.height - 2f * amount);
    }

    public static float ConvexPolygonArea(Vector2[] polygon)
    {
        float area = 0f;
        for (int i = 0; i < polygon.Length; i++)
        {
            Vector2 a = polygon[i], b = GetRingElement(polygon, i + 1);
            area += a.x * b.y - b.x * a.y;
        }
        return Mathf.Abs(area) * 0.5f;
    }

    private static float TriangleArea(Vector2 a, Vector2 b, Vector2 c)
    {
        return Mathf.Abs((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y)) * 0.5f;
    }

    public static bool IsPointInsidePolygon(Vector2[] polygon, Vector2 p)
    {
        bool inside = false;
        for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
        {
            Vector2 a = polygon[i], b = polygon[j];
            if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                inside = !inside;
        }
        return inside;
    }

    /// <summary>
    /// Whether point is within distance of the segment from a to b (a step's start and end).
    /// </summary>
    public static bool IsPointNearSegment(Vector3 a, Vector3 b, Vector3 point, float distance)
    {
        Vector3 ab = b - a;
        float len2 = ab.sqrMagnitude;
        float t = len2 > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / len2) : 0f;
        return (a + ab * t - point).sqrMagnitude <= distance * distance;
    }

    /// <summary>
    /// The game plane form; with no previous position (b null) only a is tested.
    /// </summary>
    public static bool IsPointNearSegment(Vector2 a, Vector2? b, Vector2 point, float distance)
    {
        Vector2 end = b ?? a;
        return IsPointNearSegment(new Vector3(a.x, a.y, 0f), new Vector3(end.x, end.y, 0f), new Vector3(point.x, point.y, 0f), distance);
    }

    /// <summary>
    /// Where the ray meets the plane (behind the origin if it points away).
    /// </summary>
    public static Vector3 RayPlaneIntersection(Plane plane, Ray ray)
    {
        float enter;
        plane.Raycast(ray, out enter);
        return ray.GetPoint(enter);
    }

    /// <summary>
    /// The nearest point where the ray enters the ellipsoid with the given semi-axes, centre and
    /// rotation, or null when it does not enter it ahead (it misses, or starts inside).
    /// intersRelative gets the point in the ellipsoid's own unrotated frame, relative to its
    /// centre.
    /// </summary>
    public static Vector3? RayEllipsoidNearestIntersection(Vector3 center, float a, float b, float c, Quaternion rotation,
        Vector3 origin, Vector3 direction, ref Vector3 intersRelative)
    {
        Quaternion inverse = Quaternion.Inverse(rotation);
        Vector3 o = inverse * (origin - center);
        Vector3 d = inverse * direction;
        // Scaled to the unit sphere: |o' + t d'|^2 = 1.
        Vector3 os = new Vector3(o.x / a, o.y / b, o.z / c);
        Vector3 ds = new Vector3(d.x / a, d.y / b, d.z / c);
        float qa = Vector3.Dot(ds, ds);
        float qb = 2f * Vector3.Dot(os, ds);
        float qc = Vector3.Dot(os, os) - 1f;
        float disc = qb * qb - 4f * qa * qc;
        if (qa <= 0f || disc < 0f)
            return null;
        float t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
        if (t < 0f)
            return null;
        intersRelative = o + d * t;
        return origin + direction * t;
    }

    /// <summary>
    /// The square spiral of cells around (0, 0), starting there, out to five rings.
    /// </summary>
    public static IEnumerable<IntCoords> GetSpiral()
    {
        const int rings = 5;
        yield return new IntCoords(0, 0);
        for (int r = 1; r <= rings; r++)
        {
            int x = r, y = -r + 1;
            for (; y <= r; y++) yield return new IntCoords(x, y);
            for (x = r - 1, y = r; x >= -r; x--) yield return new IntCoords(x, y);
            for (x = -r, y = r - 1; y >= -r; y--) yield return new IntCoords(x, y);
            for (x = -r + 1, y = -r; x <= r; x++) yield return new IntCoords(x, y);
        }
    }

    #endregion

    #region Scene objects

    public static void SetLayerRecursively(this GameObject obj, int layer)
    {
        obj.layer = layer;
        foreach (Transform child in obj.transform)
            SetLayerRecursively(child.gameObject, layer);
    }

    public static void RendererEnableRecursively(GameObject obj, bool enable)
    {
        foreach (var renderer in obj.GetComponentsInChildren<Renderer>(true))
            renderer.enabled = enable;
    }

    public static void SetLocY(Transform t, float y)
    {
        Vector3 p = t.localPosition;
        p.y = y;
        t.localPosition = p;
    }

    public static void SetLocZ(Transform t, float z)
    {
        Vector3 p = t.localPosition;
        p.z = z;
        t.localPosition = p;
    }

    /// <summary>
    /// The first transform named name below root (depth first), or null.
    /// </summary>
    public static Transform findChildByName(Transform root, string name)
    {
        foreach (Transform child in root)
        {
            if (child.name == name)
                return child;
            var found = findChildByName(child, name);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// The hook named prefix with a two-digit number, e.g. "H_Hit_" and 3 give "H_Hit_03", or
    /// null.
    /// </summary>
    public static Transform getHookObject(Transform root, string prefix, int number)
    {
        return findChildByName(root, prefix + number.ToString("00"));
    }

    /// <summary>
    /// Loads a prefab; a missing one is logged and gives null.
    /// </summary>
    public static GameObject loadResourcesAndCheck(this string path)
    {
        return loadResourcesAndCheck<GameObject>(path);
    }

    public static T loadResourcesAndCheck<T>(this string path) where T : UnityEngine.Object
    {
        var result = Resources.Load(path) as T;
        if (result == null)
            Log.PrintError("Can't load resource '" + path + "' as " + typeof(T).Name);
        return result;
    }

    /// <summary>
    /// The component of type T on obj; a missing one is logged and gives null.
    /// </summary>
    public static T getComponentAndCheck<T>(this GameObject obj) where T : Component
    {
        var component = obj.GetComponent<T>();
        if (component == null)
            Log.PrintError("Component " + typeof(T).Name + " not found on '" + obj.name + "'");
        return component;
    }

    /// <summary>
    /// Adds a MonoBehaviorShim to obj carrying a new T and returns the T.
    /// </summary>
    public static T AddShimComponent<T>(this GameObject obj) where T : MonoBehaviorShimInterface, new()
    {
        var value = new T();
        obj.AddComponent<MonoBehaviorShim>().ShimValue = value;
        return value;
    }

    /// <summary>
    /// The value of type T carried by a MonoBehaviorShim of obj, or null.
    /// </summary>
    public static T GetShimComponent<T>(this GameObject obj) where T : class
    {
        return obj.GetShimComponent(typeof(T)) as T;
    }

    public static object GetShimComponent(this GameObject obj, Type type)
    {
        foreach (var shim in obj.GetComponents<MonoBehaviorShim>())
        {
            if (shim.ShimValue != null && type.IsInstanceOfType(shim.ShimValue))
                return shim.ShimValue;
        }
        return null;
    }

    public static T CreateShimGameObject<T>(string name) where T : MonoBehaviorShimInterface, new()
    {
        return new GameObject(name).AddShimComponent<T>();
    }

    /// <summary>
    /// The first component of obj, or shim value, that is a T; null if none.
    /// </summary>
    public static T GetInterfaceComponent<T>(GameObject obj) where T : class
    {
        foreach (var component in obj.GetComponents<Component>())
        {
            var shim = component as MonoBehaviorShim;
            var found = (shim != null ? shim.ShimValue as T : null) ?? component as T;
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// The first component or shim value of type type on obj or one of its parents, or null.
    /// </summary>
    public static object GetComponentInParent(GameObject obj, Type type)
    {
        for (Transform t = obj.transform; t != null; t = t.parent)
        {
            foreach (var component in t.gameObject.GetComponents<Component>())
            {
                var shim = component as MonoBehaviorShim;
                if (shim != null && shim.ShimValue != null && type.IsInstanceOfType(shim.ShimValue))
                    return shim.ShimValue;
                if (type.IsInstanceOfType(component))
                    return component;
            }
        }
        return null;
    }

    /// <summary>
    /// The object's path in the hierarchy ("Root/Parent/Name"), or "null".
    /// </summary>
    public static string GameObjectToString(GameObject obj)
    {
        if (obj == null)
            return "null";
        string path = obj.name;
        for (Transform t = obj.transform.parent; t != null; t = t.parent)
            path = t.name + "/" + path;
        return path;
    }

    public static Vector2 GetScreenSize()
    {
        return new Vector2(Screen.width, Screen.height);
    }

    /// <summary>
    /// A copy of what the render texture holds.
    /// </summary>
    public static Texture2D SaveToTexture2D(RenderTexture rt)
    {
        var previous = RenderTexture.active;
        RenderTexture.active = rt;
        var texture = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        texture.Apply();
        RenderTexture.active = previous;
        return texture;
    }

    /// <summary>
    /// Copies a sound preset's 3D settings to the source; a null preset changes nothing. A preset
    /// without sound3d plays flat (pan level 0).
    /// </summary>
    public static void Apply3DSound(AudioSource source, BaseSoundPreset preset)
    {
        if (source == null || preset == null)
            return;
        source.priority = preset.priority;
        source.panLevel = preset.sound3d ? preset.panLevel : 0f;
        source.minDistance = preset.minDistance;
        source.maxDistance = preset.maxDistance;
        source.spread = preset.spread;
        source.dopplerLevel = preset.dopplerLevel;
        source.loop = preset.loop;
    }

    /// <summary>
    /// Plays clip at parent's position from a child object that removes itself when the clip
    /// ends. A null clip plays nothing.
    /// </summary>
    public static void AddSoundAndPlayAutoDestroy(Transform parent, AudioClip clip, BaseSoundPreset preset)
    {
        if (clip == null)
            return;
        var obj = new GameObject("Sound " + clip.name);
        obj.transform.parent = parent;
        obj.transform.localPosition = Vector3.zero;
        var source = obj.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = GameSettings.S.EffectsVolume;
        Apply3DSound(source, preset);
        source.loop = false;
        source.Play();
        UnityEngine.Object.Destroy(obj, clip.length);
    }

    public static void AddSoundAndPlayAutoDestroy(Transform parent, string clipPath, BaseSoundPreset preset)
    {
        AddSoundAndPlayAutoDestroy(parent, loadResourcesAndCheck<AudioClip>(clipPath), preset);
    }

    /// <summary>
    /// Waits for the player's next click on any button: onClicked gets true if it was button
    /// (false for any other, and always false when button is null).
    /// </summary>
    public static void WaitClickOnButton(this UIComplexImageButton button, Action<bool> onClicked)
    {
        UICamera.GlobalEventDelegate listener = null;
        listener = (eventType, data, param) =>
        {
            if (eventType != UICamera.EventType.ON_CLICK)
                return;
            UICamera.RemoveGlobalEventsListener(listener);
            onClicked(button != null && data == (object)button.gameObject);
        };
        UICamera.AddGlobalEventsListener(listener);
    }

    #endregion

    #region Game objects and the galaxy

    public static bool IsNullOrDead(this BattleShip ship)
    {
        return ship == null || ship.IsDead;
    }

    public static bool IsPresent(this Item item)
    {
        return item != null;
    }

    /// <summary>
    /// The free space (area) IDs where an object of the editor data is found: the "area" of a
    /// station, planet or space object; every area listed for an asteroid or container (an entry
    /// may be an array, whose first value counts); a fleet's areas; the areas of an NPC's
    /// locations; an area itself.
    /// </summary>
    public static int[] GetFreeSpaceIdsForObject(this ObjectTypes type, int templateId)
    {
        var data = EditorParsedData.S;
        string key = templateId.ToString();
        switch (type)
        {
            case ObjectTypes.Station:
                return new[] { data.Stations[key]["area"].Value<int>() };
            case ObjectTypes.Planet:
                return new[] { data.Planets[key]["area"].Value<int>() };
            case ObjectTypes.SpaceObject:
                return new[] { data.SpaceObjects[key]["area"].Value<int>() };
            case ObjectTypes.Asteroid:
                return AreaList(data.Asteroids[key]["area"]);
            case ObjectTypes.Container:
                return AreaList(data.Containers[key]["area"]);
            case ObjectTypes.Fleet:
                return data.NewFleets[templateId].Areas;
            case ObjectTypes.NPC:
                return data.NPCs[templateId].Locations.SelectMany(a => a.Type.GetFreeSpaceIdsForObject(a.TemplateID)).ToArray();
            default:
                return new[] { templateId };
        }
    }

    private static int[] AreaList(JToken areas)
    {
        var obj = areas as JObject;
        if (obj == null)
            return new[] { areas.Value<int>() };
        return obj.PropertyValues().Select(a => a.Type == JTokenType.Array ? a[0].Value<int>() : a.Value<int>()).ToArray();
    }

    /// <summary>
    /// The shortest path from one node to another of the area or star graph, both ends included,
    /// or null when they are not connected. Nodes that are not enabled are passed through only if
    /// includeDisabled is set. Every node reached gets its PathSearchDistance from the start and
    /// its PathSearchPreviousNode; the target gets float.MaxValue when it is not reached.
    /// </summary>
    public static List<IGraphNode> GetShortestPath(IGraphNode from, IGraphNode to, bool includeDisabled)
    {
        var distances = new Dictionary<IGraphNode, float>();
        var done = new HashSet<IGraphNode>();
        to.PathSearchDistance = float.MaxValue;
        from.PathSearchDistance = 0f;
        from.PathSearchPreviousNode = null;
        distances[from] = 0f;
        while (true)
        {
            IGraphNode current = null;
            float best = float.MaxValue;
            foreach (var pair in distances)
            {
                if (!done.Contains(pair.Key) && pair.Value < best)
                {
                    best = pair.Value;
                    current = pair.Key;
                }
            }
            if (current == null)
                return null;
            if (current == to)
                break;
            done.Add(current);
            foreach (var neighbour in current.Neighbours)
            {
                var node = neighbour.Node;
                if (done.Contains(node) || (!includeDisabled && !node.IsEnabled))
                    continue;
                float d = best + neighbour.Distance;
                float old;
                if (!distances.TryGetValue(node, out old) || d < old)
                {
                    distances[node] = d;
                    node.PathSearchDistance = d;
                    node.PathSearchPreviousNode = current;
                }
            }
        }
        var path = new List<IGraphNode>();
        for (var node = to; node != null; node = node == from ? null : node.PathSearchPreviousNode)
            path.Add(node);
        path.Reverse();
        return path;
    }

    /// <summary>
    /// The length of the shortest link path between two areas, through disabled ones too.
    /// </summary>
    public static float DistanceBetween(int fromAreaId, int toAreaId)
    {
        var areas = EditorParsedData.S.Areas;
        return areas[fromAreaId].DistanceTo(areas[toAreaId]);
    }

    /// <summary>
    /// Hyper jump fuel between two areas, as the galaxy map counts it: the start cost plus the
    /// cost per parsec of the path (rounded down); nothing within one area.
    /// </summary>
    public static int FuelCostBetween(int fromAreaId, int toAreaId)
    {
        if (fromAreaId == toAreaId)
            return 0;
        var settings = EditorParsedData.S.Settings;
        return settings["hyperFuelToStart"].Value<int>()
            + Mathf.FloorToInt(DistanceBetween(fromAreaId, toAreaId) * settings["hyperFuelToParsec"].Value<float>());
    }

    public static int FuelCostBetween(ObjectTypeAndId from, ObjectTypeAndId to)
    {
        return FuelCostBetween(from.Type.GetFreeSpaceIdsForObject(from.TemplateID)[0], to.Type.GetFreeSpaceIdsForObject(to.TemplateID)[0]);
    }

    /// <summary>
    /// Whether the player can jump to the area from where he is, through areas his hyperdrive
    /// opens.
    /// </summary>
    public static bool IsLocationCanBeReached(int areaId)
    {
        int current = PlayerContext.S.CurrentFreeSpaceID;
        if (areaId == current)
            return true;
        var areas = EditorParsedData.S.Areas;
        return GetShortestPath(areas[current], areas[areaId], false) != null;
    }

    /// <summary>
    /// The title of the first station in the area, or an empty string; singleLine turns the
    /// data's "\n" line breaks into spaces.
    /// </summary>
    public static string GetStationNameForFreeSpace(int areaId, bool singleLine)
    {
        var station = EditorParsedData.S.Stations.PropertyValues()
            .FirstOrDefault(a => JsonExtensions.ValueDefaultIfNull<int>(a["area"]) == areaId);
        if (station == null)
            return string.Empty;
        string title = station["title"].Value<string>();
        return singleLine ? title.Replace("\\n", " ") : title;
    }

    /// <summary>
    /// The display name of an object of the editor data.
    /// </summary>
    public static string GetNameForObject(ObjectTypeAndId obj)
    {
        var data = EditorParsedData.S;
        string key = obj.TemplateID.ToString();
        switch (obj.Type)
        {
            case ObjectTypes.Station:
                return data.Stations[key]["title"].Value<string>();
            case ObjectTypes.Planet:
                return data.Planets[key]["title"].Value<string>();
            case ObjectTypes.SpaceObject:
                return data.SpaceObjects[key]["title"].Value<string>();
            case ObjectTypes.Asteroid:
                return data.Asteroids[key]["title"].Value<string>();
            case ObjectTypes.Container:
                return data.Containers[key]["title"].Value<string>();
            case ObjectTypes.Fleet:
                return data.NewFleets[obj.TemplateID].Name;
            case ObjectTypes.NPC:
                return data.NPCs[obj.TemplateID].Name;
            default:
                return data.Areas[obj.TemplateID].Name;
        }
    }

    /// <summary>
    /// A generated contract's type from its generation info; other events count as All.
    /// </summary>
    public static ContractType GetContractType(GameEventStaticInfo info)
    {
        return info.IsAutoGenerated ? EditorParsedData.S.ContractGenerationInfos[info.AutoGeneratedInfoID].Type : ContractType.All;
    }

    #endregion
}
