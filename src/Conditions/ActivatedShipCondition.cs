/*
 * True when any of the player's hangar ships has the template ID read from the JSON node.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class ActivatedShipCondition : Condition
    {
        Func<HangarShip, bool> _check;

        public ActivatedShipCondition(JToken t)
        {
            // The lambda reads TemplateID when it is invoked, not when it is created, so setting
            // the property afterwards still takes effect.
            _check = a => a.ShipTemplateID == TemplateID;
            TemplateID = t["window.ships.number.1"]["id"].Value<int>();
        }

        public int TemplateID { get; private set; }

        public override bool Evaluate(object ctx)
        {
            return PlayerContext.S.HangarShips.Any(_check);
        }
    }
}
