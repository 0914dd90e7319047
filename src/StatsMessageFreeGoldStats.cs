/*
 * Free-gold stats message sent under id fg_stats; each field is written under the short JSON key
 * named in its attribute.
 */
using Newtonsoft.Json;

public class StatsMessageFreeGoldStats : StatsMessage {
	[JsonProperty("place")]
	public int Place;
	[JsonProperty("button")]
	public bool Button;
	[JsonProperty("level")]
	public int Level;
	[JsonProperty("bonus")]
	public int Bonus;
	[JsonProperty("offer_n")]
	public int OfferCount;
	[JsonProperty("type")]
	public int OfferType;
	[JsonProperty("adv")]
	public int Advertizer;
	public override string GetId() {
		return "fg_stats";
	}
}
