/*
 * Deserializes a list of object type and id pairs from the data. Once no windows are open, it sets
 * the player to patrol those objects.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class PlayerPatrolObjectsAction : Action
    {
        public PlayerPatrolObjectsAction(JToken t)
        {
            var ser = new JsonSerializer();
            // Each array element is deserialized into an ObjectTypeAndId, and the data's order is
            // kept.
            Objects = ((JArray)t["arr.special.1"])
                .Select(a => ser.Deserialize<ObjectTypeAndId>(a.CreateReader()))
                .ToArray();
        }

        [JsonProperty("input.number.1")]
        public float Distance { get; private set; }
        public ObjectTypeAndId[] Objects { get; private set; }

        public override void Execute(GameEvent source)
        {
            new Async()
                .Wait(() => !WindowManager.HasWindows)
                .Do(() => PlayerContext.S.FreeSpacePlayer.PatrolObjects(Objects))
                .Run();
        }
    }
}
