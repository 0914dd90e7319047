/*
 * Reads a fleet behavior from JSON by choosing its concrete class from the func field. The text
 * after the action prefix is parsed to a BehaviorTypes value, the same JSON object is deserialized
 * again as the matching subclass, and the parsed type is stored on the result so behaviors that
 * share a class stay distinct.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class FreeSpaceBehaviorJsonConverter : JsonConverter {
	public override bool CanConvert(Type objectType) {
		// Matches only the base type, so deserializing a subclass below does not come back into
		// this converter.
		return objectType == typeof(FleetBehaviorStaticInfo);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
		JObject jo = JObject.Load(reader);
		FleetBehaviorStaticInfo res = null;
		// The first seven characters are dropped without checking them; for example
		// action.DiggingAsteroid yields DiggingAsteroid, which selects
		// MiningAsteroidBehaviorStaticInfo. A shorter string makes Substring throw.
		BehaviorTypes type = Useful.EnumParse<BehaviorTypes>(jo["func"].Value<string>().Substring("action.".Length));
		// Several cinema and normal variants share one class; any value not listed here leaves res
		// null.
		switch (type) {
			case BehaviorTypes.DepartureFromArea:
				res = serializer.Deserialize<FleetBehaviors.LeaveAreaHJBehaviorStaticInfo>(jo.CreateReader());
				break;
			case BehaviorTypes.PatrollingArea:
			case BehaviorTypes.PatrollingAreaForCinema:
				res = serializer.Deserialize<FleetBehaviors.MoveInAreaBehaviorStaticInfo>(jo.CreateReader());
				break;
			case BehaviorTypes.LocatedInArea:
				res = serializer.Deserialize<FleetBehaviors.SpawnBehaviorStaticInfo>(jo.CreateReader());
				break;
			case BehaviorTypes.EntryOfArea:
			case BehaviorTypes.EntryOfAreaForCinema:
			case BehaviorTypes.EntryOfAreaOnCameraForCinema:
				res = serializer.Deserialize<FleetBehaviors.EnterAreaHJBehaviorStaticInfo>(jo.CreateReader());
				break;
			case BehaviorTypes.LocatedOutOfArea:
			case BehaviorTypes.LocatedOutOfAreaForCinema:
			case BehaviorTypes.LocatedAtStation:
				res = serializer.Deserialize<FleetBehaviors.WaitNotInSpaceBehaviorStaticInfo>(jo.CreateReader());
				break;
			case BehaviorTypes.FlightToPlayer:
			case BehaviorTypes.FlightToObject:
			case BehaviorTypes.FlightToObjectForCinema:
				res = serializer.Deserialize<FleetBehaviors.ApproachObjectBehaviorStaticInfo>(jo.CreateReader());
				break;
			case BehaviorTypes.DiggingAsteroid:
				res = serializer.Deserialize<FleetBehaviors.MiningAsteroidBehaviorStaticInfo>(jo.CreateReader());
				break;
			case BehaviorTypes.FleetAttack:
				res = serializer.Deserialize<FleetBehaviors.AttackFleetBehaviorStaticInfo>(jo.CreateReader());
				break;
			case BehaviorTypes.FleetCounterAttack:
				res = serializer.Deserialize<FleetBehaviors.CounterAttackBehaviorStaticInfo>(jo.CreateReader());
				break;
			case BehaviorTypes.LandingOnStation:
				res = serializer.Deserialize<FleetBehaviors.HideBehaviorStaticInfo>(jo.CreateReader());
				break;
			case BehaviorTypes.TakingOffStation:
				res = serializer.Deserialize<FleetBehaviors.ShowBehaviorStaticInfo>(jo.CreateReader());
				break;
			case BehaviorTypes.PlayerAttack:
				res = serializer.Deserialize<FleetBehaviors.PlayerAttackBehaviorStaticInfo>(jo.CreateReader());
				break;
			case BehaviorTypes.AttackThePlayerForCinema:
				res = serializer.Deserialize<FleetBehaviors.Cinematics.AttackPlayerInFreeSpaceBehaviorStaticInfo>(jo.CreateReader());
				break;
		}
		// Type is set after deserializing, so it overrides anything the JSON body supplied for it.
		if (res != null) {
			res.Type = type;
		}

		return res;
	}

	/// <summary>
	/// Only reading is supported; serializing this type throws.
	/// </summary>
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		throw new NotSupportedException();
	}
}
