using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

// class for creating assignment of fitting equipment
public partial class FittingModeControler : ItemsController
{
	// callback for sell confirmation window

	private void OnItemSaleConfirmation(int amount, object UserData)
	{
		// UserData must be the Item that was passed to the sale window; the cast throws for any
		// other type.
		Item it = (Item)UserData;
		// The stack size is captured before removal so the code can later tell whether the whole
		// stack was sold.
		int orig_amount = it.Amount;
		ItemUtility.RemoveItems(it.TemplateID, amount);
		Log.Print("Sold " + it.Name + ", amount: " + amount);

		// Money gained is the per-unit sell price times the amount, e.g. a price of 10 and 3 units
		// sold add 30.
		PlayerContext.S.GameMoney += ItemUtility.GetItemSellPrice(it) * amount;
		
		startStoreAnimation(it, string.Empty);

		SocialStats.S.ReportDataGeneralMetric("sell", it.TemplateID, amount, PlayerContext.S.Level, ItemUtility.GetItemSellPrice(it), string.Empty, string.Empty);
		
		// Selling the whole stack removes the entry, so the list is rebuilt and the saved scroll
		// position is put back to keep the view from jumping. A partial sale only refreshes the
		// existing entries.
		if (orig_amount == amount)
		{
			float lastItemsScroll = ItemsList.GetScrollPos();
			updateEquipmentList(Filters.SelectedFilterType);
			ItemsList.SetScrollPos(lastItemsScroll, false, false);
		}
		else
			ItemsList.RefreshItems(true);

		// Selling MWD fuel changes what the free-space speedup button can show, so it is updated
		// when that controller exists.
		if (it.TemplateID == ItemUtility.MWDFuelID && FreeSpaceModeController.IsInitialized)
			FreeSpaceModeController.Instance.UpdateSpeedupButton();

		updateWeights();
		ItemsList.UpdateItems();
	}

	// callback for use confirmation window (usually items are thrown away)

	private void throwItemAway(Item item)
	{
		// Exactly one unit is removed, whatever the stack size, and the player's bags and
		// references are then fixed up.
		item.Bag.Remove(1);
		PlayerContext.S.FixInventoryBagsAndReferences();
	}

	// on cancel install item

	private void onCancelInstallItem()
	{
		// Only items whose template belongs to an install-items task get special handling. The
		// screen is asked to reopen in EQUIPMENT mode with this item selected and the filter set
		// to the first fitting type whose group matches the item's group, or the default when none
		// matches.
		if (EventsManager.S.GetInstallItemsTasksTemplateIds().Contains(ItemConfirmationWindow.CurrentItem.TemplateID))
		{
			RequestedSelectedItem = ItemConfirmationWindow.CurrentItem;
			RequestedSelectedFilter = a => (from b in a.Cast<FittingTypes.Fitting>() where FittingTypes.GetItemGroup(b).Group == ItemConfirmationWindow.CurrentItem.Group select b).FirstOrDefault();
			RequestedMode = FittingModeControler.FittingModes.EQUIPMENT;
		}
	}

	/// <summary>
	/// The slot may be null; CheckCanInstallItem decides whether installing goes ahead. The list
	/// and weights are refreshed even when the install is refused.
	/// </summary>
	private void onInstallPurchasedItem()
	{
		int? slot = SelectInvIdForItemToInstall(ItemConfirmationWindow.CurrentItem, false);

		if (CheckCanInstallItem(ItemConfirmationWindow.CurrentItem, slot))
		{
			// An occupied slot is emptied before the new item's bag is installed into it.
			if (PlayerContext.S.ShipSlots[slot.Value] != null)
				PlayerContext.S.RemoveItemFromShip(slot.Value);

			// Task membership is checked before installing, and afterwards the item is requested
			// as the EQUIPMENT-mode selection.
			bool isInstallTask = false;
			if (EventsManager.S.GetInstallItemsTasksTemplateIds().Contains(ItemConfirmationWindow.CurrentItem.TemplateID))
				isInstallTask = true;

			PlayerContext.S.InstallItemToShipWithReport(slot.Value, ItemConfirmationWindow.CurrentItem.Bag);
			if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
				PlayerContext.S.RecreateVisualShip(PlayerContext.S.FreeSpacePlayer, false);
			if (isInstallTask)
			{
				RequestedSelectedItem = ItemConfirmationWindow.CurrentItem;
				RequestedMode = FittingModeControler.FittingModes.EQUIPMENT;
			}
		}

		ItemsList.UpdateItems();
		updateWeights();
	}

	/// <summary>
	/// The current item is used through IUsable with a null argument, then the list and weights are
	/// refreshed to reflect the consumed item.
	/// </summary>
	private void onUsePurchasedItem()
	{
		(ItemConfirmationWindow.CurrentItem as Items.IUsable).Use(null);
		ItemsList.RefreshItems(true);
		updateWeights();
	}

	// button clicked (on tooltip)

	private void onActionButtonClick(UIComplexImageButton button)
	{
		// A running item animation is finished at once so its end handling is not overtaken by
		// this click.
		if (IsAnimationInProgress)
			onItemAnimationEnd();

		// Button data is either an aggregated list item or a plain Item. For a plain Item,
		// aggrItem stays null while item is still set.
		IAggregatedItem aggrItem = button.UserData as IAggregatedItem;

		Item item = null;
		if (aggrItem != null)
			item = aggrItem.Item;
		else
			item = button.UserData as Item;

		// The parent panel's SpecialMode tells the STORE branch whether this is the buy tab or the
		// sell tab.
		UIEquipmentPanel parent = button.cachedTransform.parent.GetComponent<UIEquipmentPanel>();

		// buy item

		if (Mode == FittingModes.STORE)
		{
			if (parent.SpecialMode == SpecialTabs.Store)
			{
				PurchaseItem(item);
			}
			else if (parent.SpecialMode == FittingModeControler.SpecialTabs.Sell)
			{
                // Any price entry in Reals requires a warning before the sale; SellItem then runs
                // only from the OK callback.
                if (item.Price.Any(a => a.Currency == Currency.Reals))
                {
                    WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                    WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("Inventory.SellItemBoughtForCrystalsWarningText")
                        , item.TypeString);
                    WarningMessageBox.AllowCancelButton = true;
                    WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
                    WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
                    WarningMessageBox.OkButtonClick = () => { SellItem(aggrItem); };
                    UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
                } else
                    SellItem(aggrItem);
			}
		}
		// belt wnd:
		else if (Mode == FittingModes.BELT)
		{
			int canInstall;
			// The tooltip's own action button acts on the selected belt cell; any other button
			// installs the clicked list item.
			if (button == tooltip.EquipmentPanel.ActionButton)
			{
				if (tooltip.EquipmentPanel.CurrentItem == null) // not installed
				{
					// Belt button indices below 4 belong to the defence belt and the rest to the
					// attack belt, e.g. 2 is defence and 5 is attack.
					bool bDefense = ((int)SelectedBeltButton.UserData < 4);

					// Picks the highest-Awesomeness usable inventory item whose group fits the
					// selected cell (modules, equipment or ammunition). Plasma drills are excluded
					// from equipment. For non-module cells, items already referenced by that belt
					// are also excluded. A null result means nothing qualifies.
					Item invItem = PlayerContext.S.Inventory.Items
						.Where(a => (bool)ItemUtility.CanUseItemStatus(a) && FittingTypes.GetItemGroup
						(ModuleCell == SelectedBeltButton ? FittingTypes.Belt.Modules : (bDefense ? FittingTypes.Belt.Equipment :
						FittingTypes.Belt.Ammunition)).Group == a.Group
						&& (a.Group != ItemGroup.Equipment || a.Type != ItemType.PlasmaDrill)
						&& (ModuleCell == SelectedBeltButton || (bDefense ? PlayerContext.S.DefenceBelt : PlayerContext.S.AttackBelt).
						GetReference(a.TemplateID) == null)).MaxBy(a => a.Awesomeness);

					// no items in inventory
					if (invItem == null)
					{
						// With nothing suitable, the tooltip closes, the current filter and scroll
						// position are saved for return, and the fuel window opens as a mini store
						// limited to the cell's group, with plasma drills hidden for equipment.
						ItemGroup group = GetBeltCellType(SelectedBeltButton).CastEnum<ItemGroup>();

						tooltip.Visible = false;
						tooltip.skipAnimation();

						SavedFilterSelection = a => a.FirstOrDefault(b => b.Equals(Filters.SelectedFilterType));
						SavedItemsListScrollPos = ItemsList.GetScrollPos();

						FuelWindow.MiniStoreItemGroup = group;
						if (group == ItemGroup.Equipment)
							FuelWindow.MiniStoreAdditionalFilter = it => (it.Type != ItemType.PlasmaDrill);
						else
							FuelWindow.MiniStoreAdditionalFilter = null;

						FuelWindow.Mode = FuelWindow.Modes.MINI_STORE;
						UITransitionManager.Instance.StartTransition<FuelWindow>(true);
					}
					else
					{
						// Otherwise the list switches to the cell's category, and the entry with
						// the chosen template is highlighted, scrolled into view and pointed at by
						// the arrow.
						Filters.SelectFilter(ModuleCell == SelectedBeltButton ? FittingTypes.Belt.Modules : (bDefense ? FittingTypes.Belt.Equipment :
						FittingTypes.Belt.Ammunition), true);
						UIFittingListItemData itemData = ItemsList.ItemsList.AsEnumerable().
						First(a => (((IAggregatedItem)a.ID).Item).TemplateID == invItem.TemplateID) as UIFittingListItemData;
						UIFittingListItemData.HighlightedItem = itemData;

						ItemsList.ScrollToItem(itemData, false);

						tooltip.Visible = false;
						tooltip.skipAnimation();
						showHighlightedItemArrow();
					}
				}
				else
				{
					// For an installed item, a module cell uninstalls it. Other belt cells set the
					// quantity to 0 when the reference is not IsKeepedZero; otherwise they add one
					// if the template is in inventory, or offer to buy it.
					if (ModuleCell == SelectedBeltButton)
						RemoveInstalledItem();
					else
					{
						BeltInventory.InventoryBagReference beltRef = GetReferenceByIndex((int)SelectedBeltButton.UserData);
						if(!beltRef.IsKeepedZero)
						{
							BeltQuantity.Value = 0;
							
							tooltip.Visible = false;
							tooltip.skipAnimation();
						}
						else
						{
							bool itemInInventory = PlayerContext.S.Inventory.Items.Any(a => a.TemplateID == beltRef.ItemTemplateID);
	
							if(itemInInventory)
							{
								BeltQuantity.Value++;
							}
							else
							{
								SuggestBuyGreyItem(beltRef.ItemTemplateID, (int)SelectedBeltButton.UserData);
							}
						}
					}
				}
			}
			else if (ItemUtility.CanAddConsumable(aggrItem) == CantAddConsumableType.CantInstallNoLauncher)
			{
				// Confirming closes the fitting screen; after the animation, BELT mode is queued
				// for restore and the player is offered a launcher to install or buy.
				WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
				WarningMessageBox.DescriptionText = Localization.Instance.Get("Fitting.BeltNoLauncherWindowText");
				WarningMessageBox.AllowCancelButton = true;
				WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
				WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
				WarningMessageBox.OkButtonClick = delegate()
				{
					// this is save the last selected belt button after going to galaxy and back to the fitting window
					// this is needed when no launcher is installed and player goes to inventory to buy one
					UITransitionManager.Instance.AnimationEndAction = delegate()
					{
						RestoreFitModeOnStoreClose = FittingModes.BELT;
						ItemUtility.SuggestInstallingOrBuying(ItemGroup.Launcher);
					};
					UITransitionManager.Instance.StartTransition<FittingModeControler>(false);
				};
				UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
			}
			else if (ItemUtility.CanAddConsumable(aggrItem, out canInstall) == CantAddConsumableType.CantInstallNoSpace)
			{
				// A full belt only gets an OK-only warning; nothing is installed.
				tooltip.Visible = false;
				tooltip.skipAnimation();
				WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
				WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("Fitting.CantInstallNoSpace"), item.TypeString);
				WarningMessageBox.AllowCancelButton = false;
				WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.OK");
				WarningMessageBox.OkButtonClick = delegate() { };
				UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
			}
			else
			{
				// The icon transform is passed so the install animation starts from the clicked
				// entry.
				InstallItem(aggrItem, parent.EquipmentButton.ItemIcon.cachedTransform);
			}
		}
		else if (Mode == FittingModes.INVENTORY)
		{
			// Selling an item that sits in the ship slots always asks for confirmation with the
			// installed-item warning.
			if (aggrItem.Item.Bag.Inventory == PlayerContext.S.ShipSlots)
			{
				WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
				WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("Inventory.SellInstalledItemWarningText"), item.TypeString);
				WarningMessageBox.AllowCancelButton = true;
				WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
				WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
				WarningMessageBox.OkButtonClick = () => { SellItem(aggrItem); };
				UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
			}
			else if (aggrItem.Item.Type == ItemType.ChestBox)
			{
				(aggrItem as Items.ChestBox).OpenBox();
			} else {

				// Reals-priced items ask for confirmation unless IsSellRealItemsConfirmed is
				// already set; other items are sold at once.
				if (item.Price.Any(a => a.Currency == Currency.Reals))
				{
                    if(! IsSellRealItemsConfirmed) 
                    {
                        WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                        WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("Inventory.SellItemBoughtForCrystalsWarningText")
                    , item.TypeString);
                        WarningMessageBox.AllowCancelButton = true;
                        WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
                        WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
                        WarningMessageBox.OkButtonClick = () => { SellItem(aggrItem); };
                        UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
                    }else
                        SellItem(aggrItem);
                    
                } else
                    SellItem(aggrItem);
			}
		}
		// fitting window
		else if (Mode == FittingModes.EQUIPMENT)
		{
			if (button == tooltip.EquipmentPanel.ActionButton)
			{
				// if previous selected item
				if (ClickedDisabledCell != null)
				{
					ClickedDisabledCell = null;
					tooltip.Visible = false;
					tooltip.skipAnimation();
				}
				else if (tooltip.EquipmentPanel.ActionButton.Phase == 3)
				{
					tooltip.Visible = false;
					tooltip.skipAnimation();
				}
				else if (tooltip.EquipmentPanel.CurrentItem == null) // not installed
				{
					UIEquipmentCell.CellTypes cellType = SelectedCell.CellType;
					// Expander, afterburner and drill cells all map to the Subsystems fitting
					// type; other cell types are converted by CastEnum, and the fitting type is
					// converted again to get the item group.
					FittingTypes.Fitting fittingtpye = cellType == UIEquipmentCell.CellTypes.Expanders || cellType == UIEquipmentCell.CellTypes.Afterburner || cellType == UIEquipmentCell.CellTypes.Drill ?
						FittingTypes.Fitting.Subsystems : cellType.CastEnum<FittingTypes.Fitting>();

					ItemGroup group = fittingtpye.CastEnum<ItemGroup>();

					// The branch is taken when some usable inventory item matches the cell type
					// and is not already installed in a ship slot.
					if(PlayerContext.S.Inventory.Items.Any(a => IsItemCorrespondsToCellType(a, cellType) &&
						!PlayerContext.S.ShipSlots.Items.Any(b => b == a) && (bool)ItemUtility.CanUseItemStatus(a)))
					{
						// cache for transition
						var selectedItem = UIFittingListItemData.HighlightedItem;

						Filters.SelectFilter(fittingtpye, true);

						// Among the list entries that pass the same three checks, the one with the
						// highest Awesomeness becomes the highlighted target.
						var itemData = ItemsList.ItemsList.AsEnumerable().Where(a => IsItemCorrespondsToCellType((((IAggregatedItem)a.ID).Item), cellType)
							&& !PlayerContext.S.ShipSlots.Items.Any(b => b == (((IAggregatedItem)a.ID).Item))
							&& (bool)ItemUtility.CanUseItemStatus((((IAggregatedItem)a.ID).Item)))
							.MaxBy(a => (((IAggregatedItem)a.ID).Item).Awesomeness) as UIFittingListItemData;

						ItemsList.ScrollToItem(itemData, false);

						UIFittingListItemData.HighlightedItem = itemData;

						// update highlighted item
						if (selectedItem != null)
							ItemsList.UpdateItem(selectedItem);

						showHighlightedItemArrow();
					}
					else
					{
						// With no candidate, the fitting screen closes with OpenGalaxyOnClose
						// cleared. After the animation, EQUIPMENT mode is queued for restore and
						// the player is offered items of the cell's group that match the cell
						// type.
						UITransitionManager.Instance.AnimationEndAction = delegate()
						{
							RestoreFitModeOnStoreClose = FittingModeControler.FittingModes.EQUIPMENT;
							ItemUtility.SuggestInstallingOrBuying(group, a => (IsItemCorrespondsToCellType(a, cellType)));
						};
						Instance.OpenGalaxyOnClose = false;
						UITransitionManager.Instance.StartTransition<FittingModeControler>(false);
					}

					tooltip.Visible = false;
					tooltip.skipAnimation();
				}
				else
				{
					RemoveInstalledItem();
				}
			}
			else
			{
				if (item.Bag.Inventory == PlayerContext.S.ShipSlots)
				{
					// The flag is raised only while the item's cell is checked and removed.
					// Exactly one cell must carry the item's inventory ID, or Single throws.
					bDisableTooltipVisibilityUpdate = true;
					if (SelectedCell != null)
						SelectedCell.Checked = false;
					equipmentCellsList.Single(a => a.InventoryID ==
						PlayerContext.S.ShipSlots.GetItemInventoryID(item)).Checked = true;
					RemoveInstalledItem();
					bDisableTooltipVisibilityUpdate = false;
				}
				else
				{
					// Only subsystems can be blocked here: the warning appears when no subsystem
					// slot is free, and every other case installs directly.
					var isSubsystem = item.Group == ItemGroup.Subsystems;
					// The warning is shown only when no subsystem slot is free.
					var noSubsystemSlotFree = isSubsystem && !SelectInvIdForItemToInstall(item, true).HasValue;

					if (isSubsystem && noSubsystemSlotFree)
					{
						UIGlobal.ShowWarningMessageBoxWithOkButton("Global.Warning", "Fitting.CantInstallNoSpace");
					}
					else
					{
						InstallItem(aggrItem, parent.EquipmentButton.ItemIcon.cachedTransform);
					}
				}
			}
		}
	}

    /// <summary>
    /// Offers to install a newly received item. For subsystems, any free subsystem slot is enough.
    /// For other groups, a chosen slot qualifies when it is empty, or holds a different template
    /// and, in silent mode, a lower Awesomeness. Example: silent, installed 5 and received 7 with
    /// different templates gives true.
    /// </summary>
    public static void SuggestInstallReceivedEquipment(Item item, bool replaceSilently = false)
	{
        bool possible_equip = false;
        int? slot = null;
        if (item.Group == ItemGroup.Subsystems)
        {
            possible_equip = SelectInvIdForItemToInstall(item, true) != null; 
        }
        else
        {
            slot = SelectInvIdForItemToInstall(item);
            possible_equip = slot != null
				&& (PlayerContext.S.ShipSlots[slot.Value] == null || PlayerContext.S.ShipSlots[slot.Value].TemplateID != item.TemplateID 
				&& (!replaceSilently || PlayerContext.S.ShipSlots[slot.Value].Awesomeness < item.Awesomeness));
        }

        if(possible_equip)
        {
			// The slot is selected again when the action runs, because the dialog may be answered
			// after the fitting has changed. A failed CheckCanInstallItem does nothing.
			Action replaceAction = () =>
            {
	            int? slot2 = SelectInvIdForItemToInstall(item);
				if (!CheckCanInstallItem(item, slot2))
					return;

				if (PlayerContext.S.ShipSlots[slot2.Value] != null)
	                PlayerContext.S.RemoveItemFromShip(slot2.Value);

	            PlayerContext.S.InstallItemToShipWithReport(slot2.Value, item.Bag);
	            if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
	                PlayerContext.S.RecreateVisualShip(PlayerContext.S.FreeSpacePlayer);
            };

	        if (replaceSilently)
	        {
				replaceAction();
	        }
	        else
	        {
		        // The proposal waits until no top-most window is open and no transition animation
		        // is running, then shows a confirmation whose Yes runs the replace action.
		        new Async()
					.Wait(() => !UIGlobal.IsTopMostWindowOpened && !UITransitionManager.IsAnimationInProgress)
					.Do(() =>
					{
						ItemConfirmationWindow.TitleText = Localization.Instance.Get("Global.Warning");
						ItemConfirmationWindow.DescriptionText = string.Format(Localization.Instance.Get("Store.ItemInstallProposal"), item.StoreName);
						ItemConfirmationWindow.ActionButtonText = Localization.Instance.Get("Global.Yes");
						ItemConfirmationWindow.CancelButtonText = Localization.Instance.Get("Global.No");
						ItemConfirmationWindow.CurrentItem = item;
						ItemConfirmationWindow.OnClick = () => replaceAction();
						
						UITransitionManager.Instance.StartTransition<ItemConfirmationWindow>(true);
					}).RunImmediate();
		    }
        }
	}

	private void onAutoFitButtonClick(UIComplexImageButton button)
	{
		tooltip.Visible = false;
		tooltip.skipAnimation();

		if (Mode == FittingModes.EQUIPMENT)
		{
			// Auto-fit is refused while the cargo bag count exceeds the maximum, and no cell is
			// changed.
			if (PlayerContext.S.Inventory.CurrentBagsCount > PlayerContext.S.Inventory.MaxBagsCount)
			{
				PlayerContext.S.WarnCargoOverload();
				return;
			}

			for (int i = 0; i < equipmentCellsList.Count; ++i)
			{
				if (equipmentCellsList[i].Unavailable)
					continue;

				int inv_index = equipmentCellsList[i].InventoryID;
				Item installedItem = PlayerContext.S.ShipSlots[inv_index];

				// Candidates must have a non-empty bag, fit the cell type and be usable. A
				// candidate with a unique group is excluded when another installed item, other
				// than this cell's own, shares that group.
				Item equipMax = PlayerContext.S.Inventory.Items.Where(a => a.Bag.Amount > 0 && a.IsEquipment &&
					a.GetEquipmentCellType() == equipmentCellsList[i].CellType && (bool)ItemUtility.CanUseItemStatus(a) &&
					(string.IsNullOrEmpty(a.UniqueGroup) || !PlayerContext.S.ShipSlots.Items.Any(b => (installedItem == null || b != installedItem) &&
					b.UniqueGroup == a.UniqueGroup))).MaxBy(a => a.Awesomeness);

				// Replacement needs a strictly higher Awesomeness and a power-grid change that
				// fits the free grid. Example: installed uses 3, candidate uses 5, free grid 1:
				// the change of 2 exceeds 1, so the slot is kept.
				if (equipMax != null)
					if (installedItem == null || equipMax.Awesomeness > installedItem.Awesomeness)
					{
						float sum = 0;
						if (installedItem != null)
							sum -= installedItem.PowerGridConsumption;
						sum += equipMax.PowerGridConsumption;
						if (sum <= PlayerContext.S.Ship.PowerGrid - PlayerContext.S.Ship.PowerGridConsumed)
						{
							if (installedItem != null)
								PlayerContext.S.RemoveItemFromShip(inv_index);
							PlayerContext.S.InstallItemToShipWithReport(inv_index, equipMax.Bag);
						}
					}
			}

			// Cells, list, characteristics, tooltip and the 3D model are refreshed once after all
			// cells are processed.
			updateCells();
			updateEquipmentList(Filters.SelectedFilterType);
			updateCharacteristics();
			updateTooltip(false, false);
			ShipView.updateModel();
		}
		else if (this.Mode == FittingModes.BELT)
		{
			// Both belts fill themselves. A battle orb is chosen only when none is set yet, taking
			// the usable stack with the highest Awesomeness.
			PlayerContext.S.DefenceBelt.AutoFill();
			PlayerContext.S.AttackBelt.AutoFill();

			if (PlayerContext.S.ChosenBattleOrbID == null)
			{
				ItemStack<Items.BattleOrb> item_max = PlayerContext.S.Inventory.GetStacksOfType<Items.BattleOrb>().Where(a => (bool)ItemUtility.CanUseItemStatus(a.BaseItem)).MaxBy(a => a.Item.Awesomeness);

				if(item_max != null)
					PlayerContext.S.ChosenBattleOrbID = item_max.BaseItem.TemplateID;
			}

			updateEquipmentList(Filters.SelectedFilterType);
			updateCharacteristics();
			updateBelt();
			updateWeights();
			updateBeltQuantityPopUp();
			updateTooltip(false, false);
		}

		// The install sound plays after any auto-fit click, whatever the mode.
		SoundManager.instance.PlayAudioUI(UISoundPreset.S.InstallEquipment);
	}

	private void onHangarActionButtonClick(UIComplexImageButton button)
	{
		if (CurrentHangarShip == null)
			return;

		// Station or PVP context turns an owned ship's button into a sell action instead of
		// activation.
		bool stationMode = Station != null || PVPMode;

		bool bNeedBuy = !PlayerContext.S.HangarShips.Any(a => a.ShipTemplateID == CurrentHangarShip.TemplateID);

		// player doesnt have this ship
		if (bNeedBuy)
		{
			// An unaffordable ship opens the bank window and nothing is bought.
			if (!PlayerContext.S.CanPayPrice(CurrentHangarShip.Price))
			{
				this.ShowGoToBankWindow();
				return;
			}

			PlayerContext.S.PayPrice(CurrentHangarShip.Price);
			PlayerContext.S.AddShipToHangar(CurrentHangarShip.TemplateID, true, this.PVPMode);

			EventsManager.S.BuyShip(CurrentHangarShip.TemplateID);
			SocialStats.S.AchievementBuyShip(CurrentHangarShip.TemplateID);
			SavedSelectedHangarShipID = CurrentHangarShip.TemplateID;

			ItemConfirmationWindow.TitleText = Localization.Instance.Get("Global.Warning");
			ItemConfirmationWindow.DescriptionText = Localization.Instance.Get("Store.PurchasedShip") + " " + CurrentHangarShip.Name + ". " + Localization.Instance.Get("Store.ShipActivateProposal");
			ItemConfirmationWindow.ActionButtonText = Localization.Instance.Get("Global.Yes");
			ItemConfirmationWindow.CancelButtonText = Localization.Instance.Get("Global.No");
			ItemConfirmationWindow.CurrentItem = CurrentHangarShip;
			// The delegate reads SavedSelectedHangarShipID, set just above, to pick the ship to
			// load.
			ItemConfirmationWindow.OnClick = delegate()
			{
				PlayerContext.S.LoadShip(SavedSelectedHangarShipID, true);
				EventsManager.S.ActivateShip(SavedSelectedHangarShipID);

				updateHangarShips();
			};
			ItemConfirmationWindow.OnCancelled = delegate()
			{
				updateHangarShips();
			};
			UITransitionManager.Instance.StartTransition<ItemConfirmationWindow>(true);

			// The purchase is saved right after the activation dialog starts, before the player
			// answers it.
			PlayerContext.S.SaveToDisk();
		}
		// player has the ship, but not in station
		else if (stationMode)
		{
			// The sale credits the ship's sell price, removes it from the hangar and reports the
			// metric. It runs only from the confirmation callback and uses whatever
			// CurrentHangarShip is at that moment.
			Action sellShipAction = delegate()
			{
				int g = ItemUtility.GetItemSellPrice(CurrentHangarShip);
				PlayerContext.S.GameMoney += g;
				PlayerContext.S.RemoveShipFromHangar(CurrentHangarShip.TemplateID);

				SocialStats.S.ReportDataGeneralMetric("sell", CurrentHangarShip.TemplateID, 1, PlayerContext.S.Level, g, string.Empty, string.Empty);
				
				SavedSelectedHangarShipID = CurrentHangarShip.TemplateID;

				updateHangarShips();
			};
			
			// Reals-priced ships get the crystal warning text; others get the plain sell warning.
			// Both sell on OK.
			if (CurrentHangarShip.Price.Any(a => a.Currency == Currency.Reals))
			{
				WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
				WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("Inventory.SellItemBoughtForCrystalsWarningText")
					, CurrentHangarShip.StoreName);
				WarningMessageBox.AllowCancelButton = true;
				WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
				WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
				WarningMessageBox.OkButtonClick = () => { sellShipAction(); };
				UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
			}
			else
			{
				WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
				WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("Inventory.SellItemWarningText"), CurrentHangarShip.StoreName);
				WarningMessageBox.AllowCancelButton = true;
				WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
				WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
				WarningMessageBox.OkButtonClick = () => { sellShipAction(); };
				UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
			}
		}
		// player has the ship and can set it
		else
		{
			// A damaged ship (HP below MaxHP) blocks switching to another ship.
			if (PlayerContext.S.Ship.HP < PlayerContext.S.Ship.MaxHP)
			{
				UIGlobal.ShowWarningMessageBoxWithOkButton("Global.Warning", "Global.CantChangeWoundedShip");
				return;
			}

			PlayerContext.S.LoadShip(CurrentHangarShip.TemplateID, true);
			EventsManager.S.ActivateShip(CurrentHangarShip.TemplateID);
			PlayerContext.S.SaveToDisk();
			SavedSelectedHangarShipID = CurrentHangarShip.TemplateID;
			updateHangarShips();
		}
	}

	private void onHangarLeftArrowButtonClick(UIComplexImageButton button)
	{
		// The index is -1 when the current ship is not in the list, so left does nothing.
		int ind = getCurrentHangarShipIndex();
		if (ind > 0)
		{
			this.CurrentHangarShip = this.hangarShips.buffer[ind - 1];
		}
	}

	private void onHangarRightArrowButtonClick(UIComplexImageButton button)
	{
		int ind = getCurrentHangarShipIndex();

		// With an index of -1 and a non-empty list, right moves to index 0; at the last index it
		// does nothing.
		if (ind < this.hangarShips.size - 1)
		{
			this.CurrentHangarShip = this.hangarShips.buffer[ind + 1];
		}
	}

	/// <summary>
	/// Linear search by reference equality over the used part of the buffer, returning -1 when
	/// absent.
	/// </summary>
	private int getCurrentHangarShipIndex()
	{
		for (int i = 0; i < hangarShips.size; ++i)
		{
			if (this.hangarShips.buffer[i] == CurrentHangarShip)
				return i;
		}

		return -1;
	}
}
