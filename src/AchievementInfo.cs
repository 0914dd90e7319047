/*
 * Holds an achievement's numeric id with its Apple and Google identifiers, filled only from the
 * named JSON fields.
 */
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class AchievementInfo
{
	[JsonProperty("id")]
	public int ID { get; private set; }

	[JsonProperty("appleId")]
	public string AppleId { get; private set; }

	[JsonProperty("googleId")]
	public string GoogleId { get; private set; }
}
