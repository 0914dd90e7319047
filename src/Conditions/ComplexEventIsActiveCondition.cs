/*
 * Checks that an active complex event with the configured template exists. For a free space fleet
 * context it also requires that event to be a devourers event whose fleet spawn locations include
 * the player's current free space.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class ComplexEventIsActiveCondition : Condition
    {
        public ComplexEventIsActiveCondition()
        {
        }

        public ComplexEventIsActiveCondition(JToken t)
        {
            ComplexEventID = t["window.worldEvents.number.1"]["id"].Value<int>();
        }

        public int ComplexEventID { get; private set; }

        public override bool Evaluate(object context)
        {
            ComplexEvent qge = null;
            // The loop does not stop on a match, so when several active events share one template
            // the last one is used.
            for (int i = 0; i < PlayerContext.S.ComplexEvents.ActiveEvents.Count; i++)
            {
                if (PlayerContext.S.ComplexEvents.ActiveEvents[i].TemplateID == ComplexEventID)
                {
                    qge = PlayerContext.S.ComplexEvents.ActiveEvents[i];
                }
            }
            if (qge == null)
            {
                return false;
            }
            var nffa = context as NewFreeSpaceFleet;
            // Any context other than a free space fleet, null included, needs only the event to be
            // active.
            if (nffa == null)
            {
                return true;
            }
            var devourersEvent = qge as DevourersComplexEvent;
            if (devourersEvent == null)
            {
                return true;
            }
            return (devourersEvent.FleetSpawnLocations.Contains(PlayerContext.S.CurrentFreeSpaceID));	// пачка девурера появилась там, где мы сейчас
        }
    }
}
