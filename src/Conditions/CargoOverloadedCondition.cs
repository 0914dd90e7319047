/*
 * True when the player's inventory reports no free slots; the context is ignored.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class CargoOverloadedCondition : Condition
    {
        public CargoOverloadedCondition()
        {
        }

        public override bool Evaluate(object context)		// трюм заполнен
        {
            return !PlayerContext.S.Inventory.HasFreeSlots;
        }
    }
}
