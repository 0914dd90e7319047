/*
 * Drives a ship-fitting window with several modes: equipment slots, the two belts and a module
 * cell, an items list, store tabs, and a hangar and PvP preview. Awake builds every runtime part
 * (tabs, cells, belt buttons, characteristics, tooltip, drag and flying icons, store tags), wires
 * the handlers and records the default layout. The update methods then redraw those parts from
 * shared state: Mode, PVPData (an opponent being previewed), currentHangarShip and
 * CellLockedByAnimation. They read PlayerContext.S, or the opponent's data when PVPData is set.
 * Awake has to run first, because the update methods walk the lists it fills. Update moves the
 * flying icon every frame and rechecks store stock once a second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class FittingModeControler : ItemsController {
    public const int DisabledCellTooltipActionButtonState = 3;
    public const int EmptyTooltipActionButtonState = 2;

    /// <summary>
    /// Number of characteristic rows that Awake builds. Each row index is cast to
    /// CharacteristicsTypes, so rows 0 to 9 map to the first ten enum values. The first half goes
    /// to the left table and the rest to the right.
    /// </summary>
    private const int CharacteristicsCount = 10;
    private const int PrimaryCellsCount = 5;

    public UICamera OverlayCamera;

    public float yInstallDraggingThreshold = 100;
    public float yRemovalDraggingThreshold = 100;
    public float xDraggingThreshold = 100;

    /// <summary>
    /// Passed to the alpha interpolator that Awake builds. Update reads that interpolator to fade
    /// StoreAnimationLabel while a flying-icon animation runs.
    /// </summary>
    public float AnimationDuration = 0.5f;

    public float ShipModelScale = 6.526985f;

    public UIFilters Filters = new UIFilters();

    /// <summary> The filters list. </summary>
    public UIVirtualList FiltersList;

    public UITable FirstLeftCellsTable;
    public UITable FirstRightCellsTable;
    public UITable SecondLeftCellsTable;
    public UITable SecondRightCellsTable;
    public UITable BottomLeftCellsTable;
    public UITable BottomRightCellsTable;
    public UITable CategoriesTable;
    public UITable StationCategoriesTable;
    public UITable PVPModeCategoriesTable;
    public UITable LeftCharacteristicsTable;
    public UITable RightCharacteristicsTable;
    public UITable ConsumablesTable;
    public UITable ConsumablesBackgroundsTable;
    public UITable AmmoTable;
    public UITable AmmoBackgroundsTable;
    public UITable HangarCharacteristicsTable;

    // cache all the clickable buttons
    public UIComplexImageButton ReturnButton;
    public UIComplexImageButton UndockButton;
    public UIComplexImageButton AutoFitButton;
    public UIEquipmentActionButton HangarActionButton;
    public UIComplexImageButton HangarLeftArrowButton;
    public UIComplexImageButton HangarRightArrowButton;

    // cache all the labels
    public UIConsumableCell ModuleCell;
    public UILabel HeaderLabel;
    public UILabel ShipNameLabel;
    public UILabel ShipClassLabel;
    public UILabel WeightLabel;
    public UILabel WeightValueLabel;
    public UILabel ConsumablesLabel;
    public UILabel ConsumablesValueLabel;
    public UILabel AmmoLabel;
    public UILabel AmmoValueLabel;
    public UILabel StoreAnimationLabel;
    public UILabel HangarCharacteristicsHeader;
    public UILabel HangarShipDescriptionHeader;
    public UILabel HangarDescription;

    // cache all the sprites
    public UISprite LeftFrame;
    public UISprite RightFrame;
    public UISprite YellowFrame;
    public UISprite BackgroundFrame;
    public UISprite BackgroundHeader;
    public UISprite BackgroundImage;
    public UISprite BackgroundOverlay;
    public UISprite EquipmentOverlay;
    public UISprite HangarBackground;
    public UISprite WeightIcon;
    public UISprite ConsumablesIcon;
    public UISprite AmmoIcon;
    public UISprite BlueFrameCurve_Center;
    public UISlicedSprite BlueFrameLine;
    public UISprite HangarFrameCurve_Center;
    public UISlicedSprite HangarFrameLine;
    public UISprite LeftCharacteristicsBackground;
    public UISprite RightCharacteristicsBackground;
    public UISprite HangarLeftFrame;
    public UISprite HangarRightFrame;
    public UISprite HangarBottomLockIcon;
    public UISprite HangarTopLockIcon;
    public UITexture Shade;
    public UILabel HangarBottomLockLabel;
    public UILabel HangarTopLockLabel;
    public UILabel HangarTopLockDetailsLabel;
    /// <summary>
    /// Both positions are captured in Awake. The cached one is the details label's own place; the
    /// drifted one is the top lock label's place, which the details label takes when only the
    /// hangar condition fails.
    /// </summary>
    private Vector3 HangarTopLockDetailsLabelDriftedPosition;
    private Vector3 HangarTopLockDetailsLabelCachedPosition;

    private GameObject equipmentCellPrefab;
    private GameObject hangarCharacteristicPrefab;

    /// <summary>
    /// Filter flag that indicates equipment filter was selected.
    /// </summary>
    private UICheckedImageButton EquipmentCategoryButton;

    /// <summary>
    /// Filter flag that indicates belt filter was selected.
    /// </summary>
    [HideInInspector] public UICheckedImageButton BeltCategoryButton;

    /// <summary>
    /// Filter flag that indicates inventory filter was selected.
    /// </summary>
    private UICheckedImageButton InventoryCategoryButton;

    /// <summary>
    /// Filter flag that indicates hangar filter was selected.
    /// </summary>
    private UICheckedImageButton HangarCategoryButton;

    /// <summary>
    /// Filter flag that indicates store filter was selected.
    /// </summary>
    [HideInInspector] public UICheckedImageButton SpaceStationCategoryButton;


    /// <summary>
    /// Third tier tab in the SpaceStation area. Is itemized store.
    /// </summary>
    private UICheckedImageButton SpaceStationShopCategoryButton;

    /// <summary>
    /// Third tier tab in the SpaceStation area. Is stock market.
    /// </summary>
    private UICheckedImageButton SpaceStationStockMarketCategoryButton;

    /// <summary>
    /// Third tier tab in the SpaceStation area. Is shortcut to hangar.
    /// </summary>
    [HideInInspector] public UICheckedImageButton SpaceStationHangarCategoryButton;

    /// <summary>
    /// Third tier tab in the SpaceStation area. Is shortcut to Warehouse.
    /// </summary>
    [HideInInspector] public UICheckedImageButton SpaceStationWarehouseCategoryButton;

    /// <summary>
    /// The PVP player stats category button.
    /// </summary>
    private UICheckedImageButton PVPModePlayerStatsCategoryButton;

    /// <summary>
    /// PVP tournament tab button.
    /// </summary>
    private UICheckedImageButton PVPModeTournamentCategoryButton;

    /// <summary>
    /// PVP top players tab button.
    /// </summary>
    private UICheckedImageButton PVPModeTopPlayersCategoryButton;

    /// <summary>
    /// PVP store tab button.
    /// </summary>
    private UICheckedImageButton PVPModeStoreCategoryButton;

    /// <summary>
    /// PVP fitting mode hangar tab button.
    /// </summary>
    private UICheckedImageButton PVPModeHangarCategoryButton;

    private Transform EquipmentPlaceholder;
    private Transform FiltersPlaceholder;

    private Transform BottomFiltersScrollButton;
    private UISprite EquipmentScrollBarBackground;

    private GameObject arrowEffect;

    /// <summary>
    /// True while an arrow effect object exists; OnDestroy tears it down through
    /// destroyArrowEffect.
    /// </summary>
    public bool HasArrowEffect {
        get { return arrowEffect != null; }
    }

    private Async arrowRestorationAsync;

    /// <summary>
    /// Invisible icon created in Awake on DraggableItemPanel. Its collider size is stored in
    /// DraggableCellSize.
    /// </summary>
    private IDraggableCell DraggableCell;
    /// <summary>
    /// Second icon from Awake, moved each frame by Update while IsAnimationInProgress holds.
    /// </summary>
    private IDraggableCell AnimationCell;
    /// <summary>
    /// The cell or belt button that a running animation flies to. updateCells and updateBelt skip
    /// it, so its old look stays until the animation ends.
    /// </summary>
    private IDraggableCell CellLockedByAnimation;
    private UIEquipmentPanel DraggablePanel;
    private IDraggableCell DraggedCell;
    private UIEquipmentCell SelectedCell;
    private UIEquipmentCell ClickedDisabledCell;
    private UICheckedImageButton SelectedBeltButton;
    private CellTooltip tooltip;

    public UIPanel ContentsPanel;
    public UIPanel StoreTagsPanel;
    public UIPanel DraggableItemPanel;

    public UIPopUp BeltQuantity;

    public UISlicedProgressBar WeightProgressBar;
    public UISlicedProgressBar ConsumablesProgressBar;
    public UISlicedProgressBar AmmoProgressBar;

    public Material[] ItemsListMaterials;

    public Transform ItemRemovalTarget;
    public Transform PurchasedItemDestination;

    public float InventoryBackgroundOverlayHeight;
    public float InventoryTopScrollIndicatorsYPos;
    public float InventoryBottomScrollIndicatorsYPos;
    public float InventoryEquipmentPlaceholderYPos;
    public float InventoryFiltersFiltersPlaceholderYPos;
    public float InventoryFiltersPanelYClipping;
    public float InventoryEquipmentScrollBarYPos;
    public float InventoryEquipmentScrollBarHeight;
    public float yStoreAlphaAnimationActivationPosition;
    public float yHighlightedItemArrowOffset;

    public Rect DNDRemovalArea;
    public Rect DNDInstallArea;

    public Shop Shop;
    public GameObject ShipModelPlaceholder;
    public UIShipInteraction ShipInteractionCollision;
    public UIShipView ShipView;

    /// <summary>
    /// Width and height of the draggable icon's box collider, read once in Awake.
    /// </summary>
    private UnityEngine.Vector2 DraggableCellSize = UnityEngine.Vector2.zero;

    // The equipment cell scroll list
    private System.Collections.Generic.List<UIEquipmentCell> equipmentCellsList = new System.Collections.Generic.List<UIEquipmentCell>(20);

    /// <summary>
    /// Holds one row per CharacteristicsTypes value, in enum order. updateCharacteristics relies on
    /// that order when it casts each index back to a type.
    /// </summary>
    private BetterList<UICharacteristic> characteristicsList = new BetterList<UICharacteristic>(CharacteristicsCount);

    /// <summary>
    /// Filled by initBeltCell in Awake. Indices 0 to 3 are defence slots and 4 to 7 attack slots,
    /// created by the loop; index 8 is ModuleCell, added last. A button's UserData always equals
    /// its index here.
    /// </summary>
    private BetterList<UIConsumableCell> beltButtons = new BetterList<UIConsumableCell>(8);

    private System.Collections.Generic.List<ItemFilter> storeFilters = new System.Collections.Generic.List<ItemFilter>(20);

    /// <summary>
    /// Every UIPanel under the window, gathered at the end of Awake. switchVisibility stops their
    /// updates while the window is hidden.
    /// </summary>
    private BetterList<UIPanel> fittingPanels = new BetterList<UIPanel>(10);

    /// <summary>
    /// One tag per items-list button, all created hidden in Awake.
    /// </summary>
    private BetterList<UIStoreTag> storeTagsList = new BetterList<UIStoreTag>(10);

    /// <summary>
    /// Scratch list reused by the list builders. Each caller clears it before filling it, and
    /// updateEquipmentList clears it again afterwards so no item references stay behind.
    /// </summary>
    private System.Collections.Generic.List<Item> tempItemsList = new System.Collections.Generic.List<Item>(20);

    private UnityEngine.Vector2 accumulatedDragDelta = UnityEngine.Vector2.zero;

    /// <summary>
    /// bVisible starts true. Awake calls switchVisibility once when Preload is set, so a preloaded
    /// window starts hidden.
    /// </summary>
    private bool bAllowBeltAnimation = true;
    private bool bInitialUpdate = true;
    private bool bVisible = true;

    /// <summary>
    /// Width and height (the z and w parts of NGUI's clipRange) of the items list and filters list
    /// clipping, as first laid out.
    /// </summary>
    private UnityEngine.Vector2 defaultEquipmentPanelClipping = UnityEngine.Vector2.zero;
    private UnityEngine.Vector2 defaultFiltersPanelClipping = UnityEngine.Vector2.zero;

    /// <summary>
    /// Per-axis motion of the flying icon. Each axis reports its end through its own callback,
    /// tracked by the two finished flags below.
    /// </summary>
    private CustomAnimation xAnima;
    private CustomAnimation yAnima;
    private CustomAnimation alphaInterpolator;

    private bool bDisableTooltipVisibilityUpdate;

    private bool bXAnimaFinishedAnimating;
    private bool bYAnimaFinishedAnimating;

    private bool bOpenGalaxyOnClose;

    private bool bModeUpdate;

    /// <summary>
    /// A value of -1 means no belt slot is pending.
    /// </summary>
    private int clearZeroInBeltAfterBuyIndex = -1;

    private BetterList<Items.PackagedShip> hangarShips = new BetterList<Items.PackagedShip>(1);

    //animation variables
    private float categoryButtonWidth;
    private float defaultEquipmentPlaceholderYPos;
    private float defaultFiltersPlaceholderYPos;
    private float defaultBackgroundOverlayHeight;
    private float defaultBackgroundOverlayYPos;
    private float defaultEquipmentOverlayHeight;
    private float defaultEquipmentOverlayYPos;
    private float defaultTopScrollIndicatorsYPos;
    private float defaultBottomScrollIndicatorsYPos;
    private float defaultBottomFiltersScrollButtonYPos;
    private float defaultEquipmentScrollBarYPos;
    private float defaultEquipmentScrollBarHeight;
    private float weightIconXOffset;
    private float weightValueLabelXOffset;
    private float consumablesIconXOffset;
    private float consumablesValueLabelXOffset;
    private float ammoIconXOffset;
    private float ammoValueLabelXOffset;
    private float xDefaultLockIconOffset;
    private float defaultLeftFrameWidth;
    private float defaultRightFrameWidth;
    /// <summary>
    /// Set as the last step of Awake. Until then switchVisibility skips forcing a widget update,
    /// which matters for the Preload call inside Awake.
    /// </summary>
    private bool bInitialized;

    /// <summary>
    /// Twenty entries: one each of the single-slot kinds, eight Subsystems, two Expanders, then
    /// Drill and Afterburner.
    /// </summary>
    private static UIEquipmentCell.CellTypes[] cellTypes = {
        UIEquipmentCell.CellTypes.PrimaryWeapon,
        UIEquipmentCell.CellTypes.Engine,
        UIEquipmentCell.CellTypes.FuelTank,
        UIEquipmentCell.CellTypes.HyperDrive,
        UIEquipmentCell.CellTypes.Launcher,
        UIEquipmentCell.CellTypes.Armor,
        UIEquipmentCell.CellTypes.Shield,
        UIEquipmentCell.CellTypes.SecondaryWeapon,
        UIEquipmentCell.CellTypes.Subsystems,
        UIEquipmentCell.CellTypes.Subsystems,
        UIEquipmentCell.CellTypes.Subsystems,
        UIEquipmentCell.CellTypes.Subsystems,
        UIEquipmentCell.CellTypes.Subsystems,
        UIEquipmentCell.CellTypes.Subsystems,
        UIEquipmentCell.CellTypes.Subsystems,
        UIEquipmentCell.CellTypes.Subsystems,
        UIEquipmentCell.CellTypes.Expanders,
        UIEquipmentCell.CellTypes.Expanders,
        UIEquipmentCell.CellTypes.Drill,
        UIEquipmentCell.CellTypes.Afterburner
    };

    /// <summary>
    /// Twenty slot indices holding each number from 0 to 19 exactly once, the same count as
    /// cellTypes.
    /// </summary>
    private static int[] cellInventoryIDs = new[] {0, 4, 6, 5, 7, 3, 1, 2, 8, 10, 12, 14, 9, 11, 13, 15, 16, 17, 18, 19};

    /// <summary>
    /// Hidden feature objects kept for reuse. clearHangarCharacteristics puts them in and
    /// addHangarCharacteristic takes them out before it instantiates anything new.
    /// </summary>
    private UICache<UIEquipmentFeature> hangarCharacteristicsCache = new UICache<UIEquipmentFeature>();

    /// <summary>
    /// The features currently shown in HangarCharacteristicsTable, in the order they were added.
    /// </summary>
    private BetterList<UIEquipmentFeature> hangarCharacteristicsList = new BetterList<UIEquipmentFeature>(8);

    private FittingModeControler.FittingModes mode;
    private FittingModeControler.FittingModes requestedMode;

    public List<Async> AsyncOps = new List<Async>();
    private Items.PackagedShip currentHangarShip;

    /// <summary>
    /// Realtime mark after which Update may rescan store rows for stock. It starts at 0, so the
    /// first visible store frame scans at once.
    /// </summary>
    private float nextUpdateOutOfStockItemsInShop;

    private Item requestedSelectedItem;
    private float SavedItemsListScrollPos = -1;
    private int SavedSelectedHangarShipID = -1;

    private FittingModeControler.FittingModes RestoreFitModeOnStoreClose = FittingModeControler.FittingModes.NONE;

    [NonSerialized] [HideInInspector] public bool IsSellRealItemsConfirmed = false;

    /// <summary>
    /// Static so it can be set before the window exists; Awake reads it to decide whether to start
    /// hidden.
    /// </summary>
    public static bool Preload { get; set; }

    /// <summary>
    /// Null when no window instance exists, so callers get no shade rather than an exception.
    /// </summary>
    public static UITexture WindowShade {
        get { return Instance != null ? Instance.Shade : null; }
    }

    /// <summary>
    /// OnDestroy sets this back to null.
    /// </summary>
    public static FittingModeControler Instance { get; private set; }

    /// <summary>
    /// The order matters. The window is put into the scene only when it is not already the top
    /// window, and only then is Mode assigned. After the mode change the global menu, the honor
    /// display (when a status bar exists) and the window-opened notice are refreshed.
    /// </summary>
    public FittingModeControler.FittingModes RequestedMode {
        get { return requestedMode; }
        set {
            requestedMode = value;
            if (!WindowManager.IsOnTop<FittingModeControler>()) {
                AddToScene(false);
            }
            Mode = value;
            UIGlobalMenu.Instance.UpdateMenu(null);
            if (UIStatusBar.Instance != null) {
                UIStatusBar.Instance.RefreshHonor();
            }
            UIGlobal.OnWindowOpened(Instance);
        }
    }

    public Item RequestedSelectedItem {
        get { return requestedSelectedItem; }
        set { requestedSelectedItem = value; }
    }

    public int ClearZeroInBeltAfterBuyIndex {
        get { return clearZeroInBeltAfterBuyIndex; }
        set { clearZeroInBeltAfterBuyIndex = value; }
    }

    public int RequestedHangarShipID { get; set; }

    public Item HighlightedItem { get; set; }

    public Func<object[], object> RequestedSelectedFilter { get; set; }

    public bool IsAnimationInProgress { get; private set; }

    public FittingModeControler.SpecialTabs SpecialTab { get; private set; }

    /// <summary>
    /// Only the equipment, belt and hangar modes show the ship model area.
    /// </summary>
    public bool IsShipVisible {
        get {
            return Mode == FittingModeControler.FittingModes.EQUIPMENT || Mode == FittingModeControler.FittingModes.BELT || Mode == FittingModeControler.FittingModes.HANGAR;
        }
    }

    public int? ShouldntSuggestInstallOnBuyID { get; set; }

    /// <summary>
    /// Setting true captures the galaxy view's current selection and setting false drops it. Each
    /// change is logged.
    /// </summary>
    public bool OpenGalaxyOnClose {
        get { return bOpenGalaxyOnClose; }
        set {
            bOpenGalaxyOnClose = value;
            SelectedGalaxyObject = bOpenGalaxyOnClose ? GalaxyView.S.Selection : null;
            Log.Info(Log.Subsystems.Interface, "FittingModeControler.OpenGalaxyOnClose: " + value, false, false);
        }
    }

    public bool RestorePVPWindow { get; set; }

    public FreeSpaceStaticObject Station { get; set; }

    public List<TradingWindow.StationModes> StationTabsList { get; set; }

    public FittingModeControler.PVPPlayerData PVPData { get; set; }

    public bool PVPMode { get; set; }

    /// <summary>
    /// Holds a value only while OpenGalaxyOnClose is true.
    /// </summary>
    private IGalaxyObject SelectedGalaxyObject { get; set; }

    private Func<object[], object> SavedFilterSelection { get; set; }

    /// <summary>
    /// Cargo, defence belt and attack belt usage. Each bar is only visible in the modes that the
    /// Mode setter picks, but all three are kept current.
    /// </summary>
    public void updateWeights()
    {
        // The texts are set below and then measured by RepositionWeightGroup, using the offsets
        // Awake derived from label widths. For example, 12 of 40 bags gives a bar from 0 to 40
        // filled to 12 and the text "12/40".
        WeightLabel.Initialize();
        WeightValueLabel.Initialize();
        ConsumablesLabel.Initialize();
        ConsumablesValueLabel.Initialize();
        AmmoLabel.Initialize();
        AmmoValueLabel.Initialize();

        UITools.ConfigureProgressBar(WeightProgressBar, 0f, PlayerContext.S.Inventory.MaxBagsCount, PlayerContext.S.Inventory.CurrentBagsCount);
        WeightValueLabel.text = PlayerContext.S.Inventory.CurrentBagsCount + "/" + PlayerContext.S.Inventory.MaxBagsCount;
        UITools.RepositionWeightGroup(WeightLabel, WeightValueLabel, WeightIcon, WeightProgressBar.cachedTransform,
                                      WeightProgressBar.Background, weightIconXOffset, weightValueLabelXOffset);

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
    /// The slots the cells show: the PvP opponent's, the previewed hangar ship's (empty, only its
    /// open slots) or the player's own.
    /// </summary>
    private PlayerShipSlotInventory displayedShipSlots
    {
        get
        {
            // An opponent's slots win over every mode, the hangar included.
            if (PVPData != null)
            {
                return PVPData.ShipSlots;
            }
            // A hangar ship with the same template as the player's current ship falls through to
            // the player's own slots, so its installed items stay visible.
            if (Mode == FittingModes.HANGAR && currentHangarShip != null && currentHangarShip.TemplateID != PlayerContext.S.Ship.TemplateID)
            {
                // A fresh inventory is built on every read. It holds no items, so only slot
                // availability from the previewed ship shows.
                PlayerShipSlotInventory hangarSlots = new PlayerShipSlotInventory();
                hangarSlots.InitBlockedSlots(currentHangarShip);
                return hangarSlots;
            }
            return PlayerContext.S.ShipSlots;
        }
    }

    /// <summary>
    /// Redraws every equipment cell from the displayed slots. The cell that a running install
    /// animation flies to keeps its old look until onItemAnimationEnd redraws it.
    /// </summary>
    public void updateCells()
    {
        // The property is read once, because in hangar preview each read builds a new inventory.
        PlayerShipSlotInventory slots = displayedShipSlots;
        for (int i = 0; i < equipmentCellsList.Count; i++)
        {
            UIEquipmentCell cell = equipmentCellsList[i];
            // The cast to object makes this a reference comparison between the interface-typed
            // field and the concrete cell.
            if (CellLockedByAnimation != null && (object)CellLockedByAnimation == cell)
            {
                continue;
            }

            // Each cell reads the slot at its own InventoryID, not at its position in
            // equipmentCellsList.
            Item item = slots[cell.InventoryID];
            bool bAvailable = slots.IsSlotAvailable[cell.InventoryID];
            // A selection is dropped when its slot becomes unavailable, so no checked cell stays
            // on a locked slot.
            if (!bAvailable && cell.Checked)
            {
                cell.Checked = false;
            }

            cell.EquipmentItem = item;
            cell.Quality = item != null ? item.Quality : ItemQuality.Common;
            // A locked slot is disabled, so a click on it explains the slot (onCellClick), and
            // hidden; Unavailable is set last so the hidden phase wins.
            cell.Disabled = !bAvailable;
            cell.Unavailable = !bAvailable;
            // Icons appear only for an available slot holding an item. An item whose icon is the
            // literal "-= Placeholder =-" shows "noIcon" instead.
            cell.IconSpriteName = bAvailable && item != null ? (item.Icon == "-= Placeholder =-" ? "noIcon" : item.Icon) : null;
        }
        // Highlighting runs after the loop because it reads the Unavailable flags that the loop
        // has just set.
        updateCellsHighlight();
    }

    /// <summary>
    /// Only the selected cell is drawn highlighted; the others go back to their quality look.
    /// </summary>
    private void updateCellsHighlight()
    {
        for (int i = 0; i < equipmentCellsList.Count; i++)
        {
            UIEquipmentCell cell = equipmentCellsList[i];
            // A selected cell that has become unavailable loses its highlight.
            cell.Highlight = cell == SelectedCell && !cell.Unavailable;
        }
    }

    /// <summary>
    /// Rebuilds the items list for the current mode and the selected filter: inventory equipment of
    /// the filter's group, belt items summed over their stacks, the whole inventory (installed
    /// items included), items to sell, or the shop's entries for a store filter. PvP previews and
    /// the hangar show no list.
    /// </summary>
    public void updateEquipmentList(object filterType)
    {
        // No branch returns early, so UnlockItemsList is reached on every path, including a PvP
        // preview or a null filter where nothing is added.
        LockItemsList();

        if (PVPData == null && filterType != null)
        {
            switch (Mode)
            {
                case FittingModes.EQUIPMENT:
                {
                    // Only inventory stacks of the filter's group with a positive amount are
                    // listed. Installed items do not appear in this mode.
                    ItemGroup group = FittingTypes.GetItemGroup(filterType).Group;
                    tempItemsList.Clear();
                    tempItemsList.AddRange(PlayerContext.S.Inventory.Items.Where(a => a.Group == group && a.Bag.Amount > 0));
                    tempItemsList.Sort(new EquipmentItemComparer());
                    for (int i = 0; i < tempItemsList.Count; i++)
                    {
                        AddListItem(tempItemsList[i], isRequestedItem(tempItemsList[i]));
                    }
                    break;
                }
                case FittingModes.BELT:
                {
                    ItemGroup group = FittingTypes.GetItemGroup(filterType).Group;
                    InventoryItemComparer comparer = new InventoryItemComparer();
                    // Stacks of the same item are merged into one entry with the summed amount.
                    // Plasma drills of the Equipment group are left out, and other equipment is
                    // kept.
                    List<AllStacksToOneAggregatedItem> aggregated = AllStacksToOneAggregatedItem.Create()
                        .Where(a => a.Item.Group == group && a.Amount > 0 && (a.Item.Group != ItemGroup.Equipment || a.Item.Type != ItemType.PlasmaDrill))
                        .ToList();
                    // The merged entries are ordered by comparing their underlying items with the
                    // inventory comparer.
                    aggregated.Sort((x, y) => comparer.Compare(x.Item, y.Item));
                    for (int i = 0; i < aggregated.Count; i++)
                    {
                        AddListItem(aggregated[i], isRequestedItem(aggregated[i].Item));
                    }
                    break;
                }
                case FittingModes.INVENTORY:
                    // This mode also shows installed items, through addInventoryItems.
                    addInventoryItems(FittingTypes.GetItemGroup(filterType).Group, false);
                    break;
                case FittingModes.STORE:
                {
                    if (SpecialTab == SpecialTabs.Sell)
                    {
                        addInventoryItems(FittingTypes.GetItemGroup(filterType).Group, true);
                        break;
                    }

                    // Outside the Sell tab, the store expects the filter object to be an
                    // ItemFilter.
                    ItemFilter filter = (ItemFilter)filterType;
                    bool bRecommended = filter.Group == ItemGroup.Special;
                    // The recommended filter has no fixed entries: it is rebuilt from the stock
                    // each time it is shown.
                    if (bRecommended)
                    {
                        filter.RefreshRecommendedFilter(Shop);
                    }
                    tempItemsList.Clear();
                    // Each shop entry is turned into its item reference by TemplateID before
                    // sorting.
                    tempItemsList.AddRange(Shop.Filter(filter).Select(a => ItemUtility.ItemReferences[a.TemplateID]));
                    if (bRecommended)
                    {
                        tempItemsList.Sort(new RecommendedItemComparer());
                    }
                    else
                    {
                        tempItemsList.Sort(new ItemShopComparer(true));
                    }
                    for (int i = 0; i < tempItemsList.Count; i++)
                    {
                        AddListItem(tempItemsList[i], isRequestedItem(tempItemsList[i]));
                    }
                    break;
                }
            }
            // Cleared for every mode, even BELT, which does not fill it.
            tempItemsList.Clear();
        }

        UnlockItemsList();
    }

    /// <summary>
    /// Matching is by TemplateID, so any copy of the requested item is marked. With no request set,
    /// nothing is marked.
    /// </summary>
    private bool isRequestedItem(Item item)
    {
        return RequestedSelectedItem != null && item.TemplateID == RequestedSelectedItem.TemplateID;
    }

    /// <summary>
    /// Inventory and installed items of the group (ItemGroup.All takes every group); for selling
    /// only purchasable items, as configureFilters offers them.
    /// </summary>
    private void addInventoryItems(ItemGroup group, bool bSellable)
    {
        // Example: group Equipment with bSellable false lists every inventory and installed
        // equipment item with a positive amount. With bSellable true, only those whose type has
        // the Purchasable flag remain.
        tempItemsList.Clear();
        tempItemsList.AddRange(PlayerContext.S.Inventory.Items.Concat(PlayerContext.S.ShipSlots.Items)
            .Where(a => (group == ItemGroup.All || a.Group == group) && a.Bag.Amount > 0 &&
                        (!bSellable || (a.Type.HaveFlag(ItemFlags.Purchasable)))));
        tempItemsList.Sort(new InventoryItemComparer());
        for (int i = 0; i < tempItemsList.Count; i++)
        {
            AddListItem(tempItemsList[i], isRequestedItem(tempItemsList[i]));
        }
    }

    /// <summary>
    /// Fills the characteristics tables from the player's ship, or from the PvP opponent's ship.
    /// They are shown only in the equipment view.
    /// </summary>
    private void updateCharacteristics()
    {
        // The ship and slots come from the same source, so stats and installed items always belong
        // to one ship.
        Ship ship = PVPData != null ? PVPData.Ship : PlayerContext.S.Ship;
        PlayerShipSlotInventory slots = PVPData != null ? PVPData.ShipSlots : PlayerContext.S.ShipSlots;
        // This local shadows the window visibility field: it means equipment mode, not whether the
        // window is shown.
        bool bVisible = Mode == FittingModes.EQUIPMENT;

        for (int i = 0; i < characteristicsList.size; i++)
        {
            UICharacteristic characteristic = characteristicsList.buffer[i];
            CharacteristicsTypes type = (CharacteristicsTypes)i;

            // Values are computed even in modes where the rows are hidden, so they are current
            // when equipment mode returns.
            characteristic.Value.text = getCharacteristicValue(type, ship, slots);
            characteristic.Hidden = !bVisible;
            characteristic.Name.alpha = bVisible ? 1f : 0f;
            characteristic.Value.alpha = bVisible ? 1f : 0f;
            characteristic.Icon.alpha = bVisible ? 1f : 0f;
        }
    }

    private static string getCharacteristicValue(CharacteristicsTypes type, Ship ship, PlayerShipSlotInventory slots)
    {
        switch (type)
        {
            case CharacteristicsTypes.durability:
                // Most stats are rounded to the nearest integer. The shield chances also get a "%"
                // sign, and cargo capacity is printed as it is.
                return Mathf.RoundToInt(ship.MaxHP).ToString();
            case CharacteristicsTypes.manoeuver:
                return Mathf.RoundToInt(ship.Agility).ToString();
            case CharacteristicsTypes.shieldEnergo:
                return Mathf.RoundToInt(ship.ShieldGunAbsorbChance) + "%";
            case CharacteristicsTypes.shieldRocket:
                return Mathf.RoundToInt(ship.ShieldRocketAbsorbChance) + "%";
            case CharacteristicsTypes.capacity:
                return ship.CargoCapacity.ToString();
            case CharacteristicsTypes.damage:
            {
                // Turret damage per volley with the attack power applied, as a min-max range.
                Items.Gun gun = slots.Turret;
                if (gun == null)
                {
                    return "0";
                }
                // Example: 2 shots with attack power 150 gives a factor of 2 × 150 × 0.01 = 3. A
                // 10 to 20 gun then shows "30-60".
                float factor = gun.NumShots * ship.AttackPower * 0.01f;
                return Mathf.RoundToInt(gun.Damage.Min * factor) + "-" + Mathf.RoundToInt(gun.Damage.Max * factor);
            }
            case CharacteristicsTypes.attackPower:
                return Mathf.RoundToInt(ship.AttackPower).ToString();
            case CharacteristicsTypes.critRating:
                return Mathf.RoundToInt(ship.GunCrit).ToString();
            case CharacteristicsTypes.ammo:
                // With no launcher installed this shows "0", just as damage does with no turret.
                return slots.Launcher != null ? slots.Launcher.Capacity.ToString() : "0";
            case CharacteristicsTypes.hpRegen:
                return Mathf.RoundToInt(ship.AfterBattleRegenSpeed).ToString();
        }
        // A type not handled above gives an empty string.
        return string.Empty;
    }

    /// <summary>
    /// The stats of the previewed hangar ship, compared with the player's current ship.
    /// </summary>
    private void updateHangarCharacteristics()
    {
        // The old rows are always cleared, so with no hangar ship the table ends empty.
        clearHangarCharacteristics();
        if (currentHangarShip != null)
        {
            addHangarCharacteristics(currentHangarShip);
        }
    }

    /// <summary>
    /// The stats of the PvP opponent's ship, compared with the player's current ship.
    /// </summary>
    private void updatePVPPlayerCharacteristics()
    {
        // Unlike the hangar version, this one expects PVPData to be set.
        clearHangarCharacteristics();
        addHangarCharacteristics(PVPData.PackagedShip);
    }

    private void addHangarCharacteristics(Items.PackagedShip ship)
    {
        // The comparison baseline is the packaged reference for the player's current ship
        // template, not the ship's live stats.
        Items.PackagedShip playerShip = ItemUtility.PackagedShipReferences[PlayerContext.S.Ship.TemplateID];
        // Rows follow the ship type's tooltip stat order.
        foreach (string statCode in Data.EditorParsedData.S.ItemTypes[ItemType.Ship].TooltipStatsOrder)
        {
            // Single needs exactly one stat per code on both ships; no match or several matches
            // throw InvalidOperationException.
            Items.ItemStatAndValue stat = ship.AllStats.Single(a => a.Stat.Code == statCode);
            Items.ItemStatAndValue playerStat = playerShip.AllStats.Single(a => a.Stat.Code == statCode);
            // Values go through float and are truncated to int, so 12.7 shows as 12 and is
            // compared as 12.
            addHangarCharacteristic((int)Convert.ToSingle(stat.Value), (int)Convert.ToSingle(playerStat.Value), stat.Stat.TooltipName);
        }
        // Repositioning happens once, after every row has been added.
        HangarCharacteristicsTable.Reposition();
    }

    private void addHangarCharacteristic(int newValue, int oldValue, string name)
    {
        // Example: 120 against the current ship's 100 is GOOD, 80 is BAD, and equal values stay
        // DEFAULT.
        UIEquipmentFeature.FeatureValueType type = UIEquipmentFeature.FeatureValueType.DEFAULT;
        if (newValue != oldValue)
        {
            type = newValue > oldValue ? UIEquipmentFeature.FeatureValueType.GOOD : UIEquipmentFeature.FeatureValueType.BAD;
        }

        UIEquipmentFeature characteristic;
        // Features are reused from the cache, so switching ships does not instantiate new ones.
        if (hangarCharacteristicsCache.CachedObjectsCount == 0)
        {
            // A new object is created only when the cache is empty, and it takes the table's
            // layer.
            characteristic = UITools.AddUIObject<UIEquipmentFeature>(HangarCharacteristicsTable.gameObject, hangarCharacteristicPrefab);
            Useful.SetLayerRecursively(characteristic.gameObject, HangarCharacteristicsTable.gameObject.layer);
        }
        else
        {
            characteristic = hangarCharacteristicsCache.GetCachedObject();
            characteristic.transform.parent = HangarCharacteristicsTable.cachedTransform;
        }
        // Activation comes after both branches, because cached objects were deactivated when they
        // were cleared.
        characteristic.gameObject.SetActiveRecursively(true);
        characteristic.ValueType = type;
        // Every row uses the same icon, whatever the stat.
        characteristic.TypeIcon.spriteName = "hardness_icon";
        characteristic.Name = name;
        characteristic.Value = newValue.ToString();
        hangarCharacteristicsList.Add(characteristic);
    }

    /// <summary>
    /// Takes the shown features out of the table and keeps them hidden in the cache.
    /// </summary>
    private void clearHangarCharacteristics()
    {
        for (int i = 0; i < hangarCharacteristicsList.size; i++)
        {
            UIEquipmentFeature characteristic = hangarCharacteristicsList.buffer[i];
            // Each feature is moved out of the table to the table's parent and deactivated before
            // it returns to the cache.
            characteristic.transform.parent = HangarCharacteristicsTable.cachedTransform.parent;
            characteristic.gameObject.SetActiveRecursively(false);
            hangarCharacteristicsCache.AddObject(characteristic);
        }
        hangarCharacteristicsList.Clear();
    }

    /// <summary>
    /// Belt slots 0 to 3 are the defence belt and 4 to 7 the attack belt.
    /// </summary>
    private BeltInventory.InventoryBagReference GetReferenceByIndex(int index)
    {
        // Example: index 2 is DefenceBelt.References[2] and index 5 is AttackBelt.References[1].
        // Indices outside 0 to 7 are not handled.
        return index < 4 ? PlayerContext.S.DefenceBelt.References[index] : PlayerContext.S.AttackBelt.References[index - 4];
    }

    private void SetReferenceByIndex(BeltInventory.InventoryBagReference reference, int index)
    {
        // Uses the same split as GetReferenceByIndex, so a reference read and written at one index
        // stays in one belt slot.
        if (index < 4)
        {
            PlayerContext.S.DefenceBelt.References[index] = reference;
        }
        else
        {
            PlayerContext.S.AttackBelt.References[index - 4] = reference;
        }
    }

    /// <summary>
    /// The belt filter that a belt button takes items from: modules for the module cell, defence
    /// equipment for slots 0 to 3, ammunition for the rest.
    /// </summary>
    private FittingTypes.Belt GetBeltCellType(UICheckedImageButton button)
    {
        // The module cell is checked first. Its UserData is 8, which would otherwise map to
        // Ammunition.
        if (button == ModuleCell)
        {
            return FittingTypes.Belt.Modules;
        }
        return (int)button.UserData < 4 ? FittingTypes.Belt.Equipment : FittingTypes.Belt.Ammunition;
    }

    /// <summary>
    /// Redraws the belt buttons and the module cell; they are shown only in belt mode. A PvP
    /// preview shows the opponent's belt, split into defence and attack items as updateTooltip
    /// does.
    /// </summary>
    private void updateBelt()
    {
        // This local means belt mode, not window visibility.
        bool bVisible = Mode == FittingModes.BELT;
        pd<ItemIDAndAmount, Item>[] pvpBeltItems = null;
        if (PVPData != null)
        {
            // Each opponent belt ID is paired with the amount at the same index in BeltAmounts and
            // with its item reference.
            pvpBeltItems = PVPData.PvpShipInfo.BeltIDs.Select((int iid, int index) => new pd<ItemIDAndAmount, Item>(new ItemIDAndAmount(iid, PVPData.PvpShipInfo.BeltAmounts[index]), ItemUtility.ItemReferences[iid])).ToArray();
        }

        for (int i = 0; i < beltButtons.size; i++)
        {
            UIConsumableCell button = beltButtons.buffer[i];
            // UserData is reset to the index on every redraw. Visibility is applied before the
            // skips below, so skipped buttons still show or hide with the mode.
            button.UserData = i;
            button.Visible = bVisible;
            if (button == ModuleCell)
            {
                continue;
            }

            if (CellLockedByAnimation != null && (object)CellLockedByAnimation == button)
            {
                continue;
            }

            if (pvpBeltItems != null)
            {
                // The opponent's items are filtered by which belt accepts them, and then the
                // button's slot within that belt picks the nth match. Example: i = 6 is slot 2,
                // the third accepted attack item; with only two such items the button is empty.
                pd<ItemIDAndAmount, Item>[] beltItems = pvpBeltItems.Where(bi => i < 4 ? PlayerContext.S.DefenceBelt.IsAcceptedItem(bi.item) : PlayerContext.S.AttackBelt.IsAcceptedItem(bi.item)).ToArray();
                int slot = i < 4 ? i : i - 4;
                pd<ItemIDAndAmount, Item> beltItem = slot < beltItems.Length ? beltItems[slot] : null;
                // Opponent buttons are never disabled or drawn as kept at zero.
                setBeltButton(button, beltItem != null ? beltItem.item : null, beltItem != null ? beltItem.iida.Amount : 0, i < 4, false, false);
                continue;
            }

            BeltInventory.InventoryBagReference beltRef = GetReferenceByIndex(i);
            BeltInventory belt = i < 4 ? PlayerContext.S.DefenceBelt : PlayerContext.S.AttackBelt;
            // An empty slot is closed when its belt is already full.
            bool bDisabled = beltRef == null && belt.VolumeUsed >= belt.Capacity;
            if (bDisabled && button.Checked)
            {
                button.Checked = false;
            }

            // An empty slot, or one with a positive amount, draws normally. Only a reference whose
            // amount is 0 goes to the kept-zero branch.
            if (beltRef == null || beltRef.Amount > 0)
            {
                Item item = beltRef != null ? beltRef.BagForUse.BaseItem : null;
                setBeltButton(button, item, beltRef != null ? beltRef.Amount : 0, i < 4, bDisabled, false);
            }
            else
            {
                // A slot kept at zero shows its item half transparent.
                setBeltButton(button, ItemUtility.ItemReferences[beltRef.ItemTemplateID], 0, i < 4, bDisabled, true);
            }
        }

        // The module cell is skipped while an animation targets it, just as the other cells are.
        if (ModuleCell != null && (CellLockedByAnimation == null || (object)CellLockedByAnimation != ModuleCell))
        {
            Item module = null;
            int amount = 0;
            if (pvpBeltItems != null)
            {
                // In a preview, the first battle orb in the opponent's belt fills the module cell.
                pd<ItemIDAndAmount, Item> orb = pvpBeltItems.FirstOrDefault(a => a.item is Items.BattleOrb);
                if (orb != null)
                {
                    module = orb.item;
                    amount = orb.iida.Amount;
                }
            }
            else if (PlayerContext.S.ChosenBattleOrbID.HasValue)
            {
                // For the player, the module cell shows the inventory stack whose template matches
                // ChosenBattleOrbID. With no match it shows "Module_Default" and no text.
                ItemStack<Items.BattleOrb> stack = PlayerContext.S.Inventory.GetStacksOfType<Items.BattleOrb>().FirstOrDefault(a => a.BaseItem.TemplateID == PlayerContext.S.ChosenBattleOrbID);
                if (stack != null)
                {
                    module = stack.BaseItem;
                    amount = stack.Amount;
                }
            }
            ModuleCell.Visible = bVisible;
            ModuleCell.Disabled = false;
            ModuleCell.Quality = module != null ? module.Quality : ItemQuality.Common;
            ModuleCell.IconSprite = module != null ? module.Icon : "Module_Default";
            ModuleCell.EquipmentItem = module;
            ModuleCell.SetText(amount > 9999 ? UIGlobal.InfinitySymbol.ToString() : amount == 0 ? string.Empty : amount.ToString());
            ModuleCell.ItemIcon.alpha = 1f;
        }
    }

    private static void setBeltButton(UIConsumableCell button, Item item, int amount, bool bDefence, bool bDisabled, bool bKeptZero)
    {
        button.Disabled = bDisabled;
        button.Quality = item != null ? item.Quality : ItemQuality.Common;
        // Empty buttons get a default icon by belt: "Item_Default" for defence, "Missile_Default"
        // for attack.
        button.IconSprite = item != null ? item.Icon : bDefence ? "Item_Default" : "Missile_Default";
        button.EquipmentItem = item;
        // Amounts above 9999 show as the infinity symbol; an empty slot shows no text.
        if (bKeptZero)
        {
            // Example: a kept slot reads "0" at half alpha, 12000 reads as the infinity symbol,
            // and 0 in a normal empty slot reads as nothing.
            button.SetText("0");
        }
        else
        {
            button.SetText(amount > 9999 ? UIGlobal.InfinitySymbol.ToString() : amount == 0 ? string.Empty : amount.ToString());
        }
        button.ItemIcon.alpha = bKeptZero ? 0.5f : 1f;
    }

    /// <summary>
    /// Preloaded windows are hidden by moving every child far along X instead of being destroyed;
    /// calls must alternate.
    /// </summary>
    private void switchVisibility()
    {
        // Two hides in a row would shift the children by 30000 and leave them off screen after one
        // show.
        bVisible = !bVisible;

        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            // Example: a child at x = 40 moves to -14960 when hidden and back to 40 when shown.
            UITools.RepositionX(child, child.localPosition.x + (bVisible ? 15000f : -15000f));
        }

        if (bInitialized)
        {
            // Skipped during Awake's own Preload call, since bInitialized is set only after that
            // call.
            UITools.ForceAllWidgetsUpdate(transform);
        }

        for (int i = 0; i < fittingPanels.size; i++)
        {
            // Panels stop updating while the window is hidden.
            fittingPanels.buffer[i].DisableUpdates = !bVisible;
        }
        // The store tags are drawn only in the store.
        StoreTagsPanel.DisableUpdates = !bVisible || Mode != FittingModes.STORE;
        UITools.SetCameraState(OverlayCamera, bVisible);
    }

    /// <summary>
    /// Releases the textures that the items list rows loaded, for a preloaded window that stays
    /// in memory while hidden.
    /// </summary>
    private void unloadItemsListTextures()
    {
        // Every row in ButtonsList is unloaded, not only the visible ones.
        for (int i = 0; i < ItemsList.ButtonsList.size; i++)
        {
            foreach (UITexture texture in ItemsList.ButtonsList.buffer[i].GetComponentsInChildren<UITexture>())
            {
                UITexturesManager.UnloadTexture(texture);
            }
        }
    }

    /// <summary>
    /// Builds the parts the prefab does not hold (category tabs, equipment cells, belt cells,
    /// characteristics, tooltip, drag and animation icons, store tags), wires every handler and
    /// records the default layout that the Mode setter switches between.
    /// </summary>
    private void Awake()
    {
        // A missing prefab is only logged; Awake goes on, and the first use of a null prefab below
        // fails.
        equipmentCellPrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/EquipmentCell", typeof(GameObject));
        hangarCharacteristicPrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/FittingEquipmentFeature", typeof(GameObject));
        listItemPrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/EquipmentPanelItem", typeof(GameObject));
        GameObject categoryButtonPrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/CategoryButton", typeof(GameObject));
        GameObject filterButtonPrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/FilterButton", typeof(GameObject));
        GameObject consumablePrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/Consumable", typeof(GameObject));
        GameObject characteristicPrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/Characteristic", typeof(GameObject));
        GameObject storeTagPrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/StoreTag", typeof(GameObject));
        if (equipmentCellPrefab == null || hangarCharacteristicPrefab == null || listItemPrefab == null || categoryButtonPrefab == null ||
            filterButtonPrefab == null || consumablePrefab == null || characteristicPrefab == null || storeTagPrefab == null)
        {
            Log.Print("Failed to load one of fitting window prefabs!");
        }

        if (OverlayCamera == null)
        {
            // When none is assigned in the inspector, the first UICamera under the window is used.
            OverlayCamera = GetComponentInChildren<UICamera>();
        }

        // category tabs
        EquipmentCategoryButton = addCategoryButton(CategoriesTable, categoryButtonPrefab, "Fitting.Categories.Equipment", "signB_Equipment", "signY_Equipment");
        BeltCategoryButton = addCategoryButton(CategoriesTable, categoryButtonPrefab, "Fitting.Categories.Belt", "signB_Belt", "signY_Belt");
        InventoryCategoryButton = addCategoryButton(CategoriesTable, categoryButtonPrefab, "Fitting.Categories.Inventory", "signB_Inventory", "signY_Inventory");
        HangarCategoryButton = addCategoryButton(CategoriesTable, categoryButtonPrefab, "Fitting.Categories.Hangar", "signB_Ship", "signY_Ship");
        SpaceStationCategoryButton = addCategoryButton(StationCategoriesTable, categoryButtonPrefab, "SpaceStation.Station", "signB_Station", "signY_Station");
        SpaceStationShopCategoryButton = addCategoryButton(StationCategoriesTable, categoryButtonPrefab, "MainMenu.Shop", "signB_Bank", "signY_Bank");
        SpaceStationStockMarketCategoryButton = addCategoryButton(StationCategoriesTable, categoryButtonPrefab, "SpaceStation.StockMarket", "signB_Market", "signY_Market");
        SpaceStationHangarCategoryButton = addCategoryButton(StationCategoriesTable, categoryButtonPrefab, "Fitting.Categories.Hangar", "signB_Ship", "signY_Ship");
        SpaceStationWarehouseCategoryButton = addCategoryButton(StationCategoriesTable, categoryButtonPrefab, "SpaceStation.Warehouse", "signB_Warehouse", "signY_Warehouse");
        PVPModePlayerStatsCategoryButton = addCategoryButton(PVPModeCategoriesTable, categoryButtonPrefab, "PVPWindow.PlayerStats", "signB_Persona", "signY_Persona");
        PVPModeTournamentCategoryButton = addCategoryButton(PVPModeCategoriesTable, categoryButtonPrefab, "PVPWindow.Tournament", "signB_Tournament", "signY_Tournament");
        PVPModeTopPlayersCategoryButton = addCategoryButton(PVPModeCategoriesTable, categoryButtonPrefab, "PVPWindow.TopPlayers", "signB_Rating", "signY_Rating");
        PVPModeStoreCategoryButton = addCategoryButton(PVPModeCategoriesTable, categoryButtonPrefab, "MainMenu.Shop", "signB_Bank", "signY_Bank");
        PVPModeHangarCategoryButton = addCategoryButton(PVPModeCategoriesTable, categoryButtonPrefab, "Fitting.Categories.Hangar", "signB_Ship", "signY_Ship");
        CategoriesTable.Reposition();
        StationCategoriesTable.Reposition();
        PVPModeCategoriesTable.Reposition();
        // The width is taken from the first tab's collider; every tab comes from the same prefab.
        categoryButtonWidth = EquipmentCategoryButton.BoxCollision.size.x;

        // buttons
        ReturnButton.onClick = onReturnButtonClick;
        // Undock shares the return button's handler.
        UndockButton.onClick = onReturnButtonClick;
        UndockButton.SetText(Localization.Instance.Get("TradingWindow.Undock"));
        AutoFitButton.onClick = onAutoFitButtonClick;
        AutoFitButton.SetText(Localization.Instance.Get("Fitting.AutoFit"));
        HangarActionButton.onClick = onHangarActionButtonClick;
        HangarLeftArrowButton.onClick = onHangarLeftArrowButtonClick;
        HangarRightArrowButton.onClick = onHangarRightArrowButtonClick;

        // labels
        WeightLabel.text = Localization.Instance.Get("Fitting.Weight");
        ConsumablesLabel.text = Localization.Instance.Get("Fitting.Consumables");
        AmmoLabel.text = Localization.Instance.Get("Fitting.Ammo");
        HangarCharacteristicsHeader.text = Localization.Instance.Get("Fitting.Characteristics");
        HangarShipDescriptionHeader.text = Localization.Instance.Get("Fitting.ShipDescription");
        StoreAnimationLabel.Visible = false;

        // offsets that keep each weight group laid out around its label text
        weightIconXOffset = WeightIcon.cachedTransform.localPosition.x - WeightLabel.cachedTransform.localPosition.x - UITools.getLabelWidth(WeightLabel);
        weightValueLabelXOffset = WeightValueLabel.cachedTransform.localPosition.x - WeightIcon.cachedTransform.localPosition.x;
        consumablesIconXOffset = ConsumablesIcon.cachedTransform.localPosition.x - ConsumablesLabel.cachedTransform.localPosition.x - UITools.getLabelWidth(ConsumablesLabel);
        consumablesValueLabelXOffset = ConsumablesValueLabel.cachedTransform.localPosition.x - ConsumablesIcon.cachedTransform.localPosition.x;
        ammoIconXOffset = AmmoIcon.cachedTransform.localPosition.x - AmmoLabel.cachedTransform.localPosition.x - UITools.getLabelWidth(AmmoLabel);
        ammoValueLabelXOffset = AmmoValueLabel.cachedTransform.localPosition.x - AmmoIcon.cachedTransform.localPosition.x;

        // hangar lock labels: when only the hangar condition fails, the details move to the label
        HangarTopLockDetailsLabelCachedPosition = HangarTopLockDetailsLabel.transform.localPosition;
        HangarTopLockDetailsLabelDriftedPosition = HangarTopLockLabel.transform.localPosition;
        // Horizontal distance from the top lock icon to its label, as laid out in the prefab.
        xDefaultLockIconOffset = HangarTopLockLabel.cachedTransform.localPosition.x - HangarTopLockIcon.cachedTransform.localPosition.x;

        // lists
        InitializeItemsList(ItemsListMaterials);
        ItemsList.OnListUpdate = onItemsListUpdate;
        FiltersList.Initialize(filterButtonPrefab, 12);
        Useful.SetLayerRecursively(FiltersList.gameObject, FiltersList.gameObject.layer);

        // The lists' parents are the objects that get moved; their start positions are recorded
        // below.
        EquipmentPlaceholder = ItemsList.transform.parent;
        FiltersPlaceholder = FiltersList.transform.parent;
        BottomFiltersScrollButton = FiltersList.GetScrollButton(false).cachedTransform;
        EquipmentScrollBarBackground = ItemsList.ScrollBar.background;

        // default layout that the store and inventory modes change
        defaultLeftFrameWidth = LeftFrame.cachedTransform.localScale.x;
        defaultRightFrameWidth = RightFrame.cachedTransform.localScale.x;
        defaultEquipmentPlaceholderYPos = EquipmentPlaceholder.localPosition.y;
        defaultFiltersPlaceholderYPos = FiltersPlaceholder.localPosition.y;
        defaultBackgroundOverlayHeight = BackgroundOverlay.cachedTransform.localScale.y;
        defaultBackgroundOverlayYPos = BackgroundOverlay.cachedTransform.localPosition.y;
        defaultEquipmentOverlayHeight = EquipmentOverlay.cachedTransform.localScale.y;
        defaultEquipmentOverlayYPos = EquipmentOverlay.cachedTransform.localPosition.y;
        defaultTopScrollIndicatorsYPos = ItemsList.GetScrollButton(true).cachedTransform.localPosition.y;
        defaultBottomScrollIndicatorsYPos = ItemsList.GetScrollButton(false).cachedTransform.localPosition.y;
        defaultBottomFiltersScrollButtonYPos = BottomFiltersScrollButton.localPosition.y;
        defaultEquipmentScrollBarYPos = ItemsList.ScrollBar.cachedTransform.localPosition.y;
        defaultEquipmentScrollBarHeight = EquipmentScrollBarBackground.cachedTransform.localScale.y;
        Vector4 itemsClipping = ItemsList.Panel.clipRange;
        // z and w of NGUI's clipRange are the clip width and height.
        defaultEquipmentPanelClipping = new Vector2(itemsClipping.z, itemsClipping.w);
        Vector4 filtersClipping = FiltersList.Panel.clipRange;
        defaultFiltersPanelClipping = new Vector2(filtersClipping.z, filtersClipping.w);

        // one store tag over each list button
        for (int i = 0; i < ItemsList.ButtonsList.size; i++)
        {
            UIStoreTag tag = UITools.AddUIObject<UIStoreTag>(StoreTagsPanel.gameObject, storeTagPrefab);
            Useful.SetLayerRecursively(tag.gameObject, StoreTagsPanel.gameObject.layer);
            tag.Visible = false;
            storeTagsList.Add(tag);
        }
        StoreTagsPanel.DisableUpdates = true;

        // equipment cells, then belt cells: 0 to 3 defence, 4 to 7 attack, 8 the module cell
        fillCells();
        for (int i = 0; i < 8; i++)
        {
            // The first four cells go to the consumables table and the other four to the ammo
            // table.
            UITable table = i < 4 ? ConsumablesTable : AmmoTable;
            UIConsumableCell cell = UITools.AddUIObject<UIConsumableCell>(table.gameObject, consumablePrefab);
            Useful.SetLayerRecursively(cell.gameObject, table.gameObject.layer);
            initBeltCell(cell);
        }
        initBeltCell(ModuleCell);
        ConsumablesTable.Reposition();
        AmmoTable.Reposition();
        // Handlers for the quantity popup, which starts hidden.
        BeltQuantity.onValueUpdate = onBeltQuantityValueChange;
        BeltQuantity.onMaxValueReached = onBeltQuantityMaxValueReached;
        BeltQuantity.Visible = false;

        // characteristics: the first half of the types on the left, the rest on the right
        for (int i = 0; i < CharacteristicsCount; i++)
        {
            CharacteristicsTypes type = (CharacteristicsTypes)i;
            // With ten types, indices 0 to 4 go left and 5 to 9 go right.
            UITable table = i < CharacteristicsCount / 2 ? LeftCharacteristicsTable : RightCharacteristicsTable;
            UICharacteristic characteristic = UITools.AddUIObject<UICharacteristic>(table.gameObject, characteristicPrefab);
            Useful.SetLayerRecursively(characteristic.gameObject, table.gameObject.layer);
            Items.ItemStat stat;
            // Stats are looked up by the enum name. Without a stat, the name comes from the
            // "Fitting.Characteristics." key plus the type. The icon is always the type name plus
            // "_icon", for example "durability_icon" when the type is durability.
            ItemUtility.ItemStats.TryGetValue(type.ToString(), out stat);
            characteristic.Descriptor = stat;
            characteristic.Name.text = stat != null ? stat.TooltipName : Localization.Instance.Get("Fitting.Characteristics." + type);
            characteristic.Icon.spriteName = type + "_icon";
            characteristicsList.Add(characteristic);
        }
        LeftCharacteristicsTable.Reposition();
        RightCharacteristicsTable.Reposition();

        // tooltip over the cells
        GameObject tooltipPrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/CellTooltip", typeof(GameObject));
        tooltip = UITools.AddUIObject<CellTooltip>(gameObject, tooltipPrefab);
        // The tooltip is pushed to Z -10 so it sits in front of the cells.
        UITools.RepositionZ(tooltip.transform, -10f);
        tooltip.Visible = false;
        tooltip.EquipmentPanel.AllowAnimations = true;
        tooltip.skipAnimation();
        tooltip.EquipmentPanel.InfoButton.onClick = onCellTooltipClose;

        // the icon that follows a drag and the icon that flies to its target
        UIEquipmentCell draggable = UITools.AddUIObject<UIEquipmentCell>(DraggableItemPanel.gameObject, equipmentCellPrefab);
        draggable.Visible = false;
        DraggableCell = draggable;
        // Read from the draggable icon just created, so it matches the prefab's collider.
        DraggableCellSize = new Vector2(draggable.BoxCollision.size.x, draggable.BoxCollision.size.y);
        UIEquipmentCell animated = UITools.AddUIObject<UIEquipmentCell>(DraggableItemPanel.gameObject, equipmentCellPrefab);
        animated.Visible = false;
        AnimationCell = animated;

        xAnima = new CustomAnimation(gameObject);
        // Each axis animation reports its end separately; the finished flags track both.
        xAnima.Callback = onXAnimationEnd;
        yAnima = new CustomAnimation(gameObject);
        yAnima.Callback = onYAnimationEnd;
        alphaInterpolator = new CustomAnimation(gameObject, AnimationDuration, 1f, 0f, null);

        // Panels are collected after everything above has been built, so panels inside the added
        // objects are included.
        foreach (UIPanel panel in GetComponentsInChildren<UIPanel>())
        {
            fittingPanels.Add(panel);
        }

        // OnDestroy removes this listener.
        UICamera.AddGlobalEventsListener(OnGlobalEvent);

        UIAnchor anchor = GetComponent<UIAnchor>();
        anchor.UpdateAndDeactivate();
        UITools.ScaleShade(Shade);

        // The preload hide runs before bInitialized is set, so it skips the forced widget update.
        if (Preload)
        {
            switchVisibility();
        }

        bInitialized = true;
    }

    private UICheckedImageButton addCategoryButton(UITable table, GameObject prefab, string textKey, string iconName, string checkedIconName)
    {
        UICheckedImageButton button = UITools.AddUIObject<UICheckedImageButton>(table.gameObject, prefab);
        Useful.SetLayerRecursively(button.gameObject, table.gameObject.layer);
        // Layer sprite 1 gets the normal icon for the idle and hover states, "Category_disabled"
        // when disabled, and the checked icon when selected.
        button.SetLayerSprite(1, iconName, iconName, "Category_disabled", checkedIconName, checkedIconName);
        button.SetText(Localization.Instance.Get(textKey));
        // Every tab shares one click handler, which has to tell them apart by the button it
        // receives.
        button.onClick = onCategoryButtonClick;
        return button;
    }

    private void initBeltCell(UIConsumableCell cell)
    {
        cell.onCheck = onBeltButtonCheck;
        cell.onClick = onBeltButtonClick;
        cell.onDisabledClick = onDisabledBeltButtonClick;
        cell.IgnoreCooldown = true;
        cell.ForceCallbacks = true;
        // The index is taken before the add, so it equals the cell's position in beltButtons.
        cell.UserData = beltButtons.size;
        beltButtons.Add(cell);
    }

    /// <summary>
    /// Moves the flying icon along both axis animations, fades the store label, and redraws visible store rows whose stock ran out (at most once a second).
    /// </summary>
    private void Update()
    {
        if (IsAnimationInProgress)
        {
            // The flying icon is placed each frame from the current values of both axis
            // animations.
            UITools.RepositionXY(AnimationCell.transform, xAnima.GetValue(), yAnima.GetValue(), true);
            if (StoreAnimationLabel.Visible && alphaInterpolator.IsAnimating)
            {
                // The store label fades only while it is shown and its interpolator is running.
                StoreAnimationLabel.SetColorAlpha(alphaInterpolator.GetValue());
            }
        }

        if (bVisible && Mode == FittingModes.STORE && Shop != null && SpaceTime.realtimeSinceStartup > nextUpdateOutOfStockItemsInShop)
        {
            // The next scan is set one second ahead in real time. For example, a scan at 10.2 s
            // allows the next one after 11.2 s.
            nextUpdateOutOfStockItemsInShop = SpaceTime.realtimeSinceStartup + 1;
            for (int i = 0; i < ItemsList.VisibleItems.size; i++)
            {
                UIFittingListItemData item = (UIFittingListItemData)ItemsList.VisibleItems.buffer[i];
                // Only shown rows with a shop entry that is out of stock are redrawn; rows with no
                // entry are skipped.
                if (Shop.Entries.ContainsKey(item.item.TemplateID) && Shop.Entries[item.item.TemplateID].IsOutOfStock)
                {
                    ItemsList.UpdateItem(item);
                }
            }
        }
    }

    private void OnDestroy()
    {
        // The global listener is removed and any arrow effect is destroyed before the static
        // Instance is cleared.
        UICamera.RemoveGlobalEventsListener(OnGlobalEvent);
        destroyArrowEffect(false);
        Instance = null;
    }
}
