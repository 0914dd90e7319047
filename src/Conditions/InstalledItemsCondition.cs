/*
 * Sums how many items of one template the player has installed across the defence belt, the attack
 * belt and the ship slots, for comparison with the configured amount.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;
	using System;
	using System.Linq;

	class InstalledItemsCondition : NumberConditionInt
	{
		private int _templateId;
		private Func<Item, bool> _select;
		private Func<BeltInventory.InventoryBagReference, bool> _selectBelt;

		public InstalledItemsCondition(JToken t)
		{
			_templateId = t["window.items.number.1"]["id"].Value<int>();
			Amount = t["input.number.1"].Value<int>();
			_select = (a) => a.TemplateID == _templateId;
			// Null belt references are skipped before the template id is read.
			_selectBelt = (a) => a != null && a.ItemTemplateID == _templateId;
		}

		protected override int GetValue(object context)
		{
			var count = 0;
			foreach (var item in PlayerContext.S.DefenceBelt.References.Where(_selectBelt))
			{
				count += item.Amount;
			}
			foreach (var item in PlayerContext.S.AttackBelt.References.Where(_selectBelt))
			{
				count += item.Amount;
			}
			// Slot items contribute their bag amount, so a stack of 3 in one slot adds 3.
			foreach (var item in PlayerContext.S.ShipSlots.Items.Where(_select))
			{
				count += item.Bag.Amount;
			}
			return count;
		}


	}
}
