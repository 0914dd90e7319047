/*
 * Describes a counted battle task tied to NPC fleets and a set of consumable item templates, both
 * read in AdditionalDeserialize. The fleet trait built there is reused for map arrows, target
 * objects and the task icon, so it must be deserialized before any of those are read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Events.TaskStaticInfos
{
	public class UsedConsumablesInBattle : CountTask, IHasTrait<FleetsTrait>
	{
		private FleetsTrait fleets;
		FleetsTrait IHasTrait<FleetsTrait>.Trait
		{
			get
			{
				return fleets;
			}
		}

		public int[] ItemTemplateIDs
		{
			get;
			private set;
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
				var leadership = Data.EditorParsedData.S.NewFleets[fleets.FleetTemplateIDs[0]].Ships.FirstOrDefault(a => a.IsLeaderShip);
				if (leadership == null)
				{
					leadership = Data.EditorParsedData.S.NewFleets[fleets.FleetTemplateIDs[0]].Ships[0];
				}
				return Data.EditorParsedData.S.Ships[leadership.ShipTemplateID.ToString()]["icons"].Value<string>();
			}
		}

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			var ids = ((JArray)obj["arr.window.npcFleet.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
			fleets = new FleetsTrait(ids, true);
			// Every element of the items array needs an "id"; the result keeps the array's order
			// and duplicates, e.g. [{id:4},{id:4}] gives [4, 4].
			this.ItemTemplateIDs = obj["arr.window.items.number.1"].Select(a => a["id"].Value<int>()).ToArray();
		}

		public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
		{
			fleets.AddArrows(list);
		}

		public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
		{
			return fleets.TargetObjects;
		}
	}
}
