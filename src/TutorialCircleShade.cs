/*
 * Tutorial circle shade entry read from JSON, with its ID, title and shade code.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class TutorialCircleShade
{
    [JsonProperty]
    public string ID { get; private set; }
    [JsonProperty("title")]
    public string Name { get; private set; }
    [JsonProperty("code")]
    public TutorialCircleShades Shade { get; private set; }
}
