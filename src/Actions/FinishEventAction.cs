/*
 * After an optional delay, waits until either a cinematics controller exists or the source is not
 * a tutorial event or the tutorial controller is initialized. It then finishes the source event if
 * it is still active. With the remove flag set, a quest source is also removed from the list and
 * completed.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class FinishEventAction : Action
    {
        private bool removeFromQList;
        private float delay;

        public FinishEventAction(JToken t, bool removeFromQList = false)
        {
            this.removeFromQList = removeFromQList;
            delay = t["input.number.delay.1"].ValueDefaultIfNull<float>();
        }

        public override void Execute(GameEvent source)
        {
            new Async().Wait(delay)
                       .Wait(() =>
                             //giving a chance to tutorial to start before finishing event
                             //in most cases source is 'TutorialGameEvent'
                             (!(source is TutorialGameEvent) || TutorialController.IsInitialized)
                             || CinematicsController.Instance != null)
                       .Do(() =>
                           {
                               //skip action if event got finished already
                               if (!EventsManager.S.ActiveEvents.Contains(source)) return;

                               if (!source.IsAllTasksCompleted)
                                   source.Finish();

                               // This runs whether or not Finish was called above, so a quest
                               // whose tasks are all complete is still removed and completed.
                               if (source is QuestGameEvent && removeFromQList)
                                   ((QuestGameEvent)source).RemoveFromListAndCompleteEvent();
                           })
                       .Run();
        }
    }
}
