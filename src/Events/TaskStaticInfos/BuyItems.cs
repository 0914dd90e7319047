/*
 * Sends the player to the fitting screen in store mode with one item template preselected,
 * counting purchases through CountTask.
 */
using Data;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Events.TaskStaticInfos
{
    public class BuyItems : CountTask
    {
        public int ItemTemplateID { get; private set; }

        public override void AdditionalDeserialize(Newtonsoft.Json.JsonSerializer ser, JObject obj)
        {
            ItemTemplateID = (int)obj["window.items.number.1"]["id"];
        }


        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {
            // Show never asks to leave the station, since the store opens in place.
            return false;
        }

        public override void Show(TaskProgress progress)
        {
            FittingModeControler.Instance.RequestedSelectedItem = ItemUtility.ItemReferences[ItemTemplateID];
            // The filter picked is the first non-Special filter whose entries contain this item's
            // ID; none gives null.
            FittingModeControler.Instance.RequestedSelectedFilter = f => f.Cast<ItemFilter>().FirstOrDefault(a => a.Group != ItemGroup.Special && a.EntryInfos.Contains(new ItemFilter.EntryInfo(ItemTemplateID)));
            UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE, null);
        }
    }
}
