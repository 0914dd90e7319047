/*
 * Holds the audio-source settings shared by sound presets and fills them from a JSON token; the
 * ship and shoot presets call this loader from their own loaders, then read their extra keys.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class BaseSoundPreset
{
    public bool sound3d;
    public int priority;
    public float panLevel;
    public float maxDistance;
    public float minDistance;
    public float spread;
    public float dopplerLevel;
    public bool loop;

    /// <summary>
    /// Each field is read from the key of the same name through ValueDefaultIfNull.
    /// </summary>
    protected virtual void LoadFromEditorData(JToken t)
    {
        sound3d        = t["sound3d"].ValueDefaultIfNull<bool>();
        priority       = t["priority"].ValueDefaultIfNull<int>();
        panLevel       = t["panLevel"].ValueDefaultIfNull<float>();
        maxDistance    = t["maxDistance"].ValueDefaultIfNull<float>();
        minDistance    = t["minDistance"].ValueDefaultIfNull<float>();
        spread         = t["spread"].ValueDefaultIfNull<float>();
        dopplerLevel   = t["dopplerLevel"].ValueDefaultIfNull<float>();
        loop           = t["loop"].ValueDefaultIfNull<bool>();
    }
}
