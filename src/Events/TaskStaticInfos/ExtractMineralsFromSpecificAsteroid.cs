/*
 * Sets up a counted task to gather one item type from a single asteroid; arrows and target objects
 * point only at that asteroid.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Data;

namespace Events.TaskStaticInfos
{
	public class ExtractMineralsFromSpecificAsteroid : CountTask, IHasTrait<GatherItemsTrait>, IHasTrait<AsteroidsTrait>
	{
		private GatherItemsTrait items;

		private AsteroidsTrait asteroids;

		GatherItemsTrait IHasTrait<GatherItemsTrait>.Trait
		{
			get
			{
				return items;
			}
		}

		AsteroidsTrait IHasTrait<AsteroidsTrait>.Trait
		{
			get
			{
				return asteroids;
			}
		}

		public ExtractMineralsFromSpecificAsteroid()
		{
		}

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			int asteroidTypeId = (int)obj["window.items.number.1"]["id"];
			// The inherited Count is read here as the gather amount, and the 0.01 scale turns a
			// percent such as 50 into 0.5.
			this.items = new GatherItemsTrait(asteroidTypeId, base.Count, ((JToken)obj["input.number.2"]).ValueDefaultIfNullOrZero(100) * 0.01f);
			int token = (int)obj["window.asteroids.number.1"]["id"];
			// The single asteroid ID is wrapped in a one-element array, so the trait handles it
			// like a list.
			this.asteroids = new AsteroidsTrait(new int[] { token }, true);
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
