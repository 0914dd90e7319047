/*
 * Re-reads the configured station's condActivation array from editor data on each evaluation and
 * evaluates it as a combined condition.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class StationOpenedCondition : Condition
	{
		int stationId;

		public StationOpenedCondition(JToken t)
		{
			stationId = t["window.spaceStations.number.1"]["id"].Value<int>();
		}

		public override bool Evaluate(object context)
		{
			return Condition.ParseArrayDefaultsToAnd(Data.EditorParsedData.S.Stations[stationId.ToString()]["condActivation"].ValueDefaultIfNull<JArray>(), true);
		}
	}
}
