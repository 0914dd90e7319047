/*
 * Binds the title and description of a push message from JSON.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class PushData {
	[JsonProperty("title")]
	public string Title { get; private set; }

	[JsonProperty("description")]
	public string Description { get; private set; }
}
