/*
 * List entry for an artifact, taken either from the player's inventory or from the store, that
 * fills an equipment panel and handles its action button. onSetData configures the panel; onClick
 * buys or uses the artifact depending on bInventoryItem, then saves the player state.
 */
using UnityEngine;

public class UIArtifactListItemData : UIFittingListItemData
{
    public IItemStack ItemStack;
    public bool bInventoryItem;

    public override void onSetData(UIComplexImageButton button)
    {
        // The cast throws if any other button type is passed in.
        var equipmentButton = (UIEquipmentButton)button;
        equipmentPanel = equipmentButton.EquipmentPanel;
        equipmentPanel.Mode = bInventoryItem ? FittingModeControler.FittingModes.ARTIFACTS_INVENTORY : FittingModeControler.FittingModes.ARTIFACTS_STORE;
        equipmentPanel.PrefabOverride = "Prefabs/UI/Fitting/FittingEquipmentFeature";
        equipmentPanel.QuestBackground.Visible = false;
        equipmentPanel.SetItemData(true, false, item, null);
    }


    public override GameObject onClick(string objectName)
    {
        // Clicks are handled only for the currently pushed list item.
        if ((object)this == UIVirtualListItemData.PushedListItem)
        {
            if ((!bPressedActionButton && objectName == cachedButton.name) && item != null)
            {
                return null;
            }
            else if ((bPressedActionButton && equipmentPanel != null && equipmentPanel.ActionButton.name == objectName) && canPressActionButton(objectName))
            {
                var actionButtonGO = equipmentPanel.ActionButton.gameObject;
                if (!bInventoryItem)
                {
                    // Price and cargo space are checked before anything is paid, and a failed
                    // check returns without changing any state.
                    if (!PlayerContext.S.CanPayPrice(item.Price))
                    {
                        UIGlobal.ShowGoToBankWindow();
                        return actionButtonGO;
                    }

                    // Cargo space blocks the purchase only when overloading is not allowed.
                    if (!PlayerContext.S.Inventory.CanAddItem(item, item.StoreStack) && !PlayerContext.S.IsCargoOverloadingAllowed)
                    {
                        PlayerContext.S.WarnCargoOverload();
                        return actionButtonGO;
                    }

                    PlayerContext.S.PayPrice(item.Price);
                    PlayerContext.S.Inventory.AddItem(ItemUtility.CreateItemsForPlayer(item.TemplateID, item.StoreStack), PlayerContext.S.IsCargoOverloadingAllowed);

                    var result = false;
                    TradeManager.S.MainShop.Buy(item.TemplateID, out result, false);

                    ArtifactsWindow.Instance.updateArtifactsList();
                    PlayerContext.S.SaveToDisk(false);
                }
                else
                {
                    // The amount is read before Use. With one left the whole list is rebuilt;
                    // otherwise only the panel quantity is refreshed.
                    var count = ItemStack.Amount;
                    ((Items.IUsable)ItemStack.BaseItem).Use(null);
                    PlayerContext.S.FixInventoryBagsAndReferences();

                    if (count == 1)
                    {
                        ArtifactsWindow.Instance.updateArtifactsList();
                    }
                    else
                    {
                        equipmentPanel.updateQuantity();
                    }
                    PlayerContext.S.SaveToDisk(false);
                }

                if (TutorialController.TutorialMode)
                {
                    equipmentPanel.ActionButton.onTutorialClick(equipmentPanel.ActionButton);
                }

                // The action button's GameObject is returned after the purchase path and the use
                // path, and also after a blocked purchase.
                return actionButtonGO;
            }
        }

        return null;
    }
}
