/*
 * Abstract base for outgoing stats messages; with opt-in JSON, only fields tagged JsonProperty,
 * such as id, are serialized.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonObject(MemberSerialization.OptIn)]
public abstract class StatsMessage {
	[NonSerialized]
	public Func<StatsMessageResponse, bool> ProcessSuccess;

	[NonSerialized]
	public Action<JObject> ProcessFail;

	[NonSerialized]
	public Action NotSend;

	[JsonProperty("id")]
	public int Id;

	public abstract string GetId();

	public int MaxTry = int.MaxValue;
}
