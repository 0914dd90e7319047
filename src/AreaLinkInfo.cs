/*
 * Describes a link between two areas and its jump distance, loaded from JSON with only the
 * attributed members read. After deserialization, the stored area ids are resolved into area
 * objects from the parsed editor data, so those areas must be loaded first.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

[JsonObject(MemberSerialization.OptIn)]
public class AreaLinkInfo
{
    [JsonProperty("id")]
    public int ID { get; private set; }

    [JsonProperty("fromArea")]
    int FromAreaID;
    public AreaStaticInfo FromArea { get; private set; }

    [JsonProperty("toArea")]
    int ToAreaID;
    public AreaStaticInfo ToArea { get; private set; }

    [JsonProperty("jump")]
    public float Distance { get; private set; }

    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
        FromArea = Data.EditorParsedData.S.Areas[FromAreaID];
        ToArea = Data.EditorParsedData.S.Areas[ToAreaID];
    }
}
