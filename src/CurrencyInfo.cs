/*
 * Holds one currency entry read from JSON: its numeric id, the Currency value parsed from its
 * name, and its symbol string, kept as Format.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[JsonObject(MemberSerialization.OptIn)]
public class CurrencyInfo
{
	[JsonProperty("id")]
	public int ID { get; private set; }
	[JsonProperty("code")]
	[JsonConverter(typeof(StringEnumConverter))]
	public Currency Type { get; private set; }
	[JsonProperty("symbol")]
	public string Format { get; private set; }
}
