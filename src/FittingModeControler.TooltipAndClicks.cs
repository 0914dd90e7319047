/*
 * Builds, fills and places the fitting screen's shared tooltip, and handles clicks and checks on
 * category buttons, equipment cells and belt buttons. The tooltip is driven by shared state:
 * SelectedCell, ClickedDisabledCell, SelectedBeltButton, Mode, PVPData and the
 * bDisableTooltipVisibilityUpdate flag. The click and check handlers change this state and then
 * call updateTooltip, which reads it and rebuilds the panel. onCellClick depends on call order: it
 * suppresses forced showing while it unchecks other cells, and only then records a clicked
 * disabled cell and shows the tooltip. Category switches close any open tooltip and wait one frame
 * before changing mode.
 */
using System;
using System.Linq;



public partial class FittingModeControler : ItemsController
{
    /// <summary>
    /// Rebuilds the tooltip for the current selection. Outside belt mode it describes a cell; in
    /// belt mode it describes the checked belt button; with neither it hides the tooltip.
    /// bUpdateVisibility true forces the tooltip visible with no animation. False only refreshes
    /// content and position when the tooltip is already visible.
    /// </summary>
    private void updateTooltip(bool bUpdateVisibility = true, bool bForceUpdate = false)
    {
        // Every branch below dereferences tooltip, so a missing tooltip ends the call here.
        if (tooltip == null)
        {
            return;
        }
        
        // onCellClick raises this flag while it unchecks the other cells. The resulting
        // onCellCheck callbacks then only refresh an already visible tooltip instead of popping it
        // open.
        if (bDisableTooltipVisibilityUpdate)
        {
            bUpdateVisibility = false;
        }
        
        // A clicked disabled cell takes precedence over the checked cell. onCellCheck clears
        // ClickedDisabledCell whenever a cell becomes checked.
        UIEquipmentCell selectedCell = ClickedDisabledCell == null ? SelectedCell : ClickedDisabledCell;
        if (Mode != FittingModeControler.FittingModes.BELT && selectedCell != null)
        {
            // Content is rebuilt only when the tooltip is already visible or is about to be shown.
            if (tooltip.Visible || bUpdateVisibility)
            {
                this.ConfigureEquipmentPanel(tooltip.EquipmentPanel, InstalledItem);
                
                bool bModuleState = false;                
                // These four strings fill text slots 0 to 3 of the action button. Slot 0 carries
                // the Remove caption only when the cell holds an installed item. Slot 3 receives
                // the empty-slot hint below.
                string actionButtonTitleByState0 = bModuleState || InstalledItem == null ? string.Empty : Localization.Instance.Get("Fitting.Remove");
                string actionButtonTitleByState1 = bModuleState ? Localization.Instance.Get("Fitting.Repair") : string.Empty;
                string actionButtonTitleByState2 = bModuleState ? (InstalledItem.RepairCost.Count > 0 ? InstalledItem.RepairCost[0].Value.ToString() : "0") : string.Empty;
                string actionButtonTitleByState3 = string.Empty;
                
                
                
                // No action caption is offered while PVPData is set.
                bool bShowButton = this.PVPData == null;
                // For an empty cell, the hint points to the first place where a usable item of the
                // cell's type exists: inventory first, then the main shop. In hangar mode, or when
                // neither place has one, the button is suppressed.
                if (InstalledItem == null)
                {
                    if (Mode == FittingModeControler.FittingModes.HANGAR)
                    {
                        bShowButton = false;
                    }
                    else if (PlayerContext.S.Inventory.Items.Any((Item a) => IsItemCorrespondsToCellType(a, selectedCell.CellType) && (bool)ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE)))
                    {
                        actionButtonTitleByState3 = Localization.Instance.Get("Fitting.EmptySlotShowInInventory");
                    }
                    else if (TradeManager.S.MainShop.Entries.Keys.Select((int a) => ItemUtility.ItemReferences[a]).Any((Item a) => IsItemCorrespondsToCellType(a, selectedCell.CellType) && (bool)ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE)))
                    {
                        actionButtonTitleByState3 = Localization.Instance.Get("Fitting.EmptySlotShowInShop");
                    }
                    else
                    {
                        bShowButton = false;
                    }
                }
                
                tooltip.EquipmentPanel.RefreshActionButtonState();
                // Clears the icon's slot-3 text, which belt mode uses for the item amount, so a
                // count left from a belt tooltip is not shown on a cell.
                tooltip.EquipmentPanel.EquipmentButton.SetText(3, string.Empty);
                
                // Disabled cells and suppressed buttons blank all four captions; Phase is set to 3
                // further down for the same condition.
                if (ClickedDisabledCell != null || !bShowButton)
                {
                    actionButtonTitleByState0 = string.Empty;
                    actionButtonTitleByState1 = string.Empty;
                    actionButtonTitleByState2 = string.Empty;
                    actionButtonTitleByState3 = string.Empty;
                }
                
                // Phase is written up to three times, and the last write wins. For example, an
                // empty enabled cell with a shop hint ends at 2; the same cell clicked while
                // disabled ends at 3.
                tooltip.EquipmentPanel.ActionButton.Phase = bModuleState ? 1 : 0;
                tooltip.EquipmentPanel.ActionButton.SetText(actionButtonTitleByState0);
                tooltip.EquipmentPanel.ActionButton.SetText(1, actionButtonTitleByState1);
                tooltip.EquipmentPanel.ActionButton.SetText(2, actionButtonTitleByState2);
                tooltip.EquipmentPanel.ActionButton.SetText(3, actionButtonTitleByState3);
                // Centering runs only when the button is visible after the panel refresh above.
                if (tooltip.EquipmentPanel.ActionButton.Visible)
                {
                    tooltip.EquipmentPanel.ActionButton.CenterIconAndLabel();
                }
                
                // The info text is cleared for every cell tooltip, whether or not an item is
                // installed.
                tooltip.EquipmentPanel.InfoLabel.text = string.Empty;
                // An empty cell describes the slot instead of an item. Afterburner, drill and
                // expander cells use the name and empty-slot text of one specific item type. Every
                // other cell type is converted with Useful.CastEnum to an ItemGroup, whose name
                // and slot description are used, so those cell types need a matching ItemGroups
                // entry.
                if (InstalledItem == null)
                {
                    ItemTypeInfo itemType = null;
                    if (selectedCell.CellType == UIEquipmentCell.CellTypes.Afterburner)
                    {
                        itemType = Data.EditorParsedData.S.ItemTypes[ItemType.WarpDrive];
                    }
                    else if (selectedCell.CellType == UIEquipmentCell.CellTypes.Drill)
                    {
                        itemType = Data.EditorParsedData.S.ItemTypes[ItemType.LaserDrill];
                    }
                    else if (selectedCell.CellType == UIEquipmentCell.CellTypes.Expanders)
                    {
                        itemType = Data.EditorParsedData.S.ItemTypes[ItemType.CargoExtender];
                    }
                    
                    string emtyTitle;
                    string emptyDescription;
                    if (itemType != null)
                    {
                        emtyTitle = itemType.Name;
                        emptyDescription = itemType.NewSlotsEmptyDescription;
                    }
                    else
                    {
                        ItemGroupInfo itemGroup = Data.EditorParsedData.S.ItemGroups[Useful.CastEnum<ItemGroup>(selectedCell.CellType)];
                        emtyTitle = itemGroup.Name;
                        emptyDescription = itemGroup.SlotDescription;
                    }
                    
                    tooltip.EquipmentPanel.TitleLabel.text = emtyTitle;
                    tooltip.EquipmentPanel.SpecialLabel.text = string.Empty;
                    // The icon shows common quality in hangar mode or for cells flagged EmptyCell;
                    // otherwise it shows the cell's own quality.
                    tooltip.EquipmentPanel.EquipmentButton.Quality = (Mode != FittingModeControler.FittingModes.HANGAR && !selectedCell.EmptyCell) ? selectedCell.Quality : ItemQuality.Common;
                    tooltip.EquipmentPanel.EquipmentButton.SpriteName = selectedCell.CellIconName;
                    tooltip.EquipmentPanel.EquipmentButton.Type = UIEquipmentButton.EquipmentType.EQUIPMENT;
                    tooltip.EquipmentPanel.EquipmentButton.Show(true, selectedCell.CellIconName);
                    tooltip.EquipmentPanel.ActionButton.Phase = 2;
                    
                    // A clicked disabled cell appends the localized disabled-slot note. The same
                    // disabled condition is passed to AddTextBlock with the text.
                    string description = emptyDescription;
                    if (ClickedDisabledCell != null)
                    {
                        description = description + " " + Localization.Instance.Get("Fitting.DisabledSlotDescription");
                    }
                    tooltip.EquipmentPanel.AddTextBlock(description, ClickedDisabledCell != null);
                    // Realignment follows AddTextBlock so the panel layout accounts for the new
                    // text block.
                    tooltip.EquipmentPanel.RealignFeatures();
                }
                if (ClickedDisabledCell != null || !bShowButton)
                {
                    tooltip.EquipmentPanel.ActionButton.Phase = 3;
                }
            }
            
            // The tooltip is made visible only after its content is built, and skipAnimation makes
            // it appear at once in its final state.
            if (bUpdateVisibility)
            {
                tooltip.Visible = true;
                tooltip.skipAnimation();
            }
            
            // The cell's local position plus its table's local position gives the cell's position
            // in the tables' common parent space. Cells in the three right-hand tables get the
            // tooltip on their left. A cell counts as lower half when it sits in a bottom table,
            // or when its child index is at least half the table's child count. For example, with
            // 6 children, index 3 is lower (3 >= 3) and index 2 is upper.
            if (tooltip.Visible || bUpdateVisibility)
            {
                UnityEngine.Transform cellTransform = selectedCell.cachedTransform;
                UnityEngine.Transform tableTransform = selectedCell.cachedTransform.parent;
                float tooltipX = cellTransform.localPosition.x + tableTransform.localPosition.x;
                float tooltipY = cellTransform.localPosition.y + tableTransform.localPosition.y;
                bool bRightSide = tableTransform == FirstRightCellsTable.cachedTransform || tableTransform == SecondRightCellsTable.cachedTransform || tableTransform == BottomRightCellsTable.cachedTransform;
                bool bLowerHalf = false;
                if (tableTransform == BottomLeftCellsTable.cachedTransform || tableTransform == BottomRightCellsTable.cachedTransform)
                {
                    bLowerHalf = true;
                }
                else
                {
                    for (int i = 0; i < tableTransform.childCount; i++)
                    {
                        if (tableTransform.GetChild(i) == cellTransform)
                        {
                            bLowerHalf = i >= tableTransform.childCount / 2;
                            break;
                        }
                    }
                }
                // Offsets apply only when both colliders exist; otherwise the tooltip is placed at
                // the cell's origin. Summing half of each width puts the tooltip's edge beside the
                // cell. For example, a 300-wide tooltip and an 80-wide cell on a left table at
                // x=100 give 100 + 190 + XOffset.
                if (selectedCell.BoxCollision != null && tooltip.BoxCollision != null)
                {
                    float halfWidth = (tooltip.BoxCollision.size.x + selectedCell.BoxCollision.size.x) * 0.5f;
                    tooltipX += (float)(bRightSide ? (-(float)halfWidth - tooltip.InverseXOffset) : (halfWidth + tooltip.XOffset));
                    // The cell's height is subtracted first. Lower-half cells then move up by half
                    // the combined heights plus InverseYOffset, and upper-half cells move down by
                    // YOffset, so the tooltip opens toward the screen centre.
                    tooltipY -= selectedCell.BoxCollision.size.y;
                    if (bLowerHalf)
                    {
                        tooltipY += (tooltip.BoxCollision.size.y + selectedCell.BoxCollision.size.y) * 0.5f + tooltip.InverseYOffset;
                    }
                    else
                    {
                        tooltipY -= tooltip.YOffset;
                    }
                }
                // The arrow uses the same side and half flags as the placement. Coordinates are
                // rounded to whole units before the tooltip is repositioned.
                tooltip.SetVisibleArrow(bRightSide, bLowerHalf);
                UITools.Reposition(tooltip.cachedTransform, UnityEngine.Mathf.Round(tooltipX), UnityEngine.Mathf.Round(tooltipY), tooltip.cachedTransform.localPosition.z, true);
            }
        }
        else if (Mode == FittingModeControler.FittingModes.BELT && SelectedBeltButton != null)
        {
            Item item = null;
            string amountText = string.Empty;
            bool bNotInventoryReference = false;
            // UserData holds the belt slot index. Indices 0 to 3 are defense slots, and 4 and up
            // are attack slots, which are rebased by subtracting 4. For example, UserData 5 is the
            // second attack slot (index 1).
            int beltIndex = (int)SelectedBeltButton.UserData;
            bool bDefense = beltIndex < 4;
            int freeVolume;
            // With PVPData set, the slot contents come from PvpShipInfo, not from the player's
            // belts. Each belt ID is paired with the amount at the same index in BeltAmounts, so
            // BeltAmounts must be at least as long as BeltIDs.
            if (this.PVPData != null)
            {
                
                pd<ItemIDAndAmount, Item>[] beltItems = this.PVPData.PvpShipInfo.BeltIDs.Select((int iid, int index) => new pd<ItemIDAndAmount, Item>(new ItemIDAndAmount(iid, this.PVPData.PvpShipInfo.BeltAmounts[index]), ItemUtility.ItemReferences[iid])).ToArray();
                
                if (SelectedBeltButton == ModuleCell)
                {
                    // The module cell shows the first BattleOrb found in that list, or nothing
                    // when there is none.
                    pd<ItemIDAndAmount, Item> battleOrbAndItem = beltItems.FirstOrDefault((pd<ItemIDAndAmount, Item> indexAndItem) => indexAndItem.item is Items.BattleOrb);
                    item = (battleOrbAndItem == null) ? null : battleOrbAndItem.item;
                    amountText = (battleOrbAndItem == null) ? string.Empty : battleOrbAndItem.iida.Amount.ToString();
                }
                else
                {
                    // The remaining entries are split by which of the player's belts accepts them.
                    // The slot index then selects a position in the matching filtered list, and
                    // slots past its end stay empty.
                    var defenceItems = beltItems.Where(bi => PlayerContext.S.DefenceBelt.IsAcceptedItem(bi.item)).ToArray();
                    var attackItems = beltItems.Where(bi => PlayerContext.S.AttackBelt.IsAcceptedItem(bi.item)).ToArray();
                    
                    if (bDefense)
                    {
                        if (beltIndex < defenceItems.Length)
                        {
                            item = defenceItems[beltIndex].item;
                            amountText = defenceItems[beltIndex].iida.Amount.ToString();
                        }
                    }
                    else
                    {
                        beltIndex -= 4;
                        
                        if (beltIndex < attackItems.Length)
                        {
                            item = attackItems[beltIndex].item;
                            amountText = attackItems[beltIndex].iida.Amount.ToString();
                        }
                    }
                }
                // The free volume is zero in PvP; the Install caption it would gate is blanked
                // below anyway.
                freeVolume = 0;
            }
            else
            {
                // The free volume is the capacity minus the used volume of the belt that owns the
                // slot. For example, capacity 10 with 7 used gives 3.
                BeltInventory beltInventory = (!bDefense) ? PlayerContext.S.AttackBelt : PlayerContext.S.DefenceBelt;
                freeVolume = beltInventory.Capacity - beltInventory.VolumeUsed;
                if (SelectedBeltButton == ModuleCell)
                {
                    // The module cell shows the chosen battle orb only while an inventory stack
                    // with that template exists; otherwise the slot reads as empty.
                    if (PlayerContext.S.ChosenBattleOrbID.HasValue)
                    {
                        ItemStack<Items.BattleOrb> itemStack = PlayerContext.S.Inventory.GetStacksOfType<Items.BattleOrb>().FirstOrDefault((ItemStack<Items.BattleOrb> a) => a.BaseItem.TemplateID == PlayerContext.S.ChosenBattleOrbID);
                        if (itemStack != null)
                        {
                            item = itemStack.BaseItem;
                            amountText = itemStack.Amount.ToString();
                        }
                    }
                }
                else
                {
                    // A reference flagged IsKeepedZero has no bag behind it. The item is resolved
                    // from its template ID, the amount shows "0", and bNotInventoryReference
                    // switches the action button to Install logic below.
                    BeltInventory.InventoryBagReference referenceByIndex = GetReferenceByIndex((int)SelectedBeltButton.UserData);
                    if (referenceByIndex != null)
                    {
                        bNotInventoryReference = referenceByIndex.IsKeepedZero;
                        if (!bNotInventoryReference)
                        {
                            item = referenceByIndex.BagForUse.BaseItem;
                            amountText = referenceByIndex.Amount.ToString();
                        }
                        else
                        {
                            item = ItemUtility.ItemReferences[referenceByIndex.ItemTemplateID];
                            amountText = "0";
                        }
                    }
                }
            }
            if (tooltip.Visible || bUpdateVisibility)
            {
                ConfigureEquipmentPanel(tooltip.EquipmentPanel, item);
                tooltip.EquipmentPanel.RefreshActionButtonState();
                tooltip.EquipmentPanel.EquipmentButton.SetText(3, amountText);
                if (tooltip.EquipmentPanel.LockBackground != null)
                {
                    tooltip.EquipmentPanel.LockBackground.Visible = false;
                    tooltip.EquipmentPanel.LockLabel.Visible = false;
                }
                // Evaluated only for an empty slot. It checks whether the inventory has a usable
                // item of the slot's group (modules, equipment for defense, ammunition for
                // attack), excluding PlasmaDrill in the equipment group. For belt slots, the item
                // must also not already be referenced in the target belt. The result chooses
                // between the inventory hint and the shop hint.
                bool bHasInventoryItem = (item == null) ? PlayerContext.S.Inventory.Items.Any((Item a) => (bool)ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE) && FittingTypes.GetItemGroup((object)((SelectedBeltButton == ModuleCell) ? FittingTypes.Belt.Modules : ((!bDefense) ? FittingTypes.Belt.Ammunition : FittingTypes.Belt.Equipment))).Group == a.Group && (a.Group != ItemGroup.Equipment || a.Type != ItemType.PlasmaDrill) && (SelectedBeltButton == ModuleCell || ((!bDefense) ? PlayerContext.S.AttackBelt : PlayerContext.S.DefenceBelt).GetReference(a.TemplateID) == null)) : false;
                // Checks whether the inventory holds any item with the shown item's template ID.
                bool bInInventory = (item == null) ? false : PlayerContext.S.Inventory.Items.Any((Item a) => a.TemplateID == item.TemplateID);
                string actionText = string.Empty;
                // For a zero-amount reference, Install is offered only when the inventory has the
                // item and the belt has free volume. Otherwise, Remove is offered for a filled
                // slot whose button is enabled.
                if (bNotInventoryReference)
                {
                    actionText = ((bInInventory && freeVolume > 0) ? Localization.Instance.Get("Fitting.Install") : string.Empty);
                }
                else
                {
                    actionText = ((item != null && !SelectedBeltButton.Disabled) ? Localization.Instance.Get("Fitting.Remove") : string.Empty);
                }
                string emptySlotText = string.Empty;
                // A zero-amount reference with nothing in inventory points to the shop. An enabled
                // empty slot points to inventory or the shop according to bHasInventoryItem.
                if (bNotInventoryReference && !bInInventory)
                {
                    emptySlotText = Localization.Instance.Get("Fitting.EmptySlotShowInShop");
                }
                else if (item == null && !SelectedBeltButton.Disabled)
                {
                    emptySlotText = (bHasInventoryItem ? Localization.Instance.Get("Fitting.EmptySlotShowInInventory") : Localization.Instance.Get("Fitting.EmptySlotShowInShop"));
                }
                // In PvP, both captions are blanked, and Phase is forced to 3 after everything
                // else.
                if (this.PVPData != null)
                {
                    actionText = string.Empty;
                    emptySlotText = string.Empty;
                }
                // Phase 0 is the baseline. A zero-amount reference becomes 3 when the item is in
                // inventory but the belt is full, and 2 when the item is not in inventory;
                // otherwise it stays 0. An empty slot becomes 2, or 3 when the button is disabled.
                tooltip.EquipmentPanel.ActionButton.Visible = true;
                tooltip.EquipmentPanel.ActionButton.Clickable = !SelectedBeltButton.Disabled;
                tooltip.EquipmentPanel.ActionButton.Phase = 0;
                tooltip.EquipmentPanel.ActionButton.SetText(actionText);
                tooltip.EquipmentPanel.ActionButton.SetText(1, string.Empty);
                tooltip.EquipmentPanel.ActionButton.SetText(2, string.Empty);
                tooltip.EquipmentPanel.ActionButton.SetText(3, emptySlotText);
                tooltip.EquipmentPanel.ActionButton.CenterIconAndLabel();
                if (bNotInventoryReference)
                {
                    if (bInInventory && freeVolume == 0)
                    {
                        tooltip.EquipmentPanel.ActionButton.Phase = 3;
                    }
                    else if (!bInInventory)
                    {
                        tooltip.EquipmentPanel.ActionButton.Phase = 2;
                    }
                }
                else if (item == null)
                {
                    // An empty belt slot gets a generic title, default icon and group description,
                    // chosen by module cell, defense or attack.
                    if (SelectedBeltButton == ModuleCell)
                    {
                        tooltip.EquipmentPanel.TitleLabel.text = Localization.Instance.Get("Fitting.Module");
                    }
                    else
                    {
                        // The localized ammo or consumables label has its colons removed before it
                        // is used as the title.
                        tooltip.EquipmentPanel.TitleLabel.text = Localization.Instance.Get((!bDefense) ? "Fitting.Ammo" : "Fitting.Consumables").Replace(":", string.Empty);
                    }
                    tooltip.EquipmentPanel.SpecialLabel.text = string.Empty;
                    tooltip.EquipmentPanel.InfoLabel.text = string.Empty;
                    string spriteName = (!bDefense) ? "Missile_Default" : "Item_Default";
                    if (SelectedBeltButton == ModuleCell)
                    {
                        spriteName = "Module_Default";
                    }
                    tooltip.EquipmentPanel.EquipmentButton.Quality = ItemQuality.Common;
                    tooltip.EquipmentPanel.EquipmentButton.SpriteName = spriteName;
                    tooltip.EquipmentPanel.EquipmentButton.Type = UIEquipmentButton.EquipmentType.CONSUMABLE;
                    tooltip.EquipmentPanel.EquipmentButton.Show(true, spriteName);
                    tooltip.EquipmentPanel.ActionButton.Phase = (SelectedBeltButton.Disabled ? 3 : 2);
                    ItemGroup slotGroup = (!bDefense) ? ItemGroup.Ammunition : ItemGroup.Equipment;
                    if (SelectedBeltButton == ModuleCell)
                    {
                        slotGroup = ItemGroup.Modules;
                    }
                    // The group's slot description is the base text. A disabled slot appends the
                    // localized disabled note for its belt side.
                    string slotDescription = Data.EditorParsedData.S.ItemGroups[slotGroup].SlotDescription;
                    if (SelectedBeltButton.Disabled)
                    {
                        slotDescription = slotDescription + " " + Localization.Instance.Get((!bDefense) ? "Fitting.Belt.DisabledAmmunitionSlot" : "Fitting.Belt.DisabledConsumablesSlot");
                    }
                    tooltip.EquipmentPanel.AddTextBlock(slotDescription, SelectedBeltButton.Disabled);
                    tooltip.EquipmentPanel.RealignFeatures();
                }
                if (this.PVPData != null)
                {
                    tooltip.EquipmentPanel.ActionButton.Phase = 3;
                }
            }
            
            if (bUpdateVisibility)
            {
                tooltip.Visible = true;
                tooltip.skipAnimation();
                // After the tooltip is shown, a disabled belt button's action button is set
                // unclickable again.
                if (Mode == FittingModeControler.FittingModes.BELT && SelectedBeltButton != null && SelectedBeltButton.Disabled)
                {
                    tooltip.EquipmentPanel.ActionButton.Clickable = false;
                }
            }
            if (tooltip.Visible || bUpdateVisibility)
            {
                // Belt buttons other than the module cell sit one level deeper, so the
                // grandparent's offset is added as well to reach the same space as the module
                // cell.
                UnityEngine.Transform buttonTransform = SelectedBeltButton.cachedTransform;
                UnityEngine.Transform beltTransform = SelectedBeltButton.cachedTransform.parent;
                float tooltipX = buttonTransform.localPosition.x + beltTransform.localPosition.x;
                float tooltipY = buttonTransform.localPosition.y + beltTransform.localPosition.y;
                if (SelectedBeltButton != ModuleCell)
                {
                    tooltipX += beltTransform.parent.localPosition.x;
                    tooltipY += beltTransform.parent.localPosition.y;
                }
                // Attack-belt slots get the tooltip on their left side; defense slots and the
                // module cell get it on the right.
                bool is2ndBelt = !bDefense;
                // True for every button except the module cell; it drives the upward shift and the
                // arrow.
                bool isNotModuleCell = SelectedBeltButton != ModuleCell;
                if (SelectedBeltButton.BoxCollision != null && tooltip.BoxCollision != null)
                {
                    // Horizontally, the offset is half the combined widths. Attack slots subtract
                    // BeltXOffset. Defense slots add BeltXOffset, or XOffset for the module cell.
                    // For example, a 300-wide tooltip and a 60-wide button give ±180 plus the
                    // offset.
                    float beltXOffset = (float)((SelectedBeltButton != ModuleCell) ? tooltip.BeltXOffset : 0f);
                    float halfWidth = (tooltip.BoxCollision.size.x + SelectedBeltButton.BoxCollision.size.x) * 0.5f;
                    tooltipX += (float)(is2ndBelt ? (-(float)halfWidth - beltXOffset) : (halfWidth + ((SelectedBeltButton != ModuleCell) ? beltXOffset : tooltip.XOffset)));
                    // The button's height is subtracted first. Belt buttons then move up by half
                    // the combined heights minus BeltYOffset, while the module cell only adds
                    // ModuleYOffset.
                    tooltipY -= SelectedBeltButton.BoxCollision.size.y;
                    if (isNotModuleCell)
                    {
                        tooltipY += (tooltip.BoxCollision.size.y + SelectedBeltButton.BoxCollision.size.y) * 0.5f - tooltip.BeltYOffset;
                    }
                    else
                    {
                        tooltipY += tooltip.ModuleYOffset;
                    }
                }
                tooltip.SetVisibleArrow(is2ndBelt, isNotModuleCell);
                UITools.Reposition(tooltip.cachedTransform, UnityEngine.Mathf.Round(tooltipX), UnityEngine.Mathf.Round(tooltipY), tooltip.cachedTransform.localPosition.z, true);
            }
        }
        else if (bUpdateVisibility)
        {
            tooltip.Visible = false;
            tooltip.skipAnimation();
        }
    }
    
    /// <summary>
    /// Walks every cell of the given type that is not Unavailable and returns the EmptyCell flag of
    /// the last such cell in list order. It returns false when no cell qualifies.
    /// </summary>
    private bool areAllSlotsEmpty(UIEquipmentCell.CellTypes type)
    {
        bool result = false;
        for (int i = 0; i < equipmentCellsList.Count; i++)
        {
            UIEquipmentCell uiequipmentCell = equipmentCellsList[i];
            if (uiequipmentCell.CellType == type && !uiequipmentCell.Unavailable)
            {
                result = uiequipmentCell.EmptyCell;
            }
        }
        return result;
    }
    /// <summary>
    /// The mode switch is wrapped in closeTooltipDone. If the tooltip is open, the cell selection
    /// is cleared and updateTooltip hides the tooltip, unless belt mode still has a checked belt
    /// button. The switch then runs one frame later through Async; with no tooltip open, it runs at
    /// once.
    /// </summary>
    private void onCategoryButtonClick(UIComplexImageButton button)
    {
        Action closeTooltipDone = delegate
        {
            // In PvP mode every category button first removes this controller from the scene. The
            // first three hand over to PVPWindow; store and hangar keep PVPMode set and request
            // the matching fitting mode instead.
            if (PVPMode)
            {
                RemoveFromScene();
                if (button == PVPModePlayerStatsCategoryButton)
                {
                    PVPWindow.RequestedMode = PVPWindow.Modes.PLAYER_STATS;
                }
                else if (button == PVPModeTournamentCategoryButton)
                {
                    PVPWindow.RequestedMode = PVPWindow.Modes.TOURNAMENT;
                }
                else if (button == PVPModeTopPlayersCategoryButton)
                {
                    PVPWindow.RequestedMode = PVPWindow.Modes.TOP_PLAYERS;
                }
                else if (button == PVPModeStoreCategoryButton)
                {
                    PVPMode = true;
                    RequestedMode = FittingModeControler.FittingModes.STORE;
                }
                else if (button == PVPModeHangarCategoryButton)
                {
                    PVPMode = true;
                    RequestedMode = FittingModeControler.FittingModes.HANGAR;
                }
                return;
            }
            // At a station, the first three buttons leave this screen for a TradingWindow mode and
            // set the tracked-task list visibility. Shop and hangar sync TradingWindow's mode and
            // stay here by setting RequestedMode.
            if (Station != null)
            {
                if (button == SpaceStationCategoryButton)
                {
                    RemoveFromScene();
                    TradingWindow.Instance.RequestedMode = TradingWindow.StationModes.STATION;
                    TradingWindow.Instance.SetTrackedTasksListsVisibility(true);
                }
                else if (button == SpaceStationStockMarketCategoryButton)
                {
                    RemoveFromScene();
                    TradingWindow.Instance.RequestedMode = TradingWindow.StationModes.STOCK_MARKET;
                    TradingWindow.Instance.SetTrackedTasksListsVisibility(false);
                }
                else if (button == SpaceStationWarehouseCategoryButton)
                {
                    RemoveFromScene();
                    TradingWindow.Instance.RequestedMode = TradingWindow.StationModes.WAREHOUSE;
                    TradingWindow.Instance.SetTrackedTasksListsVisibility(false);
                }
                else if (button == SpaceStationShopCategoryButton)
                {
                    TradingWindow.Instance.SynchronizeRequestedMode(TradingWindow.StationModes.SHOP);
                    RequestedMode = FittingModeControler.FittingModes.STORE;
                }
                else if (button == SpaceStationHangarCategoryButton)
                {
                    TradingWindow.Instance.SynchronizeRequestedMode(TradingWindow.StationModes.HANGAR);
                    RequestedMode = FittingModeControler.FittingModes.HANGAR;
                }
                return;
            }

            // Outside PvP and stations, each of the four category buttons maps to its own mode;
            // any other button changes nothing.
            if (button == EquipmentCategoryButton)
            {
                RequestedMode = FittingModeControler.FittingModes.EQUIPMENT;
            }
            else if (button == BeltCategoryButton)
            {
                RequestedMode = FittingModeControler.FittingModes.BELT;
            }
            else if (button == InventoryCategoryButton)
            {
                RequestedMode = FittingModeControler.FittingModes.INVENTORY;
            }
            else if (button == HangarCategoryButton)
            {
                RequestedMode = FittingModeControler.FittingModes.HANGAR;
            }
        };
        if (this.tooltip.Visible)
        {
            if (this.ClickedDisabledCell != null)
            {
                this.ClickedDisabledCell.Checked = false;
                this.ClickedDisabledCell = null;
            }
            if (this.SelectedCell)
            {
                this.SelectedCell.Checked = false;
                this.SelectedCell = null;
            }
            this.updateTooltip(true, false);
            new Async().WaitFrames(1).Do(closeTooltipDone).Run();
        }
        else
        {
            closeTooltipDone();
        }
    }
    
    /// <summary>
    /// The first loop only detects whether the clicked button is a disabled cell. The tooltip
    /// visibility flag is then raised so that unchecking the other cells cannot show the tooltip.
    /// ClickedDisabledCell is assigned only after that loop, because the check callbacks it
    /// triggers may clear it.
    /// </summary>
    private void onCellClick(UIComplexImageButton button)
    {
        UIEquipmentCell disabledCell = null;
        for (int i = 0; i < equipmentCellsList.Count; i++)
        {
            UIEquipmentCell uiequipmentCell = equipmentCellsList[i];
            if (uiequipmentCell == button && uiequipmentCell.Disabled)
            {
                disabledCell = uiequipmentCell;
                break;
            }
        }
        if (disabledCell != null)
        {
            bDisableTooltipVisibilityUpdate = true;
        }
        // Every other cell is unchecked, each firing onCellCheck. Clicking the already checked
        // cell refreshes the tooltip and shows it again.
        for (int j = 0; j < equipmentCellsList.Count; j++)
        {
            UIEquipmentCell uiequipmentCell2 = equipmentCellsList[j];
            if (uiequipmentCell2 != button)
            {
                uiequipmentCell2.Checked = false;
            }
            else if (uiequipmentCell2 == button && uiequipmentCell2.Checked)
            {
                this.updateTooltip(true, false);
            }
        }
        if (disabledCell != null)
        {
            bDisableTooltipVisibilityUpdate = false;
            ClickedDisabledCell = disabledCell;
            updateTooltip(bUpdateVisibility: true);
        }
    }
    
    /// <summary>
    /// Compares the selection before and after the change. Checking makes this cell the selection,
    /// clears any clicked disabled cell and starts tracking a frame over it. Unchecking stops the
    /// frame and clears the selection only if this cell held it. Highlights and the tooltip refresh
    /// only when the selection actually changed.
    /// </summary>
    private void onCellCheck(UICheckedImageButton button, bool bUserInput)
    {
        if (Instance == null)
        {
            return;
        }
        
        UIEquipmentCell uiequipmentCell = SelectedCell;
        if (button.Checked)
        {
            SelectedCell = (UIEquipmentCell)button;
            ClickedDisabledCell = null;
            FrameSystem.Instance.Track(button.gameObject, FramePrefabController.FrameType.Static, FrameSystem.Layer.OverUI);
            FrameSystem.Instance.Show(button.gameObject);
        }
        else
        {
            FrameSystem.Instance.StopTracking(button.gameObject);
            if (SelectedCell == button)
            {
                SelectedCell = null;
                ClickedDisabledCell = null;
            }
        }
        if (uiequipmentCell != SelectedCell)
        {
            updateCellsHighlight();
            updateTooltip(true, false);
        }
    }
    
    /// <summary>
    /// The list is rebuilt only for the filter being checked, not for the one being unchecked.
    /// </summary>
    public void onFilterSelect(UICheckedImageButton button)
    {
        if (button.Checked)
        {
            this.updateEquipmentList(Filters.SelectedFilterType);
        }
    }
    
    /// <summary>
    /// Closing hides the tooltip at once; in hangar mode the active cell is also deselected.
    /// </summary>
    private void onCellTooltipClose(UIComplexImageButton button)
    {
        this.tooltip.Visible = false;
        this.tooltip.skipAnimation();
        if (Mode == FittingModeControler.FittingModes.HANGAR)
        {
            this.deselectActiveCell();
        }
    }
    
    /// <summary>
    /// Keeps at most one belt button checked by unchecking the previous one when another takes
    /// over. updateTooltip receives bUserInput, so a programmatic check refreshes content without
    /// forcing the tooltip open.
    /// </summary>
    private void onBeltButtonCheck(UICheckedImageButton button, bool bUserInput)
    {
        UICheckedImageButton selectedBeltButton = SelectedBeltButton;
        if (button.Checked)
        {
            SelectedBeltButton = button;
        }
        else if (SelectedBeltButton == button)
        {
            SelectedBeltButton = null;
        }
        if (SelectedBeltButton != selectedBeltButton)
        {
            if (SelectedBeltButton != selectedBeltButton && selectedBeltButton != null && selectedBeltButton != button)
            {
                selectedBeltButton.Checked = false;
            }
            this.updateBeltQuantityPopUp();
            this.updateTooltip(bUserInput, false);
        }
    }
    
    /// <summary>
    /// UserData 4 and above selects the attack belt, and lower values select the defense belt. With
    /// no selection, the free volume is int.MaxValue, though the pop-up is then hidden anyway. The
    /// pop-up shows outside PvP for a non-module belt slot whose reference either holds items, or
    /// is a zero-amount reference with stock in inventory and free belt volume.
    /// </summary>
    private void updateBeltQuantityPopUp()
    {
        BeltInventory beltInventory = (SelectedBeltButton == null) ? null : (((int)SelectedBeltButton.UserData >= 4) ? PlayerContext.S.AttackBelt : PlayerContext.S.DefenceBelt);
        int freeVolume = (beltInventory == null) ? int.MaxValue : (beltInventory.Capacity - beltInventory.VolumeUsed);
        BeltInventory.InventoryBagReference beltRef = (SelectedBeltButton != null && SelectedBeltButton != ModuleCell) ? this.GetReferenceByIndex((int)SelectedBeltButton.UserData) : null;
        this.BeltQuantity.Visible = (this.PVPData == null && SelectedBeltButton != null && SelectedBeltButton != ModuleCell && beltRef != null && (!beltRef.IsKeepedZero || (PlayerContext.S.Inventory.Items.Any((Item a) => a.TemplateID == beltRef.ItemTemplateID) && freeVolume > 0)));
        if (this.BeltQuantity.Visible)
        {
            UnityEngine.Transform cachedTransform = SelectedBeltButton.cachedTransform;
            float x = cachedTransform.localPosition.x + cachedTransform.parent.localPosition.x - this.BeltQuantity.xOffset;
            float y = cachedTransform.localPosition.y + cachedTransform.parent.localPosition.y + this.BeltQuantity.yOffset;
            UITools.RepositionXY(this.BeltQuantity.transform, x, y, true);
            int itemVolume = 1;
            this.bAllowBeltAnimation = false;
            UIPopUp beltQuantity = this.BeltQuantity;
            // The maximum is the smaller of the inventory's total for that template across all
            // bags and the current amount plus the free volume divided by itemVolume. For example,
            // 12 in inventory, 3 in the belt and 4 free gives min(12, 7) = 7.
            int maxValue = Math.Min(PlayerContext.S.Inventory.Bags.Where((IItemBag a) => a.BaseItem.TemplateID == beltRef.ItemTemplateID).Sum((IItemBag a) => a.Amount), beltRef.Amount + freeVolume / itemVolume);
            beltQuantity.MaxValue = maxValue;
            // The current belt amount is set as the value without firing callbacks, while
            // bAllowBeltAnimation is false.
            this.BeltQuantity.SetValueWithoutCallbacks(beltRef.Amount);
            this.bAllowBeltAnimation = true;
        }
    }
    
    /// <summary>
    /// Clicking a belt button that is already checked shows its tooltip again. A change of checked
    /// button is handled by onBeltButtonCheck instead.
    /// </summary>
    private void onBeltButtonClick(UIComplexImageButton button)
    {
        for (int i = 0; i < beltButtons.size; i++)
        {
            UIConsumableCell uiconsumableCell = beltButtons.buffer[i];
            if (uiconsumableCell == button && uiconsumableCell.Checked)
            {
                updateTooltip(bUpdateVisibility: true);
            }
        }
    }
}
