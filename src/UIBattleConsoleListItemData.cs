/*
 * Drives two kinds of fitting list entries: a battle console entry that buys a store item or moves
 * an owned one onto the attack or defence belt during a battle, and a better-equipment entry that
 * offers a trip to a shop. Both set up the shared equipment panel in onSetData, and they act in
 * onClick only when the same entry was pushed and its action button was pressed. Buying pays the
 * price, adds the stack to the inventory, tallies it in BattleInstance.S.MiniStoreBeltRemovedItems
 * and then places it on a belt through AddToBelt. AddToBelt uses CanAddConsumable to choose
 * between filling slots itself and calling ForceAutoSet. Belt snapshots taken before a change are
 * handed to ProcessItemsDiff afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using UnityEngine;

public class UIBattleConsoleListItemData : UIFittingListItemData
{
  /// <summary>
  /// Owned stack this entry stands for; the install branch looks up its BaseItem template ID on the
  /// belt and in the removed-items tally.
  /// </summary>
  public IItemStack ItemStack;
  /// <summary>
  /// Selects the onClick branch: false means a store offer that is bought on click, true means an
  /// owned item that the click installs or removes.
  /// </summary>
  public bool bInventoryItem;

  public int inventoryItemAmount;

  public override void onSetData(UIComplexImageButton button)
  {
    UIEquipmentButton uiEquipmentButton = (UIEquipmentButton) button;
    this.equipmentPanel = uiEquipmentButton.EquipmentPanel;
    // The panel is put in battle console mode with the feature prefab and this entry as its list
    // data, and the item is shown with no comparison item.
    this.equipmentPanel.Mode = FittingModeControler.FittingModes.BATTLE_CONSOLE;
    this.equipmentPanel.PrefabOverride = "Prefabs/UI/Fitting/FittingEquipmentFeature";
    this.equipmentPanel.QuestBackground.Visible = false;
    this.equipmentPanel.FittingListItemData = this;
    this.equipmentPanel.SetItemData(true, false, this.item, (Item) null);
  }

  public override GameObject onClick(string objectName)
  {
    // A release on an entry other than the one that was pressed does nothing and returns null.
    if (this == UIVirtualListItemData.PushedListItem)
    {
      if (this.bPressedActionButton && (UnityEngine.Object) this.equipmentPanel != (UnityEngine.Object) null && this.equipmentPanel.ActionButton.name == objectName && this.canPressActionButton(objectName))
      {
        GameObject gameObject = ((Component) this.equipmentPanel.ActionButton).gameObject;
        // Items the attack belt accepts go there; every other item is routed to the defence belt.
        bool IsAttack = PlayerContext.S.AttackBelt.IsAcceptedItem(this.item);
        BeltInventory beltInventory = !IsAttack ? PlayerContext.S.DefenceBelt : PlayerContext.S.AttackBelt;
        if (!this.bInventoryItem)
        {
          // When the price can't be paid, the bank window opens and nothing is bought, but the
          // action button object is still returned.
          if (!PlayerContext.S.CanPayPrice(this.item.Price))
          {
            UIGlobal.ShowGoToBankWindow();
            return gameObject;
          }
          PlayerContext.S.PayPrice(this.item.Price);
          // A new stack of StoreStack units is created for the player; below, only the amount in
          // the first entry that AddItem returns is used.
          Item baseItem = ItemUtility.CreateItemsForPlayer(this.item.TemplateID, this.item.StoreStack).BaseItem;
          // The metric reports only the value of the first price entry.
          SocialStats.S.ReportDataGeneralMetric("battle_shop", this.item.TemplateID, this.item.StoreStack, PlayerContext.S.Level, ((IEnumerable<Price>) this.item.Price).First<Price>().Value, this.item.StoreName, EditorParsedData.S.ItemGroups[this.item.Group].Name);
          List<ItemIDAndAmount> itemIdAndAmountList = PlayerContext.S.Inventory.AddItem(baseItem.Bag, true);
          PlayerContext.S.FixInventoryBagsAndReferences();
          // Units bought this battle are tallied per template: an existing entry grows by
          // StoreStack, otherwise a new entry is added. Example: buying a 5-stack twice leaves one
          // entry with Amount 10.
          ItemIDAndAmount idAndAmount = ((IEnumerable<ItemIDAndAmount>) BattleInstance.S.MiniStoreBeltRemovedItems).FirstOrDefault<ItemIDAndAmount>((Func<ItemIDAndAmount, bool>) (a => a.ID == this.item.TemplateID));
          if (idAndAmount != null)
            idAndAmount.Amount += this.item.StoreStack;
          else
            BattleInstance.S.MiniStoreBeltRemovedItems.Add(new ItemIDAndAmount(this.item.TemplateID, this.item.StoreStack));
          // Both belts are snapshotted before AddToBelt runs so that ProcessItemsDiff can compare
          // the new contents with them.
          ItemIDAndAmount[] savedItems1 = BattleConsoleWindow.GetSavedItems(PlayerContext.S.AttackBelt);
          ItemIDAndAmount[] savedItems2 = BattleConsoleWindow.GetSavedItems(PlayerContext.S.DefenceBelt);
          BeltInventory.InventoryBagReference inventoryBagReference = ((IEnumerable<BeltInventory.InventoryBagReference>) beltInventory.References).FirstOrDefault<BeltInventory.InventoryBagReference>((Func<BeltInventory.InventoryBagReference, bool>) (a => a != null && a.ItemTemplateID == this.item.TemplateID));
          // AddToBelt takes a target total, not an increment: the first AddItem entry's amount
          // plus what the belt already holds for this template. Example: the slot holds 3 and
          // AddItem reports 5, so the target is 8.
          int amount = itemIdAndAmountList[0].Amount + (inventoryBagReference == null ? 0 : inventoryBagReference.Amount);
          // Passing true makes AddToBelt ignore any selected belt button.
          this.AddToBelt(new ItemIDAndAmount(this.item.TemplateID, amount), true);
          BattleConsoleWindow.ProcessItemsDiff(PlayerContext.S.AttackBelt, savedItems1);
          BattleConsoleWindow.ProcessItemsDiff(PlayerContext.S.DefenceBelt, savedItems2);
          BattleInstance.S.HaveBoughtToBelt = true;
          BattleConsoleWindow.Instance.updateItemsList(true);
          PlayerContext.S.SaveToDisk(false);
        }
        else
        {
          // Here the snapshots are taken before FixInventoryBagsAndReferences runs.
          ItemIDAndAmount[] savedItems1 = BattleConsoleWindow.GetSavedItems(PlayerContext.S.AttackBelt);
          ItemIDAndAmount[] savedItems2 = BattleConsoleWindow.GetSavedItems(PlayerContext.S.DefenceBelt);
          PlayerContext.S.FixInventoryBagsAndReferences();
          // Install or remove is decided by comparing the action button's current text with the
          // localized install label.
          if (this.equipmentPanel.ActionButton.GetText().Equals(Localization.Instance.Get("Fitting.Install")))
          {
            BeltInventory.InventoryBagReference inventoryBagReference = ((IEnumerable<BeltInventory.InventoryBagReference>) beltInventory.References).FirstOrDefault<BeltInventory.InventoryBagReference>((Func<BeltInventory.InventoryBagReference, bool>) (a => a != null && a.ItemTemplateID == this.ItemStack.BaseItem.TemplateID));
            // The target total is the units tallied for this template plus the units already on
            // the belt; First throws when the tally has no entry for the template.
            int amount = ((IEnumerable<ItemIDAndAmount>) BattleInstance.S.MiniStoreBeltRemovedItems).First<ItemIDAndAmount>((Func<ItemIDAndAmount, bool>) (a => a.ID == this.ItemStack.BaseItem.TemplateID)).Amount + (inventoryBagReference == null ? 0 : inventoryBagReference.Amount);
            this.AddToBelt(new ItemIDAndAmount(this.ItemStack.BaseItem.TemplateID, amount), false);
          }
          else
          {
            // Removal clears only the first of slots 0–3 that holds this template.
            for (int index = 0; index < 4; ++index)
            {
              BeltInventory.InventoryBagReference reference = beltInventory.References[index];
              if (reference != null && reference.ItemTemplateID == this.item.TemplateID)
              {
                beltInventory.References[index] = (BeltInventory.InventoryBagReference) null;
                break;
              }
            }
            BattleConsoleWindow.Instance.GetTooltip().Visible = false;
          }
          BattleConsoleWindow.ProcessItemsDiff(PlayerContext.S.AttackBelt, savedItems1);
          BattleConsoleWindow.ProcessItemsDiff(PlayerContext.S.DefenceBelt, savedItems2);
        }
        // Belt, weights, quantity pop-up and item list are refreshed after any action-button click
        // that gets past the price check.
        BattleConsoleWindow.Instance.updateBelt();
        BattleConsoleWindow.Instance.updateWeights();
        BattleConsoleWindow.Instance.updateBeltQuantityPopUp();
        BattleConsoleWindow.Instance.updateItemsList(true);
        return gameObject;
      }
      // A click on this entry that isn't a permitted action-button press only hides the tooltip.
      BattleConsoleWindow.Instance.GetTooltip().Visible = false;
    }
    return (GameObject) null;
  }

  /// <summary>
  /// Places a target total of ia.Amount units of a template on the belt that accepts it, in one of
  /// three ways: into the selected belt slot, through ForceAutoSet when CanAddConsumable reports a
  /// problem, or by topping up or creating a slot reference limited by the free capacity.
  /// </summary>
  private void AddToBelt(ItemIDAndAmount ia, bool bPurchase)
  {
    // The belt is chosen from the first inventory item with this template.
    Item selectedInventoryItem = PlayerContext.S.Inventory.Items.Where<Item>((Func<Item, bool>) (item => item.TemplateID == ia.ID)).FirstOrDefault<Item>();
    BeltInventory attackBelt = !PlayerContext.S.AttackBelt.IsAcceptedItem(selectedInventoryItem) ? PlayerContext.S.DefenceBelt : PlayerContext.S.AttackBelt;
    bool flag = false;
    int num = -1;
    if (!bPurchase && (UnityEngine.Object) BattleConsoleWindow.Instance.SelectedBeltButton != (UnityEngine.Object) null)
    {
      // Belt button UserData is a slot index in which 4 and above means the attack belt, lower
      // values the defence belt, and index % 4 is the slot within that belt. Example: 6 is attack
      // belt slot 2.
      num = (int) BattleConsoleWindow.Instance.SelectedBeltButton.UserData;
      // The selected slot is used only when it lies on the belt this item belongs to.
      if ((num >= 4 ? PlayerContext.S.AttackBelt : PlayerContext.S.DefenceBelt) == attackBelt)
        flag = true;
    }
    if (flag)
    {
      attackBelt.References[num % 4] = (BeltInventory.InventoryBagReference) null;
      // The amount is capped at the free capacity, except that a belt that is exactly full gets
      // int.MaxValue as the cap, so ia.Amount passes unchanged. Example: capacity 10, used 7,
      // amount 8 gives 3.
      attackBelt.ForceAutoSet(selectedInventoryItem.TemplateID, Math.Min(ia.Amount, attackBelt.VolumeUsed != attackBelt.Capacity ? attackBelt.Capacity - attackBelt.VolumeUsed : int.MaxValue), new int?(num % 4));
    }
    else if (UIBattleConsoleListItemData.CanAddConsumable(selectedInventoryItem, true) != UIBattleConsoleListItemData.CantAddConsumableType.Ok)
    {
      // When CanAddConsumable doesn't return Ok, the whole target goes to ForceAutoSet with no
      // slot given.
      attackBelt.ForceAutoSet(selectedInventoryItem.TemplateID, ia.Amount, new int?());
    }
    else
    {
      int num1 = attackBelt.Capacity - attackBelt.VolumeUsed;
      BeltInventory.InventoryBagReference inventoryBagReference = ((IEnumerable<BeltInventory.InventoryBagReference>) attackBelt.References).FirstOrDefault<BeltInventory.InventoryBagReference>((Func<BeltInventory.InventoryBagReference, bool>) (a => a != null && a.ItemTemplateID == ia.ID));
      if (inventoryBagReference != null)
      {
        // Only the missing part is added, and no more than the free space. Example: slot holds 3,
        // target 8, free 2, so it adds min(2, 5) = 2 and ends at 5.
        inventoryBagReference.Amount += Math.Min(num1, ia.Amount - inventoryBagReference.Amount);
      }
      else
      {
        // A new reference goes into the first empty slot and holds at most the free capacity.
        for (int index = 0; index < attackBelt.References.Length; ++index)
        {
          if (attackBelt.References[index] == null)
          {
            attackBelt.References[index] = new BeltInventory.InventoryBagReference()
            {
              ItemTemplateID = ia.ID,
              Amount = Math.Min(ia.Amount, num1)
            };
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Reports whether more of an item fits on the belt that accepts it, looking only at slots 0–3,
  /// the belt's free volume and the item's own Amount.
  /// </summary>
  public static UIBattleConsoleListItemData.CantAddConsumableType CanAddConsumable(Item item, bool bCheckCapacity = true)
  {
    bool flag1 = PlayerContext.S.AttackBelt.IsAcceptedItem(item);
    BeltInventory beltInventory = !flag1 ? PlayerContext.S.DefenceBelt : PlayerContext.S.AttackBelt;
    int num = beltInventory.Capacity - beltInventory.VolumeUsed;
    bool flag2 = false;
    BeltInventory.InventoryBagReference inventoryBagReference = (BeltInventory.InventoryBagReference) null;
    // The scan notes whether any slot is empty and keeps the reference for this template, the last
    // one if several match.
    for (int index = 0; index < 4; ++index)
    {
      BeltInventory.InventoryBagReference reference = beltInventory.References[index];
      if (reference == null)
        flag2 = true;
      else if (reference.ItemTemplateID == item.TemplateID)
        inventoryBagReference = reference;
    }
    // Free volume of exactly zero counts only when bCheckCapacity is set: a belt holding the
    // template then reports FullBelt, otherwise SmallCapacity. Otherwise a template not yet on the
    // belt is Ok only if a slot is empty, and one already there is Ok only while its slot amount
    // is below item.Amount.
    if (num == 0 && bCheckCapacity)
      return inventoryBagReference == null ? UIBattleConsoleListItemData.CantAddConsumableType.SmallCapacity : UIBattleConsoleListItemData.CantAddConsumableType.FullBelt;
    else if (inventoryBagReference == null)
      return flag2 ? UIBattleConsoleListItemData.CantAddConsumableType.Ok : UIBattleConsoleListItemData.CantAddConsumableType.SmallCapacity;
    else
      return inventoryBagReference.Amount < item.Amount ? UIBattleConsoleListItemData.CantAddConsumableType.Ok : UIBattleConsoleListItemData.CantAddConsumableType.FullBelt;
  }

  /// <summary>
  /// Result of CanAddConsumable; only Ok lets AddToBelt fill slots itself.
  /// </summary>
  public enum CantAddConsumableType
  {
    Ok = 0,
    FullBelt = 1,
    SmallCapacity = 3,
  }
}

/// <summary>
/// Entry for a better piece of equipment sold in a shop; clicking its action button suggests flying
/// to that shop.
/// </summary>
public class UIBetterEquipmentListItemData : UIFittingListItemData
{
  public int ShopFreeSpaceID;
  public int ShopAmount;

  public override void onSetData(UIComplexImageButton button)
  {
    UIEquipmentButton uiEquipmentButton = (UIEquipmentButton) button;
    this.equipmentPanel = uiEquipmentButton.EquipmentPanel;
    this.equipmentPanel.Mode = FittingModeControler.FittingModes.BETTER_EQUIPMENT;
    this.equipmentPanel.PrefabOverride = "Prefabs/UI/Fitting/FittingEquipmentFeature";
    this.equipmentPanel.QuestBackground.Visible = false;
    // Shop free space ID and amount are passed to the panel before SetItemData draws it.
    this.equipmentPanel.BetterEquipmentFreeSpaceID = this.ShopFreeSpaceID;
    this.equipmentPanel.BetterEquipmentAmount = this.ShopAmount;
    // The comparison item is the first installed ship-slot item of the same group; it stays null
    // when the entry has no item.
    Item s = null;
    if (this.item != null)
      s = PlayerContext.S.ShipSlots.Items.Where<Item>((Func<Item, bool>) (a => a.Group == this.item.Group)).FirstOrDefault<Item>();
    this.equipmentPanel.SetItemData(true, false, this.item, s);
  }

  public override GameObject onClick(string objectName)
  {
    if (this == UIVirtualListItemData.PushedListItem && this.bPressedActionButton && (UnityEngine.Object) this.equipmentPanel != (UnityEngine.Object) null && this.equipmentPanel.ActionButton.name == objectName && this.canPressActionButton(objectName))
    {
      // The shop's free space ID and the item's template go to SuggestFlyToShop for the better
      // equipment window.
      UIGlobal.SuggestFlyToShop<BetterEquipmentWindow>(this.ShopFreeSpaceID, this.item.TemplateID);
      return ((Component) this.equipmentPanel.ActionButton).gameObject;
    }
    return (GameObject) null;
  }
}
