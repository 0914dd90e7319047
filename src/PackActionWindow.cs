/*
 * Shows a modal starter-pack offer. Awake prices the pack's ship and its real-currency items,
 * applies a discount picked by the action's periodic index, and builds one item cell per reward.
 * The discounted total is kept in packPrice. updateActionButton compares it with the player's real
 * money in Awake and again whenever this window returns to the top of the window stack. Update
 * refreshes the countdown every frame from the live action list. The action button either sends
 * the player to the currency screen, or deducts packPrice, grants the ship and rewards, completes
 * the action and closes.
 */
using System;
using System.Linq;
using Data;
using Items;
using Rewards;
using UnityEngine;

public class PackActionWindow : MonoBehaviour
{
    /// <summary>
    /// Cast to int and used as ActionButton.Phase, so the order picks the button look: DEFAULT when
    /// funds fall short, GREEN when the purchase can go ahead.
    /// </summary>
    private enum ActionButtonModes
    {
        DEFAULT,
        GREEN
    }

    public UIComplexImageButton CloseButton;
    public UIComplexImageButton ActionButton;
    public UISprite Strikethrough;
    public UISprite TimerIcon;
    public UILabel HeaderLabel;
    public UILabel DescriptionLabel;
    public UILabel DiscountLabel;
    public UILabel NewPriceLabel;
    public UILabel OldPriceLabel;
    public UILabel ActionLabel;
    public UILabel TimerLabel;
    public UITexture Shade;
    public UITexture TutorialShade;
    public UITexture BackgroundImage;
    public UITable ItemsTable;
    public Material[] ItemsMaterials;

    /// <summary>
    /// Discounted pack price in real money. Set once in Awake and read by updateActionButton and
    /// onActionButtonClick.
    /// </summary>
    private int packPrice;

    public static PackActionWindow Instance { get; set; }

    public static UITexture WindowShade
    {
        get { return Instance != null ? Instance.Shade : null; }
    }

    /// <summary>
    /// Must be set before AddToScene, because Awake reads the name, prices, rewards and background
    /// from it.
    /// </summary>
    public static StarterPackAction ActionInfo { get; set; }

    public static void AddToScene()
    {
        Instance = WindowManager.PushWindow<PackActionWindow>("Prefabs/UI/Actions/PackActionWindow", WindowManager.ShowFlags.Modal);
        UIGlobalMenu.Instance.Hidden = true;
    }

    public static void RemoveFromScene()
	{
        // Does nothing unless this window is topmost, so a repeated call after the pop is ignored.
        if (!WindowManager.IsOnTop<PackActionWindow>())
			return;

        WindowManager.PopWindow<PackActionWindow>(true);
        UIGlobalMenu.Instance.Hidden = false;
        
        // Assigning RequestedMode to itself runs the property setter again with the current value
        // when the fitting screen is back on top.
        if (WindowManager.IsOnTop<FittingModeControler>())
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;

        SaleActionsManager.S.LastActionWindowClosedTime = SpaceTime.realtimeSinceStartup;
    }

    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }
	
	void Awake()
	{
        // Subscribed here and removed again in OnDestroy.
        WindowManager.TopWindowChanged += WindowManager_TopWindowChanged;
        
        HeaderLabel.text = ActionInfo.Name;
        DescriptionLabel.text = ActionInfo.Description;
        ActionLabel.text = Localization.Instance.Get("Action.TimeLeft");

        // Undiscounted total: the ship's first price entry plus, for each reward item priced in
        // Reals, amount times price divided by StoreStack. For example, an item priced 30 with
        // StoreStack 10, granted 25 times, adds 25*30/10 = 75. Items in other currencies add
        // nothing here but still get a cell below.
        float summaryOriginalPrice = 0;
        PackagedShip ship = null;
        ItemUtility.PackagedShipReferences.TryGetValue(ActionInfo.ShipID, out ship);
        if (ship != null)
            summaryOriginalPrice += ship.Price[0].Value;

        var items = ActionInfo.Reward.GetItems().ToArray();

        foreach (var itemReward in items.Where (a => ItemUtility.ItemReferences[a.ItemTemplateID].Price[0].Currency == Currency.Reals))
        {
            Item item = ItemUtility.ItemReferences[itemReward.ItemTemplateID];
            summaryOriginalPrice += (float)itemReward.Amount * (float)item.Price[0].Value/item.StoreStack;
        }
        
        // Truncated toward zero for display, so a total of 74.9 shows as 74.
        int origPrice = (int)summaryOriginalPrice;

        int discountValue = 0;
        // The periodic index selects an entry of DiscountPercent. It stays 0 when the action has
        // no index and is clamped to the last entry, so index 5 with three entries uses the third.
        SaleActionsManager.S.PeriodicActionsIndex.TryGetValue(ActionInfo.ID, out discountValue);
        discountValue = Math.Min(discountValue, ActionInfo.DiscountPercent.Length - 1);
        int discountPercent = ActionInfo.DiscountPercent[discountValue];

        // For example, a total of 200 with a 25 percent discount gives (int)(200*0.75) = 150,
        // which becomes packPrice.
        int discountPrice = (int)(summaryOriginalPrice * (1f - discountPercent * 0.01f));
        packPrice = discountPrice;
        DiscountLabel.text = Localization.Instance.Get("Global.Discount") + " " + discountPercent + "%";
        OldPriceLabel.text = origPrice.ToString();
        NewPriceLabel.text = discountPrice.ToString();
        
        // Stretches the strikethrough sprite to the rendered width of the old price.
        UITools.SetScaleX(Strikethrough.cachedTransform, UITools.getLabelWidth(OldPriceLabel));
           
        CloseButton.onClick = onCloseButtonClick;
        updateActionButton();
        ActionButton.onClick = onActionButtonClick;

        TutorialShade.alpha = 0.0f;
        
        UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath() + "/Actions/", ActionInfo.BackgroundImage);
        BackgroundImage.UpdateOnce = true;

        // One cell per reward item plus one for the ship. When a ship is present it takes the
        // first cell and reward indices shift down by one. Each cell takes the material at its own
        // index in ItemsMaterials.
        int itemsCount = items.Count();
        if (ship != null)
            ++itemsCount;

        var itemUIRef = (GameObject)Resources.Load("Prefabs/UI/Actions/PackActionItem");
        for (int i = 0; i < itemsCount; ++i)
        {
            var item = UITools.AddUIObject<PackActionItem>(ItemsTable.gameObject, itemUIRef);
            item.IconTexture.material = ItemsMaterials[i];

            if (ship != null && i == 0)
            {
                item.CurrentItem = ship;
            }
            else
            {
                ItemReward itemReward = items[(ship != null ? i - 1 : i)];
                
                item.CurrentItem = ItemUtility.ItemReferences[itemReward.ItemTemplateID];
                // The quantity is shown only for consumables; other items get an empty label.
                item.QuantityLabel.text = item.CurrentItem.IsConsumable ? itemReward.Amount.ToString() : string.Empty;
            }
        }

        // Lays out the table only after all cells exist, then centres it around its current x.
        ItemsTable.Reposition();
        ItemsTable.CenterHorizontally(ItemsTable.cachedTransform.localPosition.x);
        
        var anchor = GetComponent<UIAnchor>();
        anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
        UITools.ScaleTutorialShade(TutorialShade);
    }

    /// <summary>
    /// Re-evaluates the button when this window becomes topmost again, so a balance change made on
    /// a screen above it is reflected.
    /// </summary>
    private void WindowManager_TopWindowChanged(Type t)
    {
        if (t == typeof(PackActionWindow))
            updateActionButton();
    }

    private void updateActionButton()
    {
        if (PlayerContext.S.RealMoney < packPrice)
        {
            ActionButton.Phase = (int)ActionButtonModes.DEFAULT;
            ActionButton.SetText(Localization.Instance.Get("MessageBox.GotoBank"));
        }
        else
        {
            ActionButton.Phase = (int)ActionButtonModes.GREEN;
            ActionButton.SetText(Localization.Instance.Get("TradingWindow.Buy"));
        }
    }
    
	void OnDestroy()
	{
        UITexturesManager.UnloadTexture(BackgroundImage);
        Instance = null;
        WindowManager.TopWindowChanged -= WindowManager_TopWindowChanged;
	}
	
	void Update()
	{
        refreshTime();
	}
	
	/// <summary>
	/// Looks up the action by ID among the active StarterPackActions on each call. Once it is gone,
	/// the timer, icon and label are hidden. Negative remaining time is shown as zero.
	/// </summary>
	void refreshTime()
	{
        var info = SaleActionsManager.S.ActiveActions.OfType<StarterPackAction>().Where(a => a.ID == ActionInfo.ID).FirstOrDefault();
        if (info != null)
        {
            ActionLabel.Visible = true;
            TimerIcon.Visible = true;

            var span = info.TimeLeftTillEnd;
            if (span < TimeSpan.Zero)
                span = TimeSpan.Zero;

            TimerLabel.text = UITools.BuildRemainingActionTime(span);
        }
        else
        {
            ActionLabel.Visible  = false;
            TimerIcon.Visible    = false;
            TimerLabel.text = string.Empty;
        }
    }

    void onCloseButtonClick(UIComplexImageButton button)
	{
        closeWindow();
	}

    void closeWindow()
    {
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        UITransitionManager.Instance.StartTransition<PackActionWindow>(false);
    }

    void onActionButtonClick(UIComplexImageButton button)
    {
        // If the action is no longer active, the window just closes and nothing is charged.
        if (!ActionInfo.TimeLine.IsActiveNow)
        {
            UITransitionManager.Instance.StartTransition<PackActionWindow>(false);
            return;
        }

        // When funds are short, marks the status bar's add-currency button as checked and opens
        // the currency screen on top, leaving this window beneath it.
        if (PlayerContext.S.RealMoney < packPrice)
        {
            UIStatusBar.Instance.AddCurrencyButton.Checked = true;
            UITransitionManager.Instance.StartTransition<CurrencyController>(true);
        }
        else
        {
            // In order: reports completion, deducts packPrice, adds and loads the ship when ShipID
            // is non-zero, claims the rewards and completes the action.
            SocialStats.S.ReportDataActionComplete(ActionInfo.ID, PlayerContext.S.Level);
            PlayerContext.S.RealMoney -= packPrice;
            if (ActionInfo.ShipID != 0)
            {
                PlayerContext.S.AddShipToHangar(ActionInfo.ShipID, true);
                PlayerContext.S.LoadShip(ActionInfo.ShipID, true);
            }
            ActionInfo.Reward.Claim (null, isTextAnimated: false);
            // The close transition is deferred until UIGlobal reports no topmost window open.
            SaleActionsManager.S.CompleteActionOrComplexEvent(ActionInfo.ID);
            (new Async()).Wait(() => !UIGlobal.IsTopMostWindowOpened).Do(() =>
            {
                UITransitionManager.Instance.StartTransition<PackActionWindow>(false);
            }).Run();
        }
    }

}
