using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// Window kind named in the editor data; conditions refer to it by ID, and "code" must spell a
/// WindowTypes member exactly.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class WindowTypeInfo
{
	[JsonProperty("id")]
	public int ID { get; private set; }
	[JsonProperty("code")]
	[JsonConverter(typeof(StringEnumConverter))]
	public WindowTypes Type { get; private set; }
}
