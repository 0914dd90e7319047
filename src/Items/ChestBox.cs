/*
 * Opens a chest: rolls its drop tables, grants the results to the player, removes one chest,
 * refreshes the fitting list and shows the dropped items in the container window.
 */
using Items;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Items
{
	/// <summary>
	/// Describes chest box - special item, that contains other items and additional currency.
	/// </summary>
	public class ChestBox : Item
	{
		public List<int> DropTableIDs = null;
		public  ChestBox() { }

	    public override void LoadFromEditorData(Newtonsoft.Json.Linq.JToken t)
	    {
	        base.LoadFromEditorData(t);
			DropTableIDs = new List<int>();
			// Only one table ID is read, from chestBoxDropTable, so after loading the list holds
			// exactly one entry.
			DropTableIDs.Add(t["chestBoxDropTable"].Value<int>());
	    }

		public void OpenBox()
		{
			var choice = DropsManager.S.DropFromTables(this.DropTableIDs, this, 0f).ToList();
			foreach (var ch in choice)
			{
	            var items = ItemUtility.CreateItemsForPlayer(ch.ID, ch.Amount);
				PlayerContext.S.Inventory.AddItem(items);
			}
	        ItemUtility.RemoveItems(this.TemplateID, 1);

	        // The scroll position is read before the list is rebuilt and set back afterwards, so
	        // the view stays where it was.
	        float scroll = FittingModeControler.Instance.ItemsList.GetScrollPos();
	        FittingModeControler.Instance.updateEquipmentList(FittingModeControler.Instance.Filters.SelectedFilterType);
	        FittingModeControler.Instance.updateWeights();
	        FittingModeControler.Instance.ItemsList.SetScrollPos(scroll);

	        ContainerInfoWindow.DescriptionText = Localization.Instance.Get("ChestBox.Open");
	        ContainerInfoWindow.ActionButtonText= Localization.Instance.Get("Global.Close");
	        ContainerInfoWindow.ChestBoxItems = choice;
	        UITransitionManager.Instance.StartTransition<ContainerInfoWindow>(true);
		}
	}
}
