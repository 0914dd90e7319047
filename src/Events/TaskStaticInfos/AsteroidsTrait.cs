/*
 * Keeps the asteroid template IDs that a task targets and turns them into guidance for the player.
 * AddArrows gives arrows to matching asteroids in the current free space. TargetObjects reads the
 * editor data for each template and returns the areas where these asteroids can be found. It keeps
 * an area only if it is the current area and holds a live asteroid of that template, or if it is
 * another area with fewer pending spawns than the template's minCount.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    public class AsteroidsTrait
    {
        public AsteroidsTrait(int[] asteroidTemplateIDs, bool shouldLoot = false)
        {
            this.AsteroidTemplateIDs = asteroidTemplateIDs;
            this.ShouldLoot = shouldLoot;
        }

        public bool ShouldLoot { get; private set; }

        public int[] AsteroidTemplateIDs { get; private set; }

        public void AddArrows(BetterList<FreeSpaceArrowed> list)
        {
            // An asteroid gets an arrow only if it is alive, active and of a listed template. The
            // cast expects each such asteroid to implement IHasTrait<FreeSpaceArrowed>.
            foreach (var ast in FreeSpaceLevel.S.Asteroids.Where(a => a.IsAlive && a.IsActive && AsteroidTemplateIDs.Contains(a.TemplateID)))
                list.Add(((IHasTrait<FreeSpaceArrowed>)ast).Trait);
        }

        public ObjectTypeAndAreaID[] TargetObjects
        {
            get
            {
                // now is read once, so every spawn comparison below uses the same instant.
                var now = DateTime.UtcNow;
                var data = Data.EditorParsedData.S;
                // The "area" values of a template may be a plain number or an array whose first
                // element is the area id. Distinct merges results that compare equal, for example
                // templates 5 and 7 that both live in area 3.
                return
                    AsteroidTemplateIDs
                        .Select(aid => new {aid, ast = data.Asteroids[aid.ToString()]})
                        .SelectMany(a => ((JObject) a.ast["area"]).PropertyValues(),
                                    (a, area) => new {a.aid, a.ast, area})
                        .Select(a => new
                            {
                                a,
                                areaId =
                        a.area.Type == JTokenType.Array ? a.area[0].Value<int>() : a.area.Value<int>()
                            })
                        .Where(a =>
                                        a.areaId == PlayerContext.S.CurrentFreeSpaceID
                                            ? FreeSpaceLevel.S.Asteroids.Count(
                                                  ast =>
                                                  ast.TemplateID == a.a.aid && ast.IsAlive) > 0
                                            : FreeSpaceSpawnsManager.S.ObjectSpawns.Count(
                                                  b =>
                                                  b.FreeSpaceID == a.areaId &&
                                                  b.TemplateID == a.a.aid && b.SpawnTime > now)
                                                   < a.a.ast["minCount"].Value<int>())
                        .Select(a =>
                                new ObjectTypeAndAreaID()
                                {
                                    AreaID = a.areaId,
                                    Type = ObjectTypes.Asteroid
                                })
                        .Distinct()
                        .ToArray();
            }
        }
    }
}
