/*
 * Switches the fitting window between its modes and drives the hangar ship browser. Assigning Mode
 * runs one long pass that checks the matching category tab, resizes the header frames, sets the
 * visibility and alpha of every mode-dependent widget, resizes list clipping and scroll parts,
 * rebuilds filters, and then refreshes cells, characteristics, belt and weights. In hangar mode
 * that pass calls updateHangarShips. It fills hangarShips from the PvP hangar, the player's owned
 * ships or the station hangar, and hands one ship to CurrentHangarShip. CurrentHangarShip then
 * fills the labels, lock indicators, action button and arrows. Both mode and hangar code share the
 * currentHangarShip field and the saved and requested hangar ship IDs.
 */
using UnityEngine;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class FittingModeControler : ItemsController
{
	// fitting window modes
	private FittingModes Mode
	{
		get { return mode; }
		set
		{
			// An assignment made while a pass is already running is dropped, not queued. With no
			// Instance the assignment changes nothing, not even the mode field.
			if (Instance == null || bModeUpdate)
				return;

			// The flag is cleared only by the last statement of this setter, so every step between
			// here and there runs with re-entry blocked.
			bModeUpdate = true;

			// These two calls run before mode is overwritten, so anything they read still sees the
			// previous mode.
			onItemAnimationEnd();
			destroyArrowEffect(false);

			if (value != FittingModes.HANGAR)
			{
				// The backing field is written directly, which skips the CurrentHangarShip setter
				// and its label and lock updates. updateModel is then called so the ship view
				// drops the hangar selection. This runs on every non-hangar assignment, even when
				// the previous mode was not hangar.
				currentHangarShip = null;
				ShipView.updateModel();
			}

			mode = value;

			// update headers
			int tabsCount = 0;
			// tabsCount is the number of tab widths by which the left frame grows and the right
			// frame shrinks. For example, a station hangar whose tab list holds SHOP and
			// STOCK_MARKET gives 1 + 1 + 1 = 3. EQUIPMENT leaves it at 0.
			switch (mode)
			{
				case FittingModes.EQUIPMENT:
					EquipmentCategoryButton.Checked = true;
					break;
				case FittingModes.BELT:
					BeltCategoryButton.Checked = true;
					tabsCount = 1;
					break;
				case FittingModes.INVENTORY:
					InventoryCategoryButton.Checked = true;
					tabsCount = 2;
					break;
				case FittingModes.HANGAR:
					if (Station != null)
					{
						SpaceStationHangarCategoryButton.Checked = true;
						tabsCount = 1;
						if (StationTabsList.Contains(TradingWindow.StationModes.SHOP))
							tabsCount += 1;
						if (StationTabsList.Contains(TradingWindow.StationModes.STOCK_MARKET))
							tabsCount += 1;
					}
					else if (PVPMode)
					{
						PVPModeHangarCategoryButton.Checked = true;
						tabsCount = 4;
					}
					else
					{
						HangarCategoryButton.Checked = true;
						tabsCount = 3;
					}
					break;
				case FittingModes.STORE:
					if (Station != null)
					{
						SpaceStationShopCategoryButton.Checked = true;
						tabsCount = 1;
					}
					else
					{
						// The plain store outside a station and outside PvP checks no category
						// button and keeps tabsCount at 0. The yellow frame replaces the left and
						// right frames in that case.
						SpecialTab = SpecialTabs.Store;
						if (PVPMode)
						{
							PVPModeStoreCategoryButton.Checked = true;
							tabsCount = 3;
						}
					}
					break;
			}
			// Skipping the animations makes the new checked and unchecked states appear at once
			// rather than tweening.
			EquipmentCategoryButton.skipAnimation();
			BeltCategoryButton.skipAnimation();
			InventoryCategoryButton.skipAnimation();
			HangarCategoryButton.skipAnimation();
			PVPModePlayerStatsCategoryButton.skipAnimation();
			PVPModeTournamentCategoryButton.skipAnimation();
			PVPModeTopPlayersCategoryButton.skipAnimation();
			PVPModeStoreCategoryButton.skipAnimation();
			PVPModeHangarCategoryButton.skipAnimation();
			SpaceStationCategoryButton.skipAnimation();
			SpaceStationShopCategoryButton.skipAnimation();
			SpaceStationStockMarketCategoryButton.skipAnimation();
			SpaceStationHangarCategoryButton.skipAnimation();
			SpaceStationWarehouseCategoryButton.skipAnimation();

			// The yellow header covers any store outside a station, PvP included. The shop phase
			// set below excludes PvP, so a PvP store uses the yellow frame with phase 0.
			bool yellowHeaderVisible = mode == FittingModes.STORE && Station == null;
			YellowFrame.Visible = yellowHeaderVisible;
			LeftFrame.Visible = !yellowHeaderVisible;
			RightFrame.Visible = !yellowHeaderVisible;

			if (!yellowHeaderVisible)
			{
				// The same delta is added to the left frame and taken from the right one, so their
				// combined width stays at defaultLeftFrameWidth + defaultRightFrameWidth.
				UITools.SetScaleX(LeftFrame.cachedTransform, defaultLeftFrameWidth + tabsCount * (categoryButtonWidth + CategoriesTable.padding.x));
				UITools.SetScaleX(RightFrame.cachedTransform, defaultRightFrameWidth - tabsCount * (categoryButtonWidth + CategoriesTable.padding.x));
				LeftFrame.UpdateOnce = true;
				RightFrame.UpdateOnce = true;
			}

			if (mode != FittingModes.EQUIPMENT && mode != FittingModes.BELT)
			{
				tooltip.Visible = false;
				tooltip.skipAnimation();
			}

			// update visibility of game objects
			bool belt = mode == FittingModes.BELT;
			bool hangar = mode == FittingModes.HANGAR;
			bool equipmentView = mode == FittingModes.EQUIPMENT || mode == FittingModes.BELT;
			bool storeMode = mode == FittingModes.INVENTORY || mode == FittingModes.STORE;
			bool ingameHeaders = Station == null && !PVPMode && mode != FittingModes.STORE;
			
			// Entering belt mode drops the belt selection. The button is held in b so
			// skipAnimation can still reach it after the field is nulled.
			if (belt && SelectedBeltButton != null)
			{
				UICheckedImageButton b = SelectedBeltButton;
				SelectedBeltButton.Checked = false;
				SelectedBeltButton = null;
				b.skipAnimation();
			}

			ReturnButton.Visible = Station == null;
			UndockButton.Visible = Station != null;
			AutoFitButton.Visible = equipmentView && PVPData == null;
			HangarActionButton.Visible = hangar;
			HangarLeftArrowButton.Visible = hangar;
			HangarRightArrowButton.Visible = hangar;
			
			// Phase 1 is used only for the store outside both a station and PvP. Every other case
			// uses phase 0.
			int shopPhase = mode == FittingModes.STORE && Station == null && !PVPMode ? 1 : 0;
			BackgroundFrame.Phase = shopPhase;
			BackgroundHeader.Phase = shopPhase;
			ReturnButton.Phase = shopPhase;
			HeaderLabel.Phase = shopPhase;
			BackgroundImage.alpha = storeMode ? 0f : 1f;
			// An active PVPData is styled like the hangar: the overlays fade out and the hangar
			// background and frames fade in, whatever the mode.
			BackgroundOverlay.alpha = hangar || PVPData != null ? 0f : 1f;
			EquipmentOverlay.alpha	 = hangar || PVPData != null ? 0f : 1f;
			HangarBackground.alpha = hangar || PVPData != null ? 1f : 0f;
			// When belt is true the selection was already cleared above, and when belt is false
			// the expression yields false. So this line sets false on every pass.
			BeltQuantity.Visible = SelectedBeltButton != null && PVPData == null ? belt : false;

			LeftCharacteristicsBackground.alpha = storeMode || hangar || belt ? 0f : 1f;
			RightCharacteristicsBackground.alpha = storeMode || hangar || belt ? 0f : 1f;
			BlueFrameCurve_Center.alpha = equipmentView && PVPData == null ? 1f : 0f;
			BlueFrameLine.alpha = equipmentView || hangar || PVPData != null ? 1f : 0f;
			BlueFrameLine.fillCenter = hangar || PVPData != null;
			HangarFrameCurve_Center.alpha = hangar ? 1f : 0f;
			HangarFrameLine.alpha = hangar || PVPData != null ? 1f : 0f;
			HangarFrameLine.fillCenter = PVPData != null;
			HangarLeftFrame.alpha = hangar || PVPData != null ? 1f : 0f;
			HangarRightFrame.alpha = hangar || PVPData != null ? 1f : 0f;
			HangarBottomLockIcon.alpha = hangar ? 1f : 0f;
			HangarTopLockIcon.alpha = hangar ? 1f : 0f;
			HangarBottomLockLabel.alpha = hangar ? 1f : 0f;
			HangarTopLockLabel.alpha = hangar ? 1f : 0f;
			HangarTopLockDetailsLabel.alpha = hangar ? 1f : 0f;
			ShipNameLabel.Visible = hangar;
			ShipClassLabel.Visible = hangar;
			HangarCharacteristicsHeader.alpha = hangar || PVPData != null ? 1f : 0f;
			HangarShipDescriptionHeader.alpha = hangar || PVPData != null ? 1f : 0f;
			HangarDescription.alpha = hangar || PVPData != null ? 1f : 0f;
			
			EquipmentCategoryButton.Visible = ingameHeaders;
			BeltCategoryButton.Visible = ingameHeaders;
			InventoryCategoryButton.Visible = ingameHeaders && PVPData == null;
			HangarCategoryButton.Visible = ingameHeaders && PVPData == null;
			PVPModePlayerStatsCategoryButton.Visible = PVPMode;
			PVPModeTournamentCategoryButton.Visible = PVPMode;
			PVPModeTopPlayersCategoryButton.Visible = PVPMode;
			PVPModeStoreCategoryButton.Visible = PVPMode;
			PVPModeHangarCategoryButton.Visible = PVPMode;
			// Each station tab is shown only when the station's tab list contains it. The stock
			// market, hangar and warehouse tabs can also be shown disabled.
			SpaceStationCategoryButton.Visible = Station != null && StationTabsList.Contains(TradingWindow.StationModes.STATION);
			SpaceStationShopCategoryButton.Visible = Station != null && StationTabsList.Contains(TradingWindow.StationModes.SHOP);
			SpaceStationStockMarketCategoryButton.Visible = Station != null && StationTabsList.Contains(TradingWindow.StationModes.STOCK_MARKET);
			if (SpaceStationStockMarketCategoryButton.Visible)
			{
				// The access condition is cast to bool for the check. The disabled-click handler
				// passes that same condition to the message box. Assigning onDisabledClick
				// replaces any handler set on an earlier pass.
				SpaceStationStockMarketCategoryButton.Disabled = Station != null && !(bool)PlayerContext.S.AllowAccessToStockMarketsCondition;
				if (SpaceStationStockMarketCategoryButton.Disabled)
				{
					SpaceStationStockMarketCategoryButton.skipAnimation();
					SpaceStationStockMarketCategoryButton.onDisabledClick = delegate(UIComplexImageButton b) {
						UIGlobal.ShowUnavailableYetWindowMessageBox(PlayerContext.S.AllowAccessToStockMarketsCondition);
					};
				}
			}
			SpaceStationHangarCategoryButton.Visible = Station != null && StationTabsList.Contains(TradingWindow.StationModes.HANGAR);
			if (SpaceStationHangarCategoryButton.Visible)
			{
				// The hangar tab checks IsAllowedToAccessHangar but reports DenyHangarCondition
				// when clicked while disabled.
				SpaceStationHangarCategoryButton.Disabled = Station != null && !PlayerContext.S.IsAllowedToAccessHangar;
				if (SpaceStationHangarCategoryButton.Disabled)
				{
					SpaceStationHangarCategoryButton.skipAnimation();
					SpaceStationHangarCategoryButton.onDisabledClick = delegate(UIComplexImageButton b) {
						UIGlobal.ShowUnavailableYetWindowMessageBox(PlayerContext.S.DenyHangarCondition);
					};
				}
			}
			SpaceStationWarehouseCategoryButton.Visible = Station != null && StationTabsList.Contains(TradingWindow.StationModes.WAREHOUSE);
			if (SpaceStationWarehouseCategoryButton.Visible)
			{
				SpaceStationWarehouseCategoryButton.Disabled = Station != null && !(bool)PlayerContext.S.AllowAccessToStorageCondition;
				if (SpaceStationWarehouseCategoryButton.Disabled)
				{
					SpaceStationWarehouseCategoryButton.skipAnimation();
					SpaceStationWarehouseCategoryButton.onDisabledClick = delegate(UIComplexImageButton b) {
						UIGlobal.ShowUnavailableYetWindowMessageBox(PlayerContext.S.AllowAccessToStorageCondition);
					};
				}
			}

			// update yellow header text
			if (Station != null)
			{
				Transform tr = transform;
				// Hidden station buttons are moved under this controller's own transform and
				// visible ones under the table. Reposition then lays out only the visible tabs.
				SpaceStationCategoryButton.cachedTransform.parent = SpaceStationCategoryButton.Visible ? StationCategoriesTable.cachedTransform : tr;
				SpaceStationShopCategoryButton.cachedTransform.parent = SpaceStationShopCategoryButton.Visible ? StationCategoriesTable.cachedTransform : tr;
				SpaceStationStockMarketCategoryButton.cachedTransform.parent = SpaceStationStockMarketCategoryButton.Visible ? StationCategoriesTable.cachedTransform : tr;
				SpaceStationHangarCategoryButton.cachedTransform.parent = SpaceStationHangarCategoryButton.Visible ? StationCategoriesTable.cachedTransform : tr;
				SpaceStationWarehouseCategoryButton.cachedTransform.parent = SpaceStationWarehouseCategoryButton.Visible ? StationCategoriesTable.cachedTransform : tr;
				StationCategoriesTable.Reposition();
			}
			else if (PVPMode)
			{
				HeaderLabel.text = Localization.Instance.Get("PVPWindow.Title");
			}
			else if (mode == FittingModes.STORE)
			{
				HeaderLabel.text = Localization.Instance.Get("Store.Title");
			}
			else
			{
				// This branch covers in-game modes other than the store. The header shows the ship
				// class title and name from PVPData's ship when present, otherwise from the
				// player's ship.
				ShipClass sClass = PVPData != null ? PVPData.PackagedShip.Class : PlayerContext.S.Ship.Class;
				string sName = PVPData != null ? PVPData.PackagedShip.Name : PlayerContext.S.Ship.Name;
				HeaderLabel.text = Data.EditorParsedData.S.ShipClasses.GetPropertyCI(sClass)["title"].Value<string>() + " " + sName;
			}

			// update visibility of weight status bars
			setWeightsVisibility(WeightProgressBar, WeightIcon, WeightLabel, WeightValueLabel, storeMode);
			// The cargo weight bar is shown only in inventory and store. The consumables and ammo
			// bars are shown only in belt mode.
			setWeightsVisibility(ConsumablesProgressBar, ConsumablesIcon, ConsumablesLabel, ConsumablesValueLabel, belt);
			setWeightsVisibility(AmmoProgressBar, AmmoIcon, AmmoLabel, AmmoValueLabel, belt);

			// In inventory and store the ship view is hidden and ship interaction is disabled,
			// which leaves the item list the full window.
			ShipView.Enabled = !storeMode;
			ShipView.SetVisible(!storeMode);
			ShipInteractionCollision.Disabled = storeMode;

			// adjust filters scrollbar and top/bottom indicators
			FiltersList.GetScrollButton(true).skipAnimation();
			FiltersList.GetScrollButton(false).skipAnimation();
			UIComplexImageButton topIndicator = ItemsList.GetScrollButton(true);
			UIComplexImageButton bottomIndicator = ItemsList.GetScrollButton(false);
			topIndicator.skipAnimation();
			bottomIndicator.skipAnimation();
			// Zeroing barSize and scrollValue puts the item list back at its top before it is
			// refilled for the new mode.
			ItemsList.ScrollBar.barSize = 0f;
			ItemsList.ScrollBar.scrollValue = 0f;

			// Each overlay grows by the delta and moves by half of it, so one edge stays put. For
			// example, with a default height of 400 and an inventory height of 600, the delta is
			// 200: the overlay scales to 600 and shifts by 100.
			float inventoryBackgroundDelta = storeMode ? InventoryBackgroundOverlayHeight - defaultBackgroundOverlayHeight : 0f;
			UITools.RepositionY(EquipmentPlaceholder, storeMode ? InventoryEquipmentPlaceholderYPos : defaultEquipmentPlaceholderYPos, true);
			UITools.RepositionY(FiltersPlaceholder, storeMode ? InventoryFiltersFiltersPlaceholderYPos : defaultFiltersPlaceholderYPos, true);
			UITools.SetScaleY(BackgroundOverlay.cachedTransform, defaultBackgroundOverlayHeight + inventoryBackgroundDelta);
			UITools.RepositionY(BackgroundOverlay.cachedTransform, defaultBackgroundOverlayYPos + inventoryBackgroundDelta * 0.5f, true);
			UITools.SetScaleY(EquipmentOverlay.cachedTransform, defaultEquipmentOverlayHeight + inventoryBackgroundDelta);
			UITools.RepositionY(EquipmentOverlay.cachedTransform, defaultEquipmentOverlayYPos + inventoryBackgroundDelta * 0.5f, true);
			UITools.RepositionY(ItemsList.ScrollBar.cachedTransform, storeMode ? InventoryEquipmentScrollBarYPos : defaultEquipmentScrollBarYPos, true);
			UITools.SetScaleY(EquipmentScrollBarBackground.cachedTransform, storeMode ? InventoryEquipmentScrollBarHeight : defaultEquipmentScrollBarHeight);
			BackgroundOverlay.UpdateOnce = true;
			EquipmentOverlay.UpdateOnce = true;
			EquipmentScrollBarBackground.UpdateOnce = true;
			// Store tags are hidden here, and StoreTagsPanel stops updating in every mode except
			// STORE.
			for (int i = 0; i < storeTagsList.size; ++i)
				storeTagsList[i].Visible = false;
			StoreTagsPanel.DisableUpdates = mode != FittingModes.STORE;
			Vector4 range = ItemsList.Panel.clipRange;
			// clipRange.w is the clip height and clipRange.y its centre, and placing the centre at
			// -w/2 keeps the top edge at the origin. For example, a default height of 300 becomes
			// 600 in store modes, with the centre at -300.
			range.w = storeMode ? defaultEquipmentPanelClipping.y * 2f : defaultEquipmentPanelClipping.y;
			range.y = Mathf.Round(-range.w * 0.5f);
			ItemsList.Panel.clipRange = range;
			range = FiltersList.Panel.clipRange;
			range.w = storeMode ? InventoryFiltersPanelYClipping : defaultFiltersPanelClipping.y;
			range.y = Mathf.Round(-range.w * 0.5f);
			FiltersList.Panel.clipRange = range;
			// The list colliders are rebuilt after the clip ranges change, so input matches the
			// new visible area.
			ItemsList.UpdateListCollider();
			FiltersList.UpdateListCollider();
			if (mode == FittingModes.STORE)
			{
				// In store mode the tags panel copies the item list's clipping, so tags are
				// clipped exactly like the items beneath them.
				StoreTagsPanel.clipping = ItemsList.Panel.clipping;
				StoreTagsPanel.clipRange = ItemsList.Panel.clipRange;
				StoreTagsPanel.clipSoftness = ItemsList.Panel.clipSoftness;
			}

			UITools.RepositionY(topIndicator.cachedTransform, storeMode ? InventoryTopScrollIndicatorsYPos : defaultTopScrollIndicatorsYPos, true);
			UITools.RepositionY(bottomIndicator.cachedTransform, storeMode ? InventoryBottomScrollIndicatorsYPos : defaultBottomScrollIndicatorsYPos, true);
			UITools.ForceAllWidgetsUpdate(topIndicator.cachedTransform);
			UITools.ForceAllWidgetsUpdate(bottomIndicator.cachedTransform);

			// Abs makes the filter scroll button move down by the size of the change in filter
			// clip height, whichever clip height is larger.
			float panelDelta = storeMode ? Mathf.Abs(InventoryFiltersPanelYClipping - defaultFiltersPanelClipping.y) : 0f;
			UITools.RepositionY(BottomFiltersScrollButton, defaultBottomFiltersScrollButtonYPos - panelDelta, true);
			UITools.ForceAllWidgetsUpdate(BottomFiltersScrollButton);

			// unselect previously selected item if it was selected
			if (SelectedCell != null)
			{
				// A selected cell is only unchecked and stays referenced. A belt selection is
				// cleared and the tooltip is refreshed.
				SelectedCell.Checked = false;
			}
			else if (SelectedBeltButton != null)
			{
				SelectedBeltButton.Checked = false;
				SelectedBeltButton = null;
				updateTooltip(true, false);
			}

			// update filters in Filters list
			configureFilters();
			// update vars needed for transition between screens
			SelectRequestedFilter();

			// reset items scroll if there is nothing to show
			if (Filters.ItemsCount == 0)
			{
				// The same lock and unlock pair is used below to reset the list for PvP data and
				// for the hangar.
				LockItemsList();
				UnlockItemsList();
			}

			if (Station != null)
			{
				// This overrides the station header left by the title branch above. The tab texts
				// come from the first shop whose first owner matches the station's TemplateID and
				// Type, and from the hangar located at the station. If none matches, the tab keeps
				// its current text.
				HeaderLabel.text = Station.Title;
				ShopSettings shop = Data.EditorParsedData.S.Shops.Values.FirstOrDefault(a => a.Owners != null && a.Owners.Length > 0 && Station.TemplateID == a.Owners[0].TemplateID && Station.Type == a.Owners[0].Type);
				if (shop != null)
					SpaceStationShopCategoryButton.SetText(shop.Name);
				HangarStaticInfo stationHangar = Data.EditorParsedData.S.Hangars.Values.FirstOrDefault(a => a.Location != null && Station.TemplateID == a.Location.TemplateID && Station.Type == a.Location.Type);
				if (stationHangar != null)
					SpaceStationHangarCategoryButton.SetText(stationHangar.Name);
			}
			else if (PVPMode)
			{
				Shop pvpShop = TradeManager.S.PVPShop;
				if (pvpShop != null)
					PVPModeStoreCategoryButton.SetText(pvpShop.I.Name);
				// In PvP the hangar tab is named after the hangar at TradeSettings.S.PVPHangarID,
				// and the store tab after TradeManager's PvP shop.
				HangarStaticInfo pvpHangar = Data.EditorParsedData.S.Hangars[TradeSettings.S.PVPHangarID];
				if (pvpHangar != null)
					PVPModeHangarCategoryButton.SetText(pvpHangar.Name);
			}

			if (mode == FittingModes.BELT)
			{
				if (PlayerContext.S.ChosenBattleOrbID.HasValue)
				{
					// In belt mode a chosen battle orb is cleared when the inventory holds no
					// stack of that template, or only an empty stack.
					ItemStack<Items.BattleOrb> battleOrbStack = PlayerContext.S.Inventory.GetStacksOfType<Items.BattleOrb>().FirstOrDefault(a => a.BaseItem.TemplateID == PlayerContext.S.ChosenBattleOrbID);
					if (battleOrbStack == null || battleOrbStack.Amount == 0)
						PlayerContext.S.ChosenBattleOrbID = null;
				}
			}

			// PvP data takes precedence over hangar mode. Only the hangar path rebuilds the ship
			// list, and only the last path clears the hangar characteristics.
			if (PVPData != null)
			{
				LockItemsList();
				UnlockItemsList();
				updateCells();
				updatePVPPlayerCharacteristics();
				HangarDescription.text = PVPData.PackagedShip.InfoWindowDescription;
			}
			else if (hangar)
			{
				LockItemsList();
				UnlockItemsList();
				updateHangarShips();
			}
			else
			{
				clearHangarCharacteristics();
				updateCells();
			}

			// Every branch ends with this shared refresh, which runs before the re-entry flag is
			// cleared.
			updateCellsHighlight();
			updateCharacteristics();
			updateBelt();
			updateWeights();

			bModeUpdate = false;
		}
	}

	public Items.PackagedShip CurrentHangarShip
	{
		get { return currentHangarShip; }
		set
		{
			// The tooltip is hidden and the active cell deselected before the ship changes, so
			// neither refers to the previous ship.
			tooltip.Visible = false;
			tooltip.skipAnimation();
			deselectActiveCell();

			currentHangarShip = value;
			// The model is refreshed after the field is set, so the view picks up the new ship.
			ShipView.updateModel();

			// With no ship selected the hangar details are cleared and the action button, locks
			// and arrows are hidden.
			if (currentHangarShip == null)
			{
				ShipNameLabel.text = string.Empty;
				ShipClassLabel.text = string.Empty;
				HangarDescription.text = string.Empty;
				clearHangarCharacteristics();
				HangarActionButton.Visible = false;
				HangarBottomLockIcon.alpha = 0f;
				HangarBottomLockLabel.alpha = 0f;
				HangarTopLockIcon.alpha = 0f;
				HangarTopLockLabel.alpha = 0f;
				HangarTopLockDetailsLabel.alpha = 0f;
				HangarLeftArrowButton.Visible = false;
				HangarRightArrowButton.Visible = false;
				return;
			}

			// The name label shows the class title and the ship name. The class label shows the
			// player-ship text only when the template matches the player's current ship.
			ShipNameLabel.text = Data.EditorParsedData.S.ShipClasses.GetPropertyCI(currentHangarShip.Class)["title"].Value<string>() + " " + currentHangarShip.Name;
			if (currentHangarShip != null && currentHangarShip.TemplateID == PlayerContext.S.Ship.TemplateID)
				ShipClassLabel.text = Localization.Instance.Get("Fitting.PlayerShip");
			else ShipClassLabel.text = string.Empty;
			HangarDescription.text = currentHangarShip.InfoWindowDescription;
			updateCells();
			updateHangarCharacteristics();

			// Usability is checked with mode NONE. The status is used both as a bool and for its
			// Message text shown in the lock details.
			OperationStatus isShipUsable = currentHangarShip != null ? ItemUtility.CanUseItemStatus(currentHangarShip, FittingModes.NONE) : OperationStatus.Success();
			// A ship with no HangarAvailCondition counts as usable by the hangar.
			bool isHangarUsable = currentHangarShip != null && currentHangarShip.HangarAvailCondition != null ? (bool)currentHangarShip.HangarAvailCondition : true;
			bool isFetched = false;
			// isFetched is true when the player's hangar list holds an entry with this ship's
			// template. The loop scans that list linearly.
			for (int i = 0; i < PlayerContext.S.HangarShips.Count; ++i)
			{
				HangarShip hangarShip = PlayerContext.S.HangarShips[i];
				if (hangarShip.ShipTemplateID == currentHangarShip.TemplateID)
				{
					isFetched = true;
					break;
				}
			}
			bool byPlayer = currentHangarShip.TemplateID == PlayerContext.S.Ship.TemplateID;
			bool inSpaceStation = Station != null || PVPMode;
			// activation is true only inside a station or PvP, for an owned ship that is not the
			// player's current ship. It selects the sell variant of the button.
			bool activation = inSpaceStation && isFetched && !byPlayer;
			bool bottomLockEvokedByHangar = !isHangarUsable;
			bool bottomLockEvokedByShip = !(bool)isShipUsable;
			bool bottomLockEvokedByPlayer = byPlayer;
			// A ship locks the bottom area when the hangar condition fails, when it is unusable,
			// or when it is the player's own ship. The top lock is shown for the first two causes
			// only and never for the player's ship.
			bool bottomLockEvoked = bottomLockEvokedByHangar || bottomLockEvokedByShip || bottomLockEvokedByPlayer;

			HangarActionButton.Visible = !bottomLockEvoked;
			HangarBottomLockIcon.alpha = bottomLockEvoked ? 1f : 0f;
			HangarBottomLockLabel.alpha = bottomLockEvoked ? 1f : 0f;
			HangarTopLockIcon.alpha = (!isHangarUsable || !(bool)isShipUsable) && !byPlayer ? 1f : 0f;
			HangarTopLockLabel.alpha = (!isHangarUsable || !(bool)isShipUsable) && !byPlayer ? 1f : 0f;
			HangarTopLockDetailsLabel.alpha = (!isHangarUsable || !(bool)isShipUsable) && !byPlayer ? 1f : 0f;
			// The details label goes back to its cached position on every assignment, so an
			// earlier drift does not persist.
			HangarTopLockDetailsLabel.transform.localPosition = HangarTopLockDetailsLabelCachedPosition;
			if (bottomLockEvokedByPlayer)
			{
				int phase = 1;
				HangarBottomLockIcon.Phase = phase;
				HangarBottomLockLabel.Phase = phase;
				HangarBottomLockLabel.text = Localization.Instance.Get("Fitting.ActivatedShip");
			}
			else if (bottomLockEvoked)
			{
				HangarTopLockLabel.Initialize();
				HangarTopLockDetailsLabel.Initialize();

				int phase = 0;
				HangarBottomLockIcon.Phase = phase;
				HangarBottomLockLabel.Phase = phase;
				// driftLabels covers the case where only the hangar condition fails. The top label
				// is emptied, and the details show the condition message at the drifted position.
				// Otherwise the details show the ship status message.
				bool driftLabels = !isHangarUsable && (bool)isShipUsable;
				HangarBottomLockLabel.text = Localization.Instance.Get("Fitting.ItemIsBlocked");
				HangarTopLockLabel.text = driftLabels ? string.Empty : Localization.Instance.Get("Fitting.Unavailable");
				HangarTopLockDetailsLabel.text = driftLabels ? UIGlobal.ExtractConditionMessage(currentHangarShip.HangarAvailCondition) : isShipUsable.Message;
				if (driftLabels)
				{
					HangarTopLockDetailsLabel.transform.localPosition = HangarTopLockDetailsLabelDriftedPosition;
				}

				// The icon and labels are centred as one block. For example, with a label width of
				// 200, an icon scale of 40 and an offset of 10, x = -round((100 + 20 + 10) / 2) =
				// -65. That value is then converted to the icon's local position, and the labels
				// are placed one offset to the right of it.
				float width = Mathf.Max(UITools.getLabelWidth(HangarTopLockLabel), UITools.getLabelWidth(HangarTopLockDetailsLabel));
				float x = -Mathf.Round((width * 0.5f + HangarTopLockIcon.cachedTransform.localScale.x * 0.5f + xDefaultLockIconOffset) * 0.5f);
				UITools.RepositionX(HangarTopLockIcon.cachedTransform, x - HangarTopLockIcon.cachedTransform.parent.localPosition.x - HangarTopLockIcon.cachedTransform.localScale.x * 0.5f, true);
				UITools.RepositionX(HangarTopLockLabel.cachedTransform, HangarTopLockIcon.cachedTransform.localPosition.x + xDefaultLockIconOffset, true);
				UITools.RepositionX(HangarTopLockDetailsLabel.cachedTransform, HangarTopLockLabel.cachedTransform.localPosition.x, true);
				HangarTopLockIcon.UpdateOnce = true;
				HangarTopLockLabel.UpdateOnce = true;
				HangarTopLockDetailsLabel.UpdateOnce = true;
			}
			else
			{
				// An owned ship that is not the activation case gets SPECIAL with the Activate
				// label; outside a station or PvP that covers every owned ship that is not the
				// current one. An owned ship in the activation case gets NORMAL with a sell label
				// and price. A ship not yet owned gets a purchase type set by the currency of its
				// first price.
				UIEquipmentActionButton.ActionButtonType type = activation ? UIEquipmentActionButton.ActionButtonType.NORMAL : UIEquipmentActionButton.ActionButtonType.SPECIAL;
				if (!isFetched)
				{
					// LINQ First throws on an empty sequence, so an unowned ship must have at
					// least one price.
					Price priceAndCurrency = currentHangarShip.Price.First();
					bool bIsCreditsCurrency = priceAndCurrency.Currency == Currency.Credits;
					type = bIsCreditsCurrency ? UIEquipmentActionButton.ActionButtonType.PURCHASE_CREDITS : UIEquipmentActionButton.ActionButtonType.PURCHASE_CRYSTALS;
				}

				string actionLabel = string.Empty;
				string goldActionLabel = string.Empty;
				string actionPriceLabel = string.Empty;

				if (isFetched && !activation)
				{
					actionLabel = Localization.Instance.Get("Fitting.Activate");
				}
				else if (isFetched && activation)
				{
					goldActionLabel = Localization.Instance.Get("Store.SellButton");
					actionPriceLabel = ItemUtility.GetItemSellPrice(currentHangarShip).ToString();
				}
				else
				{
					goldActionLabel = Localization.Instance.Get("Store.PurchaseButton");
					if (!isFetched)
					{
						Price priceAndCurrency = currentHangarShip.Price.First();
						actionPriceLabel = priceAndCurrency.Value.ToString();
					}
				}

				// The button's phase is the enum's integer value, so the phase order follows the
				// enum declaration order.
				HangarActionButton.Phase = (int)type;
				// Slot 0 holds the plain label, slot 1 the gold label and slot 2 the price. Slots
				// that do not apply are set to empty strings.
				HangarActionButton.SetText(0, actionLabel);
				HangarActionButton.SetText(1, goldActionLabel);
				HangarActionButton.SetText(2, actionPriceLabel);
				if (type == UIEquipmentActionButton.ActionButtonType.SPECIAL)
				{
					// Only the SPECIAL type gets the deinstall icon and centred layout. The
					// widgets are then forced to update so the new layout shows at once.
					HangarActionButton.SetLayerSprite(1, "Deinstall_Item_Icon", "Deinstall_Item_Icon", "Deinstall_Item_Icon");
					HangarActionButton.CenterIconAndLabel();
					UITools.ForceAllWidgetsUpdate(HangarActionButton.cachedTransform);
				}
			}

			int index = getCurrentHangarShipIndex();
			// The left arrow is shown for any index above 0 and the right arrow before the last
			// ship. With a single ship, both arrows are hidden.
			HangarLeftArrowButton.Visible = index > 0;
			HangarRightArrowButton.Visible = index < hangarShips.size - 1;
		}
	}

	private void updateHangarShips()
	{
		// tmp takes the ship matching SavedSelectedHangarShipID or, when that is -1, the player's
		// current ship. If several ships match, the last one wins.
		Items.PackagedShip tmp = null;
		hangarShips.Clear();
		if (PVPMode)
		{
			HangarStaticInfo hangar = Data.EditorParsedData.S.Hangars[TradeSettings.S.PVPHangarID];
			// PvP ship IDs index PackagedShipReferences directly. The owned-ships branch below
			// first filters out IDs with no reference.
			foreach (Items.PackagedShip pkShip in hangar.ShipIDs.Select(a => ItemUtility.PackagedShipReferences[a]).OrderBy(a => a.HangarSort))
			{
				hangarShips.Add(pkShip);
				// && binds tighter than ||, so this reads as (nothing saved and player's ship) or
				// (saved ID set and matches).
				if (SavedSelectedHangarShipID == -1 && pkShip.TemplateID == PlayerContext.S.Ship.TemplateID || SavedSelectedHangarShipID != -1 && pkShip.TemplateID == SavedSelectedHangarShipID)
					tmp = pkShip;
			}
			// PvP and station hangars fall back to the first ship; with an empty list this passes
			// null to CurrentHangarShip, which then shows no ship.
			CurrentHangarShip = tmp != null ? tmp : hangarShips.FirstOrDefault();
		}
		else if (Station == null)
		{
			foreach (Items.PackagedShip pkShip in PlayerContext.S.HangarShips.Where(a => ItemUtility.PackagedShipReferences.ContainsKey(a.ShipTemplateID))
													 .Select(a => ItemUtility.PackagedShipReferences[a.ShipTemplateID])
													 .OrderBy(a => a.HangarSort))
			{
				hangarShips.Add(pkShip);
				if (SavedSelectedHangarShipID == -1 && pkShip.TemplateID == PlayerContext.S.Ship.TemplateID || SavedSelectedHangarShipID != -1 && pkShip.TemplateID == SavedSelectedHangarShipID)
					tmp = pkShip;
			}
			// The owned-ships hangar has no first-ship fallback. If neither the saved nor the
			// player's ship is listed, null is assigned and no ship is shown.
			CurrentHangarShip = tmp;
			// The header always names the player's ship here, overwriting whatever the mode pass
			// wrote.
			HeaderLabel.text = Data.EditorParsedData.S.ShipClasses.GetPropertyCI(PlayerContext.S.Ship.Class)["title"].Value<string>() + " " + PlayerContext.S.Ship.Name;
		}
		else
		{
			// LINQ First throws if no hangar has this station as its Location.
			HangarStaticInfo spaceStationHangar = Data.EditorParsedData.S.Hangars.Values.First(a => a.Location != null && Station.TemplateID == a.Location.TemplateID && Station.Type == a.Location.Type);
			foreach (Items.PackagedShip pkShip in spaceStationHangar.ShipIDs.Select(a => ItemUtility.PackagedShipReferences[a]).OrderBy(a => a.HangarSort))
			{
				hangarShips.Add(pkShip);
				if (SavedSelectedHangarShipID == -1 && pkShip.TemplateID == PlayerContext.S.Ship.TemplateID || SavedSelectedHangarShipID != -1 && pkShip.TemplateID == SavedSelectedHangarShipID)
					tmp = pkShip;
			}
			CurrentHangarShip = tmp != null ? tmp : hangarShips.FirstOrDefault();
		}
		// Both IDs go back to -1 after every rebuild, so the next rebuild falls back to the
		// player's ship unless a new ID is saved first.
		SavedSelectedHangarShipID = -1;
		RequestedHangarShipID = -1;
	}
}
