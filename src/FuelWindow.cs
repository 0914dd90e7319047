/*
 * Shows a modal window offering up to three consumables for the player's current need: fuel
 * canisters for a jump, nanites for hull repair, or a small store of items. The offer mixes stacks
 * already in the inventory with items sold by the main shop. AddToScene and RemoveFromScene open
 * and close it through WindowManager. The static Mode, FuelNeededToJump and flag properties must
 * be set before opening, because Start, updateDescription and updateItemsList read them. With
 * Preload set, the single Instance is hidden by shifting its children far off screen instead of
 * being destroyed. Update refreshes the labels every frame and sets the OK button's colour and
 * text; on click the button closes the window and, after the closing transition, may jump or
 * activate the drive.
 */
using System.Linq;
using UnityEngine;

public class FuelWindow : MonoBehaviour
{
	// Components for easy access
	public UILabel TitleLabel;
	public UILabel DescriptionLabel;
	public UILabel AvailableFuelLabel;
	public UILabel AvailableFuelValueLabel;
	public UILabel NeededFuelLabel;
	public UILabel NeededFuelValueLabel;
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton OkButton;

	/// <summary>
	/// Rebuilt by updateItemsList: rows for owned stacks come first, then shop items, then owned
	/// power cells or energones if room remains.
	/// </summary>
	public UIVirtualList ItemsList;
	public UITexture BackgroundImage;

	/// <summary>
	/// Returned by WindowShade and scaled to the screen in Start.
	/// </summary>
	public UITexture Shade;
	public UITexture TutorialShade;
	/// <summary>
	/// Its children are shifted together with the window's own children in switchVisibility. Its
	/// UIPanel is cached in Awake, and list buttons are moved onto its layer in Start.
	/// </summary>
	public UICamera OverlayCamera;

	//----------------------------------

	// Components for internal use
	private UIPanel Panel;
	private UIPanel OverlayPanel;

	private UIPanel ScrollIndicatorsPanel;

	//----------------------------------

	// State
	private bool bVisible = true;
	/// <summary>
	/// Set at the end of Start. bVisible starts true, so the first switchVisibility call, made by
	/// Start in preload mode, hides the window; before bInitialized is set, switchVisibility skips
	/// the forced widget update.
	/// </summary>
	private bool bInitialized;
	/// <summary>
	/// Real time in seconds after which Update next rechecks visible items for out-of-stock state;
	/// starting at 0 makes the first Update check at once.
	/// </summary>
	private float nextUpdateOutOfStockItemsInShop = 0;

	/// <summary>
	/// Set by updateDescription once the ship has no missing HP in REPAIR mode. While true, the
	/// needed labels stay blank. A preloaded reopen clears it.
	/// </summary>
	private bool isRepairFull = false;

	/// <summary>
	/// Mode selects the title, the description, whether the needed amount is shown, and where
	/// updateItemsList takes its rows from.
	/// </summary>
	public enum Modes
	{
		GALAXY_REFUELING,
		REFUELING,
		REPAIR,
        MINI_STORE,
        MINI_STORE_FREESPACE,
        LENS_STORE_FREESPACE
	}

	/// <summary>
	/// Assigned by AddToScene and cleared in OnDestroy; the static members below dereference it
	/// without checks, except WindowShade.
	/// </summary>
	public static FuelWindow Instance { get; private set; }

	public static bool Preload { get; set; }

	public static UITexture WindowShade
	{
		get
		{
			// Null when no window exists yet, so callers can query the shade at any time.
			return Instance != null ? Instance.Shade : null;
		}
	}

	/// <summary>
	/// A value of zero or less means no jump target: the needed label is blank, the OK button is
	/// never green for a jump, and canisters are not filtered by restore amount.
	/// </summary>
	public static int FuelNeededToJump { get; set; }
	public static FuelWindow.Modes Mode { get; set; }
    /// <summary>
    /// Used in MINI_STORE mode as the key for the group's title and description, to filter shop
    /// items, and as the store filter in onStoreButtonClick.
    /// </summary>
    public static ItemGroup MiniStoreItemGroup { get; set; }
    /// <summary>
    /// An optional extra test for mini-store shop items; when it is null, every item of the group
    /// passes.
    /// </summary>
    public static System.Func<Item, bool> MiniStoreAdditionalFilter { get; set; }
    public static bool IsOpenedFromAdvisor { get; set; }
    public static bool IsOpenedInBattle { get; set; }
	/// <summary>
	/// When set, the OK button turns green and can activate the micro-warp drive once enough drive
	/// fuel is owned; RemoveFromScene clears it.
	/// </summary>
	public static bool IsMWDFuelMiniStore { get; set; }
	/// <summary>
	/// The free-space target passed to FlyIntoFreeSpace when the window was opened from the advisor
	/// and the jump is affordable.
	/// </summary>
	public static int AdvisorJumpFreeSpaceID { get; set; }

	/// <summary>
	/// Disables competing effects, marks the status bar fuel button, and then creates, reshows or
	/// pushes the window, depending on Preload and on whether Instance exists.
	/// </summary>
	public static void AddToScene()
	{
		LevelUpWindow.EnableEffects(false);
		ReputationLevelWindow.EnableEffects(false);
		if (Mode == FuelWindow.Modes.GALAXY_REFUELING)
		{
			GalaxyWindow.EnableEffects(false);
		}
        // Clearing these flags makes IsFuelWindowNeeded return false for the matching free-space
        // mode until something sets them again.
        if (Mode == FuelWindow.Modes.MINI_STORE_FREESPACE)
        {
            PlayerContext.S.IsNeedFreespaceMinishop = false;
        }
        if (Mode == FuelWindow.Modes.LENS_STORE_FREESPACE)
        {
            PlayerContext.S.IsNeedLensMinishop = false;
        }
		FittingModeControler.EnableArrowEffect(false);

		// False only on the first preloaded call while no Instance exists. That call merely builds
		// the hidden window, so the status bar button stays unchecked.
		if (Preload && Instance != null || !Preload)
		{
			UIStatusBar.Instance.AddFuelButton.Checked = true;
		}

		if (Preload)
		{
			if (Instance == null)
			{
				// The first preload call creates the window without pushing it. Its Start then
				// hides it through switchVisibility until a later AddToScene shows it.
				GameObject windowPrefab = (GameObject)Resources.Load("Prefabs/UI/Galaxy/FuelWindow", typeof(GameObject));
				Instance = UITools.AddUIObject<FuelWindow>(WindowManager.MainUICamera.gameObject, windowPrefab);
			}
			else
			{
				if (IsOpenedInBattle)
				{
					PlayerContext.S.IsPaused = true;
				}
				UIGlobal.OnWindowOpened(Instance);
				WindowManager.PushWindow("Prefabs/UI/Galaxy/FuelWindow", WindowManager.ShowFlags.Modal, Instance);
				// Shifts the hidden children back on screen. The repair flag is reset before the
				// list is rebuilt, so a reopen reflects the current ship state.
				Instance.switchVisibility();
				Instance.isRepairFull = false;
				Instance.updateItemsList();
				Instance.UpdateImage();
				// Hides the tutorial shade again, because the reused instance may still carry the
				// last alpha it was given.
				Instance.TutorialShade.alpha = 0.0f;
			}
		}
		else if (Instance == null)
		{
			// Without preload a fresh window is pushed. If Instance already exists, nothing
			// happens.
			Instance = WindowManager.PushWindow<FuelWindow>("Prefabs/UI/Galaxy/FuelWindow", WindowManager.ShowFlags.Modal, null);
			if (IsOpenedInBattle)
			{
				PlayerContext.S.IsPaused = true;
			}
			UIGlobal.OnWindowOpened(Instance);
		}
	}

	/// <summary>
	/// Acts only when this window is the top window; otherwise the call returns without touching
	/// effects or flags.
	/// </summary>
	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<FuelWindow>())
			return;

		// A preloaded window stays alive, so it is hidden and its background texture released;
		// UpdateImage loads the texture again on the next open.
		if (Preload)
		{
			Instance.switchVisibility();
			UITexturesManager.UnloadTexture(Instance.BackgroundImage);
		}

		LevelUpWindow.EnableEffects(true);
		ReputationLevelWindow.EnableEffects(true);
		if (Mode == FuelWindow.Modes.GALAXY_REFUELING)
		{
			GalaxyWindow.EnableEffects(true);
		}
		FittingModeControler.EnableArrowEffect(true);

		WindowManager.PopWindow<FuelWindow>(!Preload);

		UIStatusBar.Instance.AddFuelButton.Checked = false;
        // Reset so the next AddToScene starts without advisor, battle or drive-fuel state carried
        // over.
        IsOpenedFromAdvisor = false;
        IsOpenedInBattle = false;
		IsMWDFuelMiniStore = false;

		if (WindowManager.IsOnTop<FittingModeControler>())
		{
			// Assigning RequestedMode to itself runs its setter again with the current value once
			// the fitting screen is back on top.
			FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
		}
	}

	/// <summary>
	/// Uses the same closing transition as the close button; Instance must not be null.
	/// </summary>
	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	/// <summary>
	/// Caches the panels whose updates switchVisibility toggles. OverlayCamera and ItemsList must
	/// already be assigned on the prefab.
	/// </summary>
	private void Awake()
	{
		Panel = GetComponent<UIPanel>();
		OverlayPanel = OverlayCamera.GetComponent<UIPanel>();
		ScrollIndicatorsPanel = ItemsList.ScrollIndicators.GetComponent<UIPanel>();
	}

	/// <summary>
	/// Runs once per window instance: it sets up the labels, buttons and list, loads the
	/// background, and in preload mode hides itself at the end.
	/// </summary>
	private void Start()
	{
		GameObject listItemPrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/EquipmentPanelItem", typeof(GameObject));

		// A missing prefab is only logged; ItemsList.Initialize is still called with it.
		if (listItemPrefab == null)
		{
			Log.Print("List item prefab was not found!");
		}

		// The default title is the repair or fuel title; the store modes below overwrite it.
		TitleLabel.text = Localization.Instance.Get(Mode == FuelWindow.Modes.REPAIR ? "Global.ShipRepair" : "FuelWindow.Title");
        if (Mode == Modes.MINI_STORE)
        {
            ItemGroupInfo groupInfo = Data.EditorParsedData.S.ItemGroups[MiniStoreItemGroup];
            TitleLabel.text = groupInfo.Name;
        } else if (Mode == Modes.MINI_STORE_FREESPACE)
        {
            TitleLabel.text = Localization.Instance.Get("Freespace.MiniShopFreespaceTitle");
        } else if (Mode == Modes.LENS_STORE_FREESPACE)
        {
            TitleLabel.text = Localization.Instance.Get("Freespace.MiniShopFreespaceTitle");
        }
		AvailableFuelLabel.text = string.Empty;
		AvailableFuelValueLabel.text = string.Empty;
        // The needed-amount caption is shown only in REPAIR mode and in GALAXY_REFUELING with a
        // positive FuelNeededToJump; updateDescription rewrites it later.
        if (Mode == FuelWindow.Modes.REFUELING || Mode == FuelWindow.Modes.MINI_STORE || Mode == Modes.MINI_STORE_FREESPACE || Mode == Modes.LENS_STORE_FREESPACE || (Mode == Modes.GALAXY_REFUELING && FuelNeededToJump == 0))
		{
			NeededFuelLabel.text = string.Empty;
		}
		else
		{
			NeededFuelLabel.text = Localization.Instance.Get(Mode == FuelWindow.Modes.REPAIR ? "Global.Damage" : "FuelWindow.NeededFuel") + " ";
		}

		// Places the value label right after the caption's text. For example, a caption at x 10
		// with width 120 puts the value at x 130.
		if (Mode != FuelWindow.Modes.REFUELING && Mode != Modes.MINI_STORE)
		{
			UITools.RepositionX(NeededFuelValueLabel.cachedTransform, NeededFuelLabel.cachedTransform.localPosition.x + UITools.getLabelWidth(NeededFuelLabel));
		}

		updateDescription();

		CloseButton.onClick = new UIComplexImageButton.ClickDelegate(onCloseButtonClick);
		OkButton.onClick = new UIComplexImageButton.ClickDelegate(onOkButtonClick);

		ItemsList.Initialize(listItemPrefab, 6);

		// Moves each list button onto the overlay panel's layer so the buttons share that layer
		// with the overlay UI.
		for (int i = 0; i < ItemsList.ButtonsList.size; i++)
		{
			UIComplexImageButton listItemButton = ItemsList.ButtonsList.buffer[i];
			Useful.SetLayerRecursively(listItemButton.gameObject, OverlayPanel.gameObject.layer);
		}

		TutorialShade.alpha = 0;

		updateItemsList();
		UpdateImage();

		UIAnchor anchor = GetComponent<UIAnchor>();
		// Lets the anchor place the window once and then stop updating it.
		anchor.UpdateAndDeactivate();

		UITools.ScaleShade(Shade);
		UITools.ScaleTutorialShade(TutorialShade);

		// A preloaded window is fully built and then hidden, with its background also hidden.
		if(Preload)
		{
			BackgroundImage.Visible = false;
			switchVisibility();
		}

		bInitialized = true;


	}

	/// <summary>
	/// Refreshes the labels and OK button every frame, because fuel, HP and drive fuel can change
	/// while the window is open.
	/// </summary>
	private void Update()
	{
		updateDescription();
        if (Mode == Modes.MINI_STORE || Mode == Modes.MINI_STORE_FREESPACE || Mode == Modes.LENS_STORE_FREESPACE)
        {
            // Rechecks at most once per real-time second. For example, at time 12.4 with a due
            // time of 12.0, the rows are refreshed and the next check is due at 13.4.
            if (SpaceTime.realtimeSinceStartup > nextUpdateOutOfStockItemsInShop)
            {
                nextUpdateOutOfStockItemsInShop = SpaceTime.realtimeSinceStartup + 1;
                for (int i = 0; i < ItemsList.VisibleItems.size; i++)
                {
                    UIFittingListItemData item = (UIFittingListItemData)ItemsList.VisibleItems.buffer[i];
                    // ContainsKey comes before indexing, so items the main shop does not list are
                    // skipped instead of being looked up.
                    if (TradeManager.S.MainShop.Entries.ContainsKey(item.item.TemplateID) && TradeManager.S.MainShop.Entries[item.item.TemplateID].IsOutOfStock)
                    {
                        ItemsList.UpdateItem(item);
                    }
                }
            }
        }
	}

	/// <summary>
	/// Hides or shows the window without deactivating it, by moving every child of the window and
	/// of the overlay camera 15000 units on x. Two calls restore the positions: x 40 goes to -14960
	/// and back to 40.
	/// </summary>
	private void switchVisibility()
	{
		bVisible = !bVisible;

		for(int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			UITools.RepositionX(child, child.localPosition.x + (bVisible ? 15000 : -15000));
		}

		for (int i = 0; i < OverlayCamera.transform.childCount; i++)
		{
			Transform child = OverlayCamera.transform.GetChild(i);
			UITools.RepositionX(child, child.localPosition.x + (bVisible ? 15000 : -15000));
		}

		if(bInitialized)
		{
			UITools.ForceAllWidgetsUpdate(transform);
			UITools.ForceAllWidgetsUpdate(OverlayCamera.transform);
		}

		// While hidden, the overlay camera is switched off and all four panels stop updating.
		UITools.SetCameraState( OverlayCamera, bVisible );
		ItemsList.Panel.DisableUpdates		= ! bVisible;
		ScrollIndicatorsPanel.DisableUpdates= ! bVisible;
		Panel.DisableUpdates				= ! bVisible;
		OverlayPanel.DisableUpdates			= ! bVisible;
	}

	/// <summary>
	/// Clearing Instance makes the next AddToScene create a new window.
	/// </summary>
	private void OnDestroy()
	{
		UITexturesManager.UnloadTexture(BackgroundImage);
		Instance = null;
	}

	/// <summary>
	/// Called from Start and from every Update. Besides the description, it sets the needed amount,
	/// detects a finished repair, and picks the OK button's phase and text.
	/// </summary>
	public void updateDescription()
	{
		DescriptionLabel.text = Localization.Instance.Get(Mode == FuelWindow.Modes.REPAIR ? "FuelWindow.RepairsDescription" : "FuelWindow.Description");
		if (Mode == Modes.MINI_STORE)
		{
            ItemGroupInfo groupInfo = Data.EditorParsedData.S.ItemGroups[MiniStoreItemGroup]; 
			DescriptionLabel.text = groupInfo.Description;
		}
        else if (Mode == Modes.MINI_STORE_FREESPACE)
        {
    	    DescriptionLabel.text = Localization.Instance.Get("Freespace.MiniShopFreespaceDescription");
		}
        else if (Mode == Modes.LENS_STORE_FREESPACE)
        {
            DescriptionLabel.text = Localization.Instance.Get("Freespace.MiniShopFreespaceLensDescription");
		}

		// Because && binds tighter than ||, this holds in REPAIR mode, or in GALAXY_REFUELING with
		// FuelNeededToJump above zero; GALAXY_REFUELING is the only other mode the exclusions
		// leave.
		if (Mode == Modes.REPAIR || Mode != FuelWindow.Modes.REFUELING && Mode != Modes.MINI_STORE && Mode != Modes.MINI_STORE_FREESPACE && Mode != Modes.LENS_STORE_FREESPACE && FuelNeededToJump > 0)
		{
			if (isRepairFull)
			{
				NeededFuelLabel.text = string.Empty;
				NeededFuelValueLabel.text = string.Empty;
			}
			else
			{
				// Repair shows the missing HP; a jump shows the fuel still missing, with the
				// current fuel level truncated to an integer.
				int value = Mode == FuelWindow.Modes.REPAIR ? (int)(PlayerContext.S.Ship.MaxHP - PlayerContext.S.Ship.HP) : FuelNeededToJump - (int)PlayerContext.S.FuelLevel;
				if (Mode == FuelWindow.Modes.REPAIR)
				{
					// Integer division rounds the missing HP down to hundreds: 1250 shows as 1200,
					// and 99 shows as 0.
					value = value / 100 * 100;
				}
				// For example, fuel 50 against a need of 30 gives -20, which is shown as 0.
				if (value < 0)
					value = 0;
				NeededFuelLabel.text = Localization.Instance.Get(Mode == FuelWindow.Modes.REPAIR ? "Global.Damage" : "FuelWindow.NeededFuel") + " ";
				NeededFuelValueLabel.text = value.ToString();

				// Once the ship is fully repaired, the flag is set and the list rebuilt once.
				// Later frames take the isRepairFull branch, so the rebuild does not repeat.
				if (Mode == FuelWindow.Modes.REPAIR && PlayerContext.S.Ship.MaxHP - PlayerContext.S.Ship.HP == 0)
				{
					isRepairFull = true;
					updateItemsList();
				}
			}
		}
		else
		{
			NeededFuelValueLabel.text = string.Empty;
		}

        // Green when a galaxy jump is affordable, or when this is the drive-fuel store and any
        // drive fuel is owned.
        if (Mode == FuelWindow.Modes.GALAXY_REFUELING && PlayerContext.S.FuelLevel >= FuelNeededToJump && FuelNeededToJump > 0 || IsMWDFuelMiniStore && ItemUtility.CountItems(ItemUtility.MWDFuelID) > 0)	
        {
            OkButton.Phase = (int)OkButtonPhases.GREEN;
        }
        else
        {
            OkButton.Phase = (int)OkButtonPhases.DEFAULT;
        }

		// Text priority: Activate when the owned drive fuel covers one FuelConsumption, else
		// Hyperjump when the jump is affordable, else Close. For example, fuel 40 against a need
		// of 30 in galaxy mode shows Hyperjump.
		OkButton.SetText(Localization.Instance.Get(IsMWDFuelMiniStore && PlayerContext.S.Ship.MicroWarpDrive != null && ItemUtility.CountItems(ItemUtility.MWDFuelID) >= PlayerContext.S.Ship.MicroWarpDrive.FuelConsumption ?
			"Fitting.Activate" :
			 (Mode == FuelWindow.Modes.GALAXY_REFUELING && PlayerContext.S.FuelLevel >= FuelNeededToJump && FuelNeededToJump > 0 ? 
			"Global.Hyperjump" : "Global.Close")));
	}

	/// <summary>
	/// Rebuilds the list between Lock and Unlock, aiming for three rows. Owned stacks come first,
	/// shop items fill the gap to three, and owned power cells or energones take any rows still
	/// free.
	/// </summary>
	public void updateItemsList()
	{
		ItemsList.Lock();

		ItemsList.ClearAll();
		ItemsList.ResetScrolling();
        
        // получаем первую часть предметов для отображения
        IItemStack[] invItems = null;
        // Flags per need, indexed 0 rocket, 1 nanites, 2 battle orb, 3 power cell, 4 energone.
        // True means the need is open and nothing usable is owned, so a shop item is looked for.
        bool[] isItemEmpty = new bool[5];
        // Owned power cells and energones collected here are added only after the shop items, and
        // only while rows remain.
        System.Collections.Generic.List<IItemStack> powerCellOrBattleOrbInInventory = new System.Collections.Generic.List<IItemStack>();
        if (Mode == FuelWindow.Modes.REPAIR)
        {
            // In repair mode, all owned nanite stacks are taken in ascending restoration order.
            invItems = PlayerContext.S.Inventory.GetStacksOfType<Items.Nanites>().OrderBy(a => a.Item.FlatRestoration).ToArray();
        }
        else if (Mode == Modes.MINI_STORE)
        {
            invItems = new IItemStack[] { };                
        }
        else if (Mode == Modes.MINI_STORE_FREESPACE)
        {
            // Sorting ascending and then reversing puts the highest value first; the power-cell
            // query is not reversed, so it picks the lowest restoration. FirstOrDefault yields
            // null when nothing usable is owned.
            IItemStack rocket = PlayerContext.S.Inventory.GetStacksOfType<Items.Rocket>().Where(a => ItemUtility.CanUseItemStatus(a.BaseItem, FittingModeControler.FittingModes.NONE)).OrderBy(a => a.BaseItem.Awesomeness).Reverse().ToArray().Take(1).ToArray().FirstOrDefault();
            IItemStack nanites = PlayerContext.S.Inventory.GetStacksOfType<Items.Nanites>().Where(a => ItemUtility.CanUseItemStatus(a.BaseItem, FittingModeControler.FittingModes.NONE)).OrderBy(a => a.Item.FlatRestoration).Reverse().ToArray().Take(1).ToArray().FirstOrDefault();
            IItemStack powerCell = PlayerContext.S.Inventory.GetStacksOfType<Items.PowerCells>().Where(a => ItemUtility.CanUseItemStatus(a.BaseItem, FittingModeControler.FittingModes.NONE)).OrderBy(a => a.Item.FlatRestoration).ToArray().Take(1).ToArray().FirstOrDefault();
            IItemStack battleOrb = PlayerContext.S.Inventory.GetStacksOfType<Items.BattleOrb>().Where(a => ItemUtility.CanUseItemStatus(a.BaseItem, FittingModeControler.FittingModes.NONE)).OrderBy(a => a.BaseItem.Awesomeness).Reverse().ToArray().Take(1).ToArray().FirstOrDefault();
            IItemStack energone = PlayerContext.S.Inventory.GetStacksOfType<Items.Energone>().Where(a => ItemUtility.CanUseItemStatus(a.BaseItem, FittingModeControler.FittingModes.NONE)).OrderBy(a => a.Item.RestoreDurabilityPercent).Reverse().ToArray().Take(1).ToArray().FirstOrDefault();

            IItemStack inventoryRocket = null;
            // A rocket is offered only while the attack belt is empty. If none is owned, the shop
            // is asked for one.
            if (PlayerContext.S.AttackBelt.VolumeUsed == 0 && rocket != null)
            {
                inventoryRocket = rocket;
            } else if (PlayerContext.S.AttackBelt.VolumeUsed == 0)
            {
                isItemEmpty[0] = true;
            }

            IItemStack inventoryNanites = null;
            // Nanites are offered when the defence belt holds none and still has free capacity.
            if (PlayerContext.S.DefenceBelt.NanitesInInventory.Count() == 0 && PlayerContext.S.DefenceBelt.VolumeUsed < PlayerContext.S.DefenceBelt.Capacity && nanites != null)
            {
                inventoryNanites = nanites;
            } else if (PlayerContext.S.DefenceBelt.NanitesInInventory.Count() == 0 && PlayerContext.S.DefenceBelt.VolumeUsed < PlayerContext.S.DefenceBelt.Capacity)
            {
                isItemEmpty[1] = true;
            }

            IItemStack inventoryBattleOrb = null;
            // A battle orb is offered when none is chosen.
            if (PlayerContext.S.ChosenBattleOrbID == null && battleOrb != null)
            {
                inventoryBattleOrb = battleOrb;
            } else if (PlayerContext.S.ChosenBattleOrbID == null)
            {
                isItemEmpty[2] = true;
            }

            if (PlayerContext.S.DefenceBelt.PowercellsInInventory.Count() == 0 && PlayerContext.S.DefenceBelt.VolumeUsed < PlayerContext.S.DefenceBelt.Capacity && powerCell != null)
            {
                powerCellOrBattleOrbInInventory.Add(powerCell);
            }  else if (PlayerContext.S.DefenceBelt.PowercellsInInventory.Count() == 0 && PlayerContext.S.DefenceBelt.VolumeUsed < PlayerContext.S.DefenceBelt.Capacity)
            {
                isItemEmpty[3] = true;
            }
            // The energone need uses the same nanites-and-free-capacity test as the nanites need.
            if (PlayerContext.S.DefenceBelt.NanitesInInventory.Count() == 0 && PlayerContext.S.DefenceBelt.VolumeUsed < PlayerContext.S.DefenceBelt.Capacity && energone != null)
            {
                powerCellOrBattleOrbInInventory.Add(energone);
            } else if (PlayerContext.S.DefenceBelt.NanitesInInventory.Count() == 0 && PlayerContext.S.DefenceBelt.VolumeUsed < PlayerContext.S.DefenceBelt.Capacity)
            {
                isItemEmpty[4] = true;
            }
            // The array may hold nulls for needs that are met or unfilled; the loop below skips
            // them.
            invItems = new IItemStack[]
                        {
                            inventoryRocket,
                            inventoryNanites,
                            inventoryBattleOrb
                        };
            
        }
        else if (Mode == Modes.LENS_STORE_FREESPACE)
        {
            invItems = new IItemStack[] {};
        }
       	else
		{
			// The fuel modes take all owned canisters in ascending restore amount.
			invItems = PlayerContext.S.Inventory.GetStacksOfType<Items.Canister>().OrderBy(a => a.Item.RestoreAmount).ToArray();
		}

		// More than three stacks are cut to smallest, middle and largest. With 7 stacks, that
		// keeps indexes 0, 3 and 6.
		if (invItems.Length > 3)
		{
            invItems = new IItemStack[]{   
                invItems.First(),   
                invItems.Skip(invItems.Length / 2).First(),
                invItems.Last(),
            };
		}

		// заполняем первую часть
		foreach (IItemStack item in invItems)
		{
            if (item == null)
                continue;
			UIFuelListItemData data = new UIFuelListItemData();
			data.ID = item.BaseItem;
			data.item = item.BaseItem;
			data.ItemStack = item;
			// Marks the row as an owned stack; shop rows carry no ItemStack.
			data.bInventoryItem = true;
			ItemsList.Add(data);
		}

		// получаем предметы для заполнения списка до трех (по количеству слотов в обычном интерфейсе)
		int countOfItems = 3 - ItemsList.Items;

		// The shop is consulted only while fewer than three rows exist.
		if (countOfItems > 0)
		{
			Item[] shopItem = null;

			if (Mode == FuelWindow.Modes.REPAIR)
			{
				// Repair shop rows: human-race nanites whose first price is in Reals, by ascending
				// restoration.
				shopItem = TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID]).OfType<Items.Nanites>()
					.Where(a => a.Race == Races.Human && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE) && a.Price[0].Currency == Currency.Reals)
					.OrderBy(a => a.FlatRestoration).ToArray();
			} 
            else if (Mode == Modes.MINI_STORE)
            {
                // Mini-store rows: items of the chosen group that pass the optional filter, are
                // human-race and usable, by ascending Awesomeness.
                shopItem =
                    TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID])
						.Where(a => a.Group == MiniStoreItemGroup && (MiniStoreAdditionalFilter == null || MiniStoreAdditionalFilter(a)))
						.Where(a => a.Race == Races.Human && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE))
                        .OrderBy(a => a.Awesomeness).ToArray();
            }
            else if (Mode == Modes.MINI_STORE_FREESPACE)
            {
                // Adds at most one shop item per open need, taking the first after sorting. Each
                // query first requires a first price in Reals, then retries without that
                // condition.
                System.Collections.Generic.List<Item> shopItemList = new System.Collections.Generic.List<Item>();

                if (isItemEmpty[0])
                {
                    Item[] shopRocket = TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID]).OfType<Items.Rocket>()
                        .Where(a => ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE) && a.Price[0].Currency == Currency.Reals)
                        .OrderBy(a => a.Awesomeness)
                        .ToArray();
                    if (shopRocket.Count() > 0)
                    {
                        shopItemList.Add(shopRocket[0]);
                    } else
                    {
                        shopRocket = TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID]).OfType<Items.Rocket>()
                            .Where(a => ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE))
                            .OrderBy(a => a.Awesomeness)
                            .ToArray();
                        if (shopRocket.Count() > 0)
                        {
                            shopItemList.Add(shopRocket[0]);
                        }
                    }
                }
                if (isItemEmpty[1])
                {
                    Item[] shopNanites = TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID]).OfType<Items.Nanites>()
                        .Where(a => a.Race == Races.Human && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE) && a.Price[0].Currency == Currency.Reals)
                        .OrderBy(a => a.FlatRestoration)
                        .ToArray();
                    if (shopNanites.Count() > 0)
                    {
                        shopItemList.Add(shopNanites[0]);
                    } else
                    {
                        shopNanites = TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID]).OfType<Items.Nanites>()
                            .Where(a => a.Race == Races.Human && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE))
                            .OrderBy(a => a.FlatRestoration)
                            .ToArray();
                        if (shopNanites.Count() > 0)
                        {
                            shopItemList.Add(shopNanites[0]);
                        }
                    }
                }
                if (isItemEmpty[2])
                {
                    Item[] shopBattleOrb = TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID]).OfType<Items.BattleOrb>()
                        .Where(a => ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE) && a.Price[0].Currency == Currency.Reals)
                        .OrderBy(a => a.Awesomeness)
                        .ToArray();
                    if (shopBattleOrb.Count() > 0)
                    {
                        shopItemList.Add(shopBattleOrb[0]);
                    } else {
                        shopBattleOrb = TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID]).OfType<Items.BattleOrb>()
                            .Where(a => ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE))
                            .OrderBy(a => a.Awesomeness)
                            .ToArray();
                        if (shopBattleOrb.Count() > 0)
                        {
                            shopItemList.Add(shopBattleOrb[0]);
                        }
                    }
                }
                // Unlike the first three needs, power cells and energones are added only while the
                // list is still shorter than countOfItems.
                if (shopItemList.Count < countOfItems && isItemEmpty[3])
                {
                    // Сначала ищем не энегроны
                    Item[] shopPowerCells = TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID]).OfType<Items.PowerCells>()
                        .Where(a => a.Race == Races.Human && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE) && a.Price[0].Currency == Currency.Reals)
                        .OrderBy(a => a.FlatRestoration)
                        .ToArray();
                    if (shopPowerCells.Count() > 0)
                    {
                        shopItemList.Add(shopPowerCells[0]);
                    }
                    else
                    {
                        shopPowerCells = TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID]).OfType<Items.PowerCells>()
                            .Where(a => a.Race == Races.Human && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE))
                            .OrderBy(a => a.FlatRestoration)
                            .ToArray();
                        if (shopPowerCells.Count() > 0)
                        {
                            shopItemList.Add(shopPowerCells[0]);
                        }
                    }
                }
                if (shopItemList.Count < countOfItems && isItemEmpty[4])
                {
                    Item[] shopEnergones = TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID]).OfType<Items.Energone>()
                        .Where(a => a.Race == Races.Human && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE) && a.Price[0].Currency == Currency.Reals)
                        .OrderBy(a => a.RestoreDurabilityPercent)
                        .ToArray();
                    if (shopEnergones.Count() > 0)
                    {
                        shopItemList.Add(shopEnergones[0]);
                    }
                    else
                    {
                        shopEnergones = TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID]).OfType<Items.Energone>()
                            .Where(a => a.Race == Races.Human && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE))
                            .OrderBy(a => a.RestoreDurabilityPercent)
                            .ToArray();
                        if (shopEnergones.Count() > 0)
                        {
                            shopItemList.Add(shopEnergones[0]);
                        }
                    }
                }

                shopItem = shopItemList.ToArray();
            } else if (Mode == Modes.LENS_STORE_FREESPACE)
            {
                // Lens store rows: usable plasma-drill consumables from the shop, by ascending
                // Awesomeness.
                shopItem = TradeManager.S.MainShop.Entries.Values
                    .Select(a => ItemUtility.ItemReferences[a.TemplateID])
                    .OfType<Items.EffectConsumable>()
                    .Where(a => a.Type == ItemType.PlasmaDrill && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE))
                    .OrderBy(a => a.Awesomeness)
                    .ToArray();
            }
			else
			{
				// Only canisters restoring more than the fuel needed qualify; with no need, any
				// canister with a positive restore amount does.
				int restoreThreshold = 0;
				if (FuelNeededToJump > 0)
				{
					restoreThreshold = FuelNeededToJump;
				}
				// Canister types already shown as owned rows are excluded.
				shopItem = ItemUtility.Canisters
					.Where(a => a.Race == Races.Human && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE) && !a.CantBeSold && a.RestoreAmount > restoreThreshold && !invItems.Any(b => b.BaseItem.TemplateID == a.TemplateID))
					.OrderBy(a => a.RestoreAmount).ToArray();

				// More than three candidates are cut to the three smallest above the threshold.
				if (shopItem.Length > 3)
				{
					shopItem = shopItem.Take(3).ToArray();
				}
				else if (shopItem.Length < countOfItems)
				{
					// Too few candidates are padded with the lowest canisters, regardless of the
					// threshold. For example, with a need of 500, one qualifying canister and
					// three free rows, the two lowest are appended.
					Item[] lowerCanister = ItemUtility.Canisters
						.Where(a => a.Race == Races.Human && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE) && !a.CantBeSold && !invItems.Any(b => b.BaseItem.TemplateID == a.TemplateID))
						.OrderBy(a => a.RestoreAmount).ToArray();

					lowerCanister = lowerCanister.Take(countOfItems - shopItem.Length).ToArray();
					shopItem = shopItem.Concat(lowerCanister).ToArray();
				}
			}

			// Trims to the free rows: 1 keeps the first, 2 keep first and last, 3 keep first,
			// middle and last. Five items with three free rows keep indexes 0, 2 and 4.
			if (shopItem.Length > countOfItems)
			{
				if (countOfItems == 1)
				{
					shopItem = new Item[1]{   
                    shopItem.First(),   
					};
				}
				else if (countOfItems == 2)
				{
					shopItem = new Item[2]{   
                    shopItem.First(),   
                    shopItem.Last(),
					};
				}
				else
				{
					shopItem = new Item[3]{   
                    shopItem.First(),   
                    shopItem.Skip(shopItem.Length / 2).First(),
                    shopItem.Last(),
					};
				}
			}

			// заполняем вторую часть
			foreach (Item item in shopItem)
			{
				UIFuelListItemData data = new UIFuelListItemData();
				data.ID = item;
				data.item = item;
				data.bInventoryItem = false;
				ItemsList.Add(data);
			}
		}
        // Counts again after the shop rows, so owned power cells and energones fill only the rows
        // still free.
        countOfItems = 3 - ItemsList.Items;
        if (countOfItems > 0 && powerCellOrBattleOrbInInventory != null)
        {
            for (int i = 0; i < powerCellOrBattleOrbInInventory.Count() && i < countOfItems; i++)
            {
                IItemStack item = powerCellOrBattleOrbInInventory[i];
                if (item == null)
                    continue;
                UIFuelListItemData data = new UIFuelListItemData();
                data.ID = item.BaseItem;
                data.item = item.BaseItem;
                data.ItemStack = item;
                data.bInventoryItem = true;
                ItemsList.Add(data);
            }
        }

        ItemsList.Unlock();
    }

	/// <summary>
	/// Loads the background from the folder for the current UI quality. It is released on preloaded
	/// close and on destroy.
	/// </summary>
	private void UpdateImage()
	{
		string texturePath = "Textures/" + UIQuality.GetPath(true) + "/";
		UITexturesManager.LoadTexture(BackgroundImage, texturePath, "Fuel_personge_bg", null, true);
		UITexturesManager.SetPlatformScale(BackgroundImage);
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	/// <summary>
	/// Closes through the transition manager, with window-opening emulation allowed; the close and
	/// back buttons both lead here.
	/// </summary>
	private void closeWindow()
	{
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<FuelWindow>(false);
	}

	/// <summary>
	/// Either activates the drive, jumps via the advisor target, jumps to the galaxy selection, or
	/// just closes. The follow-up action runs when the closing animation ends.
	/// </summary>
	private void onOkButtonClick(UIComplexImageButton button)
	{
		if (IsMWDFuelMiniStore && PlayerContext.S.Ship.MicroWarpDrive != null && ItemUtility.CountItems(ItemUtility.MWDFuelID) >= PlayerContext.S.Ship.MicroWarpDrive.FuelConsumption)
		{
			UITransitionManager.Instance.AnimationEndAction = () =>
			{
				FreeSpaceModeController.Instance.SpeedUpButton.Checked = true;
				FreeSpaceModeController.Instance.onSpeedUpButtonClick(FreeSpaceModeController.Instance.SpeedUpButton, true);
			};
			UITransitionManager.Instance.StartTransition<FuelWindow>(false);
		}
		else if (IsOpenedFromAdvisor)
		{
			// The advisor jump closes the equipment window and flies to AdvisorJumpFreeSpaceID,
			// spending FuelNeededToJump.
			if (PlayerContext.S.FuelLevel >= FuelNeededToJump && FuelNeededToJump > 0)
			{

				UITransitionManager.Instance.StartTransition<FuelWindow>(false);

				UITransitionManager.Instance.AnimationEndAction = () =>
				{
					BetterEquipmentWindow.RemoveFromScene();
					PlayerContext.S.FlyIntoFreeSpace(AdvisorJumpFreeSpaceID, true, FuelNeededToJump);
				};
			}
			else
			{
				UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
				UITransitionManager.Instance.StartTransition<FuelWindow>(false);
			}
		}
		else
		{
			// A galaxy jump that is affordable closes the galaxy window after the animation and
			// flies to the current selection if a galaxy view exists.
			if (Mode == FuelWindow.Modes.GALAXY_REFUELING && PlayerContext.S.FuelLevel >= FuelNeededToJump && FuelNeededToJump > 0)
			{
				UITransitionManager.Instance.StartTransition<FuelWindow>(false);

				UITransitionManager.Instance.AnimationEndAction = () =>
				{
					GalaxyWindow.RemoveFromScene();
					if (GalaxyView.S != null)
					{
						GalaxyView.S.FlyToSelection();
					}
				};
			}
			else
			{
				UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
				UITransitionManager.Instance.StartTransition<FuelWindow>(false);
			}
		}
	}

	/// <summary>
	/// Closes this window, then closes whatever window lay beneath it and opens the fitting store
	/// filtered to the item group that matches the mode.
	/// </summary>
	private void onStoreButtonClick(UIComplexImageButton button)
	{
		// Captured at click time so the end action sees this value even after RemoveFromScene
		// resets the static to false.
		bool bIsOpenedFromAdvisor = IsOpenedFromAdvisor;

		// After a plain galaxy refuel, the fitting screen is told to reopen the galaxy when it
		// closes; an advisor-opened window does not set this.
		FittingModeControler.Instance.OpenGalaxyOnClose = Mode == FuelWindow.Modes.GALAXY_REFUELING && !bIsOpenedFromAdvisor;

		UITransitionManager.Instance.AnimationEndAction = () =>
		{
			if (Mode == FuelWindow.Modes.GALAXY_REFUELING)
			{
				if (bIsOpenedFromAdvisor)
				{
					BetterEquipmentWindow.RemoveFromScene();
				}
				else
				{
					GalaxyWindow.RemoveFromScene();
					PlayerContext.S.OnReturnFromGalaxy();
				}
			}
			else
			{
				if (WindowManager.IsOnTop<TradingWindow>())
				{
					TradingWindow.DisableTransition = true;
					TradingWindow.RemoveFromScene();
					// Replaces the pending end action so TradingWindow.DisableTransition is
					// restored after the next transition.
					UITransitionManager.Instance.AnimationEndAction = () =>
					{
						TradingWindow.DisableTransition = false;
					};
				}
				else if (WindowManager.IsOnTop<DemandWindow>())
				{
					DemandWindow.RemoveFromScene();
					TradingWindow.DisableTransition = true;
					TradingWindow.RemoveFromScene();
					UITransitionManager.Instance.AnimationEndAction = () =>
					{
						TradingWindow.DisableTransition = false;
					};
				}
                else if(WindowManager.TopWindowType != null)
                {
                    // Other top windows are closed through a static parameterless RemoveFromScene
                    // found by reflection on their type.
                    WindowManager.TopWindowType.GetMethod("RemoveFromScene").Invoke(null, new object[0]);
                }
			}

			// REPAIR opens Equipment, MINI_STORE opens its own group, and every other mode opens
			// HyperFuel.
			ItemGroup requestedItemGroup = Mode == Modes.REPAIR ? ItemGroup.Equipment : Mode == Modes.MINI_STORE ? MiniStoreItemGroup : ItemGroup.HyperFuel;
			
			// The store selects the first filter whose Group matches, or none if no filter
			// matches.
			FittingModeControler.Instance.RequestedSelectedFilter = f => f.Cast<ItemFilter>().FirstOrDefault(a => a.Group == requestedItemGroup);
			UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE);
		};

		UITransitionManager.Instance.StartTransition<FuelWindow>(false);
	}

    /// <summary>
    /// Decides whether a free-space store mode should open. Only MINI_STORE_FREESPACE and
    /// LENS_STORE_FREESPACE can return true.
    /// </summary>
    public static bool IsFuelWindowNeeded(FuelWindow.Modes mode) 
    {
        if (mode == Modes.MINI_STORE_FREESPACE)
        {
            if (PlayerContext.S == null || PlayerContext.S.AttackBelt == null || PlayerContext.S.DefenceBelt == null)
                return false;
			if (!PlayerContext.S.AllowAccessToFreeSpaceMiniShopCondition)
				return false;
            if (PlayerContext.S.IsNeedFreespaceMinishop == false)
                return false;
            // True when any need is open: an empty attack belt, a defence belt without nanites
            // that still has room, or no chosen battle orb.
            if (PlayerContext.S.AttackBelt.VolumeUsed == 0 || (PlayerContext.S.DefenceBelt.NanitesInInventory.Count() == 0 && PlayerContext.S.DefenceBelt.VolumeUsed < PlayerContext.S.DefenceBelt.Capacity) || PlayerContext.S.ChosenBattleOrbID == null)
                return true;
            else
                return false;
        }
		else if (mode == Modes.LENS_STORE_FREESPACE)
		{
            if (PlayerContext.S == null)
                return false;
			if (!PlayerContext.S.AllowAccessToFreeSpaceMiniShopCondition)
				return false;
			if (PlayerContext.S.IsNeedLensMinishop == false)
				return false;

            IItemStack[] effectItems = PlayerContext.S.Inventory.GetStacksOfType(ItemType.PlasmaDrill).ToArray();
			Item[] shopItems = TradeManager.S.MainShop.Entries.Values.Select(a => ItemUtility.ItemReferences[a.TemplateID])
				.OfType<Items.EffectConsumable>()
				.Where(a => a.Type == ItemType.PlasmaDrill && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE))
				.ToArray();
            // The lens store is needed only when no plasma drill is owned and the shop sells at
            // least one usable one.
            if (effectItems.Length == 0 && shopItems.Length > 0)
                return true;
            else
                return false;
		}

        return false;
    }

	/// <summary>
	/// Cast to int for OkButton.Phase: DEFAULT is 0 and GREEN is 1.
	/// </summary>
	private enum OkButtonPhases
	{
		DEFAULT,
		GREEN
	}
}
