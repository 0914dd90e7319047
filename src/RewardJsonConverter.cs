using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rewards;

/// <summary>
/// Reads rewards written as a list of reward objects or as a single reward object. A list gives a
/// MultipleRewards, except where a single Reward is wanted and the list holds exactly one entry;
/// writing is not supported.
/// </summary>
public class RewardJsonConverter : JsonConverter {
	public override bool CanConvert(Type objectType) {
		return typeof(Reward).IsAssignableFrom(objectType);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
		JToken t = JToken.Load(reader);
		if (t.Type == JTokenType.Null) {
			return null;
		}
		JArray arr = t as JArray;
		if (arr == null) {
			Reward single = Reward.Parse(t);
			// A lone reward object asked for as a list is wrapped in one.
			if (objectType == typeof(MultipleRewards) && !(single is MultipleRewards)) {
				return new MultipleRewards(new System.Collections.Generic.List<Reward> { single });
			}
			return single;
		}
		if (objectType != typeof(MultipleRewards) && arr.Count == 1) {
			return Reward.Parse(arr[0]);
		}
		return new MultipleRewards(arr);
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		throw new NotSupportedException();
	}
}
