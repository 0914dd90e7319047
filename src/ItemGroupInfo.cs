/*
 * Describes one item group read from JSON by Json.NET. Opt-in serialization means only members
 * marked JsonProperty are filled, private setters and private fields included.
 */
using Newtonsoft.Json;

[JsonObject( MemberSerialization.OptIn )]
public class ItemGroupInfo
{
    [JsonProperty( "code" )]
    public ItemGroup Group { get; private set; }

    [JsonProperty( "id" )]
    public int ID { get; private set; }

    [JsonProperty("title")]
    private string systemName;

    [JsonProperty( "shortName" )]
    private string gameName;

    /// <summary>
    /// Prefers shortName and falls back to title when shortName is null or empty.
    /// </summary>
    public string Name { get { return string.IsNullOrEmpty( gameName ) ? systemName : gameName; } }

    [JsonProperty( "slotDescription" )]
    public string SlotDescription { get; private set; }

    [JsonProperty( "icon" )]
    public string Icon { get; private set; }

    [JsonProperty( "slotIcon" )]
    public string SlotIcon { get; private set; }

    [JsonProperty( "description" )]
    public string Description { get; private set; }

    [JsonProperty( "sort" )]
    public int Order { get; private set; }

    /// <summary>
    /// Null when the group has no categories; the fitting filters always show a group that has them.
    /// </summary>
    [JsonProperty( "categories" )]
    public Newtonsoft.Json.Linq.JToken Categories { get; private set; }

    /// <summary>
    /// Null when the group has no skins; such a group is likewise always shown.
    /// </summary>
    [JsonProperty( "skins" )]
    public Newtonsoft.Json.Linq.JToken Skins { get; private set; }
}
