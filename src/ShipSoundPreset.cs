/*
 * Builds ship sound settings from a JSON token: the shared fields come from the base loader,
 * "type" names the ship classes the preset applies to, and five clip paths are loaded as
 * AudioClips. The constructor calls the virtual loader, so this override runs.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class ShipSoundPreset : BaseSoundPreset
{
    public AudioClip engineSound;
    public AudioClip engineSoundStart;
    public AudioClip explosionSound;
    public AudioClip hyperInSound;
    public AudioClip hyperOutSound;

    public Dictionary <ShipClass, bool> dicTypes = new Dictionary <ShipClass, bool>();
 
    public ShipSoundPreset(JToken t)
    {
        LoadFromEditorData(t);
    }

    protected override void LoadFromEditorData(JToken t)
    {
        base.LoadFromEditorData(t);

        // Optional; each listed name is parsed to a ShipClass and added, and a repeated name makes
        // Dictionary.Add throw.
        JArray arrayOfTypes = t.Value<JArray>("type");
        if (arrayOfTypes != null)
        {
            foreach (JToken v in arrayOfTypes)
            {
                dicTypes.Add(Useful.EnumParse<ShipClass>(v.Value<string>()), true);
            }
        }
        // Each path goes through MathEx.InitSoundLQVersion first; a null or empty result leaves
        // the clip null, and a loaded asset that is not an AudioClip also gives null through the
        // as cast.
        string path = MathEx.InitSoundLQVersion(t["engineSound"].ValueDefaultIfNull<string>());
        if (path != null && path.Length > 0)
        {
            engineSound = Resources.Load(path) as AudioClip;
        }
        path = MathEx.InitSoundLQVersion(t["engineStart"].ValueDefaultIfNull<string>());
        if (path != null && path.Length > 0)
        {
            engineSoundStart = Resources.Load(path) as AudioClip;
        }
        path = MathEx.InitSoundLQVersion(t["explosionSound"].ValueDefaultIfNull<string>());
        if (path != null && path.Length > 0)
        {
            explosionSound = Resources.Load(path) as AudioClip;
        }
        path = MathEx.InitSoundLQVersion(t["hyperInSound"].ValueDefaultIfNull<string>());
        if (path != null && path.Length > 0)
        {
            hyperInSound = Resources.Load(path) as AudioClip;
        }
        path = MathEx.InitSoundLQVersion(t["hyperOutSound"].ValueDefaultIfNull<string>());
        if (path != null && path.Length > 0)
        {
            hyperOutSound = Resources.Load(path) as AudioClip;
        }
    }
}
