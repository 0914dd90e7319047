/*
 * True when the event is completed or, unless andClosed is set, when it is still active with all
 * its tasks done.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class EventCompletedCondition : Condition
    {
        private int eventID;
        private bool andClosed;

        public EventCompletedCondition(JToken t)
        {
            this.eventID = t["window.events.number.1"]["id"].Value<int>();
            this.andClosed = false;
        }

        public EventCompletedCondition(int eventID, bool andClosed)
        {
            this.eventID = eventID;
            this.andClosed = andClosed;
        }

        public int EventId
        {
            get { return this.eventID; }
        }

        public override bool Evaluate(object context)
        {
            // Groups as completed OR (not andClosed AND active AND all tasks done). ActiveEvents
            // must hold a matching event whenever ActiveEventIDs lists the ID, since First throws
            // otherwise.
            return EventsManager.S.Opt.CompletedEventIDs.Contains(eventID) ||
                !andClosed && EventsManager.S.Opt.ActiveEventIDs.Contains(eventID) &&
                 EventsManager.S.ActiveEvents.First(e => e.TemplateID == eventID).IsAllTasksCompleted;

        }
    }
}
