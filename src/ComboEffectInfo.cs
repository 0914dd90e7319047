/*
 * Static info for a combination keyed by an ability ID and gun class, carrying graphics effects
 * and sounds. AdditionalDeserialize fills what plain JSON binding cannot: it builds the effect set
 * from the "effect" array and stores the sound names. The clip properties load those sounds on
 * first access and cache them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AdditionalDeserializeJsonConverter<ComboEffectInfo>))]
public class ComboEffectInfo : IAdditionalDeserializable
{
    [JsonProperty("comb")]
    public int AbilityID { get; private set; }

    [JsonProperty("weaponType")]
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public GunClass GunClass { get; private set; }

    public ShootEffectPreset.GraphicsEffectsSet Effects { get; private set; }

    private string hitSound, attackSound;
    private AudioClip hitSoundClip, attackSoundClip;

    public AudioClip HitSoundClip
    {
        get
        {
            // Loaded lazily on first read and kept in the field for later reads.
            if (hitSoundClip == null)
                hitSoundClip = hitSound.loadResourcesAndCheck<AudioClip>();
            return hitSoundClip;
        }
    }

    public AudioClip AttackSoundClip
    {
        get
        {
            if (attackSoundClip == null)
                attackSoundClip = attackSound.loadResourcesAndCheck<AudioClip>();
            return attackSoundClip;
        }
    }

    private void AddEffects(JArray jarr)
    {
        if (jarr == null || jarr.Count == 0) // Ничего нет этого при таких условиях. Пропускаем.
            return;

        // Only the first array entry supplies effects, and each path drops a ".prefab" suffix
        // before loading; an empty or missing array leaves Effects unset.
        var first = jarr[0];
        Effects = new ShootEffectPreset.GraphicsEffectsSet
              {
                  Fire = ((string) first["shootEffect"]).removeStringPostfix(".prefab").loadResourcesAndCheck(),
                  Hit = ((string) first["hitEffect"]).removeStringPostfix(".prefab").loadResourcesAndCheck(),
                  Trace = ((string) first["traceEffect"]).removeStringPostfix(".prefab").loadResourcesAndCheck()
              };
    }

    public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
    {
        JToken effects = obj["effect"];
        if (effects != null)
            AddEffects(effects.ValueDefaultIfNull<JArray>());

        // Sound names pass through MathEx.InitSoundLQVersion before being stored; the clips
        // themselves load later.
        hitSound = MathEx.InitSoundLQVersion(obj["hitSound"].ValueDefaultIfNull<string>());
        attackSound = MathEx.InitSoundLQVersion(obj["attackSound"].ValueDefaultIfNull<string>());
    }
}
