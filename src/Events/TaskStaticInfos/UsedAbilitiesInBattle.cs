/*
 * Describes a counted battle task tied to NPC fleets and one ability. After the serializer fills
 * Amount from "input.number.1", AdditionalDeserialize builds the fleet trait and the ability ID
 * from nested JSON. That fleet trait then supplies the map arrows, the target objects and the
 * icon.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Events.TaskStaticInfos
{
	public class UsedAbilitiesInBattle : CountTask, IHasTrait<FleetsTrait>
	{
		[JsonProperty("input.number.1")]
		public int Amount
		{
			get;
			private set;
		}

		public int AbilityID
		{
			get;
			private set;
		}

		private FleetsTrait fleets;
		FleetsTrait IHasTrait<FleetsTrait>.Trait
		{
			get
			{
				return fleets;
			}
		}

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			var ids = ((JArray)obj["arr.window.npcFleet.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
			fleets = new FleetsTrait(ids, true);
			this.AbilityID = obj["window.ability.number.1"]["id"].Value<int>();
		}

		public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
		{
			fleets.AddArrows(list);
		}

		public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
		{
			return fleets.TargetObjects;
		}

		public override QuestWindowTask.IconBackgroundState IconBackgroundState
		{
			get
			{
				return QuestWindowTask.IconBackgroundState.SHIP;
			}
		}

		public override string IconName
		{
			get
			{
				// Takes the first fleet's leader ship, or its first ship when none is flagged, and
				// returns that ship template's "icons" string; the fleet list and that fleet's
				// ship list must both be non-empty.
				var leadership = Data.EditorParsedData.S.NewFleets[fleets.FleetTemplateIDs[0]].Ships.FirstOrDefault(a => a.IsLeaderShip);
				if (leadership == null)
				{
					leadership = Data.EditorParsedData.S.NewFleets[fleets.FleetTemplateIDs[0]].Ships[0];
				}
				return Data.EditorParsedData.S.Ships[leadership.ShipTemplateID.ToString()]["icons"].Value<string>();
			}
		}
	}
}
