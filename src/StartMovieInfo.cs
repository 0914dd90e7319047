/*
 * Binds one intro movie entry from JSON, with its ordering keys, sound and subtitle names, and an
 * optional end shot effect.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[JsonObject(MemberSerialization.OptIn)]
public class StartMovieInfo {
	[JsonProperty("id")]
	public int ID { get; private set; }
	[JsonProperty("numKey")]
	public int NumKey { get; private set; }
	[JsonProperty("sort")]
	public int Sort { get; private set; }
	[JsonProperty("subtitle")]
	public string Subtitle;
	[JsonProperty("music")]
	public string Music;
	[JsonProperty("ambient")]
	public string Ambient;
	/// <summary>
	/// StringEnumConverter reads the effect from its name; the nullable type allows the entry to
	/// have none.
	/// </summary>
	[JsonProperty("endShotEffect")]
	[JsonConverter(typeof(StringEnumConverter))]
	public IntroModeEffects? IntroModeEffect { get; private set; }
}
