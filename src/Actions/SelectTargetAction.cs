/*
 * Makes the player target the nearest free-space object that matches a type and template id from
 * the data.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class SelectTargetAction : Action
    {
        public SelectTargetAction(JToken t)
        {
            // Only the first element of the array is used.
            obj = new JsonSerializer().Deserialize<ObjectTypeAndId>(t["arr.special.1"][0].CreateReader());
        }

        private ObjectTypeAndId obj;

        public override void Execute(GameEvent source)
        {
            // Distances are compared squared, which picks the same nearest object without taking a
            // square root.
            FreeSpaceObject fsObj = FreeSpaceLevel.S
                .AllFreeSpaceObjects.Where(a => a.TemplateID == obj.TemplateID && a.Type == obj.Type)
                .MinBy(a => (PlayerContext.S.FreeSpacePlayer.GamePosition - a.GamePosition).sqrMagnitude);

            if (fsObj != null)
            {
                PlayerContext.S.FreeSpacePlayer.SelectTarget(fsObj.gameObject, false);
            }
        }
    }
}
