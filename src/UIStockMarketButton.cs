/*
 * Trading window row that shows one market record for an item: icon, name, price, station and
 * cargo amounts, and a buy or sell action. SetData fills every widget from its arguments and keeps
 * the price and cargo amount for later reads.
 */
using UnityEngine;


public class UIStockMarketButton : UIComplexImageButton
{

    public UISprite LeftBackgroundPart;
    public UISprite RightBackgroundPart;
    public UISprite Icon;
    public UISprite IconBackground;
    public UISprite PriceIcon;
    public UISprite InventoryAmountIcon;
    public UISprite StationAmountIcon;
    public UILabel MerchandiseLabel;
    public UILabel ActionLabel;
    public UILabel PriceLabel;
    public UILabel StationAmountLabel;
    public UILabel InventoryAmountLabel;
    public UILabel ItemStatusLabel;
    public UIComplexImageButton ActionButton;
    public UIComplexImageButton InfoButton;
    public UIComplexImageButton DemandInfoButton;


    /// <summary>
    /// Derived from the action button's phase, which SetData sets from isDemand.
    /// </summary>
    public bool IsPurchaseAction
    {
        get
        { return ActionButton.Phase == (int)ButtonTypes.PURCHASE; }
    }


    public int Price { get; private set; }


    public int InventoryAmount { get; private set; }


    enum BackgroundTypes
    {
        NEUTRAL,
        DISABLED
    }


    enum ButtonTypes
    {
        PURCHASE,
        SELL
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
    /// <param name="itemID">ID предмета</param>
    /// <param name="isActive">запись от текущей станции или нет</param>
    /// <param name="isDemand">запись по покупке или по продаже</param>
    /// <param name="price">цена</param>
    /// <param name="amount">количество</param>
    /// <param name="inventoryAmount">количество в трюме</param>
    /// <param name="isInstalled">признак установки снаряжения</param>
    public void SetData(int itemID, bool isActive, bool isDemand, int price, int amount, int inventoryAmount, bool isInstalled)
    {
        Price = price;
        InventoryAmount = inventoryAmount;
        Item baseItem = ItemUtility.ItemReferences[itemID];

        // Quality, together with whether the item uses an equipment icon, picks the icon
        // background phase; a quality outside the three cases keeps EQUIPMENT_COMMON.
        IconBackgroundTypes iconBackgroundPhase = IconBackgroundTypes.EQUIPMENT_COMMON;
        switch (baseItem.Quality)
        {
            case ItemQuality.Advanced:
                iconBackgroundPhase = baseItem.IsEquipmentIcon ? IconBackgroundTypes.EQUIPMENT_ADVANCED : IconBackgroundTypes.CONSUMABLE_ADVANCED;
                break;
            case ItemQuality.Common:
                iconBackgroundPhase = baseItem.IsEquipmentIcon ? IconBackgroundTypes.EQUIPMENT_COMMON : IconBackgroundTypes.CONSUMABLE_COMMON;
                break;
            case ItemQuality.Rare:
                iconBackgroundPhase = baseItem.IsEquipmentIcon ? IconBackgroundTypes.EQUIPMENT_RARE : IconBackgroundTypes.CONSUMABLE_RARE;
                break;
        }
        IconBackground.Phase = (int)iconBackgroundPhase;
        Icon.spriteName = baseItem.Icon;
        // MakePixelPerfect is called after the sprite change so the icon takes the new sprite's
        // size.
        Icon.MakePixelPerfect();
        MerchandiseLabel.text = baseItem.StoreName;
        ActionLabel.text = Localization.Instance.Get(isDemand ? "TradingWindow.Demand" : "TradingWindow.Bid");
        // A record from another station shows "-" for amount and price and hides their icons.
        StationAmountLabel.text = isActive ? amount.ToString() : "-";
        StationAmountIcon.Visible = isActive;
        PriceLabel.text = isActive ? price.ToString() : "-";
        PriceIcon.Visible = isActive;
        // A cargo amount of zero or less shows "-" and hides the icon.
        InventoryAmountLabel.text = inventoryAmount > 0 ? inventoryAmount.ToString() : "-";
        InventoryAmountIcon.Visible = inventoryAmount > 0;
        ActionButton.Phase = isDemand ? (int)ButtonTypes.SELL : (int)ButtonTypes.PURCHASE; // DEMAND == SELL, BID == PURCHASE
        ActionButton.SetText(Localization.Instance.Get(isDemand ? "TradingWindow.Sell" : "TradingWindow.Buy"));
        // Selling is disabled when the cargo holds none and the item is not installed, so
        // installed equipment stays sellable. Buying is disabled when the station has none left.
        ActionButton.Disabled = isDemand ? (inventoryAmount <= 0 && !isInstalled) : amount <= 0;
        ActionButton.skipAnimation();
        DemandInfoButton.SetText(Localization.Instance.Get("TradingWindow.Info"));
        // The second text slot carries the information service cost; the button is hidden for
        // equipment.
        DemandInfoButton.SetText(1, TradingWindow.Instance.InformationServicesCost.ToString());
        DemandInfoButton.Visible = !baseItem.IsEquipment;

        bool isItemInSlot = ItemUtility.IsItemInPlayersSlots(baseItem);
        bool isItemInWarehouse = ItemUtility.IsItemInPlayersWarehouse(baseItem);
        ItemStatusLabel.Visible = baseItem.IsEquipment;
        // Shown only for equipment. Installed takes precedence over stored in the warehouse, and
        // an item in neither place gets empty text.
        ItemStatusLabel.text = isItemInSlot
            ? Localization.Instance.Get("Fitting.ItemIsInstalled")
            : isItemInWarehouse
                ? Localization.Instance.Get("TradingWindow.StoredInWarehouse")
                : string.Empty;
    }


    /// <summary>
    /// Hidden rows skip the base update.
    /// </summary>
    public override void Update()
    {
        if (!Visible)
            return;

        base.Update();
    }
}
