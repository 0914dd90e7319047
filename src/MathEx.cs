using System.IO;
using UnityEngine;

/// <summary>
/// Small maths helpers with the blend factor first, and the sound path helper of the sound presets.
/// </summary>
public static class MathEx
{
    public static float Clamp(float value, float min, float max)
    {
        return value < min ? min : (value > max ? max : value);
    }

    /// <summary>
    /// The nearest int, halves to even as Mathf.RoundToInt does.
    /// </summary>
    public static int RoundToInt(this float value)
    {
        return Mathf.RoundToInt(value);
    }

    /// <summary>
    /// a at k = 0, b at k = 1; k is not clamped.
    /// </summary>
    public static Vector2 Lerp(float k, Vector2 a, Vector2 b)
    {
        return new Vector2(a.x + (b.x - a.x) * k, a.y + (b.y - a.y) * k);
    }

    public static Vector3 Lerp(float k, Vector3 a, Vector3 b)
    {
        return new Vector3(a.x + (b.x - a.x) * k, a.y + (b.y - a.y) * k, a.z + (b.z - a.z) * k);
    }

    /// <summary>
    /// Turns a sound file path from the data into the path Resources.Load takes: the file
    /// extension is dropped. Null and empty paths come back unchanged (no sound).
    /// </summary>
    public static string InitSoundLQVersion(string path)
    {
        if (string.IsNullOrEmpty(path))
            return path;
        return Path.HasExtension(path) ? path.Substring(0, path.Length - Path.GetExtension(path).Length) : path;
    }
}
