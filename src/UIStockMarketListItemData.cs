/*
 * Holds the data for one stock market list row and routes input to the two child buttons of its
 * UIStockMarketButton by object name. onSetData caches the button and rechecks whether the item is
 * equipped. onPress marks this item as PushedListItem, and onClick acts only on the item that was
 * pressed. The action button hands the item to TradingWindow as a purchase or a sale. The
 * demand-info button charges the information cost and opens DemandWindow, or opens the bank window
 * when money falls short.
 */
using UnityEngine;

public class UIStockMarketListItemData : UIVirtualListItemData
{
	public int itemID;
	public bool isDemand;
	public bool isActive;
	public int price;
	public int stationAmount;
	public int inventoryAmount;

	private UIStockMarketButton stockMarketButton;


	public bool isInstalled { get; private set; }


	public UIStockMarketButton CachedStockMarketButton
	{
		get { return stockMarketButton; }
	}


	public override void onSetData(UIComplexImageButton button)
	{

		stockMarketButton = (UIStockMarketButton)button;
		// Counts as installed when at least one copy is equipped.
		isInstalled = ItemUtility.CountItems(itemID, ItemUtility.CountItemsLocation.Equipped) > 0;
		stockMarketButton.SetData(itemID, isActive, isDemand, price, stationAmount, inventoryAmount, isInstalled);
	}

	public override void onRefresh(bool bFull)
	{

	}

	public override void onPress(string objectName, bool bPressed)
	{

		if (bPressed)
			PushedListItem = this;

		if (stockMarketButton != null)
		{
			if (stockMarketButton.ActionButton.name == objectName && canPressChildButton(stockMarketButton.ActionButton))
				stockMarketButton.ActionButton.OnPressCallback(bPressed);
			else if (stockMarketButton.DemandInfoButton.name == objectName && canPressChildButton(stockMarketButton.DemandInfoButton))
				stockMarketButton.DemandInfoButton.OnPressCallback(bPressed);
		}
	}

	public override GameObject onClick(string objectName)
	{

		// Press and release must land on the same item; a click whose press began on another item
		// returns null.
		if (this == PushedListItem && stockMarketButton != null)
		{
			if (stockMarketButton.ActionButton.name == objectName && canPressChildButton(stockMarketButton.ActionButton))
			{
				stockMarketButton.ActionButton.OnClickCallback();

				// Клик по всплывающей кнопке – особая обработка для торгового окна
				if (stockMarketButton.IsPurchaseAction)
					TradingWindow.Instance.OnStockMarketPurchaseButtonClick(this);
				else
					TradingWindow.Instance.OnStockMarketSellButtonClick(this);

				return stockMarketButton.ActionButton.gameObject;
			}
			else if (stockMarketButton.DemandInfoButton.name == objectName && canPressChildButton(stockMarketButton.DemandInfoButton))
			{
				stockMarketButton.DemandInfoButton.OnClickCallback();
				// The comparison is strict, so money equal to the cost is enough and leaves zero.
				if (PlayerContext.S.GameMoney < TradingWindow.Instance.InformationServicesCost)
				{
					UIGlobal.ShowGoToBankWindow();
				}
				else
				{
					PlayerContext.S.GameMoney -= TradingWindow.Instance.InformationServicesCost;
					// ID is cast to ICommodityParams, so the list must give this item an ID of
					// that type or the cast throws.
					DemandWindow.CommodityParams = (SalesPoint.ICommodityParams)ID;
					DemandWindow.StationPrice = stockMarketButton.Price;
					DemandWindow.InventoryAmount = stockMarketButton.InventoryAmount;
					DemandWindow.IsDemand = isDemand;
					UITransitionManager.Instance.StartTransition<DemandWindow>(true);
				}

				return stockMarketButton.DemandInfoButton.gameObject;
			}
		}

		return null;
	}

	public override void onDrag(string objectName, Vector2 delta)
	{

		// Drag and drop on any named child are passed to the row's own button rather than to the
		// child.
		if (objectName != null)
			cachedButton.OnDragCallback(cachedButton.gameObject, delta);
	}

	public override void onDrop(string objectName, GameObject draggedObject)
	{

		if (objectName != null)
			cachedButton.OnDropCallback(cachedButton.gameObject);
	}

	protected bool canPressChildButton(UIComplexImageButton button)
	{

		if (button == null || button.Disabled || !button.Visible)
			return false;

		// Outside the tutorial a child works unless the interface is locked; in tutorial mode only
		// buttons on the tutorial list respond.
		return (!TutorialController.TutorialMode && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
			|| (TutorialController.TutorialMode && UIComplexImageButton.GetTutorialButtonsList().Contains(button));
	}
}
