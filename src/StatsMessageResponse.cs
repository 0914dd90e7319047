/*
 * Turns a server reply into a typed response: it takes the response object, looks up a creator by
 * its _type value, then populates the new instance's JsonProperty fields from that object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonObject(MemberSerialization.OptIn)]
public abstract class StatsMessageResponse {
	/// <summary>
	/// Registry keyed by the _type string; a new response kind needs an entry here or parsing
	/// throws.
	/// </summary>
	private static readonly Dictionary<string, IStatsMessageCreator> responses = new Dictionary<string, IStatsMessageCreator> { { StatsMessageResponseGift.Id, new StatsMessageCreator<StatsMessageResponseGift>() } };
	public static StatsMessageResponse CreateResponse(JObject jresponse) {
		JObject response = jresponse["response"] as JObject;
		// A reply without a response object gives null instead of an error.
		if(response == null) {
			return null;
		}
		string responseId = response["_type"].Value<string>();
		IStatsMessageCreator parser;
		responses.TryGetValue(responseId, out parser);
		if(parser == null) {
			throw new Exception("unknow json response");
		}

		StatsMessageResponse responseData = parser.Create();
		JsonSerializer reader = new JsonSerializer();
		reader.Populate(response.CreateReader(), responseData);
		return responseData;
	}
}
