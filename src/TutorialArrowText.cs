/*
 * Tutorial arrow text entry read from JSON; Code has no JsonProperty, so opt-in serialization
 * leaves it unset.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class TutorialArrowText
{
    [JsonProperty]
    public string ID { get; private set; }
    [JsonProperty("title")]
    public string Name { get; private set; }
    [JsonProperty("value")]
    public string Text { get; private set; }
    public string Code { get; private set; }
}
