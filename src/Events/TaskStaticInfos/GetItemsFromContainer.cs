/*
 * Sets up a counted task to collect one item type from a single container; arrows and target
 * objects point only at that container.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Data;

namespace Events.TaskStaticInfos
{
	public class GetItemsFromContainer : CountTask, IHasTrait<GatherItemsTrait>, IHasTrait<ContainersTrait>
	{
		private GatherItemsTrait items;

		private ContainersTrait containers;

		GatherItemsTrait IHasTrait<GatherItemsTrait>.Trait
		{
			get
			{
				return items;
			}
		}

		ContainersTrait IHasTrait<ContainersTrait>.Trait
		{
			get
			{
				return containers;
			}
		}

		public GetItemsFromContainer()
		{
		}

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			int num = (int)obj["window.items.number.1"]["id"];
			int num2 = (int)obj["window.containers.number.1"]["id"];
			// The percent in input.number.2 is scaled by 0.01; input.number.3 and input.number.4
			// give the RandomRange bounds, with 1 passed as the fallback for each, so a JSON with
			// neither yields a range of 1 to 1.
			this.items = new GatherItemsTrait(num, base.Count, ((JToken)obj["input.number.2"]).ValueDefaultIfNullOrZero(100) * 0.01f, new RandomRange((float)((JToken)obj["input.number.3"]).ValueDefaultIfNullOrZero(1), (float)((JToken)obj["input.number.4"]).ValueDefaultIfNullOrZero(1)));
			// The inherited Count becomes the gather amount, and the single container ID is
			// wrapped in a one-element array.
			this.containers = new ContainersTrait(new int[] { num2 }, true);
		}

		public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
		{
			this.containers.AddArrows(list);
		}

		public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
		{
			return this.containers.TargetObjects;
		}
	}
}
