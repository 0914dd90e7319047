/*
 * Points the fitting screen at an item and updates the tutorial task display. If the fitting
 * window is on top, it selects the fitting filter whose group matches the item's group and
 * highlights the item. Then, if exactly one tutorial event is active, that event's first task
 * becomes the shown one.
 */
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Actions
{
    public class OpenTabAndSelectItem : Action
    {
        public OpenTabAndSelectItem(JToken t)
        {
            ItemTemplateID = (int)t["window.items.number.1"]["id"];
        }

        public int ItemTemplateID { get; private set; }

        public override void Execute(GameEvent source)
        {
            var item = ItemUtility.ItemReferences[ItemTemplateID];

            if (WindowManager.IsOnTop<FittingModeControler>())
            {
                // The filter returns the first fitting whose item group equals this item's group,
                // or null if none does.
                FittingModeControler.Instance.RequestedSelectedFilter = (a) =>
                {
                    return a.Cast<FittingTypes.Fitting>().FirstOrDefault(b => item.Group == FittingTypes.GetItemGroup(b).Group);
                };
                // The filter is applied before the item is requested and highlighted.
                FittingModeControler.Instance.SelectRequestedFilter();
                FittingModeControler.Instance.RequestedSelectedItem = item;
                FittingModeControler.Instance.HighlightRequestedItem();
            }

            // SingleOrDefault throws if more than one tutorial event is active.
            var taskEvent = EventsManager.S.ActiveEvents.OfType<TutorialGameEvent>().SingleOrDefault();
            if (taskEvent != null)
            {
                EventsManager.S.CurrentShownTask = taskEvent.TaskProgress.First();
            }
        }
    }
}
