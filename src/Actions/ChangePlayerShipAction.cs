/*
 * Reads a ship template id from the JSON ships entry and, on execution, changes the player's ship
 * to it through the tutorial path.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class ChangePlayerShipAction : Action
    {

        public ChangePlayerShipAction(JToken t)
        {
            ShipTemplateID = (int)t["window.ships.number.1"]["id"];
        }

        public int ShipTemplateID { get; private set; }

        public override void Execute(GameEvent source)
        {
            PlayerContext.S.TutorialChangeShipTo(ShipTemplateID);
        }
    }
}
