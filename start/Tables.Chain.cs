// The start chain's assets (start -> VizIntro -> init -> loading -> fsp_base): the areas' own scenes, loaded
// additively with fsp_base, and the prefabs that the free-space load waits for.
public static partial class Program
{
    /// <summary>
    /// Each inner array is a scene name followed by one string per listed root object. Within a
    /// string, semicolons separate entries of the form path: components. The first entry is the
    /// named object, later ones are objects under it, and a slash marks a deeper level. area_1 and
    /// area_2 list only their names.
    /// </summary>
    static readonly string[][] ChainScenes =
    {
        new[] { "fsp_base", "UIStatusBar: UIStatusBar*; TakeSceenshotButton: UICheckedImageButton+, BoxCollider; OptionsButton: UICheckedImageButton+, BoxCollider; AddFuelButton: UICheckedImageButton+, BoxCollider; AddCurrencyButton: UICheckedImageButton+, BoxCollider", "UIGlobalMenu: UIGlobalMenu*; TasksButton: UIMenuButton+2, BoxCollider; TasksButton/IndicatorIcon: UISprite; ContractsButton: UIMenuButton+2, BoxCollider; ContractsButton/IndicatorIcon: UISprite; PersonaButton: UIMenuButton+2, BoxCollider; GalaxyButton: UIMenuButton+2, BoxCollider; ShopButton: UIMenuButton+2, BoxCollider; ShopButton/IndicatorIcon: UISprite; ShipButton: UIMenuButton+2, BoxCollider; ShipButton/IndicatorIcon: UISprite; PVPButton: UIMenuButton+2, BoxCollider" },
        new[] { "area_1" },
        new[] { "area_2" },
    };

    /// <summary>
    /// Uses the same entry format, but each string starts with a prefab path whose last segment is
    /// the prefab's root object, and the following entries are objects inside that prefab.
    /// </summary>
    static readonly string[] ChainPrefabs =
    {
        "Prefabs/UI/FreeSpace/FreeSpaceUI: FreeSpaceModeController*, Animation, UIArrows, UIMinimapObjects, UIPlayersInformation*; ActionsList: UIVirtualList*, UIPanel, BoxCollider; ActionsListItemPrefab: UIComplexImageButton*, CustomBoxCollider; TrackedTasksList: UITrackedTasksVirtualList*, UIPanel, BoxCollider; TrackedTasksListItemPrefab: UIComplexImageButton*, CustomBoxCollider; Target: UITargetPanel*; Target/MainShipButton: UICheckedImageButton+1x2; ActionButton: UIActionButton+1x8; DockingButton: UINotificationButton+3, BoxCollider; MiniMapButton: UINotificationButton+3, BoxCollider; DialogPanel: UIDialogPanel*; DialogPanel/InteractiveCollision: UIInteractiveCollision, BoxCollider; DialogPanel/DefaultButton: UIComplexImageButton+, BoxCollider; DialogPanel/AdditionalButton: UIComplexImageButton+, BoxCollider",
        "Prefabs/UI/Common/UITransitionManager: UITransitionManager*, Camera, UICamera; Panel: UIPanel, Animation; Foreground: UITexture*, UITransitionTextureAnimator",
        "Prefabs/FX/Interface/FX_UIFlyingNumber: UIFlyingNumber*, UILabel",
    };

}
