/*
 * Supports the fitting screen with list ordering, belt quantity edits, drag-and-drop resolution,
 * item flight animations and slot selection before installing. Comparers sort the store,
 * recommended, equipment and inventory lists, and AllStacksToOneAggregatedItem folds inventory
 * stacks into one entry per template. Belt stepper changes and drops both start a flight. The x
 * and y interpolators then report their ends separately, and onItemAnimationEnd runs once both
 * have finished, refreshing whatever CellLockedByAnimation names. Before an item is installed,
 * SelectInvIdForItemToInstall picks a slot and CheckCanInstallItem vets it, showing an error box
 * on refusal. The Get...Button lookups return specific list, belt or hangar buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public partial class FittingModeControler : ItemsController
{
    /// <summary>
    /// Sorts ascending by store tags (only when moveSpecialsFirst is set), then level, store sort
    /// order, type and finally awesomeness. For example, two items of level 3 with sort orders 1
    /// and 2 put the order-1 item first.
    /// </summary>
    public class ItemShopComparer : IComparer<Item>
    {
        private bool moveSpecialsFirst;

        public ItemShopComparer(bool moveSpecialsFirst)
        {
            this.moveSpecialsFirst = moveSpecialsFirst;
        }

        public int Compare(Item x, Item y)
        {
            if (moveSpecialsFirst)
            {
                // With the flag off, StoreTags plays no part, so tagged and untagged items
                // interleave by level.
                var temp = x.StoreTags.CompareTo(y.StoreTags);
                if (temp != 0) return temp;
            }

            {
                int temp = x.Level.CompareTo(y.Level);
                if (temp != 0) return temp; 
            }
            {
                var temp = x.StoreSortOrder.CompareTo(y.StoreSortOrder);
                if (temp != 0) return temp; 
            }
            
            {
                var temp = x.Type.CompareTo(y.Type);
                if (temp != 0) return temp;
            }
            {
                return x.Awesomeness.CompareTo(y.Awesomeness);
            }
        }
    }

    /// <summary>
    /// Orders by item group, then by ascending level inside a group.
    /// </summary>
    private class RecommendedItemComparer : IComparer<Item>
    {
        public int Compare(Item x, Item y)
        {
            var temp = x.Group.CompareTo(y.Group);
            if (temp != 0) return temp;
            return x.Level.CompareTo(y.Level);
        }
    }

    /// <summary>
    /// Stacks of one template keep a stable order by bag UID; different templates sort best first.
    /// For example, awesomeness 5 against 3 gives 5.CompareTo(3) = 1, negated to -1, so 5 comes
    /// first.
    /// </summary>
    private class EquipmentItemComparer : IComparer<Item>
    {
        public int Compare(Item x, Item y)
        {
            if (x.TemplateID == y.TemplateID)
                return x.Bag.UID.CompareTo(y.Bag.UID);
            return -x.Awesomeness.CompareTo(y.Awesomeness);
        }
    }

    /// <summary>
    /// Like the store order without tags: same-template stacks go by bag UID, everything else by
    /// ascending level, sort order, type and awesomeness.
    /// </summary>
    private class InventoryItemComparer : IComparer<Item>
    {
        public int Compare(Item x, Item y)
        {
            if (x.TemplateID == y.TemplateID)
                return x.Bag.UID.CompareTo(y.Bag.UID);
            {
                int temp = x.Level.CompareTo(y.Level);
                if (temp != 0) return temp;
            }
            {
                var temp = x.StoreSortOrder.CompareTo(y.StoreSortOrder);
                if (temp != 0) return temp;
            }
            {
                var temp = x.Type.CompareTo(y.Type);
                if (temp != 0) return temp;
            }
            {
                return x.Awesomeness.CompareTo(y.Awesomeness);
            }
        }
    }


    /// <summary>
    /// Represents every inventory bag of one template as a single entry. For example, bags of 10
    /// and 5 of one item become one entry with Amount 15.
    /// </summary>
    public class AllStacksToOneAggregatedItem : IAggregatedItem
    {
        public List<IItemBag> Bags { get; private set; }

        public Item Item
        {
            // Last() needs at least one bag. Create only builds entries from GroupBy groups, which
            // are never empty.
            get { return Bags.Last().BaseItem; }
        }

        public int Amount
        {
            // Recomputed on every read, so it follows later changes to the bags' amounts.
            get { return Bags.Sum(a => a.Amount); }
        }

        public static List<AllStacksToOneAggregatedItem> Create()
        {
            // GroupBy keeps the order in which each template first appears in the inventory bags.
            return PlayerContext.S.Inventory.Bags.GroupBy(a => a.BaseItem.TemplateID).Select(
                    a => new AllStacksToOneAggregatedItem { Bags = a.ToList() }).ToList();
        }
    }

    /// <summary>
    /// Plain container for a PvP participant's name, ship, slots and arena info, with no behaviour
    /// of its own.
    /// </summary>
    public class PVPPlayerData
    {
        public string PlayerName;
        public Items.PackagedShip PackagedShip;
        public Ship Ship;
        public PlayerShipSlotInventory ShipSlots;
        public PvpShipInfo PvpShipInfo;
    }

    /// <summary>
    /// Scans every belt button for the clicked one. Clicking the already selected button while its
    /// tooltip shows does nothing. Otherwise any other checked button is unchecked, the quantity
    /// popup is refreshed, and then the clicked button becomes the selection and gets its tooltip.
    /// </summary>
    private void onDisabledBeltButtonClick(UIComplexImageButton button)
    {
        for (int i = 0; i < beltButtons.size; i++)
        {
            var cell = beltButtons.buffer[i];
            if (cell == button)
            {
                if (SelectedBeltButton != cell || !tooltip.Visible)
                {
                    if (SelectedBeltButton != null && SelectedBeltButton != cell)
                        SelectedBeltButton.Checked = false;
                    updateBeltQuantityPopUp();
                    SelectedBeltButton = cell;
                    updateTooltip(true, false);
                }
            }
        }
    }

    /// <summary>
    /// Handles the belt quantity stepper. It first animates the change against the old amount, then
    /// either clears the slot or stores the new amount, and finally refreshes the list, ship
    /// characteristics, belt, weights and tooltip in that order.
    /// </summary>
    private void onBeltQuantityValueChange(int newValue)
    {
        if (SelectedBeltButton == null) return;
        
        // Belt buttons carry their slot index in UserData.
        var index = (int) SelectedBeltButton.UserData;
        var reference = GetReferenceByIndex(index);
        var source = SelectedBeltButton as IDraggableCell;
        
        // Falls back to ItemRemovalTarget when the item has no list row or the row has no icon.
        Transform target = ItemRemovalTarget;
        var data = ItemsList.GetItem((Item) reference.BagForUse.BaseItem) as UIFittingListItemData;
        
        if (data != null && data.GetItemIcon() != null)
            target = data.GetItemIcon();
        
        if (bAllowBeltAnimation)
        {
            // Ends any flight still running so its flags and animation cell are reset before a new
            // one starts.
            onItemAnimationEnd();
            // Lowering the amount flies an icon from the belt cell to the list; raising it plays
            // the install sound and flies from the list to the cell.
            if (newValue < reference.Amount)
            {
                startAnimation(source.EquipmentItem, source.ItemIcon.cachedTransform, target);
            }
            else if (newValue > reference.Amount)
            {
                SoundManager.instance.PlayAudioUI(UISoundPreset.S.InstallEquipment);
                startAnimation(reference.BagForUse.BaseItem, target, source.ItemIcon.cachedTransform);
            }
        }
        
        // A slot reaches zero and is removed only when its reference is not marked to keep zero;
        // then selection and tooltip go too, with the tooltip hidden instantly.
        if (newValue == 0 && !reference.IsKeepedZero)
        {
            SetReferenceByIndex(null, index);
            SelectedBeltButton.Checked = false;
            SelectedBeltButton = null;
            tooltip.Visible = false;
            tooltip.skipAnimation();
        }
        else
        {
            // Adding the delta equals assigning newValue. For example, Amount 5 and newValue 3
            // give delta -2 and an Amount of 3.
            int delta = newValue - reference.Amount;
            reference.Amount += delta;
        }
        
        ItemsList.RefreshItems(true);
        
        updateCharacteristics();
        updateBelt();
	    updateWeights();
        updateTooltip(false, false);
    }

    /// <summary>
    /// When the stepper hits its maximum, switches to the store with the item preselected and the
    /// belt selection dropped.
    /// </summary>
    private void onBeltQuantityMaxValueReached()
	{
		if(SelectedBeltButton == null) return;
				
		var index = (int) SelectedBeltButton.UserData;
        var reference = GetReferenceByIndex(index);
        
        if(reference != null)
        {
        	// Stored as a selector to run later on the filter list; it picks the first non-special
        	// filter that lists this template.
        	RequestedSelectedFilter = f => f.Cast<ItemFilter>().FirstOrDefault(a => a.Group != ItemGroup.Special && a.EntryInfos.Contains(new ItemFilter.EntryInfo(reference.ItemTemplateID)));
        	// Single requires exactly one inventory item with this template; none or several
        	// throw.
        	RequestedSelectedItem = PlayerContext.S.Inventory.Items.Single(a => a.TemplateID == reference.ItemTemplateID);
        	SelectedBeltButton.Checked = false;
        	SelectedBeltButton = null;
        	RequestedMode = FittingModeControler.FittingModes.STORE;
        }
	}

    /// <summary>
    /// Clears the arrow effect in every mode. In store mode it pairs each list button with the
    /// store tag at the same index, so storeTagsList must be at least as long as the button list.
    /// </summary>
    private void onItemsListUpdate()
	{
		destroyArrowEffect(true);
		
		if(Mode == FittingModeControler.FittingModes.STORE)
		{
			for(int i = 0; i < ItemsList.ButtonsList.size; i++)
			{
				var button = ItemsList.ButtonsList.buffer[i];
				var tag = storeTagsList.buffer[i];
				
				tag.Visible = button.Visible;
				
				if(button.Visible)
				{
					var pos = button.cachedTransform.localPosition;
					UITools.RepositionXY(tag.transform, pos.x, pos.y, true);
					// In store mode every visible list button is cast to UIEquipmentButton, and
					// the cast throws for any other type.
					var eqButton = (UIEquipmentButton) button;
					
					tag.SetItemData(eqButton.EquipmentPanel.CurrentItem);
				}
			}
		}
	}

    /// <summary>
    /// Cancels a drag on DND_CANCEL. On a drop of a list panel whose action button shows, it looks
    /// for a target cell under the cursor and installs there or cancels. A drop of a dragged cell
    /// goes to ProcessDragAndDrop instead. A click on empty space or on the ship, while this window
    /// is topmost, hides the tooltip and deselects.
    /// </summary>
    private void OnGlobalEvent(UICamera.EventType eventType, object data, object param)
    {
        if (eventType == UICamera.EventType.DND_CANCEL)
        {
            CancelDragAndDrop();
        }
        else if (eventType == UICamera.EventType.ON_DROP)
        {
            if (DraggableCell.Visible)
            {
                if (DraggablePanel != null && DraggablePanel.ActionButton.Visible)
                {
                    Vector2 point = UITools.GetCursorPos();

                    // The dragged rectangle is centred on the cursor; the right and bottom values
                    // below hold its width and height, not edges. For example, cursor (100, 50)
                    // and size 64×64 give left 68 and top 82, covering x 68..132 and y 18..82.
                    float draggableLeft = point.x - DraggableCellSize.x * .5f;
                    float draggableTop = point.y + DraggableCellSize.y * .5f;

                    float draggableRight = DraggableCellSize.x;
                    float draggableBottom = DraggableCellSize.y;

                    IDraggableCell dstCell = null;

                    if (Mode == FittingModeControler.FittingModes.EQUIPMENT)
                    {
                        for (int i = 0; i < equipmentCellsList.Count; i++)
                        {
                            var cell = equipmentCellsList[i];
                            if (cell.Unavailable) continue;

                            var t = cell.cachedTransform;
                            // An equipment cell's position sums its own, parent's and
                            // grandparent's local positions; belt cells below add only two levels.
                            float left = t.localPosition.x + t.parent.localPosition.x + t.parent.parent.localPosition.x;
                            float top = t.localPosition.y + t.parent.localPosition.y + t.parent.parent.localPosition.y;

                            float right = cell.BoxCollision.size.x * .5f;
                            float bottom = cell.BoxCollision.size.y * .5f;

                            // The first cell whose box overlaps the dragged rectangle wins. That
                            // box spans rightward and downward from the summed position by the
                            // collider's half size.
                            bool check = (draggableLeft <= left + right &&
                                          draggableLeft + draggableRight >= left &&
                                          draggableTop >= top - bottom &&
                                          draggableTop - draggableBottom <= top);

                            if (check)
                            {
                                dstCell = cell;
                                break;
                            }
                        }
                    }
                    else if (Mode == FittingModeControler.FittingModes.BELT)
                    {
                        var isAcceptItem = PlayerContext.S.AttackBelt.IsAcceptedItem(DraggablePanel.CurrentItem);

                        // Items the attack belt accepts try slots 4..7 and other items slots 0..3;
                        // modules below override this to slot 8 through the last belt button.
                        int begin = isAcceptItem ? 4 : 0;
                        int end = isAcceptItem ? 8 : 4;

                        if (DraggablePanel.CurrentItem != null && DraggablePanel.CurrentItem.Type == ItemType.Module)
                        {
                            begin = 8;
                            end = beltButtons.size;
                        }

                        for (int i = begin; i < end; i++)
                        {
                            var cell = beltButtons[i];

                            var t = cell.cachedTransform;
                            float left = t.localPosition.x + t.parent.localPosition.x;
                            float top = t.localPosition.y + t.parent.localPosition.y;

                            float right = cell.BoxCollision.size.x * .5f;
                            float bottom = cell.BoxCollision.size.y * .5f;

                            bool check = (draggableLeft <= left + right &&
                                          draggableLeft + draggableRight >= left &&
                                          draggableTop >= top - bottom &&
                                          draggableTop - draggableBottom <= top);

                            if (check)
                            {
                                dstCell = cell;
                                break;
                            }
                        }
                    }
                    // canDropItem also receives a null target when no cell overlapped. The dragged
                    // item and icon transform are read before the drag is cancelled and are then
                    // passed to InstallItem.
                    if (canDropItem(dstCell, point))
                    {
                        var aggregatedItem = DraggablePanel.CurrentAggregatedItem;
                        var source = DraggableCell.ItemIcon.cachedTransform;

                        CancelDragAndDrop();

                        InstallItem(aggregatedItem, source, dstCell);
                    }
                    else
                    {
                        CancelDragAndDrop();
                    }
                }
                else if (DraggedCell != null)
                {
                    ProcessDragAndDrop(DraggedCell, data as GameObject, Vector2.zero);
                }
            }
        }
        else if ((data == null || data == ShipInteractionCollision.gameObject) && 
            eventType == UICamera.EventType.ON_CLICK && WindowManager.IsOnTop<FittingModeControler>())
        {
            tooltip.Visible = false;
            tooltip.skipAnimation();
            deselectActiveCell();
        }
    }

    /// <summary>
    /// Clears the disabled-cell marker and the selected equipment cell. The belt button is only
    /// unchecked, only in belt mode, and stays stored as SelectedBeltButton.
    /// </summary>
    private void deselectActiveCell()
	{
		ClickedDisabledCell = null;

		if (SelectedCell != null)
		{
			SelectedCell.Checked = false;
			SelectedCell = null;
		}
		
		if (SelectedBeltButton != null && Mode == FittingModeControler.FittingModes.BELT)
			SelectedBeltButton.Checked = false;
	}

    /// <summary>
    /// Every panel gets the current mode and the action handler; only list panels, not the
    /// tooltip's, get the feature prefab and the special tab. In equipment, inventory and store
    /// modes, the first installed item of the same group is passed for the difference display, or
    /// null when none is installed.
    /// </summary>
    public override void ConfigureEquipmentPanel(UIEquipmentPanel equipmentPanel, FittingModeControler.IAggregatedItem item)
    {
        equipmentPanel.Mode = Mode;

        var isTooltipEquipmentPanel = tooltip != null && equipmentPanel == tooltip.EquipmentPanel;

        if (!isTooltipEquipmentPanel)
        {
            equipmentPanel.PrefabOverride = "Prefabs/UI/Fitting/FittingEquipmentFeature";
            equipmentPanel.SpecialMode = Instance.SpecialTab;
        }
        
        equipmentPanel.ActionButton.onClick = onActionButtonClick;
        var itemForDiffCompare = (Item) null;

        if (item != null)
        {
            if (Mode == FittingModeControler.FittingModes.EQUIPMENT || 
                Mode == FittingModeControler.FittingModes.INVENTORY || 
                Mode == FittingModeControler.FittingModes.STORE)
            {
                itemForDiffCompare = PlayerContext.S.ShipSlots.Items.Where(a => a.Group == item.Item.Group).FirstOrDefault();
            }
        }
        equipmentPanel.SetItemData(true, false, item, itemForDiffCompare);
    }

    /// <summary>
    /// Picks what runs after this window's close animation, then starts the close. Store mode
    /// reopens fitting in RestoreFitModeOnStoreClose unless that is NONE. Otherwise opening
    /// emulation is enabled and one case applies: a station undocks, a pending PvP restore reopens
    /// the PVP window once, or, when no galaxy opening is wanted, the trading window is
    /// reactivated. With OpenGalaxyOnClose set and no station or PvP restore, emulation stays
    /// enabled and no end action is set.
    /// </summary>
    private void onReturnButtonClick(UIComplexImageButton button)
    {
        var restoreMode = (Mode == FittingModeControler.FittingModes.STORE) ? RestoreFitModeOnStoreClose : FittingModeControler.FittingModes.NONE;

        if (restoreMode != FittingModeControler.FittingModes.NONE)
        {
            UITransitionManager.Instance.AnimationEndAction =
                () => UITransitionManager.Instance.StartTransition<FittingModeControler>(true, restoreMode, null);
        }
        else
        {
            UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
            
            if (Station != null)
            {
                UITransitionManager.Instance.AnimationEndAction = () => { TradingWindow.Instance.Undock(); };
            }
            else if (RestorePVPWindow)
            {
                // Reset here so the PVP window is restored only once.
                RestorePVPWindow = false;
                UITransitionManager.Instance.AnimationEndAction =
                    () =>
                    {
                        UITransitionManager.Instance.AllowWindowOpeningEmulation = false;
                        UITransitionManager.Instance.StartTransition<PVPWindow>(true, PVPWindow.RequestedMode, null);
                    };
            }
            else if (!Instance.OpenGalaxyOnClose)
            {
                UITransitionManager.Instance.AllowWindowOpeningEmulation = false;
                UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
            }
        }

        UITransitionManager.Instance.StartTransition<FittingModeControler>(false, null, null);
    }

    /// <summary>
    /// Flies the item from its list row to PurchasedItemDestination and shows the text label with
    /// it. The destination x is the icon's x plus 1024 plus half the icon's scale. For example, an
    /// icon at x 200 with scale 64 gives 200 + 1024 + 32 = 1256.
    /// </summary>
    private void startStoreAnimation(FittingModeControler.IAggregatedItem item, string text)
    {
        // The cast requires the item to have a UIFittingListItemData row in the list.
        var data = (UIFittingListItemData) ItemsList.GetItem(item);
        var itemIcon = getGlobalPos(data.GetItemIcon());

        UITools.RepositionX(PurchasedItemDestination, itemIcon.x + 1024f + data.GetItemIcon().localScale.x * .5f, true);
        
        StoreAnimationLabel.text = text;
        StoreAnimationLabel.Visible = true;
        StoreAnimationLabel.SetColorAlpha(1f);

        startAnimation(item.Item, data.GetItemIcon(), PurchasedItemDestination);
        // The label fades out over the flight; Update applies the alpha.
        alphaInterpolator.AnimationDuration = AnimationDuration;
        alphaInterpolator.StartAnimation();
    }

    /// <summary>
    /// Both ends are measured relative to this controller's transform. Left-pivoted sprites are
    /// shifted by half their scale so the flight aims at their centre, and the overlay camera's
    /// local offset is subtracted. For example, a left-pivot source at x 100 with scale 80 becomes
    /// 140, and a camera x of 20 gives a start of 120. Both axes share one duration, so they finish
    /// together.
    /// </summary>
    private void startAnimation(Item item, Transform source, Transform destination)
    {
        IsAnimationInProgress = true;

        xAnima.AnimationDuration = AnimationDuration;
        yAnima.AnimationDuration = AnimationDuration;

        Vector2 start = getGlobalPos(source);
        Vector2 target = getGlobalPos(destination);

        Vector3 offset = OverlayCamera.transform.localPosition;

        UISprite sourceSprite = source.GetComponent<UISprite>();
        UISprite destinationSprite = destination.GetComponent<UISprite>();

        if (sourceSprite != null)
        {
            if (sourceSprite.pivot == UIWidget.Pivot.Left || sourceSprite.pivot == UIWidget.Pivot.TopLeft || sourceSprite.pivot == UIWidget.Pivot.BottomLeft)
            {
                start.x += source.transform.localScale.x * .5f;
            }
        }
        if (destinationSprite != null)
        {
            if (destinationSprite.pivot == UIWidget.Pivot.Left || destinationSprite.pivot == UIWidget.Pivot.TopLeft || destinationSprite.pivot == UIWidget.Pivot.BottomLeft)
            {
                target.x += destination.transform.localScale.x * .5f;
            }
        }

        xAnima.StartValue = start.x - offset.x;
        yAnima.StartValue = start.y - offset.y;
 
        xAnima.TargetValue = target.x - offset.x;
        yAnima.TargetValue = target.y - offset.y;

        xAnima.StartAnimation();
        yAnima.StartAnimation();

        AnimationCell.IconSpriteName = item.Icon;
        AnimationCell.MakeIconPixelPerfect();
        AnimationCell.Visible = true;

        AnimationCell.ItemIcon.alpha = 1f;
    }

    /// <summary>
    /// Each axis only sets its flag, and whichever finishes second triggers onItemAnimationEnd, so
    /// it runs once per flight.
    /// </summary>
    private void onXAnimationEnd()
    {
        bXAnimaFinishedAnimating = true;

        if (bYAnimaFinishedAnimating) onItemAnimationEnd();
    }

    private void onYAnimationEnd()
    {
        bYAnimaFinishedAnimating = true;

        if (bXAnimaFinishedAnimating) onItemAnimationEnd();
    }

    /// <summary>
    /// Also called directly to cut a flight short. It stops both interpolators and the label fade
    /// and resets both flags, so the next flight again needs both axes to finish. Only when a cell
    /// was locked by the flight does it refresh state: belt mode re-checks the cell, syncs the
    /// stepper to the stored amount and redraws belt and weights; equipment mode redraws cells and
    /// list and unchecks the selection.
    /// </summary>
    private void onItemAnimationEnd()
    {
        xAnima.StopAnimation();
        yAnima.StopAnimation();
        alphaInterpolator.StopAnimation();

        bXAnimaFinishedAnimating = false;
        bYAnimaFinishedAnimating = false;

        AnimationCell.Visible = false;
        IsAnimationInProgress = false;
        
        StoreAnimationLabel.Visible = false;

        if (CellLockedByAnimation != null)
        {
            if (Mode == FittingModeControler.FittingModes.BELT)
            {
                updateTooltip(false, false);
                CellLockedByAnimation.Checked = true;
                if (BeltQuantity.Visible)
                {
                    var reference = SelectedBeltButton != null ? GetReferenceByIndex((int)SelectedBeltButton.UserData) : null;
                    
                    if (reference != null)
                    {
                        BeltQuantity.ForceValue(reference.Amount, true);
                    }
                }
            }

            CellLockedByAnimation = null;

            if (Mode == FittingModeControler.FittingModes.EQUIPMENT)
            {
                updateCells();
                ItemsList.UpdateItems();
                if (SelectedCell != null)
                {
                    SelectedCell.Checked = false;
                }
            }
            else if (Mode == FittingModeControler.FittingModes.BELT)
            {
                updateBelt();
				updateWeights();
            }

            updateCharacteristics();
        }
    }

    /// <summary>
    /// Adds up local x and y from t up to this controller's transform, ignoring scale and rotation.
    /// t must be that transform or lie beneath it, since walking past the root reaches null.
    /// </summary>
    private Vector2 getGlobalPos(Transform t)
    {
        Vector2 result = Vector2.zero;

        while (t != transform)
        {
            result.x += t.localPosition.x;
            result.y += t.localPosition.y;

            t = t.parent;
        }

        return result;
    }

    /// <summary>
    /// Finds the first list row whose aggregated item has this template; First throws when there is
    /// none, and a row of another data type throws too.
    /// </summary>
    public UIComplexImageButton GetFittingEquipmentListInstallButton(int itemTemplateId)
    {
        var result = ItemsList.ItemsList.AsEnumerable()
          .First(a => ((FittingModeControler.IAggregatedItem) a.ID).Item.TemplateID == itemTemplateId);

        var data = result as UIFittingListItemData;
        if (data == null) throw new Exception("WTF");
        
        return data.GetActionButton();
    }
    /// <summary>
    /// Performs the same lookup as GetFittingEquipmentListInstallButton, returning the matching
    /// row's action button.
    /// </summary>
    public UIComplexImageButton GetInventoryListActionButton(int itemTemplateId)
    {
        var result = ItemsList.ItemsList.AsEnumerable()
          .First(a => ((FittingModeControler.IAggregatedItem) a.ID).Item.TemplateID == itemTemplateId);

        var data = result as UIFittingListItemData;
        if (data == null) throw new Exception("WTF");
        
        return data.GetActionButton();
    }

    public UIComplexImageButton GetStorePurchaseItemButton(int itemTemplateId)
    {
        // Looks the row up by the shared Item reference for the template rather than by scanning
        // aggregated entries.
        var item = ItemUtility.ItemReferences[itemTemplateId];
        
        var result = ItemsList.GetItem(item);

        var data = result as UIFittingListItemData;
        if (data == null) throw new Exception("WTF");
        
        return data.GetActionButton();
    }

    /// <summary>
    /// Requests the belt filter whose group matches the item and applies it at once, so the list
    /// holds that item's row before the search. RequestedSelectedItem is cleared afterwards, but
    /// the filter request stays.
    /// </summary>
    public UIComplexImageButton GetBeltInstallButton(int itemTemplateId)
    {
        Item item = ItemUtility.ItemReferences[itemTemplateId];
        
        RequestedSelectedFilter = b => b.Cast<FittingTypes.Belt>().FirstOrDefault(a => item.Group == FittingTypes.GetItemGroup(a).Group);
        RequestedSelectedItem = item;
			
        SelectRequestedFilter();
        
        UIComplexImageButton result = ((UIFittingListItemData)ItemsList.ItemsList.AsEnumerable()
            .First(a => ((UIFittingListItemData)a).item.TemplateID == itemTemplateId)).GetActionButton();
        
        RequestedSelectedItem = null;
            
        return result;
    }

    public UIComplexImageButton GetBuyShipButton(int shipId)
    {
        // Changes CurrentHangarShip as a side effect, and the returned button acts on that ship;
        // First throws when the hangar lacks it.
        CurrentHangarShip = hangarShips.AsEnumerable().First(a => a.TemplateID == shipId);
        return HangarActionButton;
    }

    /// <summary>
    /// Returns the first available, empty Expanders slot in cellInventoryIDs order, or null;
    /// cellTypes is indexed in parallel with cellInventoryIDs.
    /// </summary>
    public static int? SelectInvIdForAddCapacitySubsystemToInstall()
    {
        for (int i = 0; i < cellInventoryIDs.Length; i++)
        {
            var index = cellInventoryIDs[i];
            var itemInSlot = PlayerContext.S.ShipSlots[index];

            if (cellTypes[i] == UIEquipmentCell.CellTypes.Expanders
                && PlayerContext.S.ShipSlots.IsSlotAvailable[index]
                && itemInSlot == null)
            {
                return index;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the slot to install into, or null. A slot among 0..19 holding the same unique group
    /// is reused, unless the flag is set and the equipped item is at least as good. Otherwise the
    /// first available empty slot of the matching cell type wins; failing that, the occupied one
    /// with the lowest awesomeness is chosen. For example, matching slots holding 3 and 7 give the
    /// slot with 3. With the flag set, a fully occupied type gives null.
    /// </summary>
    public static int? SelectInvIdForItemToInstall(Item item, bool installOnlyOnEmptySlotOrWorseInUniqueGroup = false)
    {
        // Проверим а не стоит ли в слоте уже этот предмет :
        if (!string.IsNullOrEmpty(item.UniqueGroup))
        {
            for (int i = 0; i < 20; i++)
            {
                var itemInSlot = PlayerContext.S.ShipSlots[i];
                if (itemInSlot != null && itemInSlot.UniqueGroup == item.UniqueGroup)
                {
                    if (itemInSlot.Awesomeness >= item.Awesomeness && installOnlyOnEmptySlotOrWorseInUniqueGroup)
                    {
                        return null;
                    }
                    // Если стоит то обновляем слот
                    return i;
                }
            }
        }

        UIEquipmentCell.CellTypes itemCellType = ItemUtility.GetEquipmentCellType(item);

        // Collects every occupied matching slot, whatever its item's awesomeness.
        List<int> cellIndexesWithWorseItem = new List<int>();
        for (int i = 0; i < cellInventoryIDs.Length; i++)
        {
            var index = cellInventoryIDs[i];
            var itemInSlot = PlayerContext.S.ShipSlots[index];

            if (cellTypes[i] == itemCellType
                && PlayerContext.S.ShipSlots.IsSlotAvailable[index])
            {
                if (itemInSlot == null)
                {
                    return index;
                }
                else
                {
                    cellIndexesWithWorseItem.Add(index);
                }
            }
        }
        
        if (installOnlyOnEmptySlotOrWorseInUniqueGroup || cellIndexesWithWorseItem.Count == 0)
        {
            return null;
        }

        return cellIndexesWithWorseItem.MinBy(a => PlayerContext.S.ShipSlots[a].Awesomeness);
    }

    /// <summary>
    /// Refuses an install with an error box and false in three cases: no slot, a unique group
    /// already installed elsewhere, or too little free power. Only the no-slot case also hides the
    /// tooltip.
    /// </summary>
    public static bool CheckCanInstallItem(Item item, int? invid)
    {
        if (invid == null) // слота под предмет нет
        {
            Instance.tooltip.Visible = false;
            Instance.tooltip.skipAnimation();
            MessageBox.AllowCancelButton = false;
            MessageBox.OkButtonText = "Ok";
            MessageBox.DescriptionText = Localization.Instance.Get("Fitting.CantInstallItemNoSlot");
            MessageBox.TitleText = Localization.Instance.Get("GenericErrorWindowTitle");
            UITransitionManager.Instance.StartTransition<MessageBox>(true);
            return false;
        }



        // был ли уже предмет установлен
        Item itemInSlot = PlayerContext.S.ShipSlots[invid.Value];

        // Проверим на уникальность
        if (!string.IsNullOrEmpty(item.UniqueGroup))
        {
            // Replacing an item of the same unique group is allowed; only another slot holding
            // that group blocks the install.
            if (itemInSlot == null || itemInSlot.UniqueGroup != item.UniqueGroup)
            {
                // Проверим остальные слоты
                if (PlayerContext.S.ShipSlots.Items.Any(a => a.UniqueGroup == item.UniqueGroup))
                {
                    MessageBox.AllowCancelButton = false;
                    MessageBox.OkButtonText = "Ok";
                    MessageBox.DescriptionText = Localization.Instance.Get("Fitting.CantInstallItemDueToUniqueGroup");
                    MessageBox.TitleText = Localization.Instance.Get("GenericErrorWindowTitle");
                    UITransitionManager.Instance.StartTransition<MessageBox>(true);
                    return false;
                }
            }
        }

        // потребление энергии потребляемое новым предметом
        float energyCost = 0;
        // если был то возвращаем затраты его на энергию
        if (itemInSlot != null)
            energyCost -= itemInSlot.PowerGridConsumption;
        // потребляем энергию от нового предмета
        energyCost += item.PowerGridConsumption;

        // Хватит ли у нас энергии на него?
        if (energyCost > PlayerContext.S.Ship.PowerGrid - PlayerContext.S.Ship.PowerGridConsumed)
        {
            MessageBox.AllowCancelButton = false;
            MessageBox.OkButtonText = "Ok";
            MessageBox.DescriptionText = Localization.Instance.Get("Fitting.CantInstallItemDueToInsufficientPowerGrid");
            MessageBox.TitleText = Localization.Instance.Get("GenericErrorWindowTitle");
            UITransitionManager.Instance.StartTransition<MessageBox>(true);
            return false;
        }

        return true;
    }

    /// <summary>
    /// If the main shop sells the item, reopens fitting in store mode with it preselected.
    /// Otherwise it offers a flight to the nearest other shop that sells it. That shop's first
    /// owner's station must pass its activation condition and its first free space must be
    /// reachable. Nothing is suggested when the search yields null.
    /// </summary>
    private void SuggestBuyGreyItem(int itemId, int beltIndex)
    {
	    if (TradeManager.S.MainShop.Entries.Keys.Any(a => a == itemId))
	    {
	        Instance.RequestedSelectedItem = ItemUtility.ItemReferences[itemId];
	        Instance.RequestedSelectedFilter = f => f.Cast<ItemFilter>()
	                                            .FirstOrDefault(a => a.Group != ItemGroup.Special && 
	                                                                a.EntryInfos.Contains(new ItemFilter.EntryInfo(itemId)));
	        UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE, null);
            return;
        }
        
        var nearestSpecialShop = TradeManager.S.Shops
                .Where(a => a != TradeManager.S.MainShop && a.Entries.Keys.Contains(itemId) && 
                            (bool)Conditions.Condition.ParseArrayDefaultsToAnd(Data.EditorParsedData.S.Stations[a.I.Owners[0].TemplateID.ToString()]["condActivation"].ValueDefaultIfNull<JArray>(), true))
                .Select(shop => new{shop, fsid = Useful.GetFreeSpaceIdsForObject(shop.I.Owners[0].Type, shop.I.Owners[0].TemplateID)[0]}) // id of free space where station is located
                .Where(a => Useful.IsLocationCanBeReached(a.fsid))
                .Select(a => new {a.shop, a.fsid, dist = Useful.DistanceBetween(PlayerContext.S.CurrentFreeSpaceID, a.fsid) })
                .MinBy(b => b.dist);

        if (nearestSpecialShop != null)
            UIGlobal.SuggestFlyToShop<FittingModeControler>(nearestSpecialShop.fsid, itemId, beltIndex);
    }
}
