/*
 * Two count tasks for mining: one targets a single asteroid through an asteroids trait, the other
 * arrows every asteroid in the current free-space level.
 */
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    public class ExtractAsteroids : CountTask, IHasTrait<AsteroidsTrait>
    {
        AsteroidsTrait asteroids;

        AsteroidsTrait IHasTrait<AsteroidsTrait>.Trait { get { return asteroids; } }

        public override void AdditionalDeserialize(Newtonsoft.Json.JsonSerializer ser, JObject obj)
        {
            var asteroidID = (int)obj["window.asteroids.number.1"]["id"];

            // The trait wraps a one-element array holding the single asteroid ID.
            asteroids = new AsteroidsTrait(new int[] { asteroidID }, false);
        }

        public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
        {
            return asteroids.TargetObjects;
        }
    }

    public class ExtractMinerals : CountTask
    {
        public int ItemTemplateID { get; private set; }

        public override void AdditionalDeserialize(Newtonsoft.Json.JsonSerializer ser, JObject obj)
        {
            ItemTemplateID = (int)obj["window.items.number.1"]["id"];
        }

        public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
        {
            // Each asteroid in the current level is cast to IHasTrait<FreeSpaceArrowed>, and its
            // trait is added as an arrow.
            foreach (var a in FreeSpaceLevel.S.Asteroids)
            {
                list.Add(((IHasTrait<FreeSpaceArrowed>)a).Trait);
            }
        }
    }
}
