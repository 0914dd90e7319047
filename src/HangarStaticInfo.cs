/*
 * Maps hangar JSON onto read-only properties. Location has no JsonProperty and is filled only by
 * AdditionalDeserialize, from the raw JSON object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Linq;

[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AdditionalDeserializeJsonConverter<HangarStaticInfo>))]
public class HangarStaticInfo : IAdditionalDeserializable
{
	/// <summary>
	/// The short name wins; the title is used when the short name is null or empty.
	/// </summary>
	public string Name { get { return string.IsNullOrEmpty(gameName) ? systemName : gameName; } }
    [JsonProperty("title")]
    string systemName;
    [JsonProperty("shortName")]
    string gameName;

    [JsonProperty("hangarLevel")]
	public int Level { get; private set; }
	[JsonProperty("description")]
	public int Description { get; private set; }
	[JsonProperty("race"), JsonConverter(typeof(StringEnumConverter))]
	public Races Race { get; private set; }
	public ObjectTypeAndId Location { get; private set; }
	[JsonProperty("ships"), JsonConverter(typeof(NumberedArrayJsonConverterInt))]
	public int[] ShipIDs { get; private set; }

	public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
	{
		var ownerToken = obj["owner"];
		if (ownerToken != null)
		{
			// Only the first element under this key is read; if owner or the array is missing or
			// empty, Location is left unset.
			var arr = ownerToken["arr.special.1"];
			if (arr != null && arr.Count() > 0)
				Location = serializer.Deserialize<ObjectTypeAndId>(arr[0].CreateReader());
		}
	}
}
