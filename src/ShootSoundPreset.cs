/*
 * Builds weapon sound settings from a JSON token: shared fields from the base loader, then the
 * item type, three firing clips, three matching hit clips and the race. Clip keys are read with
 * ValueDefaultIfNull, while "type" and "race" are read with Value and parsed as enum names.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ShootSoundPreset : BaseSoundPreset
{
    public ItemType type;

    public AudioClip volleySound;
    public AudioClip aimedShootSound;
    public AudioClip salvoSound;

    public AudioClip hitVolleySound;
    public AudioClip hitAimedSound;
    public AudioClip hitSalvoSound;

    public Races race;

    public ShootSoundPreset(JToken t)
    {
        LoadFromEditorData(t);
    }

    /// <summary>
    /// Private and not an override, so it is the method the constructor reaches;
    /// base.LoadFromEditorData fills the shared fields before the rest are read.
    /// </summary>
    private void LoadFromEditorData(JToken t)
    {
        base.LoadFromEditorData(t);

        type = Useful.EnumParse<ItemType>(t["type"].Value<string>());

        // A null or empty path skips loading and leaves that clip null; the same rule applies to
        // every clip below.
        string path = MathEx.InitSoundLQVersion(t["volleySound"].ValueDefaultIfNull<string>());
        if (path != null && path.Length > 0)
        {
            volleySound = Useful.loadResourcesAndCheck<AudioClip>(path);
        }
        path = MathEx.InitSoundLQVersion(t["salvoSound"].ValueDefaultIfNull<string>());
        if (path != null && path.Length > 0)
        {
            salvoSound = Useful.loadResourcesAndCheck<AudioClip>(path);
        }

        path = MathEx.InitSoundLQVersion(t["aimedShootSound"].ValueDefaultIfNull<string>());
        if (path != null && path.Length > 0)
        {
            aimedShootSound = Useful.loadResourcesAndCheck<AudioClip>(path);
        }

        // The key is spelled voleyHitSound and fills hitVolleySound.
        path = MathEx.InitSoundLQVersion(t["voleyHitSound"].ValueDefaultIfNull<string>());
        if (path != null && path.Length > 0)
        {
            hitVolleySound = Useful.loadResourcesAndCheck<AudioClip>(path);
        }

        path = MathEx.InitSoundLQVersion(t["aimedShootHitSound"].ValueDefaultIfNull<string>());
        if (path != null && path.Length > 0)
        {
            hitAimedSound = Useful.loadResourcesAndCheck<AudioClip>(path);
        }

        path = MathEx.InitSoundLQVersion(t["salvoHitSound"].ValueDefaultIfNull<string>());
        if (path != null && path.Length > 0)
        {
            hitSalvoSound = Useful.loadResourcesAndCheck<AudioClip>(path);
        }

        race = Useful.EnumParse<Races>(t["race"].Value<string>());
    }
}
