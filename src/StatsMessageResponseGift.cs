/*
 * Gift response, registered under _type gift, holding credits, diamonds and a transaction id.
 */
using Newtonsoft.Json;

public class StatsMessageResponseGift : StatsMessageResponse {
	public const string Id = "gift";
	[JsonProperty("credits")]
	public int Credits;
	[JsonProperty("diamonds")]
	public int Diamonds;
	[JsonProperty("tid")]
	public int TransId;
}
