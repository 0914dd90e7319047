/*
 * Small JSON records, one per task kind, holding the object, sales point or fleet template ids for
 * a generated task; each field is marked [JsonProperty] and keeps its own name.
 */
using Newtonsoft.Json;

namespace Events.ContractGeneration {

	/// <summary>
	/// Empty opt-in base shared by the records below.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class RegenInfo {}

	public class TradeItemsRegenInfo : RegenInfo {
		[JsonProperty]
		public int FromSalesPointID, ToSalesPointID;
	}

	public class TransportItemsRegenInfo : RegenInfo {
		[JsonProperty]
		public int FromObjectID, ToObjectID;
	}

	public class ExtractMineralsRegenInfo : RegenInfo {
		[JsonProperty]
		public int ToObjectID;
	}

	public class KillMultipleEnemiesRegenInfo : RegenInfo {
		[JsonProperty]
		public int FleetTemplateID;
	}

	public class GetItemsFromMultipleFleetsRegenInfo : RegenInfo {
		[JsonProperty]
		public int FleetTemplateID;
	}

}
