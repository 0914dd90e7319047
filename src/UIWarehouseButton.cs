/*
 * Warehouse row that shows one item with its warehouse and cargo amounts, plus Take and Store
 * buttons for moving it between the two. Awake sets both captions once; SetData refreshes every
 * widget for an item.
 */
using UnityEngine;


public class UIWarehouseButton : UIComplexImageButton
{
    public UISprite LeftBackgroundPart;
    public UISprite MiddleBackgroundPart;
    public UISprite RightBackgroundPart;
    public UISprite Icon;
    public UISprite IconBackground;
    public UISprite WarehouseCheckIcon;
    public UISprite InventoryCheckIcon;
    public UILabel MerchandiseLabel;
    public UILabel WarehouseAmountLabel;
    public UILabel InventoryAmountLabel;
    public UIComplexImageButton TakeButton;
    public UIComplexImageButton StoreButton;
    public UIComplexImageButton InfoButton;


    enum BackgroundTypes
    {
        NORMAL,
        DISABLED
    }


    enum IconBackgroundTypes
    {
        EQUIPMENT_COMMON,
        EQUIPMENT_ADVANCED,
        EQUIPMENT_RARE,
        CONSUMABLE_COMMON,
        CONSUMABLE_ADVANCED,
        CONSUMABLE_RARE
    }


    /// <summary>
    /// Устанавливает данные для кнопки
    /// </summary>
    public void SetData(Item item, int warehouseAmount, int inventoryAmount)
    {
        // Same quality-to-background mapping as the trading row; an unlisted quality keeps
        // EQUIPMENT_COMMON.
        IconBackgroundTypes iconBackgroundPhase = IconBackgroundTypes.EQUIPMENT_COMMON;
        switch (item.Quality)
        {
            case ItemQuality.Advanced:
                iconBackgroundPhase = item.IsEquipmentIcon ? IconBackgroundTypes.EQUIPMENT_ADVANCED : IconBackgroundTypes.CONSUMABLE_ADVANCED;
                break;
            case ItemQuality.Common:
                iconBackgroundPhase = item.IsEquipmentIcon ? IconBackgroundTypes.EQUIPMENT_COMMON : IconBackgroundTypes.CONSUMABLE_COMMON;
                break;
            case ItemQuality.Rare:
                iconBackgroundPhase = item.IsEquipmentIcon ? IconBackgroundTypes.EQUIPMENT_RARE : IconBackgroundTypes.CONSUMABLE_RARE;
                break;
        }
        IconBackground.Phase = (int)iconBackgroundPhase;
        Icon.spriteName = item.Icon;
        Icon.MakePixelPerfect();
        MerchandiseLabel.text = item.StoreName;
        WarehouseAmountLabel.text = warehouseAmount > 0 ? warehouseAmount.ToString() : "-";
        // Check icons are always hidden here, so the amount labels are always shown.
        WarehouseCheckIcon.Visible = false;
        WarehouseAmountLabel.Visible = !WarehouseCheckIcon.Visible;
        // Take is disabled at zero warehouse stock, and the middle background part shows DISABLED
        // unless the amount is positive. The cargo side mirrors this with Store and the right
        // part.
        TakeButton.Disabled = warehouseAmount == 0;
        TakeButton.skipAnimation();
        MiddleBackgroundPart.Phase = warehouseAmount > 0 ? (int)BackgroundTypes.NORMAL : (int)BackgroundTypes.DISABLED;
        InventoryAmountLabel.text = inventoryAmount > 0 ? inventoryAmount.ToString() : "-";
        InventoryCheckIcon.Visible = false;
        InventoryAmountLabel.Visible = !InventoryCheckIcon.Visible;
        StoreButton.Disabled = inventoryAmount == 0;
        StoreButton.skipAnimation();
        RightBackgroundPart.Phase = inventoryAmount > 0 ? (int)BackgroundTypes.NORMAL : (int)BackgroundTypes.DISABLED;
    }


    public override void Awake()
    {
        base.Awake();

        // Captions come from localization once, at Awake, not on each SetData.
        TakeButton.SetText(Localization.Instance.Get("TradingWindow.Take"));
        StoreButton.SetText(Localization.Instance.Get("TradingWindow.Store"));
    }
}
