/*
 * Sets up a counted task to mine any of a list of asteroids, shown with the default mineral icon.
 * The two-argument constructor stores the amount in the inherited Count. Arrows and target objects
 * come from the asteroid trait.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
	public class ExtractMultipleAsteroids : CountTask, IHasTrait<AsteroidsTrait>
	{
		private AsteroidsTrait asteroids;

		AsteroidsTrait IHasTrait<AsteroidsTrait>.Trait
		{
			get
			{
				return asteroids;
			}
		}

		public override QuestWindowTask.IconBackgroundState IconBackgroundState
		{
			get
			{
				return QuestWindowTask.IconBackgroundState.CONSUMABLE_COMMON;
			}
		}

		public override string IconName
		{
			get
			{
				return ItemUtility.ItemReferences[ItemUtility.DefaultMineralID].Icon;
			}
		}

		public ExtractMultipleAsteroids()
		{
		}

		public ExtractMultipleAsteroids(AsteroidsTrait asteroids, int amount)
		{
			this.asteroids = asteroids;
			base.Count = amount;
		}

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			// Zero IDs are removed, and the trait is built with false as its second argument,
			// while the gather tasks pass true.
			int[] asteroidIds = ((JArray)obj["arr.window.asteroids.number.1"]).Select((JToken a) => a["id"].Value<int>()).Where(a => a != 0).ToArray<int>();
			this.asteroids = new AsteroidsTrait(asteroidIds, false);
		}

		public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
		{
			this.asteroids.AddArrows(list);
		}

		public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
		{
			return this.asteroids.TargetObjects;
		}
	}
}
