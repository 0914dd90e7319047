/*
 * Sets up a counted task to collect one item type from a single NPC fleet; arrows and target
 * objects are limited to that fleet.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Data;

namespace Events.TaskStaticInfos
{
	public class GetItemsFromFleet : CountTask, IHasTrait<GatherItemsTrait>, IHasTrait<FleetsTrait>
	{
		private GatherItemsTrait items;

		private FleetsTrait fleets;

		GatherItemsTrait IHasTrait<GatherItemsTrait>.Trait
		{
			get
			{
				return items;
			}
		}

		FleetsTrait IHasTrait<FleetsTrait>.Trait
		{
			get
			{
				return fleets;
			}
		}

		public GetItemsFromFleet()
		{
		}

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			int asteroidTypeId = (int)obj["window.items.number.1"]["id"];
			// The percent in input.number.2 is scaled by 0.01, and input.number.3 and
			// input.number.4 bound the RandomRange, each with a fallback of 1.
			this.items = new GatherItemsTrait(asteroidTypeId, base.Count, ((JToken)obj["input.number.2"]).ValueDefaultIfNullOrZero(100) * 0.01f, new RandomRange((float)((JToken)obj["input.number.3"]).ValueDefaultIfNullOrZero(1), (float)((JToken)obj["input.number.4"]).ValueDefaultIfNullOrZero(1)));
			// The fleet ID is read from window.npcFleet.number.1, or from window.fleets.number.1
			// when the first key is absent, because a missing JObject key gives null.
			int token = (int)(obj["window.npcFleet.number.1"] ?? obj["window.fleets.number.1"])["id"];
			this.fleets = new FleetsTrait(new int[] { token }, true);
		}

		public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
		{
			this.fleets.AddArrows(list);
		}

		public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
		{
			return this.fleets.TargetObjects;
		}
	}
}
