/*
 * Describes a jump link between two stars, read from JSON; after deserialization the stored star
 * IDs are looked up in the parsed star table, so that table must be filled before links are read.
 */
using System.Runtime.Serialization;
using Data;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class StarLinkInfo
{
    [JsonProperty("id")]
    public int ID { get; private set; }

    /// <summary>
    /// Raw IDs, read only because of their JsonProperty attributes.
    /// </summary>
    [JsonProperty("fromStar")]
    private int FromStarID;

    [JsonProperty("toStar")]
    private int ToStarID;

    [JsonProperty("jumpCost")]
    public float Distance { get; private set; }

    public StarInfo FromStar { get; private set; }

    public StarInfo ToStar { get; private set; }

    //This method is called on Deserialization process
    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
        FromStar = EditorParsedData.S.StarSystems[FromStarID];
        ToStar = EditorParsedData.S.StarSystems[ToStarID];
    }
}
