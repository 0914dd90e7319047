using System;
using System.Collections.Generic;
using UnityEngine;

public partial class FittingModeControler : ItemsController {
    /// <summary>
    /// Tooltip action button state values shared with other screens. 3 is for a disabled cell and 2
    /// is for an empty tooltip.
    /// </summary>
    public const int DisabledCellTooltipActionButtonState = 3;
    public const int EmptyTooltipActionButtonState = 2;

    /// <summary>
    /// Fixes the initial capacity of characteristicsList.
    /// </summary>
    private const int CharacteristicsCount = 10;
    private const int PrimaryCellsCount = 5;

    public UICamera OverlayCamera;

    /// <summary>
    /// Drag distances, in the same units as the drag delta, that separate an install gesture from a
    /// removal gesture and from horizontal movement.
    /// </summary>
    public float yInstallDraggingThreshold = 100;
    public float yRemovalDraggingThreshold = 100;
    public float xDraggingThreshold = 100;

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
    /// True only while an arrow effect object exists.
    /// </summary>
    public bool HasArrowEffect {
        get { return arrowEffect != null; }
    }

    private Async arrowRestorationAsync;

    /// <summary>
    /// DraggableCell, DraggedCell and AnimationCell are tracked separately. CellLockedByAnimation
    /// holds a cell that a running animation currently owns.
    /// </summary>
    private IDraggableCell DraggableCell;
    private IDraggableCell AnimationCell;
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

    /// <summary>
    /// Screen areas where dropping a dragged item removes it or installs it.
    /// </summary>
    public Rect DNDRemovalArea;
    public Rect DNDInstallArea;

    public Shop Shop;
    public GameObject ShipModelPlaceholder;
    public UIShipInteraction ShipInteractionCollision;
    public UIShipView ShipView;

    /// <summary>
    /// Starts at zero, meaning no drag size has been set yet.
    /// </summary>
    private UnityEngine.Vector2 DraggableCellSize = UnityEngine.Vector2.zero;

    // The equipment cell scroll list
    private System.Collections.Generic.List<UIEquipmentCell> equipmentCellsList = new System.Collections.Generic.List<UIEquipmentCell>(20);

    /// <summary>
    /// Sized to CharacteristicsCount, so changing that constant changes the preallocation here.
    /// </summary>
    private BetterList<UICharacteristic> characteristicsList = new BetterList<UICharacteristic>(CharacteristicsCount);

    private BetterList<UIConsumableCell> beltButtons = new BetterList<UIConsumableCell>(8);

    private System.Collections.Generic.List<ItemFilter> storeFilters = new System.Collections.Generic.List<ItemFilter>(20);

    private BetterList<UIPanel> fittingPanels = new BetterList<UIPanel>(10);

    private BetterList<UIStoreTag> storeTagsList = new BetterList<UIStoreTag>(10);

    private System.Collections.Generic.List<Item> tempItemsList = new System.Collections.Generic.List<Item>(20);

    /// <summary>
    /// Collects drag movement so it can be compared against xDraggingThreshold and the two y
    /// thresholds.
    /// </summary>
    private UnityEngine.Vector2 accumulatedDragDelta = UnityEngine.Vector2.zero;

    private bool bAllowBeltAnimation = true;
    /// <summary>
    /// Set to true so the first update can tell itself apart from later refreshes.
    /// </summary>
    private bool bInitialUpdate = true;
    private bool bVisible = true;

    /// <summary>
    /// Default clipping values, captured so that mode animations can restore the panels afterwards.
    /// </summary>
    private UnityEngine.Vector2 defaultEquipmentPanelClipping = UnityEngine.Vector2.zero;
    private UnityEngine.Vector2 defaultFiltersPanelClipping = UnityEngine.Vector2.zero;

    private CustomAnimation xAnima;
    private CustomAnimation yAnima;
    private CustomAnimation alphaInterpolator;

    private bool bDisableTooltipVisibilityUpdate;

    /// <summary>
    /// Each flag tracks one of the two axis animations, so completion can wait until both have
    /// finished.
    /// </summary>
    private bool bXAnimaFinishedAnimating;
    private bool bYAnimaFinishedAnimating;

    private bool bOpenGalaxyOnClose;

    private bool bModeUpdate;

    /// <summary>
    /// -1 means no belt slot is pending. Any other value is a belt index that other screens set
    /// through ClearZeroInBeltAfterBuyIndex.
    /// </summary>
    private int clearZeroInBeltAfterBuyIndex = -1;

    /// <summary>
    /// Preallocated for one ship. The BetterList grows if more ships are added.
    /// </summary>
    private BetterList<Items.PackagedShip> hangarShips = new BetterList<Items.PackagedShip>(1);

    //animation variables
    private float categoryButtonWidth;
    /// <summary>
    /// Default layout positions and sizes, recorded so that layout changes between modes can
    /// animate back to them.
    /// </summary>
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
    private bool bInitialized;

    /// <summary>
    /// Equipment cell types in cell order, one entry per cell, which is why Subsystems and
    /// Expanders repeat. Each index pairs with the same index in cellInventoryIDs.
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
    /// Maps each entry of cellTypes, by position, to an inventory slot ID. The two arrays must stay
    /// the same length (20) and in the same order. For example, position 1 (Engine) maps to slot 4
    /// and position 6 (Shield) maps to slot 1. The eight Subsystems entries take slots 8, 10, 12,
    /// 14, 9, 11, 13, 15 in that order, so the cell order differs from the slot order.
    /// </summary>
    private static int[] cellInventoryIDs = new[] {0, 4, 6, 5, 7, 3, 1, 2, 8, 10, 12, 14, 9, 11, 13, 15, 16, 17, 18, 19};

    private UICache<UIEquipmentFeature> hangarCharacteristicsCache = new UICache<UIEquipmentFeature>();

    private BetterList<UIEquipmentFeature> hangarCharacteristicsList = new BetterList<UIEquipmentFeature>(8);

    private FittingModeControler.FittingModes mode;
    private FittingModeControler.FittingModes requestedMode;

    public List<Async> AsyncOps = new List<Async>();
    private Items.PackagedShip currentHangarShip;

    /// <summary>
    /// Time value that gates the next refresh of out-of-stock items in the shop.
    /// </summary>
    private float nextUpdateOutOfStockItemsInShop;

    private Item requestedSelectedItem;
    /// <summary>
    /// -1 marks that no scroll position has been saved yet.
    /// </summary>
    private float SavedItemsListScrollPos = -1;
    /// <summary>
    /// -1 marks that no hangar ship selection has been saved.
    /// </summary>
    private int SavedSelectedHangarShipID = -1;

    /// <summary>
    /// NONE means no fitting mode is waiting to be restored when the store closes.
    /// </summary>
    private FittingModeControler.FittingModes RestoreFitModeOnStoreClose = FittingModeControler.FittingModes.NONE;

    /// <summary>
    /// NonSerialized keeps this confirmation out of saved data, so it resets whenever the object is
    /// created.
    /// </summary>
    [NonSerialized] [HideInInspector] public bool IsSellRealItemsConfirmed = false;

    public static bool Preload { get; set; }

    public static UITexture WindowShade {
        // Returns null until an instance has registered itself, so callers must handle a missing
        // shade.
        get { return Instance != null ? Instance.Shade : null; }
    }

    public static FittingModeControler Instance { get; private set; }

    public FittingModeControler.FittingModes RequestedMode {
        get { return requestedMode; }
        // The window is added to the scene only when it is not already on top, so reopening it
        // while visible does not stack a second copy. The mode is set after that, then the global
        // menu, honor display and window-opened notification refresh against the new mode.
        set {
            requestedMode = value;
            if (!WindowManager.IsOnTop<FittingModeControler>()) {
                AddToScene(false);
            }
            // requestedMode is stored before Mode is assigned, so anything reading RequestedMode
            // during the mode switch already sees the new value.
            Mode = value;
            UIGlobalMenu.Instance.UpdateMenu(null);
            // The status bar may not exist yet, so it is checked for null before the honor is
            // refreshed.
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

    public bool IsShipVisible {
        get {
            // The ship model shows only in the equipment, belt and hangar modes. Every other mode,
            // including the station and PvP tabs, hides it.
            return Mode == FittingModeControler.FittingModes.EQUIPMENT || Mode == FittingModeControler.FittingModes.BELT || Mode == FittingModeControler.FittingModes.HANGAR;
        }
    }

    public int? ShouldntSuggestInstallOnBuyID { get; set; }

    public bool OpenGalaxyOnClose {
        get { return bOpenGalaxyOnClose; }
        // While the flag is set, the galaxy selection at that moment is kept in
        // SelectedGalaxyObject. Clearing the flag drops it to null.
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

    private IGalaxyObject SelectedGalaxyObject { get; set; }

    private Func<object[], object> SavedFilterSelection { get; set; }
}
