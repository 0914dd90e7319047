/*
 * Runs the modal in-battle belt console, where the player moves consumables and ammo between two
 * belts and a small store list. Eight belt cells are built once in Start: cells 0–3 show
 * DefenceBelt slots and cells 4–7 show AttackBelt slots. Each cell's index is stored in its
 * UserData. A quantity change first snapshots both belts and applies the new amount, then diffs
 * the belts against the snapshots into BattleInstance.S.MiniStoreBeltRemovedItems. It then
 * rebuilds the item list, cells, weight bars and tooltip, in that order. SelectedBeltButton is the
 * one shared selection that the pop-up, tooltip and global click handler all read.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Only one window exists at a time; Instance is set by AddToScene and cleared in OnDestroy.
/// </summary>
public class BattleConsoleWindow : MonoBehaviour {
	static public BattleConsoleWindow Instance { get; private set; }

	public UILabel TitleLabel;
	public UILabel DescriptionLabel;
	public UILabel ConsumablesLabel;
	public UILabel ConsumablesValueLabel;
	public UILabel AmmoLabel;
	public UILabel AmmoValueLabel;
	public UISprite ConsumablesIcon;
	public UISprite AmmoIcon;
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton OkButton;
	public UIVirtualList ItemsList;
	public UIPopUp BeltQuantity;
	public UISlicedProgressBar ConsumablesProgressBar;
	public UISlicedProgressBar AmmoProgressBar;
	public UITexture Shade;
	public UITexture TutorialShade;

	public UITable ConsumablesTable;
	public UITable AmmoTable;

	/// <summary>
	/// The selected belt cell, or null. onBeltButtonCheck keeps at most one cell checked at a time.
	/// </summary>
	[System.NonSerialized] [HideInInspector] public UICheckedImageButton SelectedBeltButton = null;

	/// <summary>
	/// Holds the eight cells in creation order, so a cell's position in this list equals its
	/// UserData index.
	/// </summary>
	BetterList<UIConsumableCell> beltButtons = new BetterList<UIConsumableCell>(8);

	CellTooltip tooltip;
	/// <summary>
	/// When true, updateTooltip never shows or hides the tooltip, though it still refreshes it if
	/// it is already visible.
	/// </summary>
	bool bDisableTooltipVisibilityUpdate = false;

	/// <summary>
	/// Horizontal offsets captured from the prefab layout in Start and reused by updateWeights to
	/// lay out each label, icon and value group.
	/// </summary>
	float consumablesIconXOffset = 0f;
	float consumablesValueLabelXOffset = 0f;
	float ammoIconXOffset = 0f;
	float ammoValueLabelXOffset = 0f;

	static public UITexture WindowShade { get { return Instance != null ? Instance.Shade : null; } }

	/// <summary>
	/// Does nothing if a window already exists. Otherwise it pushes the modal prefab and pauses the
	/// game, so a second call cannot stack windows.
	/// </summary>
	public static void AddToScene() {
		if (Instance != null) return;

		Instance = WindowManager.PushWindow<BattleConsoleWindow>("Prefabs/UI/Battle/BattleConsole", WindowManager.ShowFlags.Modal);
		PlayerContext.S.IsPaused = true;
		UIGlobal.OnWindowOpened(Instance);
	}

	/// <summary>
	/// Runs only when this window is on top. Both belt configurations are saved after the pop, and
	/// energy spheres are switched back on.
	/// </summary>
	public static void RemoveFromScene() {
		if (!WindowManager.IsOnTop<BattleConsoleWindow>()) return;

		WindowManager.PopWindow<BattleConsoleWindow>();
		PlayerContext.S.AttackBelt.SaveConfig();
		PlayerContext.S.DefenceBelt.SaveConfig();
		BattleInstance.S.ToggleAllEnergySpheres(true);
	}

	/// <summary>
	/// Instance must already be set; the method does not check for null.
	/// </summary>
	public static void ProcessBackButton() {
		Instance.closeWindow();
	}

	void Start() {
		var prefabItem = (GameObject) Resources.Load("Prefabs/UI/Fitting/EquipmentPanelItem", typeof(GameObject));
		if (prefabItem == null) Log.Print("List item prefab was not found!");

		//store data that will store label sizes (to center elements around them)
		consumablesIconXOffset = ConsumablesIcon.cachedTransform.localPosition.x - ConsumablesLabel.cachedTransform.localPosition.x - UITools.getLabelWidth(ConsumablesLabel);
		consumablesValueLabelXOffset = ConsumablesValueLabel.cachedTransform.localPosition.x - ConsumablesIcon.cachedTransform.localPosition.x;
		ammoIconXOffset = AmmoIcon.cachedTransform.localPosition.x - AmmoLabel.cachedTransform.localPosition.x - UITools.getLabelWidth(AmmoLabel);
		ammoValueLabelXOffset = AmmoValueLabel.cachedTransform.localPosition.x - AmmoIcon.cachedTransform.localPosition.x;

		TitleLabel.text = Localization.Instance.Get("BattleConsoleWindow.Title");
		DescriptionLabel.text = Localization.Instance.Get("BattleConsoleWindow.Description");
		ConsumablesLabel.text = Localization.Instance.Get("Fitting.Consumables");
		AmmoLabel.text = Localization.Instance.Get("Fitting.Ammo");
		OkButton.SetText(Localization.Instance.Get("Global.Close"));

		CloseButton.onClick = onCloseButtonClick;
		OkButton.onClick = onOkButtonClick;

		BeltQuantity.Visible = false;

		// The prefab may be null if loading failed; it is passed on regardless after the log
		// message.
		ItemsList.Initialize(prefabItem, 6);

		TutorialShade.alpha = 0f;

		// The order matters: cells and tooltip must exist before updateBelt and updateItemsList
		// fill them, and the offsets above must be captured before updateWeights.
		initializeBelt();
		initializeTooltip();
		updateBelt();
		updateItemsList();

		updateWeights();

		UICamera.AddGlobalEventsListener(OnGlobalEvent);

		//repositioning/resizing the window according to the current screen info
		var anchor = GetComponent<UIAnchor>();
		// Anchors the window once to the current screen, then deactivates the anchor so it stops
		// updating.
		anchor.UpdateAndDeactivate();

		UITools.ScaleShade(Shade);
		UITools.ScaleTutorialShade(TutorialShade);
	}

	void OnDestroy() {
		UICamera.RemoveGlobalEventsListener(OnGlobalEvent);
		Instance = null;
	}

	/// <summary>
	/// Any drag hides the tooltip. A click with null data, meaning it hit no UI object, hides the
	/// tooltip and unchecks the selected cell, but only while this window is on top.
	/// </summary>
	void OnGlobalEvent(UICamera.EventType eventType, object data, object param) {
		if (eventType == UICamera.EventType.ON_DRAG) {
			tooltip.Visible = false;
			return;
		}

		if (eventType != UICamera.EventType.ON_CLICK) return;
		if (data != null) return;
		if (!WindowManager.IsOnTop<BattleConsoleWindow>()) return;

		tooltip.Visible = false;
		if (SelectedBeltButton != null)
			SelectedBeltButton.Checked = false;
	}

	/// <summary>
	/// Creates exactly eight cells: indices 0–3 go in ConsumablesTable and 4–7 in AmmoTable. The
	/// tables are repositioned once, after every cell is added.
	/// </summary>
	void initializeBelt() {
		BeltQuantity.onValueUpdate = onBeltQuantityValueChange;

		GameObject prefab = (GameObject) Resources.Load("Prefabs/UI/Fitting/Consumable", typeof(GameObject));
		for (int i = 0; i < 8; i++) {
			UITable table = i > 3 ? AmmoTable : ConsumablesTable;

			UIConsumableCell panel = UITools.AddUIObject<UIConsumableCell>(table.gameObject, prefab);

			panel.onCheck = onBeltButtonCheck;
			panel.onClick = onBeltButtonClick;
			panel.onDisabledClick = onDisabledBeltButtonClick;
			panel.IgnoreCooldown = true;
			panel.ForceCallbacks = true; //no need to bother with performance, as the list is small and updates once in a while

			beltButtons.Add(panel);
		}

		ConsumablesTable.Reposition();
		AmmoTable.Reposition();
	}

	void initializeTooltip() {
		GameObject prefab = (GameObject) Resources.Load("Prefabs/UI/Fitting/CellTooltip", typeof(GameObject));
		tooltip = UITools.AddUIObject<CellTooltip>(gameObject, prefab);
		// Moves the tooltip to z = -10 so it draws above the belt cells.
		UITools.RepositionZ(tooltip.transform, -10f);

		tooltip.Visible = false;

		tooltip.EquipmentPanel.AllowAnimations = true;
		tooltip.skipAnimation();
		tooltip.EquipmentPanel.InfoButton.onClick = onCellTooltipClose;
	}

	/// <summary>
	/// Refreshes every cell from its belt reference. A cell is disabled only when its slot is empty
	/// and its belt's used volume has reached capacity. A disabled cell is also unchecked.
	/// </summary>
	public void updateBelt() {
		for (int i = 0; i < beltButtons.size; i++) {
			UIConsumableCell button = beltButtons[i];
			button.UserData = i;

			BeltInventory.InventoryBagReference beltRef = GetReferenceByIndex(i);
			bool bBeltIsFull = i < 4 ? PlayerContext.S.DefenceBelt.VolumeUsed >= PlayerContext.S.DefenceBelt.Capacity : PlayerContext.S.AttackBelt.VolumeUsed >= PlayerContext.S.AttackBelt.Capacity;
			bool bDisabled = beltRef == null && bBeltIsFull;

			if (bDisabled) button.Checked = false;

			// An empty slot shows the default icon with no text. A filled slot with a positive
			// amount shows the item and its count, or the infinity symbol above 9999: for example
			// 10000 shows the symbol, while 42 shows "42".
			if (beltRef == null || beltRef.Amount > 0) {
				button.Disabled = bDisabled;
				button.Quality = beltRef != null ? beltRef.BagForUse.BaseItem.Quality : ItemQuality.Common;
				button.IconSprite = beltRef != null ? beltRef.BagForUse.BaseItem.Icon : i < 4 ? "Item_Default" : "Missile_Default";
				button.EquipmentItem = beltRef != null ? beltRef.BagForUse.BaseItem : null;
				int amount = beltRef != null ? beltRef.Amount : 0;

				button.SetText(amount > 9999 ? UIGlobal.InfinitySymbol.ToString() : amount == 0 ? string.Empty : amount.ToString());
				button.ItemIcon.alpha = 1f;
			} else {
				Item item = ItemUtility.ItemReferences[beltRef.ItemTemplateID];

				button.Disabled = bDisabled;
				button.Quality = item.Quality;
				button.IconSprite = item.Icon;
				button.EquipmentItem = item;
				button.SetText("0");
				button.ItemIcon.alpha = 0.5f;
			}
		}
	}

	/// <summary>
	/// Indices 0–3 map to DefenceBelt.References[index] and 4–7 to AttackBelt.References[index -
	/// 4]; index 5, for example, is attack slot 1. No range check is made.
	/// </summary>
	public BeltInventory.InventoryBagReference GetReferenceByIndex(int index) {
		return index < 4 ? PlayerContext.S.DefenceBelt.References[index] : PlayerContext.S.AttackBelt.References[index - 4];
	}

	public void SetReferenceByIndex(BeltInventory.InventoryBagReference reference, int index) {
		if (index < 4) PlayerContext.S.DefenceBelt.References[index] = reference;
		else PlayerContext.S.AttackBelt.References[index - 4] = reference;
	}

	/// <summary>
	/// Rebuilds the store list from scratch between Lock and Unlock. The scroll position is read
	/// before ResetScrolling, so passing true restores the view after a quantity change.
	/// </summary>
	public void updateItemsList(bool bSaveScrolling = false) {
		float scrollPos = ItemsList.GetScrollPos();
		ItemsList.Lock();
		ItemsList.ClearAll();
		ItemsList.ResetScrolling();

		addStoreItem(ItemType.Nanite);
		addStoreItem(ItemType.PowerCell);
		addStoreItem(ItemType.Missile);


		// Adds items the belts have given back that are not already shown. An entry already placed
		// by addStoreItem is skipped by template ID, so an item never appears twice.
		foreach (ItemIDAndAmount invItem in BattleInstance.S.MiniStoreBeltRemovedItems) {
			if (ItemsList.ItemsList.AsEnumerable().Any(a => ((UIBattleConsoleListItemData)a).item.TemplateID == invItem.ID)) {
				continue;
			}

			// Takes the first inventory item with this template and casts its Bag to IItemStack.
			IItemStack itemStack = (IItemStack)PlayerContext.S.Inventory.Items.FirstOrDefault(a => a.TemplateID == invItem.ID).Bag;

			UIBattleConsoleListItemData data = new UIBattleConsoleListItemData();
			data.ID = itemStack.BaseItem;
			data.item = itemStack.BaseItem;
			data.ItemStack = itemStack;
			data.bInventoryItem = true;
			data.inventoryItemAmount = invItem.Amount;
			ItemsList.Add(data);
		}

		ItemsList.Unlock();

		if (bSaveScrolling)
			ItemsList.SetScrollPos(scrollPos, true, false);
	}

	/// <summary>
	/// Picks the first item of this type that can be sold and gained, is priced in Reals in its
	/// first price, and is usable with no fitting mode. If that template has given-back belt items,
	/// the player's own inventory item replaces it, and the entry is flagged as an inventory item
	/// carrying the given-back amount.
	/// </summary>
	void addStoreItem(ItemType type) {
		Item item = ItemUtility.ItemReferences.Values.FirstOrDefault(a => a.Type == type && !a.CantBeSold
		    && a.CanBeGained && a.Price[0].Currency == Currency.Reals && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE));

		if (item != null && BattleInstance.S.MiniStoreBeltRemovedItems.FirstOrDefault(a => a.ID == item.TemplateID) != null) {
			item = PlayerContext.S.Inventory.Items.FirstOrDefault(a => a.TemplateID == item.TemplateID);
		}

		// Also reached when the inventory holds no item of that template after the swap above.
		if (item == null) {
			Log.Info("Failed to find items of type " + type + " for battle store");
			return;
		}

		UIBattleConsoleListItemData data = new UIBattleConsoleListItemData();
		data.ID = item;
		data.item = item;
		data.bInventoryItem = BattleInstance.S.MiniStoreBeltRemovedItems.FirstOrDefault(a => a.ID == item.TemplateID) != null;
		if (data.bInventoryItem) {
			data.ItemStack = (IItemStack)item.Bag;
			data.inventoryItemAmount = BattleInstance.S.MiniStoreBeltRemovedItems.FirstOrDefault(a => a.ID == item.TemplateID).Amount;
		}
		ItemsList.Add(data);
	}

	/// <summary>
	/// Adds one entry per inventory stack of the type, in ascending Awesomeness order.
	/// </summary>
	void addInventoryItems(ItemType type) {
		IItemStack[] items = PlayerContext.S.Inventory.GetStacksOfType(type).OrderBy(a => a.BaseItem.Awesomeness).ToArray();

		foreach (IItemStack itemStack in items) {
			UIBattleConsoleListItemData data = new UIBattleConsoleListItemData();
			data.ID = itemStack.BaseItem;
			data.item = itemStack.BaseItem;
			data.ItemStack = itemStack;
			data.bInventoryItem = true;
			ItemsList.Add(data);
		}
	}

	public void updateWeights() {
		//always initialize to ensure the calculations are correct
		ConsumablesLabel.Initialize();
		ConsumablesValueLabel.Initialize();
		AmmoLabel.Initialize();
		AmmoValueLabel.Initialize();


		// Each bar runs from 0 to the belt's Capacity, and its value label shows used/capacity,
		// for example "3/6".
		UITools.ConfigureProgressBar(ConsumablesProgressBar, 0f, PlayerContext.S.DefenceBelt.Capacity, PlayerContext.S.DefenceBelt.VolumeUsed);
		ConsumablesValueLabel.text = PlayerContext.S.DefenceBelt.VolumeUsed + "/" + PlayerContext.S.DefenceBelt.Capacity;
		UITools.RepositionWeightGroup(ConsumablesLabel, ConsumablesValueLabel, ConsumablesIcon, ConsumablesProgressBar.cachedTransform,
		                              ConsumablesProgressBar.Background, consumablesIconXOffset, consumablesValueLabelXOffset);

		UITools.ConfigureProgressBar(AmmoProgressBar, 0f, PlayerContext.S.AttackBelt.Capacity, PlayerContext.S.AttackBelt.VolumeUsed);
		AmmoValueLabel.text = PlayerContext.S.AttackBelt.VolumeUsed + "/" + PlayerContext.S.AttackBelt.Capacity;
		UITools.RepositionWeightGroup(AmmoLabel, AmmoValueLabel, AmmoIcon, AmmoProgressBar.cachedTransform,
		                              AmmoProgressBar.Background, ammoIconXOffset, ammoValueLabelXOffset);
	}

	/// <summary>
	/// Tracks selection changes. Checking a cell selects it; unchecking the selected cell clears
	/// the selection. The previous cell is unchecked only when a different cell took over. The
	/// pop-up and tooltip update only when the selection actually changed.
	/// </summary>
	void onBeltButtonCheck(UICheckedImageButton button, bool bUserInput) {
		UICheckedImageButton oldButton = SelectedBeltButton;
		if (button.Checked) SelectedBeltButton = button;
		else if (SelectedBeltButton == button) SelectedBeltButton = null;

		if (SelectedBeltButton != oldButton) {
			if (SelectedBeltButton != oldButton && oldButton != null && oldButton != button) {
				oldButton.Checked = false;
			}

			updateBeltQuantityPopUp();
			updateTooltip(bUserInput);
		}
	}

	public void updateBeltQuantityPopUp() {
		// Free space is measured on the selected cell's belt. With no selection it is
		// int.MaxValue, though the pop-up then stays hidden.
		BeltInventory belt = SelectedBeltButton == null ? null : (int) SelectedBeltButton.UserData < 4 ? PlayerContext.S.DefenceBelt : PlayerContext.S.AttackBelt;
		int amountToAdd = belt == null ? int.MaxValue : belt.Capacity - belt.VolumeUsed;

		BeltInventory.InventoryBagReference beltRef = SelectedBeltButton != null ? GetReferenceByIndex((int) SelectedBeltButton.UserData) : null;
		// The pop-up shows for a filled slot, or for a zero-amount slot only while given-back
		// items of that template exist and the belt has free space. This follows from && binding
		// tighter than ||.
		BeltQuantity.Visible = SelectedBeltButton != null && beltRef != null && (!beltRef.IsKeepedZero ||
		                       BattleInstance.S.MiniStoreBeltRemovedItems.Any(a => a.ID == beltRef.ItemTemplateID) && amountToAdd > 0);

		if (BeltQuantity.Visible) {
			Transform tf = SelectedBeltButton.cachedTransform;


			// The cell position is converted into the window's space by adding its table's local
			// position, then shifted by the pop-up's own offsets.
			float xPos = tf.localPosition.x + tf.parent.localPosition.x - BeltQuantity.xOffset;
			float yPos = tf.localPosition.y + tf.parent.localPosition.y + BeltQuantity.yOffset;

			UITools.RepositionXY(BeltQuantity.transform, xPos, yPos, true);

			ItemIDAndAmount invItem = BattleInstance.S.MiniStoreBeltRemovedItems.FirstOrDefault(a => a.ID == beltRef.ItemTemplateID);
			// The maximum is capped by both the given-back stock and the free space. For example,
			// with 3 in the slot, 5 given back and 2 free, the result is min(3+5, 3+2) = 5.
			BeltQuantity.MaxValue = Mathf.Min(beltRef.Amount + (invItem == null ? 0 : invItem.Amount), beltRef.Amount + amountToAdd);

			// The value is set without callbacks so that opening the pop-up does not trigger
			// onBeltQuantityValueChange.
			BeltQuantity.SetValueWithoutCallbacks(beltRef.Amount);
		}
	}

	/// <summary>
	/// Clicking a cell that is already checked refreshes the tooltip and shows it again.
	/// </summary>
	void onBeltButtonClick(UIComplexImageButton button) {
		for (int i = 0; i < beltButtons.size; i++) {
			UIConsumableCell bButton = beltButtons.buffer[i];
			if (bButton == button && bButton.Checked) {
				updateTooltip();
			}
		}
	}

	/// <summary>
	/// Disabled cells are selected directly here rather than through the check callback. The
	/// previous selection is unchecked first. The tooltip is refreshed only when switching cells or
	/// when it is hidden.
	/// </summary>
	void onDisabledBeltButtonClick(UIComplexImageButton button) {
		for (int i = 0; i < beltButtons.size; i++) {
			UIConsumableCell bButton = beltButtons.buffer[i];
			if (bButton == button) {
				if (SelectedBeltButton != bButton || !tooltip.Visible) {
					if (SelectedBeltButton != null && SelectedBeltButton != bButton)
						SelectedBeltButton.Checked = false;
					updateBeltQuantityPopUp();
					SelectedBeltButton = bButton;
					updateTooltip();
				}
			}
		}
	}


	/// <summary>
	/// Snapshots each filled slot as template ID and amount, in slot order. Empty slots are
	/// skipped.
	/// </summary>
	public static ItemIDAndAmount[] GetSavedItems(BeltInventory belt) {
		return belt.References.Where(a => a != null).Select(a => new ItemIDAndAmount(a.ItemTemplateID, a.Amount)).ToArray();
	}

	/// <summary>
	/// Compares a belt with its snapshot for every template in either one. diff is saved minus
	/// current, so a positive diff means items left the belt. For example, saved 5 and current 2
	/// gives diff 3, and an existing given-back entry of 1 becomes 4. A negative diff only shrinks
	/// an existing entry, never below 0, and an entry that reaches 0 is deleted. With no entry, a
	/// negative diff is ignored.
	/// </summary>
	public static void ProcessItemsDiff(BeltInventory belt, ItemIDAndAmount[] savedAmounts) {
		foreach (int id in belt.References.Where(a => a != null).Select(a => a.ItemTemplateID).Concat(savedAmounts.Select(a => a.ID)).Distinct()) {

			BeltInventory.InventoryBagReference beltRef = belt.References.FirstOrDefault(a => a != null && a.ItemTemplateID == id);
			int currentAmount = beltRef == null ? 0 : beltRef.Amount;

			ItemIDAndAmount saved = savedAmounts.FirstOrDefault(a => a.ID == id);
			int savedAmount = saved == null ? 0 : saved.Amount;

			int diff = savedAmount - currentAmount;

			if (diff != 0) {
				ItemIDAndAmount removed = BattleInstance.S.MiniStoreBeltRemovedItems.FirstOrDefault(a => a.ID == id);
				if (removed != null) {
					removed.Amount = Mathf.Max(0, removed.Amount + diff);
					if (removed.Amount == 0) {
						BattleInstance.S.MiniStoreBeltRemovedItems.Remove(removed);
					}
				} else if (diff > 0) {
					BattleInstance.S.MiniStoreBeltRemovedItems.Add(new ItemIDAndAmount(id, diff));
				}
			}
		}
	}

	void onBeltQuantityValueChange(int newValue) {
		// Snapshots are taken before any change so ProcessItemsDiff can measure it. Each snapshot
		// is later diffed against the same belt it came from.
		ItemIDAndAmount[] savedConsumables = GetSavedItems(PlayerContext.S.AttackBelt);
		ItemIDAndAmount[] savedAmmo = GetSavedItems(PlayerContext.S.DefenceBelt);

		if (SelectedBeltButton == null) return;

		int buttonIndex = (int) SelectedBeltButton.UserData;
		BeltInventory.InventoryBagReference beltRef = GetReferenceByIndex(buttonIndex);

		// The install sound plays only when the amount grows.
		if (newValue > beltRef.Amount) {
			SoundManager.instance.PlayAudioUI(UISoundPreset.S.InstallEquipment);
		}

		// Zero empties the slot entirely and drops the selection and tooltip. Any other value
		// becomes the slot's new amount.
		if (newValue == 0) {
			SetReferenceByIndex(null, buttonIndex);

			SelectedBeltButton.Checked = false;
			SelectedBeltButton = null;
			tooltip.Visible = false;
		} else beltRef.Amount += newValue - beltRef.Amount;

		ProcessItemsDiff(PlayerContext.S.AttackBelt, savedConsumables);
		ProcessItemsDiff(PlayerContext.S.DefenceBelt, savedAmmo);

		// Refreshes in order: the list keeps its scroll, cell states and weights follow the new
		// volumes, and the tooltip refreshes without changing whether it is shown.
		updateItemsList(true);
		updateBelt();
		updateWeights();
		updateTooltip(false);
	}

	/// <summary>
	/// With bUpdateVisibility false, a hidden tooltip stays hidden and is not reconfigured, while a
	/// visible one is refreshed in place. With no selection, the tooltip is hidden only when
	/// visibility updates are allowed.
	/// </summary>
	void updateTooltip(bool bUpdateVisibility = true) {
		if (tooltip == null) return;
		if (bDisableTooltipVisibilityUpdate) bUpdateVisibility = false;

		if (SelectedBeltButton != null) {
			bool bConsumable = (int) SelectedBeltButton.UserData < 4;
			Item item = null;
			string amount = string.Empty;
			bool bZero = false;

			BeltInventory.InventoryBagReference beltRef = GetReferenceByIndex((int) SelectedBeltButton.UserData);
			// A zero-amount reference has no bag to use, so the item comes from its template and
			// its amount is shown as "0".
			if (beltRef != null) {
				bZero = beltRef.IsKeepedZero;
				if (!bZero) {
					item = beltRef.BagForUse.BaseItem;
					amount = beltRef.Amount.ToString();
				} else {
					item = ItemUtility.ItemReferences[beltRef.ItemTemplateID];
					amount = "0";
				}
			}

			if (tooltip.Visible || bUpdateVisibility) {
				FittingModeControler.Instance.ConfigureEquipmentPanel(tooltip.EquipmentPanel, item);

				tooltip.EquipmentPanel.Mode = FittingModeControler.FittingModes.BELT;
				tooltip.EquipmentPanel.ActionButton.onClick = onTooltipActionButtonClick;
				tooltip.EquipmentPanel.RefreshActionButtonState();
				tooltip.EquipmentPanel.EquipmentButton.SetText(3, amount);

				if (tooltip.EquipmentPanel.LockBackground != null) {
					tooltip.EquipmentPanel.LockBackground.Visible = false;
					tooltip.EquipmentPanel.LockLabel.Visible = false;
				}

				// The Remove action is offered only for a filled slot on an enabled cell.
				string action = item != null && !SelectedBeltButton.Disabled ? Localization.Instance.Get("Fitting.Remove") : string.Empty;

				tooltip.EquipmentPanel.ActionButton.Visible = true;
				tooltip.EquipmentPanel.ActionButton.Clickable = !SelectedBeltButton.Disabled && item != null;
				tooltip.EquipmentPanel.ActionButton.SetText(action);
				tooltip.EquipmentPanel.ActionButton.SetText(1, string.Empty);
				tooltip.EquipmentPanel.ActionButton.SetText(2, string.Empty);
				tooltip.EquipmentPanel.ActionButton.SetText(3, string.Empty);
				tooltip.EquipmentPanel.ActionButton.CenterIconAndLabel();

				//if item is null, start some special logic
				if (item == null) {
					tooltip.EquipmentPanel.TitleLabel.text = Localization.Instance.Get(SelectedBeltButton.Disabled ? "Fitting.ClosedSlot" : "Fitting.EmptySlot");
					tooltip.EquipmentPanel.SpecialLabel.text = Localization.Instance.Get(bConsumable ? "Fitting.Consumables" : "Fitting.Ammo").Replace(":", string.Empty);
					tooltip.EquipmentPanel.InfoLabel.text = string.Empty;

					string icon = bConsumable ? "Item_Default" : "Missile_Default";

					tooltip.EquipmentPanel.EquipmentButton.Quality = ItemQuality.Common;
					tooltip.EquipmentPanel.EquipmentButton.SpriteName = icon;
					tooltip.EquipmentPanel.EquipmentButton.Type = UIEquipmentButton.EquipmentType.CONSUMABLE;
					tooltip.EquipmentPanel.EquipmentButton.Show(true, icon);
					tooltip.EquipmentPanel.ActionButton.Phase = 3;

					//add feature box
					ItemGroup group = bConsumable ? ItemGroup.Equipment : ItemGroup.Ammunition;
					string slotDescription = Data.EditorParsedData.S.ItemGroups[group].SlotDescription;

					if (SelectedBeltButton.Disabled) {
						slotDescription += " " + Localization.Instance.Get(bConsumable ? "Fitting.Belt.DisabledConsumablesSlot" : "Fitting.Belt.DisabledAmmunitionSlot");
					}

					tooltip.EquipmentPanel.AddTextBlock(slotDescription, SelectedBeltButton.Disabled);
					tooltip.EquipmentPanel.RealignFeatures();
				} else if (bZero) {
					tooltip.EquipmentPanel.ActionButton.Phase = 3;
					tooltip.EquipmentPanel.ActionButton.SetText(string.Empty);
				}
			}

			if (bUpdateVisibility) {
				tooltip.Visible = true;
				if (SelectedBeltButton != null && SelectedBeltButton.Disabled) {
					tooltip.EquipmentPanel.ActionButton.Clickable = false;
				}
			}

			if (tooltip.Visible || bUpdateVisibility) {
				Transform tf = SelectedBeltButton.cachedTransform;
				Transform parentTF = SelectedBeltButton.cachedTransform.parent;

				float xPos = tf.localPosition.x + parentTF.localPosition.x;
				float yPos = tf.localPosition.y + parentTF.localPosition.y;

				// Consumables cells (indices 0–3) place the tooltip to their right, and ammo cells
				// to their left. bTop is always false, so ModuleYOffset is applied.
				bool bLeft = !bConsumable;
				bool bTop = false;

				if (SelectedBeltButton.BoxCollision != null && tooltip.BoxCollision != null) {
					float xOffsetToSnap = tooltip.BeltXOffset;
					// The centre-to-centre distance is half the sum of both collider widths, plus
					// the snap offset. For example, widths 200 and 60 give 130 + BeltXOffset.
					float xOffset = (tooltip.BoxCollision.size.x + SelectedBeltButton.BoxCollision.size.x) * 0.5f;

					xPos += bLeft ? -xOffset - xOffsetToSnap : xOffset + xOffsetToSnap;
					yPos -= SelectedBeltButton.BoxCollision.size.y;
					if (bTop)
						yPos += (tooltip.BoxCollision.size.y + SelectedBeltButton.BoxCollision.size.y) * 0.5f - tooltip.BeltYOffset;
					else
						yPos += tooltip.ModuleYOffset;
				}

				tooltip.SetVisibleArrow(bLeft, bTop);
				// The position is rounded to whole units, and the current z is kept.
				UITools.Reposition(tooltip.transform, Mathf.Round(xPos), Mathf.Round(yPos), tooltip.transform.localPosition.z);
			}
		} else if (bUpdateVisibility) tooltip.Visible = false;
	}

	public CellTooltip GetTooltip() {
		return tooltip;
	}

	void onCellTooltipClose(UIComplexImageButton button) {
		tooltip.Visible = false;
	}

	/// <summary>
	/// Assigns zero through Value rather than SetValueWithoutCallbacks, so the change goes through
	/// the pop-up's normal value path. Zero is the value onBeltQuantityValueChange treats as
	/// emptying the slot.
	/// </summary>
	void onTooltipActionButtonClick(UIComplexImageButton button) {
		if (tooltip.EquipmentPanel.CurrentItem != null) {
			BeltQuantity.Value = 0;
			tooltip.Visible = false;
		}
	}

	/// <summary>
	/// Closing runs through the transition manager. BattleModeController refreshes its data once
	/// the closing animation ends.
	/// </summary>
	void closeWindow() {
		UITransitionManager.Instance.AnimationEndAction = delegate()
		{
			BattleModeController.Instance.UpdateData();
		};
		UITransitionManager.Instance.StartTransition<BattleConsoleWindow>(false);
	}

	void onCloseButtonClick(UIComplexImageButton button) {
		closeWindow();
	}

	void onOkButtonClick(UIComplexImageButton button) {
		closeWindow();
	}
}
