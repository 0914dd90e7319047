/*
 * Shows a modal store card for CurrentItem, which must be set before AddToScene because Awake
 * reads it. Start asks ItemUtility whether the item can be used. If so, it shows a purchase button
 * with the first price and a phase for its currency; otherwise it shows a lock panel with the
 * status message. Update refreshes both balances every frame, and buying goes through
 * FittingModeControler and then refreshes the owned count.
 */
using System.Linq;
using UnityEngine;

public class ShopItemInfoWindow : MonoBehaviour
{
    /// <summary>
    /// Values are used directly as PurchaseButton phases.
    /// </summary>
    private enum PurchaseButtonType
    {
        CREDITS,
        CRYSTALS,
    }

    public UIEquipmentButton Equipment;
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton PurchaseButton;
    public UISprite LockBackground;
    public UILabel LockLabel;
    public UILabel DescriptionLabel;
    public UILabel TitleLabel;
    public UILabel ResourcesLabel;
	public UILabel CrystalsLabel;
	public UILabel MoneyLabel;
    public UIInteractiveCollision globalCollision;

    public static Item CurrentItem { get; set; }

    public static ShopItemInfoWindow Instance { get; set; }

    private void Awake()
    {
        CloseButton.onClick = new UIComplexImageButton.ClickDelegate(onCloseButtonClick);
        PurchaseButton.onClick = new UIComplexImageButton.ClickDelegate(onPurchaseButtonClick);
        globalCollision.onClick = new UIInteractiveCollision.ClickDelegate(onGlobalCollisionClick);

        ResourcesLabel.text = Localization.Instance.Get("Store.AvailableResources");
        TitleLabel.text = CurrentItem.Name == null || CurrentItem.Name.Length == 0 ? "//TODO: localization!" : CurrentItem.Name;
        DescriptionLabel.text = CurrentItem.InfoWindowDescription;

        Equipment.Clickable = false;
        Equipment.SetText(3, CountItems().ToString());

        // Called once here so both balance labels are filled before the first frame.
        Update();
        UIAnchor anchor = GetComponentInChildren<UIAnchor>();
        anchor.UpdateAndDeactivate();
    }

    private void Start()
    {
		OperationStatus status = ItemUtility.CanUseItemStatus(CurrentItem, FittingModeControler.FittingModes.NONE);

        // The status decides the button here and the lock panel below, and its Message fills the
        // lock label.
        PurchaseButton.Visible = status;

        if (PurchaseButton.Visible)
        {
			// Only the first price is shown. First throws if the item has no prices.
			Price price = CurrentItem.Price.First();
			bool isCredits = price.Currency == Currency.Credits;

			// A credits price selects the CREDITS phase and any other currency selects CRYSTALS.
			PurchaseButton.Phase = isCredits ? (int)PurchaseButtonType.CREDITS : (int)PurchaseButtonType.CRYSTALS;
            PurchaseButton.SetText(Localization.Instance.Get("Store.PurchaseButton"));
			PurchaseButton.SetText(1, price == null ? "0" : price.Value.ToString());
        }

        LockBackground.Visible = !status;
        LockLabel.Visible = !status;

        if (LockLabel.Visible)
        {
            LockLabel.text = status.Message;
        }

        Equipment.Type = CurrentItem.IsEquipmentIcon ? UIEquipmentButton.EquipmentType.EQUIPMENT : UIEquipmentButton.EquipmentType.CONSUMABLE;
        Equipment.Quality = CurrentItem.Quality;
        Equipment.SpriteName = CurrentItem.Icon;
        Equipment.MakeIconPixelPerfect();
    }

    private void Update()
    {
		MoneyLabel.text = PlayerContext.S.GameMoney.ToString();
        CrystalsLabel.text = PlayerContext.S.RealMoney.ToString();
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public static void AddToScene()
    {
        if (Instance != null)
        {
            return;
        }

        Instance = WindowManager.PushWindow<ShopItemInfoWindow>("Prefabs/UI/Common/ShopItemInfoWindow", WindowManager.ShowFlags.Modal);
    }

    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<ShopItemInfoWindow>())
        {
            return;
        }

        WindowManager.PopWindow<ShopItemInfoWindow>();
    }

    public static void ProcessBackButton()
    {
		// Passes null because the handler ignores its button argument.
		Instance.onCloseButtonClick(null);
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        RemoveFromScene();
    }

    private void onPurchaseButtonClick(UIComplexImageButton button)
    {
        FittingModeControler.Instance.PurchaseItem(CurrentItem);
        // Recounts after the purchase so the displayed amount follows the inventory.
        Equipment.SetText(3, CountItems().ToString());
    }

    private void onGlobalCollisionClick()
    {
        RemoveFromScene();
    }

    private string CountItems()
    {
        int count = ItemUtility.CountItems(CurrentItem.TemplateID, ItemUtility.CountItemsLocation.AllOnBoard);
        // Zero shows as empty text rather than "0".
        return count == 0 ? string.Empty : count.ToString();
    }
}
