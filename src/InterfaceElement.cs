/*
 * JSON-mapped interface element holding a code, an ID and a title, read-only after loading.
 */
using Newtonsoft.Json;


[JsonObject(MemberSerialization.OptIn)]
public class InterfaceElement
{
    #region JSON System
    [JsonProperty]
    public string Code { get; private set; }
    [JsonProperty]
    public string ID { get; private set; }
	[JsonProperty("title")]
	public string Name { get; private set; }

	#endregion
}
