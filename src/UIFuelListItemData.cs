/*
 * Backs one fuel entry in the fuel window list, either an item the player owns or a store offer.
 * onSetData configures the row's equipment panel for inventory or store mode, and onClick acts
 * only when this row is the pushed item and its action button was pressed. Owned items go to the
 * belt or are used at once depending on FuelWindow.Mode, while store offers are paid for, added to
 * the inventory or used, registered with the shop, and followed by a save.
 */
using Items;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Отображает 1 объект типа UIFittingButton
/// </summary>
public class UIFuelListItemData : UIFittingListItemData
{
	public IItemStack ItemStack;
	public bool bInventoryItem;

	public override void onSetData(UIComplexImageButton button)
	{
		var _button = (UIEquipmentButton)button;
		equipmentPanel = _button.EquipmentPanel;

		equipmentPanel.Mode = bInventoryItem ? FittingModeControler.FittingModes.FUEL_INVENTORY : FittingModeControler.FittingModes.FUEL_STORE;

		equipmentPanel.PrefabOverride = "Prefabs/UI/Fitting/FittingEquipmentFeature";
		equipmentPanel.QuestBackground.Visible = false;

		equipmentPanel.SetItemData(
			true,
			false,
			item,
			null);
	}

	/// <summary>
	/// Returns the action button's object when this row handled the press, and null when any of the
	/// checks fail.
	/// </summary>
	public override GameObject onClick(string objectName)
	{
		if (this == UIVirtualListItemData.PushedListItem && bPressedActionButton && equipmentPanel != null && equipmentPanel.ActionButton.name == objectName && canPressActionButton(objectName))
		{
			GameObject pressedButton = equipmentPanel.ActionButton.gameObject;

			if (bInventoryItem)
			{
				if (FuelWindow.Mode == FuelWindow.Modes.MINI_STORE_FREESPACE)
				{
					PlayerContext.S.AutoSetToBelt(item.TemplateID);
					equipmentPanel.RefreshActionButtonState();
				}
				else if (FuelWindow.Mode != FuelWindow.Modes.LENS_STORE_FREESPACE)
				{
					// The amount is read before use because a stack of one disappears, and then
					// the whole list is rebuilt instead of the quantity label.
					int oldItemCount = ItemStack.Amount;
					((IUsable)ItemStack.BaseItem).Use(null);

					PlayerContext.S.FixInventoryBagsAndReferences();

					if (oldItemCount == 1)
					{
						FuelWindow.Instance.updateItemsList();
					}
					else
					{
						equipmentPanel.updateQuantity();
					}
				}
			}
			else
			{
				// bought

				List<Price> prices = new List<Price>(item.Price);

				// In repair mode each price is divided by the stack size and rounded up, e.g. 100
				// for a stack of 3 becomes 34.
				if (FuelWindow.Mode == FuelWindow.Modes.REPAIR && item.StoreStack > 1) {
					for (int i = 0; i < prices.Count; i++) {
						prices [i] = new Price (prices [i].Currency, (int)Mathf.Ceil ((float)prices [i].Value / (float)item.StoreStack));
					}
				}

				if (!PlayerContext.S.CanPayPrice(prices))
				{
					UIGlobal.ShowGoToBankWindow();

					return pressedButton;
				}

				// Проверим, не переполнится ли инвентарь. При переполнении ни за что платить не станем.
				if (FuelWindow.Mode == FuelWindow.Modes.MINI_STORE ||
					FuelWindow.Mode == FuelWindow.Modes.MINI_STORE_FREESPACE ||
					FuelWindow.Mode == FuelWindow.Modes.LENS_STORE_FREESPACE)
				{
					// The check is skipped when cargo overloading is allowed; otherwise a stack
					// that does not fit shows a warning and nothing is paid.
					if (!PlayerContext.S.Inventory.CanAddItem(item, item.StoreStack) &&
						!PlayerContext.S.IsCargoOverloadingAllowed)
					{
						// show overload warning
						PlayerContext.S.WarnCargoOverload();
						return pressedButton;
					}
				}

				PlayerContext.S.PayPrice(prices);
				// Отослать метрику
				// Какого типа патроны и количество купленных штук
				if (prices[0].Currency == Currency.Reals)
				{
					SocialStats.S.ReportDataGeneralMetric("fuel", item.TemplateID, item.StoreStack,
						PlayerContext.S.Level, prices[0].Value, string.Empty, string.Empty);
				}

				Item newItem = ItemUtility.CreateItemsForPlayer(item.TemplateID, item.StoreStack).BaseItem;

				if (FuelWindow.Mode == FuelWindow.Modes.MINI_STORE ||
					FuelWindow.Mode == FuelWindow.Modes.MINI_STORE_FREESPACE ||
					FuelWindow.Mode == FuelWindow.Modes.LENS_STORE_FREESPACE)
				{
					List<ItemIDAndAmount> bought = PlayerContext.S.Inventory.AddItem(newItem.Bag, PlayerContext.S.IsCargoOverloadingAllowed);
					PlayerContext.S.FixInventoryBagsAndReferences();
                    if (FuelWindow.IsOpenedInBattle)
                    {
                        // In battle the belt is filled after the transition ends, using the first
                        // entry that AddItem returned.
                        UITransitionManager.Instance.AnimationEndAction = () => AddBoughtToBelt(bought[0]);
                        UITransitionManager.Instance.StartTransition<FuelWindow>();
                        BattleInstance.S.HaveBoughtToBelt = true;
                    }
                    else if (FuelWindow.Mode != FuelWindow.Modes.LENS_STORE_FREESPACE)
                    {
                        // если мы зашли в чужой город чинить корпус, то не надо укладывать в ремку все лютые патроны
                        PlayerContext.S.AutoSetToBelt(item.TemplateID);
                    }
				}
				else
				{
					((IUsable)newItem).Use(null);
				}

				bool bp2wRefreshed;
				// The shop records the sale; when it reports a refresh the whole list is rebuilt,
				// otherwise only this row's labels.
				TradeManager.S.MainShop.Buy(item.TemplateID, out bp2wRefreshed, FuelWindow.Mode == FuelWindow.Modes.REPAIR);
				if (bp2wRefreshed)
				{
					FuelWindow.Instance.updateItemsList();
				}
				else
				{
					// ignore p2w store refresh, update actions and infolabels
					equipmentPanel.updateQuantity();
					equipmentPanel.updateInfoLabels();
				}
			}

			FuelWindow.Instance.updateDescription();

			// Every handled press saves the player state.
			PlayerContext.S.SaveToDisk();

			return pressedButton;

		}

		return null;
	}

    /// <summary>
    /// Puts a bought amount on the attack belt if it accepts the item, else on the defence belt: it
    /// tops up the slot with the same template or takes the first empty slot, and adds nothing if
    /// neither exists.
    /// </summary>
    private void AddBoughtToBelt(ItemIDAndAmount ia)
    {
        BeltInventory belt = PlayerContext.S.AttackBelt.IsAcceptedItem(ItemUtility.ItemReferences[ia.ID]) ? PlayerContext.S.AttackBelt : PlayerContext.S.DefenceBelt;
        BeltInventory.InventoryBagReference reference = belt.References.FirstOrDefault(a => a != null && a.ItemTemplateID == ia.ID);
        if (reference != null)
        {
            reference.Amount += ia.Amount;
        }
        else
        {
            for (int i = 0; i < belt.References.Length; i++)
            {
                if (belt.References[i] == null)
                {
                    belt.References[i] = new BeltInventory.InventoryBagReference { ItemTemplateID = ia.ID, Amount = ia.Amount };
                    break;
                }
            }
        }
        BattleModeController.Instance.UpdateData();
    }
}
