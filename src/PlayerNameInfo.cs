/*
 * Binds a player name entry from JSON: its id, title text and gender flag.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class PlayerNameInfo {
	[JsonProperty("id")]
	public int ID { get; private set; }
	[JsonProperty("title")]
	public string Title { get; private set; }
	[JsonProperty("man")]
	public bool isMan { get; private set; }
}
