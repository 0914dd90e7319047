/*
 * Tutorial arrow direction entry read from JSON, with its ID, title and direction code.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class TutorialArrowDirection
{
    [JsonProperty]
    public string ID { get; private set; }
    [JsonProperty("title")]
    public string Name { get; private set; }
    [JsonProperty("code")]
    public TutorialArrowDirections Direction { get; private set; }
}
