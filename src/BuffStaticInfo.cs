using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AdditionalDeserializeJsonConverter<BuffStaticInfo>))]
public class BuffStaticInfo : IAdditionalDeserializable
{
    public BuffStaticInfo()
    {
    }

    [JsonProperty(PropertyName = "id")]
    public int ID { get; private set; } // id баффа (1, 2, 3, ..., 1010)

    [JsonProperty("title")]
    private string systemName;

    [JsonProperty("shortName")]
    private string gameName;

    /// <summary>
    /// Note the crossed names: JSON "impact" maps to Group and "group" maps to Type.
    /// </summary>
    [JsonProperty(PropertyName = "impact")]
    public BuffGroups Group { get; private set; } // тип применения баффа ("Damage", "Dot", "Buff")

    [JsonProperty(PropertyName = "group")]
    public BuffTypes Type { get; private set; } // тип баффа ("BaffFirepower", "BaffAbility")

    /// <summary>
    /// Uses the short name when one is set and falls back to the title otherwise.
    /// </summary>
    public string Name { get { return string.IsNullOrEmpty(gameName) ? systemName : gameName; } }

    [JsonProperty(PropertyName = "description")]
    public string Description { get; private set; } // описание к бафу ("Description")

    [JsonProperty]
    public string Icon { get; private set; } // иконка ("Icon")

    public List<Effect> Effects { get; private set; } // лист эффектов от баффа ("Effects")

    [JsonProperty(PropertyName = "weaponType")]
    public GunClass[] ApplicableGunsClasses { get; private set; } // применимость к типам оружия ("ApplicableGunsClasses")

    public int Duration { get; private set; } // количество шагов боевки действия каждый ход ("Duration")

    /// <summary>
    /// Zero applies an instant buff immediately; any other value schedules it through a battle
    /// timer.
    /// </summary>
    public float ApplicationDelay { get; private set; }

    /// <summary>
    /// Effects come from the "stats" entries whose names are EffectTypes members; the same object
    /// gives the duration in steps ("numSteps") and the delay before an instant buff applies
    /// ("delay").
    /// </summary>
    public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
    {
        var stats = obj["stats"] as JObject;
        Effects = stats == null ? new List<Effect>() : stats.Properties().Select(Effect.TryParse).Where(a => a != null).ToList();
        if (stats != null)
        {
            Duration = stats["numSteps"].ValueDefaultIfNull<int>();
            ApplicationDelay = stats["delay"].ValueDefaultIfNull<float>();
        }
    }

    public override string ToString()
    {
        return Name;
    }
}
