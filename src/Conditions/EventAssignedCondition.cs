/*
 * True when an active event with the given template ID still has unfinished tasks, and can also
 * require a quest event to have been read.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    internal class EventAssignedCondition : Condition
    {
        private bool checkWasRead;
        private int eventID;

        public EventAssignedCondition(int eventID)
        {
            this.eventID = eventID;
        }

        public EventAssignedCondition(JToken t, bool checkWasRead)
        {
            eventID = (int)t["window.events.number.1"]["id"];
            this.checkWasRead = checkWasRead;
        }

        public override bool Evaluate(object context)
        {
            foreach (var ev in EventsManager.S.ActiveEvents)
            {
                if (ev.TemplateID == eventID && !ev.IsAllTasksCompleted)
                {
                    var qge = ev as QuestGameEvent;
                    // Non-quest events pass directly. A quest event still marked with the new icon
                    // fails only when checkWasRead is set, and the search then continues with
                    // later events.
                    if (qge == null || !checkWasRead || !qge.HasNewIcon)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
