/*
 * Drives one fitting-screen item panel. SetItemData stores the aggregated item, picks the
 * background phase, and rebuilds the awesomeness score and stat rows, comparing them with a second
 * item when one is given. It then calls SetEquipmentData, which fills the title, pack size, icon,
 * artifact labels, quantity and info text, and ends with RefreshActionButtonState. That method
 * derives the action button's visibility, phase and texts and the lock overlay from Mode,
 * SpecialMode, shop entries and player state. Awake instantiates the slot and measures layout
 * offsets that later positioning needs, and Mode, SpecialMode and FittingListItemData must be set
 * before SetItemData reads them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Items;
using System.Linq;

public class UIEquipmentPanel : UIFeaturesPanel
{
    /// <summary>
    /// Background phase used in place of the item quality when the store entry for the current item
    /// is out of stock.
    /// </summary>
    private const int unavailableItemBackgroundPhaseIndex = 3;
	/// <summary>
	/// When this is null, Awake leaves the equipment button clickable; otherwise the button starts
	/// blocked.
	/// </summary>
	public UIComplexImageButton InfoButton;
	public UIEquipmentActionButton ActionButton;

	public UISprite AwesomenessIcon;
	public UISprite QuestBackground;
	public UISprite StrikethroughIcon;

	public UITexture IconTexture;

	public UILabel TitleLabel;
    public UILabel StorePackAmountLabel;
	public UILabel AwesomenessLabel;
	public UILabel EmptyStateLabel;
	public UILabel EmptySlotLabel;
	public UILabel SpecialLabel;
	public UILabel InfoLabel;
	
	public UISprite LockBackground;
	public UILabel LockLabel;
	
	public UISprite ArtifactsClockIcon;
	public UILabel ArtifactsDurationLabel;
	public UILabel ArtifactsStateLabel;

	public GameObject EquipmentPlaceholder;

	/// <summary>
	/// Set by SetItemData; CurrentItem and the action button's UserData both read it, so a null
	/// here makes CurrentItem null.
	/// </summary>
	public FittingModeControler.IAggregatedItem CurrentAggregatedItem;
	public Item CurrentItem
	{
		get
		{
			return CurrentAggregatedItem == null ? null : CurrentAggregatedItem.Item;
		}
	}

	/// <summary>
	/// Backing field for AwesomenessType, whose setter also pushes the value into the icon and
	/// label phases.
	/// </summary>
	private ModificationTypeEnum modificationType;
    /// <summary>
    /// Holds a value only while showButton is running.
    /// </summary>
    private bool bShowSprites;
	/// <summary>
	/// Computed only in the HANGAR branch of RefreshActionButtonState and read again later in the
	/// same call to choose Activate or Purchase text; in other modes it keeps its last value.
	/// </summary>
	private bool bAvailableShip;
	
	/// <summary>
	/// Showing or hiding resets Alpha to the start value of the matching tween (0 when showing, 1
	/// when hiding), but only when animation is enabled and that clip exists.
	/// </summary>
	public override bool Visible
	{
		get
		{
			return base.Visible;
		}
		set
		{
			base.Visible = value;
			var clip = value ? ActivationAnimation : VanishingAnimation;
			var bAnimation = bAnimate && clip != null;
			if (bAnimation)
			{
				Alpha = value ? 0 : 1;
			}
		}
	}
	
	public FittingModeControler.FittingModes Mode { get; set; }
	public UIEquipmentButton EquipmentButton;
	/// <summary>
	/// When false, base.Update is skipped, so the base panel's per-frame work pauses.
	/// </summary>
	public bool AllowAnimations { get; set; }

	public FittingModeControler.SpecialTabs SpecialMode { get; set; }
	
	public int BetterEquipmentFreeSpaceID { get; set; }
	/// <summary>
	/// In BETTER_EQUIPMENT mode, GetQuantity returns this directly instead of querying a shop or
	/// the inventory.
	/// </summary>
	public int BetterEquipmentAmount { get; set; }

	/// <summary>
	/// Cast to UIBattleConsoleListItemData whenever Mode is BATTLE_CONSOLE, so in that mode it must
	/// hold that type.
	/// </summary>
	public UIFittingListItemData FittingListItemData;

	protected override void Awake ()
	{
		base.Awake();

		// Visible is set while bAnimate is off so the setter does not reset Alpha for an intro
		// tween; animation is turned back on for later changes.
		bAnimate = false;
		Visible = true;
		bAnimate = true;
		
		// With a placeholder, the slot is instantiated from a prefab as its child. Without one,
		// EquipmentButton must already be assigned, because the code after this block uses it
		// unconditionally.
		if (EquipmentPlaceholder != null)
		{
			// Load Slot.
			
			GameObject slotPrefab = loadEquipmentSlotPrefab();
			
			if (slotPrefab == null)
			{
				Debug.Log ("Failed to load equipment slot prefab!");
				// Returning here skips the clickability and layout setup below, leaving the
				// measured offsets at zero.
				return;
			}
			
			GameObject equipmentSlot = NGUITools.AddChild (EquipmentPlaceholder, slotPrefab);
			
			EquipmentButton = equipmentSlot.GetComponent<UIEquipmentButton>();
		}

		EquipmentButton.Clickable = false; // by default it should be blocked (because of the disp store which shows tooltip on enlagred equpment)
		if (InfoButton == null)
		{
			EquipmentButton.Clickable = true;
		}

		if (StrikethroughIcon != null)
		{
			UILabel label = ActionButton.Labels[4].label;
			// Twice the rounded horizontal gap between the action button's label 4 and the strike
			// icon; the label width is later added to it to scale the strike line. Example: label
			// at x 40 and icon at x 32 give 16, so a 50-wide label yields a scale of 66.
			strikethroughOffset = (2f * Mathf.Round(label.cachedTransform.localPosition.x - StrikethroughIcon.cachedTransform.localPosition.x));
		}

		// Gap between the right edge of the awesomeness label and the icon as laid out in the
		// prefab, kept so the icon can be placed again after the label text changes; zero when
		// there is no icon.
		defaultAwesomenessIconXOffset = AwesomenessIcon == null ? 0f : AwesomenessIcon.cachedTransform.localPosition.x - (AwesomenessLabel.cachedTransform.localPosition.x + UITools.getLabelWidth(AwesomenessLabel));

		{
			// The left edge of the button's label 1 (its x minus half its width, plus the button
			// offset) and its line width define the band in which SetItemData centers the
			// awesomeness label and icon.
			UILabel label = EquipmentButton.Labels[1].label; 
			this.minAwesomenessXPos = Mathf.Round(label.cachedTransform.localPosition.x - UITools.getLabelWidth(label) * 0.5f + EquipmentButton.cachedTransform.localPosition.x);
			this.maxAwesomenessWidth = label.lineWidth;
		}
	}

	public override void Update()
	{
		if (AllowAnimations)
		{
			base.Update();
		}
	}
	
	/* Load Equipment prefab. */
	protected virtual GameObject loadEquipmentSlotPrefab()
	{
		// Subclasses can override this to supply another slot prefab; a null result makes Awake
		// stop early.
		return Resources.Load ("Prefabs/UI/Fitting/EquipmentPanelSlot", typeof (GameObject)) as GameObject;
	}

	public void RefreshActionButtonState()
	{
		if (ActionButton == null)
		{
			return;
		}
		
		// With no item the status counts as success, so usage rules do not lock the button.
		var status = CurrentItem != null ? ItemUtility.CanUseItemStatus(this.CurrentItem, this.Mode) : OperationStatus.Success();
		bool bBlocked = (!status);
		// A failed usage check shows the lock overlay in every mode except INVENTORY, where the
		// lock is not shown.
		bool bLockIcon = bBlocked && this.Mode != FittingModeControler.FittingModes.INVENTORY;
		bool bSpecialCase = false;
		bool bVisible = !bLockIcon;
		// Default lock text. Later checks overwrite it together with the lock type, and the last
		// matching check wins.
		string lockMsg = Localization.Instance.Get("Fitting.ItemIsBlocked");
		LockType type = LockType.DEFAULT;

        // In STORE a blocked item still shows the button, switched to a phase picked from the
        // first price's currency (6 for credits, otherwise 7). bSpecialCase then makes the button
        // non-clickable and keeps the later STORE branch from resetting the phase.
        if (bLockIcon && this.Mode == FittingModeControler.FittingModes.STORE)
        {
            var purchasePhase = CurrentItem.Price[0].Currency == Currency.Credits ? 6 : 7;
            this.ActionButton.Phase = purchasePhase;
            bLockIcon = false;
            bVisible = true;
            bSpecialCase = true;
        }

		if (this.Mode == FittingModeControler.FittingModes.STORE || this.Mode == FittingModeControler.FittingModes.FUEL_STORE)
		{
			if (this.SpecialMode == FittingModeControler.SpecialTabs.Store)
			{
				// The entry comes from the fitting controller's shop in STORE and from the main
				// trade shop in FUEL_STORE; the indexer assumes the template ID is present.
				var entry = this.Mode == FittingModeControler.FittingModes.STORE ? FittingModeControler.Instance.Shop.Entries[CurrentItem.TemplateID] : TradeManager.S.MainShop.Entries[CurrentItem.TemplateID];
				
				if (entry.IsOutOfStock)
				{
					bVisible = false;
					bLockIcon = true;
					type = LockType.GREY_TIMER;
					
					// DateTime.MaxValue means no restock is scheduled, so a plain unavailable
					// message replaces the countdown.
					if (entry.NextStockUpdate == DateTime.MaxValue)
					{
						lockMsg = Localization.Instance.Get("Fitting.Unavailable");
					}
					else
					{
						// Countdown to the next restock, built from hour, minute and second pieces
						// formatted by UITools and joined by spaces.
						var timeLeft = entry.NextStockUpdate - DateTime.UtcNow;
						
						lockMsg = UITools.GetHours(timeLeft) + " " + UITools.GetMinutes(timeLeft) + " " + UITools.GetSeconds(timeLeft);
					}
				}
			}
		}
		
		// When isItemAlreadyPurchased reports that the on-board count has reached its cap, the
		// button is hidden and a special lock shows.
		if (this.Mode == FittingModeControler.FittingModes.STORE && this.SpecialMode == FittingModeControler.SpecialTabs.Store && isItemAlreadyPurchased())
		{
			bVisible = false;
			bLockIcon = true;
			type = LockType.SPECIAL;
			lockMsg = Localization.Instance.Get("Store.ItemIsAvailable");
		}
		
		if (this.Mode == FittingModeControler.FittingModes.FUEL_STORE || this.Mode == FittingModeControler.FittingModes.FUEL_INVENTORY)
		{
			// In the fuel screens, a repair at full hull has nothing to do, so the button is
			// replaced by an unavailable lock.
			if (PlayerContext.S.Ship.HP == PlayerContext.S.Ship.MaxHP && FuelWindow.Mode == FuelWindow.Modes.REPAIR)
			{
				bVisible = false;
				bLockIcon = true;
				type = LockType.SPECIAL;
				lockMsg = Localization.Instance.Get("Fitting.Unavailable");
			}
		}
		
		// The player context can turn off selling from the inventory; the button is then hidden
		// without a lock.
		if (this.Mode == FittingModeControler.FittingModes.INVENTORY && !PlayerContext.S.AllowSellingCommoditiesFromInventory)
		{
			bVisible = false;
		}
		
		if (this.Mode == FittingModeControler.FittingModes.FUEL_INVENTORY && FuelWindow.Mode == FuelWindow.Modes.MINI_STORE_FREESPACE)
		{
			if (CurrentItem != null)
			{
				// In the free-space mini store, an item whose template is on either belt or is the
				// chosen battle orb is marked installed instead of offering an action.
				if (PlayerContext.S.DefenceBelt.References.Where (r => r != null && r.ItemTemplateID == CurrentItem.TemplateID).Count() > 0 ||
				    PlayerContext.S.AttackBelt.References.Where (r => r != null && r.ItemTemplateID == CurrentItem.TemplateID).Count() > 0 || 
				    this.CurrentItem.TemplateID == PlayerContext.S.ChosenBattleOrbID)
				{
					bVisible = false;
					bLockIcon = true;
					type = LockType.SPECIAL;
					lockMsg = Localization.Instance.Get("Fitting.ItemIsInstalled");
				}
			}
		}
		
		if (this.Mode == FittingModeControler.FittingModes.BELT)
		{
		    if (CurrentItem != null)
		    {
			    var canAdd = ItemUtility.CanAddConsumable((FittingModeControler.IAggregatedItem)CurrentItem);
			    if (canAdd == CantAddConsumableType.Installed) {
					bVisible = false;
					bLockIcon = true;
					type = LockType.SPECIAL;
					lockMsg = Localization.Instance.Get("Fitting.ItemIsInstalled");
				}
			}
		}
		
		// Quest items in INVENTORY never get an action button.
		if (this.Mode == FittingModeControler.FittingModes.INVENTORY && CurrentItem.Group == ItemGroup.QuestItems)
		{
			bVisible = false;
		}
		
		// Phases are chosen only when no check above has hidden the button, and the phase chosen
		// here also steers the text step further down.
		if (bVisible)
		{
			if (Mode == FittingModeControler.FittingModes.HANGAR)
			{
				if (CurrentItem == null)
				{
					bVisible = false;
				}
				else
				{
					// Linear search of the hangar for a ship with the item's template; owning one
					// makes the action activation instead of purchase.
					bAvailableShip = false;
					for (int i=0; i < PlayerContext.S.HangarShips.Count; ++i)
					{
						var ship = PlayerContext.S.HangarShips[i];
						
						if (ship.ShipTemplateID == CurrentItem.TemplateID)
						{
							bAvailableShip = true;
							break;
						}
					}
					
					UIEquipmentActionButton.ActionButtonType phase = UIEquipmentActionButton.ActionButtonType.SPECIAL;
					
					if (!bAvailableShip)
					{
						Price price = CurrentItem.Price.First();
						
						bool bCredits = (price.Currency == Currency.Credits);
						
						phase = bCredits ? UIEquipmentActionButton.ActionButtonType.PURCHASE_CREDITS : UIEquipmentActionButton.ActionButtonType.PURCHASE_CRYSTALS;
					}

					ActionButton.Phase = (int)phase;
				}
			}
			else if (Mode == FittingModeControler.FittingModes.EQUIPMENT)
			{
				var activation = UIEquipmentActionButton.ActionButtonType.NORMAL;

				if (this.SpecialMode == FittingModeControler.SpecialTabs.Store)
				{
                	// In the store tab, an item rated higher than the compared one gets the
                	// SPECIAL phase, which the text step reads back to choose the green install
                	// sprite.
                	activation = (this.AwesomenessType == ModificationTypeEnum.INCREASED 
						? UIEquipmentActionButton.ActionButtonType.SPECIAL 
						: UIEquipmentActionButton.ActionButtonType.NORMAL);
				}

				ActionButton.Phase = (int)activation;
			}
			else if (Mode == FittingModeControler.FittingModes.BELT || (Mode == FittingModeControler.FittingModes.BATTLE_CONSOLE && ((UIBattleConsoleListItemData)FittingListItemData).bInventoryItem))
			{
				ActionButton.Phase = 0;
			}
			else if (Mode == FittingModeControler.FittingModes.BATTLE_CONSOLE && ((UIBattleConsoleListItemData)FittingListItemData).bInventoryItem == false)
			{
				ActionButton.Phase = 3;
			}
			else if (Mode == FittingModeControler.FittingModes.INVENTORY)
			{
                // Chest boxes use phase 5 only when the button defines more than five phases;
                // otherwise they fall back to phase 2.
                if (CurrentItem.Type == ItemType.ChestBox && ActionButton.phasesList.Count > 5)
	            {
	            	ActionButton.Phase = 5;
                }
                else
	            {
                    ActionButton.Phase = 2;
                }
			}
			else if (Mode == FittingModeControler.FittingModes.FUEL_INVENTORY)
			{
				ActionButton.Phase = 1;
			}
			else if (Mode == FittingModeControler.FittingModes.BETTER_EQUIPMENT)
			{
				Price price = CurrentItem.Price.First();
				
				bool bCredits = (price.Currency == Currency.Credits);
				
				ActionButton.Phase = bCredits ? 2 : 3;
			}
			else if (Mode == FittingModeControler.FittingModes.ARTIFACTS_INVENTORY || Mode == FittingModeControler.FittingModes.ARTIFACTS_STORE)
			{
				// TimeLeft has a value while the artifact buff is running, and the button is then
				// replaced by a countdown lock.
				var tl = PlayerContext.S.ArtifactBuffs.TimeLeft(CurrentItem as Items.NewArtifact);
				if (tl.HasValue)
				{
					bLockIcon = true;
					bVisible = false;
					type = LockType.TIMER;
					// Over one day the countdown shows days, hours and minutes; otherwise it shows
					// hours, minutes and seconds. Example: 30 hours left takes the day form, 20
					// hours the seconds form.
					if (tl.Value.TotalDays > 1)
					{
						lockMsg = UITools.GetDays(tl.Value) + " " + UITools.GetHours(tl.Value) + " " + UITools.GetMinutes(tl.Value);
						
					}
					else
					{
						lockMsg = UITools.GetHours(tl.Value) + " " + UITools.GetMinutes(tl.Value) + " " + UITools.GetSeconds(tl.Value);
					}
				}
				else 
				if (Mode == FittingModeControler.FittingModes.ARTIFACTS_STORE)
				{
					Price price = CurrentItem.Price.First();
					
					bool bCredits = (price.Currency == Currency.Credits);
					
					ActionButton.Phase = bCredits ? 2 : 3;
				}
                else if (!PlayerContext.S.ArtifactBuffs.CanActivate(CurrentItem as Items.NewArtifact))
                {
                    bLockIcon = true;
                    bVisible = false;
                    type = LockType.DEFAULT;
                    lockMsg = Localization.Instance.Get("Fitting.Unavailable");
                }
				else 
				{
					ActionButton.Phase = 1;
				}
			}
			else if (Mode == FittingModeControler.FittingModes.STORE || Mode == FittingModeControler.FittingModes.FUEL_STORE)
			{
				if (this.SpecialMode == FittingModeControler.SpecialTabs.Sell)
				{
					ActionButton.Phase = 2;
				}
				else if (!bSpecialCase)
				{
					Price price = CurrentItem.Price.First();
					
					bool bCredits = (price.Currency == Currency.Credits);
					
					ActionButton.Phase = bCredits ? 2 : 3;
				}
			}
		}
		
		ActionButton.Visible = bVisible;
		// A visible button is clickable unless it is the STORE price-only case.
		ActionButton.Clickable = bVisible && !bSpecialCase;

		// While the fitting controller is on top with PVP data, the lock overlay is suppressed,
		// though the button's visibility stays as computed.
		if (WindowManager.IsOnTop<FittingModeControler>() && (FittingModeControler.Instance as FittingModeControler).PVPData != null)
		{
			bLockIcon = false;
		}
		
		// Overlay visibility follows bLockIcon, and the text is cleared when no lock is shown.
		if (LockBackground != null)
		{
			LockBackground.Visible = bLockIcon;
			LockLabel.Visible = bLockIcon;
			
			if (bLockIcon)
			{
				LockBackground.Phase = (int)type;
				LockLabel.Phase = (int)type;
			}
			
			LockLabel.text = bLockIcon ? lockMsg : string.Empty;
		}
		
	    // The strike icon is hidden on each refresh and shown again only for discounted hot store
	    // items below.
	    if (StrikethroughIcon != null)
		{
			StrikethroughIcon.Visible = false;
	    }
	    
	    if (bVisible)
	    {
		    // Texts for button slots 0, 1, 2, 4, 5 and 6. Every slot is written below, so any slot
		    // a mode does not fill is cleared.
		    var messageIndex = string.Empty;
		    var descriptionIndex = string.Empty;
		    var priceIndex = string.Empty;
		    var originalPriceIndex = string.Empty;
			var redeemPriceIndex = string.Empty;
			var openChestBoxIndex = string.Empty;

		    switch (Mode)
		    {
				#region BELT
				case FittingModeControler.FittingModes.BELT:
					// A null item is treated as installed, which gives the Remove text.
					var add = CurrentItem == null ? CantAddConsumableType.Installed : ItemUtility.CanAddConsumable(this.CurrentAggregatedItem);
					ActionButton.SetLayerSprite (1, "signY_ConsoleInstall", "signY_ConsoleInstall", "signY_ConsoleInstall");
					messageIndex = (add == CantAddConsumableType.Installed ? Localization.Instance.Get("Fitting.Remove") : Localization.Instance.Get("Fitting.Install"));
					break;
				#endregion
				#region BATTLE_CONSOLE
				case FittingModeControler.FittingModes.BATTLE_CONSOLE:
					if (((UIBattleConsoleListItemData)FittingListItemData).bInventoryItem == false)
					{
						descriptionIndex = Localization.Instance.Get("Store.PurchaseButton");
						priceIndex = CurrentItem.Price.First().Value.ToString();
					}
					else
					{
						var add2 = CurrentItem == null ? CantAddConsumableType.Installed : ItemUtility.CanAddConsumable(this.CurrentAggregatedItem);
						ActionButton.SetLayerSprite (1, "signY_ConsoleInstall", "signY_ConsoleInstall", "signY_ConsoleInstall");
						messageIndex = (add2 == CantAddConsumableType.Installed ? Localization.Instance.Get("Fitting.Remove") : Localization.Instance.Get("Fitting.Install"));
					}
					break;

				#endregion
				#region EQUIPMENT
				case FittingModeControler.FittingModes.EQUIPMENT:
					// Reads the phase set earlier in this call to pick the green sprite for an
					// upgrade and the yellow one otherwise.
					bool increased = ActionButton.Phase == (int)UIEquipmentActionButton.ActionButtonType.SPECIAL;

				    ActionButton.SetLayerSprite (1, increased ? "signG_EquipmentInstall" : "signY_EquipmentInstall", increased ? "signG_EquipmentInstall" : "signY_EquipmentInstall", increased ? "signG_EquipmentInstall" : "signY_EquipmentInstall");				    
				    // Remove when the item sits in the ship slots inventory, Install otherwise.
				    messageIndex = CurrentItem == null ? string.Empty : CurrentItem.Bag.Inventory == PlayerContext.S.ShipSlots ? Localization.Instance.Get("Fitting.Remove") : Localization.Instance.Get("Fitting.Install");
				    break;
				#endregion
				#region ARTIFACTS_INVENTORY
				case FittingModeControler.FittingModes.ARTIFACTS_INVENTORY:
					ActionButton.SetLayerSprite (1, "signG_EquipmentInstall", "signG_EquipmentInstall", "signG_EquipmentInstall");
					messageIndex = Localization.Instance.Get("Inventory.UseButton");
					break;
				#endregion
				#region BETTER_EQUIPMENT
				case FittingModeControler.FittingModes.BETTER_EQUIPMENT:
					descriptionIndex = Localization.Instance.Get("Store.PurchaseButton");
					priceIndex = CurrentItem.Price.First().Value.ToString();
					break;
				#endregion
				#region FUEL_INVENTORY
				case FittingModeControler.FittingModes.FUEL_INVENTORY:
				    // In the free-space mini store the action installs; elsewhere nanites are used
				    // and other items refuel.
				    if (WindowManager.IsOnTop<FuelWindow>() && FuelWindow.Mode == FuelWindow.Modes.MINI_STORE_FREESPACE)
				    {
			       	    messageIndex = Localization.Instance.Get("Fitting.Install");
					}
					else
				    {
						messageIndex = Localization.Instance.Get(CurrentItem.Type == ItemType.Nanite ? "Inventory.UseButton" : "FuelWindow.RefuelButton");
					}
					break;
				#endregion
				#region INVENTORY
				case FittingModeControler.FittingModes.INVENTORY:
					if (CurrentItem.Type == ItemType.ChestBox) {
						openChestBoxIndex = Localization.Instance.Get("Fitting.OpenChestBox");
                    }
					else
					{
						descriptionIndex = Localization.Instance.Get("Store.SellButton");
						priceIndex = ItemUtility.GetItemSellPrice(CurrentItem).ToString();					
					}
					break;
				#endregion	
				#region FUEL_STORE
				case FittingModeControler.FittingModes.FUEL_STORE:
                    var resourceKey = "Store.PurchaseButton";
				    // When the fuel window is on top and in neither mini store mode, the purchase
				    // is relabelled as use for nanites or refuel for other items.
				    if (WindowManager.IsOnTop<FuelWindow>() 
						&& FuelWindow.Mode != FuelWindow.Modes.MINI_STORE && FuelWindow.Mode != FuelWindow.Modes.MINI_STORE_FREESPACE)
				    {
                        resourceKey = CurrentItem.Type == ItemType.Nanite ? "Inventory.UseButton" : "Global.Refuel";
					}

					descriptionIndex = Localization.Instance.Get(resourceKey);
					Price price = CurrentItem.Price.First();

					// Repair shows a per-unit price: the stack price divided by the stack size,
					// rounded up. Example: 100 for a stack of 3 gives 34.
					if (FuelWindow.Mode == FuelWindow.Modes.REPAIR && CurrentItem.StoreStack > 1)
					{
						price = new Price(price.Currency, (int)Mathf.Ceil((float)price.Value / (float)CurrentItem.StoreStack));
					}

					priceIndex = price.Value.ToString();
					break;
				#endregion
				#region STORE or ARTIFACTS_STORE
				case FittingModeControler.FittingModes.STORE:
				case FittingModeControler.FittingModes.ARTIFACTS_STORE:
					if (SpecialMode == FittingModeControler.SpecialTabs.Sell)
					{
						descriptionIndex = Localization.Instance.Get("Store.SellButton");
						
						priceIndex = ItemUtility.GetItemSellPrice(CurrentItem).ToString();
					}
					else
					if (SpecialMode == FittingModeControler.SpecialTabs.Store)
					{
						descriptionIndex = bSpecialCase ? Localization.Instance.Get("Store.PriceButton") : Localization.Instance.Get("Store.PurchaseButton");
						
						var priceAndCurrency = CurrentItem.Price.First();
						priceIndex = priceAndCurrency.Value.ToString();
						
						// Hot items with a discount move the price into the redeem slot, show the
						// original price in slot 4 under a strike line, and leave the normal price
						// slot empty.
						if (CurrentItem.StoreTags == ShopItemTags.Hot && CurrentItem.StoreDiscount > 0)
						{
							redeemPriceIndex = priceIndex;
							originalPriceIndex = CurrentItem.OriginalPrice.First().Value.ToString();
							priceIndex = string.Empty;
							StrikethroughIcon.Visible = true;
						}
					}
					break;
				#endregion
				#region HANGAR
				case FittingModeControler.FittingModes.HANGAR:
					if (bAvailableShip)
					{
						messageIndex = Localization.Instance.Get("Fitting.Activate");
					}
					else
					{
						descriptionIndex = Localization.Instance.Get("Store.PurchaseButton");
						
						if (!bAvailableShip && CurrentItem != null)
						{
							Price shipPrice = CurrentItem.Price.First();
							priceIndex = shipPrice.Value.ToString ();
						}
					}
					break;
				#endregion
		    }

		    ActionButton.SetText(0, messageIndex);
		    ActionButton.SetText(1, descriptionIndex);
		    ActionButton.SetText(2, priceIndex);
		    ActionButton.SetText(4, originalPriceIndex);
		    ActionButton.SetText(5, redeemPriceIndex);
		    ActionButton.SetText(6, openChestBoxIndex);

			// Phases 0 and 1 get their icon and label centered.
			if (ActionButton.Visible && (ActionButton.Phase == 0 || ActionButton.Phase == 1))
			{
				ActionButton.CenterIconAndLabel();
			}
			
			if (StrikethroughIcon != null && StrikethroughIcon.Visible)
		    {
		        UILabel label = ActionButton.Labels[4].label;
				// The strike line is scaled to the rendered width of the original-price label plus
				// the offset measured in Awake.
				UITools.SetScaleX(StrikethroughIcon.cachedTransform, strikethroughOffset + UITools.getLabelWidth(label));
			}
	    }
	}
	
	/// <summary>
	/// Panel size is read from the background's local scale.
	/// </summary>
	public float Width
	{
		get
		{
			return Background.cachedTransform.localScale.x;
		}
	}
	
	public float Height
	{
		get 
		{
			return Background.cachedTransform.localScale.y;
		}
	}

	public ModificationTypeEnum AwesomenessType
	{
		get
		{
			return modificationType;
		}
		set
		{
			modificationType = value;
			
			// The enum's integer value is used directly as the phase of both the icon and the
			// label.
			int index = (int)value;
			
			if (AwesomenessIcon != null)
			{
				AwesomenessIcon.Phase = index;
			}
			
			if (AwesomenessLabel != null)
			{
				AwesomenessLabel.Phase = index;
			}
		}
	}

	/// <summary>
	/// Measured once in Awake from prefab positions and used when the strike line is scaled.
	/// </summary>
	private float strikethroughOffset;
	
	/// <summary>
	/// Used by SetItemData to keep the icon at its prefab distance from the label.
	/// </summary>
	private float defaultAwesomenessIconXOffset;

	private float minAwesomenessXPos;
	
	private float maxAwesomenessWidth;

	/// <summary>
	/// Clears the awesomeness text and type and the empty-state labels, and hides the slot, before
	/// the base class clears the feature rows. SetItemData calls this after setting the background
	/// and before rebuilding.
	/// </summary>
	public override void ClearFeatures ()
	{
		if (AwesomenessLabel != null)
		{
			AwesomenessLabel.text = string.Empty;
		}
		
		AwesomenessType = ModificationTypeEnum.DEFAULT;
		
		if (EmptySlotLabel != null)
		{
			EmptySlotLabel.text = string.Empty;
		}
		
		if (EmptyStateLabel != null)
		{
			EmptyStateLabel.text = string.Empty;
		}

		EquipmentButton.Clickable = false;
		EquipmentButton.Hide();
		
		base.ClearFeatures();
	}
	
	public void SetItemData(bool bInstalled, bool bAvailableSlot, FittingModeControler.IAggregatedItem item, Item compareItem)
	{
		CurrentAggregatedItem = item;
		// UserData passes the item to the action button's handlers.
		ActionButton.UserData = CurrentAggregatedItem;

		if (SpecialLabel != null)
		{
			SpecialLabel.text = string.Empty;
		}

		// The background phase is the integer value of the item quality, or Common when there is
		// no item.
		int backgroundPhaseIndex = (int)(item == null ? ItemQuality.Common : CurrentItem.Quality);
		
		// The ContainsKey guard keeps this lookup from throwing for items missing from the shop.
		if (Mode == FittingModeControler.FittingModes.STORE && SpecialMode == FittingModeControler.SpecialTabs.Store && CurrentItem != null && FittingModeControler.Instance.Shop.Entries.ContainsKey(CurrentItem.TemplateID) && FittingModeControler.Instance.Shop.Entries[CurrentItem.TemplateID].IsOutOfStock)
		{
			backgroundPhaseIndex = unavailableItemBackgroundPhaseIndex;
		}
		
		Background.Phase = backgroundPhaseIndex;
		
		ClearFeatures();
		
		// Comparison is skipped for subsystems and artefacts and when either item is missing.
		bool bCompare = (item != null && compareItem != null && CurrentItem.Group != ItemGroup.Subsystems && (CurrentItem.Group != ItemGroup.Artefacts));
		
		if (AwesomenessLabel != null)
		{
			// The score text stays empty for description-only items, artifact modes, drills, cargo
			// extenders, warp drives and hyper drives.
			if (item != null && !CurrentItem.ShowDescriptionInTooltip && Mode != FittingModeControler.FittingModes.ARTIFACTS_INVENTORY && Mode != FittingModeControler.FittingModes.ARTIFACTS_STORE && (item.Item.Type != ItemType.LaserDrill && item.Item.Type != ItemType.CargoExtender && item.Item.Type != ItemType.WarpDrive && item.Item.Type != ItemType.HyperDrive))
			{
				AwesomenessLabel.text = CurrentItem.Awesomeness.ToString ("0.0", Useful.NumberFormat);
			}
			else
			{
				AwesomenessLabel.text = string.Empty;
			}
		}

		if (bCompare && (item == null || !CurrentItem.ShowDescriptionInTooltip))
		{
			// Comparing the awesomeness values picks the decoration: higher gives INCREASED, equal
			// gives DEFAULT, lower gives DECREASED.
			switch (CurrentItem.Awesomeness.CompareTo(compareItem.Awesomeness))
			{
				case 0:
				AwesomenessType = ModificationTypeEnum.DEFAULT;
				break;
				
				case 1:
				AwesomenessType = ModificationTypeEnum.INCREASED;
				break;
				
				case -1:
				AwesomenessType = ModificationTypeEnum.DECREASED;
				break;
				
				default:
				throw new Exception ("WTF");
			}
		}
		else
		{
			AwesomenessType = ModificationTypeEnum.DEFAULT;
		}


		if (item != null)
		{
			// Hyper drives never show a comparison decoration, overriding the result above.
			switch (item.Item.Type)
			{
			case ItemType.HyperDrive:
				AwesomenessType = ModificationTypeEnum.DEFAULT;
				break;
			}
			
		}

		// Update awesomeness icon position.
		
		if (AwesomenessIcon != null)
		{
			// The label is initialized so that its measured width reflects the new text.
			AwesomenessLabel.Initialize ();
			
			float labelWidth = UITools.getLabelWidth(AwesomenessLabel);

			float fullWidth = labelWidth;

			bool bDecorators = (AwesomenessType != ModificationTypeEnum.DEFAULT);

			if (bDecorators)
			{
				fullWidth += defaultAwesomenessIconXOffset + AwesomenessIcon.cachedTransform.localScale.x;
			}
			
			// Centers the label, plus the icon when shown, inside the band from Awake. Example: a
			// band starting at -40 and 80 wide with 30-wide content gives ceil(-40 + 25) = -15.
			float xPos = Mathf.Ceil (this.minAwesomenessXPos + (this.maxAwesomenessWidth - fullWidth) * 0.5f);
			
			UITools.RepositionX(AwesomenessLabel.cachedTransform, xPos, true);

			if (bDecorators)
			{
				UITools.RepositionX(AwesomenessIcon.cachedTransform, xPos + labelWidth + defaultAwesomenessIconXOffset, true);
			}
		}
		
		if (item != null)
		{
			if (CurrentItem.ShowDescriptionInTooltip)
			{
				var entryText = CurrentItem.PanelDescription;
				
				// Description-only items with a lifeTime stat get the remaining time appended in
				// NGUI color markup: hours alone under a day, days plus hours beyond.
				var lifetimeStat = CurrentItem.AllStats.FirstOrDefault(s => s.Stat.Code == "lifeTime");
				if (lifetimeStat != null)
				{
					var timestamp = (DateTime)lifetimeStat.Value;
					
					var timeLeft = timestamp - DateTime.UtcNow;
					
					int daysLeft = timeLeft.Days;
					
					if (daysLeft < 1)
					{
						entryText += " " + lifetimeStat.Stat.TooltipName + ": [C8EBFFFF]" + timeLeft.Hours + Localization.Instance.Get ("Global.HoursAbbreviation") + "[-]";
					}
					else {
						entryText += " " + lifetimeStat.Stat.TooltipName + ": [C8EBFFFF]" + daysLeft + Localization.Instance.Get ("Global.DaysAbbreviation") + " " + timeLeft.Hours + Localization.Instance.Get ("Global.HoursAbbreviation") + "[-]";
					}

				}				
				
				AddTextBlock(entryText, false);
			}
			else
			{
				ItemTypeInfo typeInfo = Data.EditorParsedData.S.ItemTypes[CurrentItem.Type];
				// Shown stats are those in the type's tooltip order, with float values kept only
				// when above zero, plus durability, lifetime, shield ignore and energy capacity in
				// every case, sorted by the type's tooltip comparer.
				var stats = CurrentItem.AllStats.Where(a =>
					(typeInfo.TooltipStatsOrder.Contains(a.Stat.Code) && (!(a.Value is float) || (float)a.Value > 0f)) ||
					(a.Stat.Code == "itemDurability" || a.Stat.Code == "lifeTime" || a.Stat.Code == "shieldIgnore") ||
					a.Stat.Code == "energyCapacity"
				).OrderBy(a => a.Stat, new ItemStat.TooltipComparer(typeInfo));

				List<ItemStatAndValue> compareItemStats = null;

				if (bCompare)
				{
					compareItemStats = compareItem.AllStats;
				}
				
				foreach (var stat in stats)
				{
					int comparison = 0;
					
					if (bCompare && stat.Stat.IsComparable)
					{
						// SingleOrDefault expects at most one matching stat in the compared item.
						var otherStat = compareItemStats.SingleOrDefault(a => a.Stat == stat.Stat);

						if (otherStat != null)
						{
							comparison = stat.Stat.CompareValues(stat.Value, otherStat.Value);
						}
						else
						{
							// A stat the compared item lacks counts as DECREASED when lower values
							// are better and as INCREASED otherwise.
							comparison = (stat.Stat.StatComparisonType == ItemStat.ComparisonType.LessBetter) ? -1 : 1;
						}
					}
					
					UIEquipmentFeature.FeatureValueType type = UIEquipmentFeature.FeatureValueType.DEFAULT;

					if (comparison != 0)
					{
						// A comparison of 1 maps to INCREASED and anything else non-zero to
						// DECREASED.
						type = (comparison == 1 ? UIEquipmentFeature.FeatureValueType.INCREASED : UIEquipmentFeature.FeatureValueType.DECREASED);
					}
					
					UIEquipmentFeature feature =  AddFeature(type);
					
					feature.Name = stat.Stat.TooltipName;
					
					if (stat.Value is RandomRange)
					{
						RandomRange range = (RandomRange)stat.Value;

						// Show damage equipment stats (multiply by 5 and show one number instead of range)
						if (stat.Stat.Code == "damage" && CurrentItem.Group == ItemGroup.PrimaryWeapon) 
						{
							feature.Value = (range * 5f).ToString();
						}
						else
						{
							feature.Value = range.ToString();
						}
					}
					else if (stat.Value is DateTime)
					{
						TimeSpan timeLeft;
						// Utility-reference items show their configured expiration length instead
						// of the time left until the stored timestamp.
						if (CurrentItem.IsItemUtilityReference) {
							timeLeft = TimeSpan.FromMinutes(CurrentItem.ExpirationMinutes);
						}
						else {
							var timestamp = (DateTime)stat.Value;
							timeLeft = timestamp - DateTime.UtcNow;
						}

						// Example: 1 day 5 hours shows days and hours, while 20 hours shows hours
						// only.
						int daysLeft = timeLeft.Days;
					
						if (daysLeft < 1)
						{
							feature.Value = timeLeft.Hours + Localization.Instance.Get ("Global.HoursAbbreviation");
						}
						else
						{
							feature.Value = daysLeft + Localization.Instance.Get ("Global.DaysAbbreviation") + " " + timeLeft.Hours + Localization.Instance.Get ("Global.HoursAbbreviation") ;
						}
					}
					else
					{
						// Any other value is treated as a float and formatted with the stat's
						// tooltip format.
						feature.Value = ((float)stat.Value).ToString (stat.Stat.TooltipFormat, Useful.NumberFormat);
					}
				}
			}

			// A failed usage check adds its message as a requirement row before the rows are
			// realigned.
			var status = ItemUtility.CanUseItemStatus(this.CurrentItem, this.Mode);
			
			if (!status)
			{
				AddRequirement(status.Message);
			}
			
			RealignFeatures();
			
			// Runs only when there is an item, since SetEquipmentData reads CurrentItem
			// throughout.
			SetEquipmentData(bInstalled, bAvailableSlot, CurrentItem.IsEquipmentIcon);
		}
	}
	
	public void ShowEmptySlot(string emptyCellIcon)
	{
		// An empty icon name selects the default look with the dummy sprite.
		bool bDefault = emptyCellIcon.Length == 0;

		EquipmentButton.Show(bDefault, bDefault ? "dummy" : emptyCellIcon);
	}
	
	public virtual void SetEquipmentData(bool bInstallPanel, bool bAvailableSlot, bool bEquipment)
	{
		if (TitleLabel != null)
		{
			TitleLabel.text = CurrentItem.StoreName;
		}

		if (StorePackAmountLabel != null) {
			// The pack size is shown for stacks over one in store-type modes and for unowned
			// battle console items, but not during a fuel repair, where prices are per unit.
			if ((Mode == FittingModeControler.FittingModes.STORE ||
				(Mode == FittingModeControler.FittingModes.FUEL_STORE && !FuelWindow.IsOpenedInBattle) ||
				 Mode == FittingModeControler.FittingModes.ARTIFACTS_STORE ||
				 (Mode == FittingModeControler.FittingModes.BATTLE_CONSOLE && ((UIBattleConsoleListItemData)FittingListItemData).bInventoryItem == false))
				&& 
				CurrentItem.StoreStack > 1) {

				if (Mode != FittingModeControler.FittingModes.FUEL_STORE || FuelWindow.Instance == null || FuelWindow.Mode != FuelWindow.Modes.REPAIR) 
				{
					StorePackAmountLabel.text = " x" + CurrentItem.StoreStack;
				}
				else
				{
					StorePackAmountLabel.text = string.Empty;
				}
			} else {
				StorePackAmountLabel.text = string.Empty;
			}
		}
		
		bool bShip = CurrentItem.Type == ItemType.Ship;

		EquipmentButton.Quality = CurrentItem.Quality;
		// When a texture slot exists, ships use the dummy sprite while the ship icon is loaded
		// into IconTexture.
		EquipmentButton.SpriteName = IconTexture != null && bShip ? "dummy" : CurrentItem.Icon;

		if (IconTexture != null)
		{
			IconTexture.Visible = bShip;

			if (bShip)
			{
				UITexturesManager.LoadTexture(IconTexture, "Textures/" + UIQuality.GetPath(false) + "/Icons/Ships/", CurrentItem.Icon, null, true);
				IconTexture.MarkAsChangedLite();
			}
		}

		// The efficiency caption follows the awesomeness label and is empty when that text was
		// cleared.
		string labelText = AwesomenessLabel != null && AwesomenessLabel.text.Length == 0 ? string.Empty : Localization.Instance.Get("Fitting.Efficiency");

		bool bArtifactActive = ((CurrentItem is NewArtifact) && PlayerContext.S.ArtifactBuffs.TimeLeft((NewArtifact)CurrentItem).HasValue);

		// Artifact stores and inactive inventory artifacts show the duration with a clock; active
		// inventory artifacts show only the Active state.
		if (Mode == FittingModeControler.FittingModes.ARTIFACTS_STORE || 
			Mode == FittingModeControler.FittingModes.ARTIFACTS_INVENTORY && !bArtifactActive)
		{
			ArtifactsClockIcon.Visible = !bArtifactActive;
			ArtifactsDurationLabel.Visible = !bArtifactActive;
			ArtifactsStateLabel.Visible = bArtifactActive;
			
			labelText = bArtifactActive ? string.Empty : Localization.Instance.Get("Fitting.TTL");
		
			// Duration is stored in minutes and split into hour and minute pieces by UITools.
			var durationSpan = TimeSpan.FromMinutes(((NewArtifact)CurrentItem).Duration);
			ArtifactsDurationLabel.text = bArtifactActive ? string.Empty : UITools.GetHours(durationSpan) + " " + UITools.GetMinutes(durationSpan);
			ArtifactsStateLabel.text = bArtifactActive ? Localization.Instance.Get("Fitting.Active") : string.Empty;
		}
		else
		if (Mode == FittingModeControler.FittingModes.ARTIFACTS_INVENTORY)
		{
			ArtifactsClockIcon.Visible = false;
			ArtifactsDurationLabel.Visible = false;
			ArtifactsStateLabel.Visible = true;
			
			labelText = string.Empty;
			ArtifactsStateLabel.text = Localization.Instance.Get("Fitting.Active");
		}

		EquipmentButton.SetText(1, labelText);
		
		// Quantity and info labels are refreshed before the slot is shown, and the action button
		// comes last.
		updateQuantity();
		updateInfoLabels();

		EquipmentButton.Type = (bEquipment ? UIEquipmentButton.EquipmentType.EQUIPMENT : UIEquipmentButton.EquipmentType.CONSUMABLE);
		
		EquipmentButton.Show(true, IconTexture != null && bShip ? "dummy" : CurrentItem.Icon);
		
		RefreshActionButtonState();
	}
	
	/// <summary>
	/// Gives the count for the quantity label: the owned amount for owned console items, shop stock
	/// in store modes, the on-board count on the sell tab, and 1 in the in-battle fuel store. It
	/// returns int.MaxValue for infinite stock and for unowned console items.
	/// </summary>
	private int GetQuantity()
	{
		if (Mode == FittingModeControler.FittingModes.BATTLE_CONSOLE)
		{
			var item = ((UIBattleConsoleListItemData)FittingListItemData);
			if (item.bInventoryItem)
			{
				return item.inventoryItemAmount;
			}
			else
			{
				return int.MaxValue;
			}
		}
		
		if (Mode == FittingModeControler.FittingModes.STORE)
		{
			if (SpecialMode == FittingModeControler.SpecialTabs.Sell)
			{
				return ItemUtility.CountItems(CurrentItem.TemplateID, ItemUtility.CountItemsLocation.AllOnBoard);
			}
			else
			{
			    var entry = FittingModeControler.Instance.Shop.Entries[CurrentItem.TemplateID];
				
				if (entry.IsAmountInfinite)
				{
					return int.MaxValue;
				}
				else
				{
					return entry.AmountLeft;
				}
			}
		}
		else if ((Mode == FittingModeControler.FittingModes.FUEL_STORE && !FuelWindow.IsOpenedInBattle) ||
				Mode == FittingModeControler.FittingModes.ARTIFACTS_STORE)
		{
			var entry = TradeManager.S.MainShop.Entries[CurrentItem.TemplateID];
			
			if (entry.IsAmountInfinite)
			{
				return int.MaxValue;
			}
			else
			{
				return entry.AmountLeft;
			}
		}
		else if (Mode == FittingModeControler.FittingModes.FUEL_STORE && FuelWindow.IsOpenedInBattle)
		{
			return 1;
		}
		else if (Mode == FittingModeControler.FittingModes.BETTER_EQUIPMENT)
		{
			return BetterEquipmentAmount;
		}
		else
		{
			return this.CurrentAggregatedItem.Amount;
		}
	}

	public void updateQuantity()
	{
		int amount = GetQuantity();

		// Values above 9999, including int.MaxValue, are shown as the infinity symbol.
		EquipmentButton.SetText(3, amount > 9999 ? UIGlobal.InfinitySymbol.ToString() : amount.ToString ());
	}

	public void updateInfoLabels()
	{
		bool bState = false;
		
		// Reason text from the usage check. When present, it replaces whatever the mode branches
		// put in InfoLabel and is shown in red.
		var whyCannotUse = CurrentItem != null && !ItemUtility.CanUseItemStatus(CurrentItem, Mode)
			? ItemUtility.CanUseItemStatus(CurrentItem, this.Mode).Message 
				: string.Empty;

		bool alreadyInSpace = PlayerContext.S.Inventory.Items.Where(a => a.TemplateID == CurrentItem.TemplateID).FirstOrDefault() != null;

        bool bInstalled = (CurrentItem.Bag != null && CurrentItem.Bag.Inventory == PlayerContext.S.ShipSlots);

		bool bDisplacementCase = false;

		if (Mode == FittingModeControler.FittingModes.INVENTORY || Mode == FittingModeControler.FittingModes.EQUIPMENT)
		{
			bState = CurrentItem.Bag != null && CurrentItem.Bag.Inventory == PlayerContext.S.ShipSlots;
			
			InfoLabel.text = bState ? Localization.Instance.Get("Fitting.ItemIsInstalled") : string.Empty;
		}
		else if (Mode == FittingModeControler.FittingModes.STORE && (FittingModeControler.Instance as FittingModeControler).Shop.Entries[CurrentItem.TemplateID].IsOutOfStock)
		{
			InfoLabel.text = Localization.Instance.Get("Fitting.ItemIsOutOfStock");
		}
        else if (Mode == FittingModeControler.FittingModes.BETTER_EQUIPMENT)
		{
            // Shows how many of this template are already on board, or nothing when there are
            // none.
            int quantity = ItemUtility.CountItems(CurrentItem.TemplateID, ItemUtility.CountItemsLocation.AllOnBoard);

            InfoLabel.text = quantity == 0 
				? string.Empty 
                : Localization.Instance.Get("Fitting.AvailableResources") + "  [" + NGUITools.EncodeColor(Color.white) + "]" + quantity + "[-]";
		}
		else 
		{
			int quantity = ((Mode == FittingModeControler.FittingModes.STORE || (Mode == FittingModeControler.FittingModes.FUEL_STORE && !FuelWindow.IsOpenedInBattle)) 
				? ItemUtility.CountItems(CurrentItem.TemplateID, ItemUtility.CountItemsLocation.AllOnBoard): 0);

			bDisplacementCase = (Mode == FittingModeControler.FittingModes.EQUIPMENT && alreadyInSpace);

			// The owned count is shown only on the store tab of STORE or of FUEL_STORE outside
			// battle, and only when above zero.
			bState = (Mode == FittingModeControler.FittingModes.STORE || (Mode == FittingModeControler.FittingModes.FUEL_STORE && !FuelWindow.IsOpenedInBattle))
				&& (FittingModeControler.Instance as FittingModeControler).SpecialTab == FittingModeControler.SpecialTabs.Store && quantity > 0;

			InfoLabel.text = bState ? Localization.Instance.Get("Fitting.AvailableResources") + "  [" + NGUITools.EncodeColor(Color.white) + "]" + quantity + "[-]" : string.Empty;
		}

		if (!string.IsNullOrEmpty(whyCannotUse))
        {
            InfoLabel.text = "[" + NGUITools.EncodeColor(Color.red) + "]" + whyCannotUse + "[-]";
        }
	}

	/// <summary>
	/// True shows only the action button and false shows only the lock background and label,
	/// toggling both active state and visibility.
	/// </summary>
	public void ForceActionButtonState(bool onlyAction)
	{
		this.ActionButton.gameObject.SetActive(onlyAction);
		this.ActionButton.Visible = onlyAction;
		this.ActionButton.Clickable = onlyAction;

		this.LockBackground.gameObject.SetActive(!onlyAction);
		this.LockBackground.Visible = !onlyAction;

		this.LockLabel.gameObject.SetActive(!onlyAction);
		this.LockLabel.Visible = !onlyAction;
	}

	private bool isItemAlreadyPurchased() {
		// The result is true only when the on-board count of the template reaches this value.
		int maxTemplateAmount = int.MaxValue;
		
		int amount = ItemUtility.CountItems(CurrentItem.TemplateID, ItemUtility.CountItemsLocation.AllOnBoard);
		
		return amount >= maxTemplateAmount;
	}

	private void disableButton(UIComplexImageButton button, bool bDisable)
	{
		if (button != null)
		{
			if (bDisable)
			{
				// Disabling registers the button's transform as an exception with the base panel
				// and enabling removes it; skipAnimation then applies the new state at once.
				SetException (button.cachedTransform);
			}
			else
			{
				RemoveException(button.cachedTransform);
			}
			
			button.Disabled = bDisable;
			button.skipAnimation();
		}
	}

	private void showButton(UIComplexImageButton button, bool bShow)
	{
		if (button == null)
		{
			return;
		}
		
		button.Clickable = bShow;
		
		// Kept in a field because changeSpritesVisibility, the ForEachSprite callback, cannot
		// receive it as an argument.
		bShowSprites = bShow;
		button.ForEachSprite(changeSpritesVisibility);
		
		for (int j = 0; j < button.Labels.Count; j++)
		{
			var label = button.Labels[j].label;
			if (label != null)
			{
				label.Visible = bShow;
			}
		}
	}

	private void changeSpritesVisibility(UISprite sprite, int index)
	{
		sprite.Visible = bShowSprites;
	}
	
	/// <summary>
	/// The integer value of each member becomes the phase of LockBackground and LockLabel, so the
	/// member order must match those phases.
	/// </summary>
	public enum LockType
	{
		DEFAULT,
		SPECIAL,
		TIMER,
		GREY_TIMER
	}
}
