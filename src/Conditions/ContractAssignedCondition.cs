/*
 * True when the events manager's adventure contracts include one whose ID equals the event ID read
 * from the node.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class ContractAssignedCondition : Condition
    {
        int eventID;

        public ContractAssignedCondition(JToken t)
        {
            eventID = (int)t["window.events.number.1"]["id"];
        }

        public override bool Evaluate(object context)
        {
	        return EventsManager.S.Contracts.AdventureContracts.Any(a => a.ID == eventID);
        }
    }
}
