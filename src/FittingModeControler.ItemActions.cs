/*
 * Runs the item actions of the fitting window: restoring the chosen filter and list scroll,
 * pointing a quest arrow at a requested list item, opening and closing the window, installing and
 * removing equipment and belt consumables, buying, drag and drop, and selling. All of these work
 * on state shared across the partial class: the static Instance, the selected equipment cell or
 * belt button, the drag source fields and the arrow effect with its pending restoration.
 * ShowGoToBankWindow stores a filter selector and scroll position, and a later
 * SelectRequestedFilter call restores them. Drag and drop takes repeated ProcessDragAndDrop calls:
 * early calls build up movement until a threshold is passed, a call without a target cell shows
 * the dragged icon, and a call with a target either installs through InstallItem or removes
 * through RemoveInstalledItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class FittingModeControler : ItemsController
{
    /// <summary>
    /// Hangar mode skips filter restoration. Otherwise a selector function gets every filter type
    /// and returns the one to select; a null result falls back to the first filter. The selector
    /// consumed is then cleared, and only the saved path also restores the list scroll position.
    /// </summary>
    public void SelectRequestedFilter()
    {
        if (Mode == FittingModes.HANGAR)
            return;

        // When both are set, only RequestedSelectedFilter is used and cleared, so the saved
        // selector and scroll position stay for a later call.
        Func<object[], object> selectionAction = RequestedSelectedFilter ?? SavedFilterSelection;
        if (selectionAction != null)
        {
            object selectedFilter = selectionAction(Filters.AllFilterTypes);
            if (selectedFilter != null) Filters.SelectFilter(selectedFilter, true);
            else Filters.SelectFirstFilter(true);
        }

        if (RequestedSelectedFilter != null)
        {
            RequestedSelectedFilter = null;
        }
        else
        if (SavedFilterSelection != null)
        {
            // The scroll position was stored by ShowGoToBankWindow; after it is restored the field
            // is set back to -1.
            ItemsList.SetScrollPos(SavedItemsListScrollPos, false, false);
            SavedItemsListScrollPos = -1f;
            SavedFilterSelection = null;
        }
        else
        {
            // With no selector of either kind, this is the only place a filter gets selected.
            Filters.SelectFirstFilter(true);
        }
    }

    public void HighlightRequestedItem()
    {
        // Each list entry is passed to the callback below, which returns true for an entry whose
        // template matches RequestedSelectedItem.
        ItemsList.ForEachItem(findAndHighlightRequestedItem);
    }

    private bool findAndHighlightRequestedItem(UIVirtualListItemData listItem)
    {
        // Every list entry is cast to UIFittingListItemData, and RequestedSelectedItem must be
        // set. Matching uses TemplateID, so any entry holding the same template counts, not just
        // the same instance.
        var item = ((UIFittingListItemData) listItem).item;
        if (item.TemplateID == RequestedSelectedItem.TemplateID)
        {
            UIFittingListItemData.HighlightedItem = (UIFittingListItemData) listItem;
            HighlightedItem = RequestedSelectedItem;
            
            showHighlightedItemArrow();
            
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Removes the current arrow and cancels any pending restoration. When the flag allows it,
    /// quest states are shown and an item is still highlighted, it schedules the arrow to come
    /// back: one second later, then once the list is unlocked, not scrolling, and the highlighted
    /// item is visible or the highlight has been cleared.
    /// </summary>
    private void destroyArrowEffect(bool bAllowDelayedArrowRestoration)
    {
        if (arrowEffect != null)
        {
            Destroy(arrowEffect);
            arrowEffect = null;
        }

        if (arrowRestorationAsync != null)
        {
            arrowRestorationAsync.Dispose();
            arrowRestorationAsync = null;
        }
        // showHighlightedItemArrow calls this method with false, so a restored arrow does not
        // schedule yet another restoration.
        if (PlayerContext.S.ShowQuestStatesCondition && bAllowDelayedArrowRestoration && UIFittingListItemData.HighlightedItem != null)
        {
            arrowRestorationAsync =
                new Async()
                    .Wait(1.0f)
                    .Wait(() => !ItemsList.IsLocked && 
                                !ItemsList.IsScrollingInProgress &&
                                (UIFittingListItemData.HighlightedItem == null || ItemsList.IsItemVisible(UIFittingListItemData.HighlightedItem)))
                    .Do(showHighlightedItemArrow)
                    .Run();
        }
    }

    private void showHighlightedItemArrow()
    {
        // Clears any old arrow and pending restoration first, so at most one arrow exists; false
        // keeps this call from scheduling a restoration of its own.
        destroyArrowEffect(false);
        
        // The arrow is spawned only when quest states are shown and the highlighted entry is
        // visible and has a button to point at.
        if (PlayerContext.S.ShowQuestStatesCondition && UIFittingListItemData.HighlightedItem != null && ItemsList.IsItemVisible(UIFittingListItemData.HighlightedItem) &&
            UIFittingListItemData.HighlightedItem.cachedButton != null)
        {
            arrowEffect = UITools.SpawnUIEffect("Prefabs/FX/Interface/Helper/FX_Arrow", OverlayCamera.gameObject);

            // The effect is rotated 270 degrees about Z before it is placed.
            UITools.SetRotationZ(arrowEffect.transform, 270f);

            // Position is the button's local position plus the list parent's local position,
            // shifted by -1024 in x and by +768 plus yHighlightedItemArrowOffset in y. For
            // example, a button at x 100 under a parent at x 300 gives 100 + 300 - 1024 = -624.
            float x = UIFittingListItemData.HighlightedItem.cachedButton.cachedTransform.localPosition.x +
                      ItemsList.transform.parent.localPosition.x - 1024f;
            float y = UIFittingListItemData.HighlightedItem.cachedButton.cachedTransform.localPosition.y +
                      ItemsList.transform.parent.localPosition.y + yHighlightedItemArrowOffset + 768f;

            UITools.Reposition(arrowEffect.transform, x, y, -40.0f, true);
        }
    }

    /// <summary>
    /// The progress bar is hidden through Visible, while the icon and both labels are hidden by
    /// setting alpha to 0 and stay active.
    /// </summary>
    private void setWeightsVisibility(UISlicedProgressBar progressBar, UISprite icon, UILabel label, UILabel valueLabel, bool bVisible)
    {
        progressBar.Visible         = bVisible;

        icon.alpha        = bVisible ? 1f : 0f;
        label.alpha       = bVisible ? 1f : 0f;
        valueLabel.alpha  = bVisible ? 1f : 0f;
    }

    /// <summary>
    /// Does nothing unless the fitting window is in the window stack and an arrow currently exists.
    /// </summary>
    public static void EnableArrowEffect(bool bEnable)
    {
        if (WindowManager.IsInStack<FittingModeControler>() && Instance != null && Instance.arrowEffect != null)
        {
            Instance.arrowEffect.SetActiveRecursively(bEnable);
        }
    }

    /// <summary>
    /// With Preload set, the first call creates the UI object from the prefab under the main UI
    /// camera and does not push a window. Later calls must pass false: they push the existing
    /// Instance as a modal window and toggle its visibility. Without Preload, an existing Instance
    /// makes the call a no-op, and otherwise the window is pushed and stored in Instance.
    /// </summary>
    public static void AddToScene(bool bOuterCall = true)
    {
        if (Preload)
        {
            if (Instance == null)
            {
                var prefab = (GameObject) Resources.Load("Prefabs/UI/Fitting/FittingUI", typeof (GameObject));    
                Instance = UITools.AddUIObject<FittingModeControler>(WindowManager.MainUICamera.gameObject, prefab);
            }
            else
            {
                if (bOuterCall)
                {
                    // With Preload, an outer call is valid only before Instance exists; any later
                    // outer call throws.
                    throw new Exception("SEVERE GAME LOGIC ERROR!!! INVALID UI USE! ABORTING.");
                }

                WindowManager.PushWindow<FittingModeControler>("Prefabs/UI/Fitting/FittingUI", WindowManager.ShowFlags.Modal, Instance);
                Instance.switchVisibility();
            }
            return;
        }

        if (Instance != null)
        {
            return;
        }
        Instance = WindowManager.PushWindow<FittingModeControler>("Prefabs/UI/Fitting/FittingUI", WindowManager.ShowFlags.Modal, null);
    }

    /// <summary>
    /// Instance must exist, since it is dereferenced right away. If the fitting window is not on
    /// top and a shop item info window is not on top either, only the station and PVP fields are
    /// cleared and the window stays in the stack. Otherwise the full teardown runs and the window
    /// is popped.
    /// </summary>
    public static void RemoveFromScene()
    {
        Instance.tooltip.Visible = false;
        Instance.tooltip.skipAnimation();
        if (Instance.PVPData != null)
        {
            // Runs before PVPData is cleared further down, because the ship's game object can only
            // be reached through it.
            Destroy(Instance.PVPData.Ship.Context.gameObject);
        }

        if (Instance.Station != null)
        {
            TradingWindow.Instance.SetTrackedTasksListsVisibility(true);
        }

        // Reset before the early return below, so it applies on both paths.
        Instance.RestoreFitModeOnStoreClose = FittingModes.NONE;

        if (!WindowManager.IsOnTop<FittingModeControler>())
        {
            if (WindowManager.IsOnTop<ShopItemInfoWindow>())
            { 
                // After the info window closes, execution goes on into the full teardown below.
                ShopItemInfoWindow.RemoveFromScene();
            }
            else
            {
                Instance.Station = null;
                Instance.StationTabsList = null;
                Instance.PVPData = null;
                Instance.PVPMode = false;
                return;
            }
        }

        // Already disposed operations are skipped, and the list is cleared afterwards so none are
        // disposed twice.
        foreach (Async async in Instance.AsyncOps)
        {
            if (!async.IsDisposed)
            {
                async.Dispose();
            }
        }

        Instance.AsyncOps.Clear();
        if (Instance.SelectedCell != null)
        {
            Instance.SelectedCell.Checked = false;
        }

        // Called before the arrow and the purchase-related flags are reset.
        Instance.onItemAnimationEnd();
        Instance.destroyArrowEffect(false);
        Instance.ShouldntSuggestInstallOnBuyID = null;
        Instance.clearZeroInBeltAfterBuyIndex = -1;
        Instance.IsSellRealItemsConfirmed = false;

        if (Instance.SelectedBeltButton != null)
        {
            UICheckedImageButton cellToUncheck = Instance.SelectedBeltButton;

            cellToUncheck.Checked = false;
            cellToUncheck.skipAnimation();

            Instance.SelectedBeltButton = null;
        }

        // Closing inventory mode while in free space rebuilds the free-space player's visual ship.
        if (Instance.Mode == FittingModes.INVENTORY && PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
        {
            PlayerContext.S.RecreateVisualShip(PlayerContext.S.FreeSpacePlayer, false);
        }
        else
        if (Instance.Mode == FittingModes.BELT)
        {
            // beltButtons is a buffer and count pair; only the first size entries are real.
            for (int i = 0; i < Instance.beltButtons.size; i++)
            {
                UIConsumableCell beltButton = Instance.beltButtons.buffer[i];
                beltButton.Visible = false;
            }
        }
        // The station category buttons are re-enabled only when visible, and skipAnimation applies
        // the change at once.
        if (Instance.Station != null)
        {
            if (Instance.SpaceStationStockMarketCategoryButton.Visible)
            {
                Instance.SpaceStationStockMarketCategoryButton.Disabled = false;
                Instance.SpaceStationStockMarketCategoryButton.skipAnimation();
            }

            if (Instance.SpaceStationHangarCategoryButton.Visible)
            {
                Instance.SpaceStationHangarCategoryButton.Disabled = false;
                Instance.SpaceStationHangarCategoryButton.skipAnimation();
            }
        }

        Instance.Station = null;
        Instance.StationTabsList = null;
        Instance.PVPData = null;
        Instance.PVPMode = false;
        
        // A preloaded instance is kept: it is hidden and its list textures are unloaded so
        // AddToScene can show it again.
        if (Preload)
        {
            Instance.switchVisibility();
            Instance.unloadItemsListTextures();
        }

        // The argument is the inverse of Preload, so a preloaded window and a normal one are
        // popped differently.
        WindowManager.PopWindow<FittingModeControler>(!Preload);

        if (Preload && Instance.OpenGalaxyOnClose)
        {
            // Only preloaded windows with OpenGalaxyOnClose set leave for the galaxy view, handing
            // over SelectedGalaxyObject as the requested selection.
            TradingWindow.DisableTransition = true;

            GalaxyView.S.RequestedSelection = Instance.SelectedGalaxyObject;
            
            FreeSpaceLevel.S.ExitToGalaxy();
        }

        if (UIStatusBar.Instance != null)
        {
            UIStatusBar.Instance.RefreshHonor();
        }
    }

    public static void ProcessBackButton()
    {
        // The back button behaves like a click on the return button with no sender.
        Instance.onReturnButtonClick(null);
    }

    public void SaveState(Dictionary<object, object> state)
    {
    }

    public void LoadState(Dictionary<object, object> state)
    {
    }

    private Item InstalledItem
    {
        // Null when no cell is selected or the selected cell holds no item.
        get { return SelectedCell != null ? SelectedCell.EquipmentItem : null; }
    }

    /// <summary>
    /// Inventory mode removes the selected cell's item from the ship and rebuilds the cells, the
    /// list and the characteristics. Belt mode either clears the chosen battle orb when the module
    /// cell is selected, or takes one unit off another slot through the quantity pop-up.
    /// </summary>
    public void RemoveInstalledItem()
    {
        if (Mode == FittingModes.INVENTORY)
        {
            Item installedItem = InstalledItem;
            if (installedItem == null)
            {
                return;
            }
            
            // The animation is started before removal because it reads the item still held by
            // SelectedCell.
            startAnimation(SelectedCell.EquipmentItem, SelectedCell.ItemIcon.cachedTransform, ItemRemovalTarget);
            
            PlayerContext.S.RemoveItemFromShip(SelectedCell.InventoryID);
            ShipView.updateModel();
            tooltip.Visible = false;
            tooltip.skipAnimation();

            SelectedCell.Checked = false;
            
            updateCells();
            // Rebuilding the list resets its scroll, so the position is read first and restored
            // afterwards.
            float currentListPosition = ItemsList.GetScrollPos();
            updateEquipmentList(Filters.SelectedFilterType);
            ItemsList.SetScrollPos(currentListPosition, false, false);
            updateCharacteristics();
        }
        else
        if (Mode == FittingModes.BELT)
        {
            if (SelectedBeltButton == ModuleCell)
            {
                PlayerContext.S.ChosenBattleOrbID = null;
                // Called before startAnimation so an earlier animation does not overlap the new
                // one.
                onItemAnimationEnd();

                Transform targetTransform = ItemRemovalTarget;
                // The module flies back to its icon in the list when that entry and icon exist,
                // and to ItemRemovalTarget otherwise.
                var moduleListItem = ItemsList.GetItem(ModuleCell.EquipmentItem) as UIFittingListItemData;
                if (moduleListItem != null && moduleListItem.GetItemIcon() != null)
                {
                    targetTransform = moduleListItem.GetItemIcon();
                }

                startAnimation(ModuleCell.EquipmentItem, ModuleCell.ItemIcon.cachedTransform, targetTransform);

                updateBelt();
                
                ItemsList.RefreshItems(true);

                tooltip.Visible = false;
                tooltip.skipAnimation();

                SelectedBeltButton.Checked = false;
                SelectedBeltButton = null;
            }
            else if (BeltQuantity.Visible)
            {
                // For non-module slots, one unit is removed by decrementing the pop-up value, and
                // only while the pop-up is shown.
                BeltQuantity.Value--;
            }
        }
    }

    /// <summary>
    /// Null items are ignored. In inventory mode the item goes into the selected slot, or into a
    /// slot picked by SelectInvIdForItemToInstall when the selection is missing or of another type,
    /// replacing anything installed there. In belt mode modules go to ModuleCell, and other
    /// consumables stack onto a slot with the same template or take a free slot of the matching
    /// belt.
    /// </summary>
    public void InstallItem(IAggregatedItem aggrItem, Transform icon, IDraggableCell specificCell = null)
    {
        if (aggrItem == null)
        {
            return;
        }
        
        onItemAnimationEnd();
        SoundManager.instance.PlayAudioUI(UISoundPreset.S.InstallEquipment);

        if (Mode == FittingModes.INVENTORY)
        {
            var item = aggrItem.Item;
            // Tooltip updates are suppressed while cells are checked and unchecked; both exits of
            // this branch turn them back on.
            bDisableTooltipVisibilityUpdate = true;
            var neededCell = specificCell as UIEquipmentCell;
            var itemCellType = ItemUtility.GetEquipmentCellType(item);

            // A drop target cell is used only when its cell type matches the item's cell type.
            if (specificCell != null && neededCell.CellType == itemCellType)
            {
                if (SelectedCell != null)
                {
                    SelectedCell.Checked = false;
                }

                specificCell.Checked = true;
            }

            int? invid = SelectedCell == null ? (int?) null : SelectedCell.InventoryID;
            // A missing or mismatched selection is replaced by the cell whose inventory id was
            // chosen; if no id is found, SelectedCell becomes null.
            if (SelectedCell == null || SelectedCell.CellType != itemCellType)
            {
                invid = SelectInvIdForItemToInstall(item, false);

                if (SelectedCell != null)
                {
                    SelectedCell.Checked = false;
                }

                // SingleOrDefault expects at most one cell per inventory id and throws if more
                // match.
                SelectedCell = equipmentCellsList.SingleOrDefault(a => a.InventoryID == invid && invid.HasValue);
                if (SelectedCell != null)
                {
                    SelectedCell.Checked = true;
                }
            }

            // invid may be null here, and CheckCanInstallItem decides whether installation goes
            // ahead.
            if (!CheckCanInstallItem(item, invid))
            {
                bDisableTooltipVisibilityUpdate = false;
                return;
            }

            // An item already in the slot is removed first, so installing replaces it.
            if (InstalledItem != null)
            {
                PlayerContext.S.RemoveItemFromShip(SelectedCell.InventoryID);
            }

            PlayerContext.S.InstallItemToShipWithReport(SelectedCell.InventoryID, item.Bag);
            ShipView.updateModel();
            tooltip.Visible = false;
            tooltip.skipAnimation();

            // The target cell is locked before the animation starts, and the list is rebuilt with
            // its scroll position kept, as in RemoveInstalledItem.
            CellLockedByAnimation = SelectedCell;
            startAnimation(item, icon, SelectedCell.ItemIcon.cachedTransform);
            updateCells();
            float currentListPosition = ItemsList.GetScrollPos();
            updateEquipmentList(Filters.SelectedFilterType);
            ItemsList.SetScrollPos(currentListPosition, false, false);

            bDisableTooltipVisibilityUpdate = false;
        }
        else
        if (Mode == FittingModes.BELT)
        {
            UIConsumableCell beltButtonToPlaceItem = null;
            if (aggrItem.Item.Type == ItemType.Module)
            {
                beltButtonToPlaceItem = ModuleCell;
                PlayerContext.S.ChosenBattleOrbID = aggrItem.Item.TemplateID;
            }
            else
            {
                // Belt slot indices 0 to 3 hold the defence belt and 4 to 7 the attack belt; each
                // loop below runs with an exclusive upper bound.
                bool bIsAttackItem = PlayerContext.S.AttackBelt.IsAcceptedItem(aggrItem.Item);
                int firstCheckedOrbIndex = bIsAttackItem ? 4 : 0;
                int lastCheckedOrbIndex  = bIsAttackItem ? 8 : 4;

                BeltInventory beltToCheck = bIsAttackItem ? PlayerContext.S.AttackBelt : PlayerContext.S.DefenceBelt;
                // Free space is capacity minus used volume; for example capacity 6 with 6 used
                // gives 0, and a warning is shown instead of installing.
                int freeBeltSlotsForChosenType = beltToCheck.Capacity - beltToCheck.VolumeUsed;

                if (freeBeltSlotsForChosenType == 0)
                {
                    UIGlobal.ShowWarningMessageBoxWithOkButton("Global.Warning", "Fitting.CantInstallNoSpace");
                    return;
                }
                
                bool bItemNotFoundInAnySlot = true;
                // The first slot already holding this template gets one more unit, and its shown
                // quantity is raised to match.
                for (int i = firstCheckedOrbIndex; i < lastCheckedOrbIndex; i++)
                {
                    UIConsumableCell button = beltButtons.buffer[i];
                    BeltInventory.InventoryBagReference bag = GetReferenceByIndex(i);

                    if (bag != null && bag.ItemTemplateID == aggrItem.Item.TemplateID)
                    {
                        if (freeBeltSlotsForChosenType > 0)
                        {
                            const int amountDiff = 1;

                            bag.Amount += amountDiff;
                            BeltQuantity.ForceValue(BeltQuantity.Value + amountDiff, false);

                            beltButtonToPlaceItem = button;
                        }
                        
                        bItemNotFoundInAnySlot = false;

                        break;
                    }
                }
                
                // No slot holds the template, so a target slot is chosen: the selected belt button
                // if it lies on the matching belt side, is not index 8, and is empty or keeps a
                // zero; otherwise the first empty slot in range, or when every slot is filled, the
                // first one that keeps a zero.
                if (bItemNotFoundInAnySlot)
                {
                    UIConsumableCell emptySlot = null;
                    int emptySlotIndex = -1;

                    int selectedBeltIndex = (SelectedBeltButton == null) ? -1 : (int) SelectedBeltButton.UserData;
                    // >= binds tighter than ==, so this compares whether the selected index is on
                    // the attack side (index 4 or above) with whether the item is an attack item.
                    if (selectedBeltIndex != -1 && selectedBeltIndex != 8 && selectedBeltIndex >= 4 == bIsAttackItem &&
                        (GetReferenceByIndex(selectedBeltIndex) == null || GetReferenceByIndex(selectedBeltIndex).IsKeepedZero))
                    {
                        emptySlot = beltButtons.buffer[selectedBeltIndex];
                        emptySlotIndex = selectedBeltIndex;
                    }
                    else
                    {
                        // Example: defence slots 0 and 1 hold bags and slot 2 does not, so
                        // bAllSlotsFilled is false and slot 2 is picked. If all four hold bags and
                        // slot 3 keeps a zero, slot 3 is picked.
                        bool bAllSlotsFilled = true;
                        for (int i = firstCheckedOrbIndex; i < lastCheckedOrbIndex; i++)
                        {
                            emptySlot = beltButtons.buffer[i];
                            BeltInventory.InventoryBagReference bag = GetReferenceByIndex(i);

                            if (bag == null)
                            {
                                bAllSlotsFilled = false;
                                break;
                            }
                        }
                        
                        for (int i = firstCheckedOrbIndex; i < lastCheckedOrbIndex; i++)
                        {
                            emptySlot = beltButtons.buffer[i];
                            BeltInventory.InventoryBagReference bag = GetReferenceByIndex(i);

                            if (bag == null || (bAllSlotsFilled && bag.IsKeepedZero))
                            {
                                emptySlotIndex = i;
                                break;
                            }
                        }
                    }

                    // emptySlot is also set by loops that found nothing, so only emptySlotIndex
                    // tells whether a slot was found.
                    if (emptySlotIndex != -1)
                    {
                        var newBag = new BeltInventory.InventoryBagReference {ItemTemplateID = aggrItem.Item.TemplateID, Amount = 1};
                        SetReferenceByIndex(newBag, emptySlotIndex);

                        beltButtonToPlaceItem = emptySlot;

                        updateBeltQuantityPopUp();
                    }
                }
            }

            // When nothing was placed, for example when every slot is filled and none keeps a
            // zero, no animation or refresh happens.
            if (beltButtonToPlaceItem != null)
            {
                CellLockedByAnimation = beltButtonToPlaceItem;
                startAnimation(aggrItem.Item, icon, beltButtonToPlaceItem.ItemIcon.cachedTransform);
                updateBelt();
                ItemsList.RefreshItems(true);

                // With the highlight cleared, showHighlightedItemArrow only removes the existing
                // arrow.
                UIFittingListItemData.HighlightedItem = null;
                showHighlightedItemArrow();
            }
        }
    }

    private void ShowGoToBankWindow()
    {
        // The lambda reads Filters.SelectedFilterType when SelectRequestedFilter calls it, not
        // when it is stored here.
        SavedFilterSelection = (Func<object[], object>) (f =>
        {
            return f.FirstOrDefault(a => a.Equals(Filters.SelectedFilterType));
        });
        // The scroll position and, in hangar mode, the current ship id are saved so the view can
        // be restored after the bank window.
        SavedItemsListScrollPos = ItemsList.GetScrollPos();
        if (Mode == FittingModes.HANGAR)
        {
            SavedSelectedHangarShipID = CurrentHangarShip.TemplateID;
        }
        if (WindowManager.IsOnTop<ShopItemInfoWindow>())
        {
            ShopItemInfoWindow.RemoveFromScene();
        }
        else if (WindowManager.IsOnTop<ItemInfoWindow>())
        {
            // An open item info window is transitioned out first, and the bank window opens when
            // that animation ends.
            UITransitionManager.Instance.AnimationEndAction = () =>
            {
                UIGlobal.ShowGoToBankWindow();
            };
            UITransitionManager.Instance.StartTransition<ItemInfoWindow>(false, null, null);
        }
        else
        {
            UIGlobal.ShowGoToBankWindow();
        }
    }

    /// <summary>
    /// Checks run in order: purchase limit, price, then cargo space. A LimitedAmount of 0 means no
    /// limit; for example a limit of 2 with 2 already on board shows a warning. A price that cannot
    /// be paid opens the bank window instead.
    /// </summary>
    public void PurchaseItem(Item item)
    {
        if (item.LimitedAmount != 0 &&
            ItemUtility.CountItems(item.TemplateID, ItemUtility.CountItemsLocation.AllOnBoard) >= item.LimitedAmount)
        {
            UIGlobal.ShowWarningMessageBoxWithOkButton("Global.Warning", "Global.LimitedItemWarning");
            return;
        }

        if (!PlayerContext.S.CanPayPrice(item.Price))
        {
            ShowGoToBankWindow();
            return;
        }

        // Without space, the purchase still goes ahead when cargo overloading is allowed.
        if (!PlayerContext.S.Inventory.CanAddItem(item, item.StoreStack) && !PlayerContext.S.IsCargoOverloadingAllowed)
        {
            PlayerContext.S.WarnCargoOverload();
            return;
        }

        PlayerContext.S.PayPrice(item.Price);
        PlayerContext.S.Inventory.AddItem(ItemUtility.CreateItemsForPlayer(item.TemplateID, item.StoreStack, null), PlayerContext.S.IsCargoOverloadingAllowed);
        bool removed;
        Shop.Buy(item.TemplateID, out removed, false);

        // The bag with the largest UID for this template is taken as the one just added.
        var boughtBag = Useful.MaxBy(PlayerContext.S.Inventory.Bags.Where(a => a.BaseItem.TemplateID == item.TemplateID), a => a.UID);

        // Fills the confirmation window's static fields, with the item's store name inserted into
        // the localized text, and opens it through a transition.
        Action<string, ItemConfirmationWindow.ActionButtonClick, ItemConfirmationWindow.ActionButtonClick> showInventoryWarningWindow =
            delegate(string textKey, ItemConfirmationWindow.ActionButtonClick okAction, ItemConfirmationWindow.ActionButtonClick cancelAction)
            {
                ItemConfirmationWindow.TitleText = Localization.Instance.Get("Global.Warning");
                ItemConfirmationWindow.DescriptionText = string.Format(Localization.Instance.Get(textKey), 
                    item.StoreName);
                ItemConfirmationWindow.ActionButtonText = Localization.Instance.Get("Global.Yes");
                ItemConfirmationWindow.CancelButtonText = Localization.Instance.Get("Global.No");
                ItemConfirmationWindow.CurrentItem = boughtBag.BaseItem;
                ItemConfirmationWindow.OnClick = okAction;
                ItemConfirmationWindow.OnCancelled = cancelAction;
                UITransitionManager.Instance.StartTransition<ItemConfirmationWindow>(true, null, null);
            };
        // Install is offered for equipment unless it matches ShouldntSuggestInstallOnBuyID.
        // Subsystems need only a slot id; other equipment also needs that slot to be empty or to
        // hold a different template.
        if (item.IsEquipment && ShouldntSuggestInstallOnBuyID != item.TemplateID)
        {
            bool itemInstallSuccessful = false;
            if (item.Group == ItemGroup.Subsystems)
            {
                itemInstallSuccessful = SelectInvIdForItemToInstall(item, true).HasValue;
            }
            else
            {
                int? selectedInvId = SelectInvIdForItemToInstall(item, false);
                itemInstallSuccessful = selectedInvId.HasValue && 
                                        (PlayerContext.S.ShipSlots[selectedInvId.Value] == null || !(PlayerContext.S.ShipSlots[selectedInvId.Value].TemplateID == item.TemplateID));
            }

            if (itemInstallSuccessful)
            {
                showInventoryWarningWindow("Store.ItemInstallProposal", onInstallPurchasedItem, onCancelInstallItem);
            }
            else
            {
                startStoreAnimation(item, Localization.Instance.Get("Global.Purchased"));
            }
        }
        else if (item.Type == ItemType.Canister && PlayerContext.S.FuelLevel < PlayerContext.S.Ship.FuelCapacity)
        {
            showInventoryWarningWindow("Store.CanisterUseProposal", onUsePurchasedItem, onCancelInstallItem);
        }
        else
        {
            startStoreAnimation(item, Localization.Instance.Get("Global.Purchased"));
            
            // Index values below 4 refer to the defence belt and the rest to the attack belt; a
            // zero-keeping slot is cleared only if that belt accepts the bought item.
            if (ClearZeroInBeltAfterBuyIndex != -1)
            {
                BeltInventory belt = ClearZeroInBeltAfterBuyIndex < 4
                    ? PlayerContext.S.DefenceBelt
                    : PlayerContext.S.AttackBelt;

                if (belt.IsAcceptedItem(item))
                {
                    SetReferenceByIndex(null, ClearZeroInBeltAfterBuyIndex);
                }
            }
            
            PlayerContext.S.AutoSetBattleOrb();
        }

        // Only the first price entry is reported. For example, a credits price bought in PVP mode
        // reports under "pvp_shop"; any other currency outside PVP reports under "real".
        var price = item.Price.First();
        var prefix  = PVPMode ? "pvp_" : string.Empty;
		SocialStats.S.ReportDataGeneralMetric(prefix + (price.Currency == Currency.Credits ? "shop" : "real"), item.TemplateID, item.StoreStack, PlayerContext.S.Level, price.Value, item.StoreName, Data.EditorParsedData.S.ItemGroups[item.Group].Name);

        PlayerContext.S.Events.BuyItems(item.TemplateID, item.StoreStack);

        var listItem = ItemsList.GetItem(item);
        // Buying the highlighted item clears the highlight and removes its arrow.
        if (listItem == UIFittingListItemData.HighlightedItem)
        {
            UIFittingListItemData.HighlightedItem = null;
            showHighlightedItemArrow();
        }

        // SelectedFilterType is cast to ItemFilter. The Special group rebuilds the list, keeping
        // its scroll position, while other groups only refresh it.
        if (((ItemFilter) Filters.SelectedFilterType).Group == ItemGroup.Special)
        {
            float currentListPosition = ItemsList.GetScrollPos();
            updateEquipmentList(Filters.SelectedFilterType);
            ItemsList.SetScrollPos(currentListPosition, false, false);
        }
        else
        {
            ItemsList.RefreshItems(true);
        }
        
        updateWeights();
        PlayerContext.S.SaveToDisk(false);
    }

    /// <summary>
    /// While DraggableCell is hidden, a drag is still starting: it is rejected in inventory, store
    /// and hangar modes and when the source is unusable, and it waits until the built-up movement
    /// passes a threshold. Once started, a call with a null cell shows the dragged icon at the
    /// cursor, and a call with a droppable cell finishes the drop.
    /// </summary>
    public void ProcessDragAndDrop(IDraggableCell cell, GameObject draggedObject, Vector2 delta)
    {
        if (!DraggableCell.Visible)
        {
            if (Mode == FittingModes.INVENTORY || Mode == FittingModes.STORE || Mode == FittingModes.HANGAR)
            {
                return;
            }

            // The source is an equipment panel found through its button or the dragged object's
            // parent; without one, the dragged object itself must be a cell.
            UIEquipmentPanel equipmentPanel = null;
            var eqbtn = draggedObject.GetComponent<UIEquipmentButton>();
            if (eqbtn != null)
            {
                equipmentPanel = eqbtn.EquipmentPanel;
            }
            else if (draggedObject.transform.parent != null)
            {
                equipmentPanel = draggedObject.transform.parent.GetComponent<UIEquipmentPanel>();
            }

            if (equipmentPanel != null)
            {
                if (equipmentPanel.CurrentItem == null || !equipmentPanel.ActionButton.Visible)
                {
                    return;
                }
            }

            // Panel sources use the install threshold and cell sources the removal one. For
            // example, if xDraggingThreshold were 10 and the y threshold 15, built-up movement of
            // (3, 12) would keep waiting.
            float currentYThreshold = equipmentPanel != null ? yInstallDraggingThreshold : yRemovalDraggingThreshold;

            accumulatedDragDelta += delta;
            if (Mathf.Abs(accumulatedDragDelta.x) < xDraggingThreshold && Mathf.Abs(accumulatedDragDelta.y) < currentYThreshold)
            {
                return;
            }
            
            if (equipmentPanel == null)
            {
                var draggedItem = (IDraggableCell) draggedObject.GetComponent(typeof (IDraggableCell));
                if (draggedItem == null || draggedItem.EquipmentItem == null)
                {
                    return;
                }

                DraggedCell = draggedItem;
            }
            else
            if ((equipmentPanel.CurrentItem.IsEquipment && equipmentPanel.CurrentItem.Bag.Inventory == PlayerContext.S.ShipSlots) || 
                (!equipmentPanel.CurrentItem.IsEquipment && equipmentPanel.CurrentItem.Bag.Amount == 0))
            {
                return;
            }

            // For a cell source equipmentPanel is null here, so DraggablePanel is null and the
            // drop below counts as a removal.
            DraggablePanel = equipmentPanel;

            UIVirtualListItemData.PushedListItem = null;
        }

        Vector2 cursorPos = UITools.GetCursorPos();

        if (cell == null)
        {
            UITools.RepositionXY(DraggableCell.transform, cursorPos.x, cursorPos.y, true);
            DraggableCell.Clickable = true;
            DraggableCell.EquipmentItem = DraggablePanel != null ? DraggablePanel.CurrentItem : DraggedCell.EquipmentItem;
            // The placeholder icon name is replaced with "noIcon".
            DraggableCell.IconSpriteName = DraggableCell.EquipmentItem.Icon == "-= Placeholder =-" ? "noIcon" : DraggableCell.EquipmentItem.Icon;
            DraggableCell.Clickable = false;
            if (DraggablePanel != null && DraggablePanel.InfoButton != null)
            {
                DraggablePanel.InfoButton.Clickable = false;
            }
            DraggableCell.Visible = true;

            ItemsList.DisableScrolling = true;
        }
        else if (canDropItem(cell, cursorPos) && DraggableCell.Visible)
        {
            // A panel source means installing and a cell source means removing.
            bool bInstall = DraggablePanel != null;

            // The item and icon are read before CancelDragAndDrop clears DraggablePanel.
            IAggregatedItem installedItem = bInstall ? DraggablePanel.CurrentAggregatedItem : DraggedCell.EquipmentItem;
            Transform installIcon = bInstall ? DraggablePanel.EquipmentButton.ItemIcon.cachedTransform : null;

            CancelDragAndDrop();
            bDisableTooltipVisibilityUpdate = true;

            if (SelectedCell != null)
            {
                SelectedCell.Checked = false;
            }

            if (bInstall)
            {
                // The drop target is checked before InstallItem runs.
                cell.Checked = true;
                bDisableTooltipVisibilityUpdate = false;
                    
                InstallItem(installedItem, installIcon);
            }
            else
            if (DraggedCell != null)
            {
                // Removal works on the dragged cell, which is checked first so RemoveInstalledItem
                // has a selection to act on.
                DraggedCell.CancelPressedState();
                DraggedCell.Checked = true;
                bDisableTooltipVisibilityUpdate = false;

                RemoveInstalledItem();
            }
        }
        else
        {
            CancelDragAndDrop();
        }
    }

    /// <summary>
    /// A panel source in inventory mode may drop on a cell of the matching type holding a different
    /// item. In belt mode it may drop on the module cell when no battle orb is chosen, or on an
    /// empty slot. Otherwise it is tested against DNDInstallArea.
    /// </summary>
    private bool canDropItem(IDraggableCell cell, Vector2 cursorPos)
    {
        if (DraggablePanel != null)
        {     
            if (cell != null) // cell under cursor
            {
                if (Mode == FittingModes.INVENTORY)
                {
                    var invCell = cell as UIEquipmentCell;

                    if (DraggablePanel.CurrentItem != cell.EquipmentItem && 
                        ItemUtility.GetEquipmentCellType(DraggablePanel.CurrentItem) == invCell.CellType)
                    {
                        return true;
                    }
                }
                else
                if (Mode == FittingModes.BELT)
                {
                    var consumableCell = cell as UIConsumableCell;

                    if (consumableCell == ModuleCell)
                    {
                        if (!PlayerContext.S.ChosenBattleOrbID.HasValue)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        var index = (int) consumableCell.UserData;
                        var bag = GetReferenceByIndex(index);

                        if (bag == null)
                        {
                            return true;
                        }
                    }
                }
            }

            return cursorPos.x >= DNDInstallArea.x && 
                   cursorPos.x <= DNDInstallArea.x + DNDInstallArea.width && 
                   cursorPos.y <= DNDInstallArea.y && 
                   cursorPos.y >= DNDInstallArea.y + DNDInstallArea.height;
        }
        // A cell source is tested only against DNDRemovalArea.
        if (DraggedCell != null)
        {
            return cursorPos.x >= DNDRemovalArea.x && 
                   cursorPos.x <= DNDRemovalArea.x + DNDRemovalArea.width && 
                   cursorPos.y <= DNDRemovalArea.y && 
                   cursorPos.y >= DNDRemovalArea.y + DNDRemovalArea.height;
        }

        return false;
    }

    public void CancelDragAndDrop()
    {
        // Restores the panel's info button that was made unclickable when the drag started.
        if (DraggablePanel != null && DraggablePanel.InfoButton != null)
        {
            DraggablePanel.InfoButton.Clickable = true;
        }

        if (DraggableCell != null)
        {
            DraggableCell.Visible = false;
        }

        // Resetting the built-up movement makes the next drag pass the thresholds again.
        // DraggedCell is left set, which the removal branch of ProcessDragAndDrop relies on after
        // calling this.
        accumulatedDragDelta = Vector2.zero;

        ItemsList.DisableScrolling = false;
        DraggablePanel = null;
    }

    /// <summary>
    /// A single-unit item is sold as is; otherwise the bag of this template with the largest UID is
    /// sold. One unit is confirmed at once, and more units open a deal window with a range of 1 to
    /// the amount, starting at the full amount.
    /// </summary>
    public void SellItem(IAggregatedItem aggrItem)
    {
        Item item = aggrItem.Item.StackSize == 1
            ? aggrItem.Item
            : Useful.MaxBy(PlayerContext.S.Inventory.Bags.Where(a => a.BaseItem.TemplateID == aggrItem.Item.TemplateID), a => a.UID).BaseItem;
        
        if (item.Amount == 1)
        {
            OnItemSaleConfirmation(item.Amount, item);            
        }
        else
        {
            BaseDealWindow.TitleText = Localization.Instance.Get("TradingWindow.Deal.Sale");
            BaseDealWindow.ActionButtonText = Localization.Instance.Get("TradingWindow.Sell");
            BaseDealWindow.CurrentItem = item;

            BaseDealWindow.MinAmount = 1;
            BaseDealWindow.MaxAmount = item.Amount;
            BaseDealWindow.StartAmount = item.Amount;
            BaseDealWindow.ItemQuantity = item.Amount;

            // The price comes from GetItemSellPrice, and OnItemSaleConfirmation is the callback
            // that finishes the sale.
            TradeDealWindow.Price = ItemUtility.GetItemSellPrice(item);
            BaseDealWindow.UserData = item;

            BaseDealWindow.OnSealTheDeal = OnItemSaleConfirmation;
            BaseDealWindow.InverseLogic = true;

            UITransitionManager.Instance.StartTransition<TradeDealWindow>(true, null, null);
        }
    }
}
