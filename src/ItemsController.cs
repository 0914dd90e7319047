/*
 * Serves as the base for controllers that show aggregated fitting items in a UIVirtualList. A
 * subclass sets listItemPrefab before InitializeItemsList, then rebuilds the list by calling
 * LockItemsList, AddListItem for each item and UnlockItemsList. The highlighted item is shared
 * through the static UIFittingListItemData.HighlightedItem, and the list scrolls to it on unlock.
 */
using UnityEngine;

public abstract class ItemsController : MonoBehaviour
{
    public UIVirtualList ItemsList;
    protected GameObject listItemPrefab;
    
    public abstract void ConfigureEquipmentPanel(UIEquipmentPanel equipmentPanel, FittingModeControler.IAggregatedItem item);

    protected void InitializeItemsList(Material[] UITextureMaterials = null)
    {
        ItemsList.Initialize(listItemPrefab, 9, UITextureMaterials);
    }
    
    protected void AddListItem(FittingModeControler.IAggregatedItem item, bool bHighlight)
    {
        UIFittingListItemData itemData = new UIFittingListItemData();
        
        itemData.ID = item;
        itemData.item = item.Item;

        // Only the first item added with bHighlight is kept, because any later one finds
        // HighlightedItem already set.
        if (UIFittingListItemData.HighlightedItem == null && bHighlight)
        {
            UIFittingListItemData.HighlightedItem = itemData;
        }

        ItemsList.Add(itemData);
    }

    protected void LockItemsList()
    {
        // Clearing the highlight first lets the rebuilt list pick a new one.
        UIFittingListItemData.HighlightedItem = null;
        ItemsList.Lock();
        ItemsList.ClearAll();
        ItemsList.ResetScrolling();
    }
    
    protected void UnlockItemsList()
    {
        ItemsList.Unlock();
        
        if (UIFittingListItemData.HighlightedItem != null)
        {
            ItemsList.ScrollToItem(UIFittingListItemData.HighlightedItem, false);
        }
    }
}
