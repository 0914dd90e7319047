/*
 * Returns the context fleet's WasLastLeaving flag; the context must be a non-null
 * NewFreeSpaceFleet.
 */
namespace Conditions
{
    internal class FleetWasLastLeavingAreaCondition : Condition
    {
        public FleetWasLastLeavingAreaCondition()
        {
        }

        public override bool Evaluate(object context)
        {
            return ((NewFreeSpaceFleet)context).WasLastLeaving;
        }
    }
}
