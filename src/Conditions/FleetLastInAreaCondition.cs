/*
 * True when the context fleet is alive and is the only fleet of its template in its area; the
 * context must be a NewFreeSpaceFleet.
 */
namespace Conditions
{
    internal class FleetLastInAreaCondition : Condition
    {
        public FleetLastInAreaCondition()
        { }

        public override bool Evaluate(object context)
        {
            var fleet = (NewFreeSpaceFleet)context;
            return fleet.IsAlive && fleet.AmountOfFleetsOfTheSameTemplateInArea == 1;
        }
    }
}
