using UnityEngine;

/// <summary>
/// Data for one warehouse list row: an item with its amounts in the station warehouse and in the
/// hold. Clicks on the row's take and store buttons go to the trading window.
/// </summary>
public class UIWarehouseListItemData : UIVirtualListItemData
{
	public Item item;
	public int inventoryAmount;
	public int warehouseAmount;

	private UIWarehouseButton warehouseButton;


	public override void onSetData(UIComplexImageButton button)
	{
		warehouseButton = (UIWarehouseButton)button;
		warehouseButton.SetData(item, warehouseAmount, inventoryAmount);
	}

	public override void onRefresh(bool bFull)
	{
		if (bFull && warehouseButton != null)
			warehouseButton.SetData(item, warehouseAmount, inventoryAmount);
	}

	public override void onPress(string objectName, bool bPressed)
	{
		if (bPressed)
			PushedListItem = this;

		UIComplexImageButton child = getChildButton(objectName);
		if (child != null)
			child.OnPressCallback(bPressed);
	}

	public override GameObject onClick(string objectName)
	{
		// Ignores a release on a different row from the one pressed.
		if (this != PushedListItem)
			return null;

		UIComplexImageButton child = getChildButton(objectName);
		if (child == null)
			return null;

		child.OnClickCallback();

		if (child == warehouseButton.TakeButton)
			TradingWindow.Instance.OnWarehouseTakeButtonClick(this);
		else if (child == warehouseButton.StoreButton)
			TradingWindow.Instance.OnWarehouseStoreButtonClick(this);

		return child.gameObject;
	}

	/// <summary>
	/// The child button (take, store or info) with the object name, when it can be pressed now.
	/// </summary>
	private UIComplexImageButton getChildButton(string objectName)
	{
		if (warehouseButton == null)
			return null;

		UIComplexImageButton[] children = { warehouseButton.TakeButton, warehouseButton.StoreButton, warehouseButton.InfoButton };
		for (int i = 0; i < children.Length; i++)
		{
			if (children[i] != null && children[i].name == objectName && canPressChildButton(children[i]))
				return children[i];
		}

		return null;
	}

	private bool canPressChildButton(UIComplexImageButton button)
	{
		// Hidden or disabled children never take input. In tutorial mode only the listed tutorial
		// buttons do; outside it, all do unless the interface is locked.
		if (button.Disabled || !button.Visible)
			return false;

		return (!TutorialController.TutorialMode && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
			|| (TutorialController.TutorialMode && UIComplexImageButton.GetTutorialButtonsList().Contains(button));
	}
}
