// The economy's windows (fitting and hangar, trading, shop, bank, fuel, sale offers, level and reputation rewards) and
// the scene objects they read, as the start program's tables (see Program.Build for the form of a line).
public static partial class Program
{
    // scene name, then its objects
    static readonly string[][] EconomyScenes =
    {
        new[] { "init", "UISoundPreset: UISoundPreset, DontDestroyThisOnLoad", "TwitterPlugin: TwitterPlugin, DontDestroyThisOnLoad" },
    };

    // prefab path: its root's components; its children
    static readonly string[] EconomyPrefabs =
    {
        "Prefabs/UI/Fitting/FittingUI: FittingModeControler*, InventoryFiltersPanelYClipping=800, UIAnchor; OverlayCamera: Camera, UICamera; Panel: UIPanel; ItemsList: UIVirtualList*, UIPanel, clipRange=0 0 800 800, BoxCollider; ItemsList/ScrollBar: UIScrollBar*; ItemsList/ScrollIndicators; ItemsList/ScrollIndicators/Up: UIComplexImageButton+; ItemsList/ScrollIndicators/Down: UIComplexImageButton+; FiltersList: UIVirtualList*, UIPanel, clipRange=0 0 800 800, BoxCollider; FiltersList/ScrollIndicators: UIPanel; FiltersList/ScrollIndicators/Up: UIComplexImageButton+; FiltersList/ScrollIndicators/Down: UIComplexImageButton+; BeltQuantity: UIPopUp*; BeltQuantity/Background: UISprite, BoxCollider; WeightProgressBar: UISlicedProgressBar*; ConsumablesProgressBar: UISlicedProgressBar*; AmmoProgressBar: UISlicedProgressBar*; ShipView: UIShipView*, SphereCollider; ShipInteractionCollision: UIShipInteraction, BoxCollider; ModuleCell: UIConsumableCell+4x6, BoxCollider; ModuleCell/Icon: UISprite; ModuleCell/Contents; ModuleCell/Contents/Background: UISprite; ModuleCell/Contents/Overlay: UISprite; ModuleCell/Contents/Icon: UISprite; ReturnButton: UIComplexImageButton+1x2, BoxCollider; UndockButton: UIComplexImageButton+, BoxCollider; AutoFitButton: UIComplexImageButton+, BoxCollider; HangarActionButton: UIEquipmentActionButton+5x8, BoxCollider; HangarLeftArrowButton: UIComplexImageButton+, BoxCollider; HangarRightArrowButton: UIComplexImageButton+, BoxCollider; PurchasedItemDestination",
        "Prefabs/UI/Fitting/CategoryButton: UICheckedImageButton+, BoxCollider",
        "Prefabs/UI/Fitting/FilterButton: UIFilterButton+5x2, CustomBoxCollider, size=200 200 0",
        "Prefabs/UI/Fitting/EquipmentPanelItem: UIEquipmentButton+4x6, CustomBoxCollider, size=200 200 0; EquipmentPanel: UIEquipmentPanel*; EquipmentPanel/ActionButton: UIEquipmentActionButton+5x8, CustomBoxCollider, size=100 100 0; PrimaryIconsAtlas: UIAtlas",
        "Prefabs/UI/Fitting/EquipmentCell: UIEquipmentCell+4x5, BoxCollider; CellIcon: UISprite; Contents; Contents/Background: UISprite; Contents/Overlay: UISprite; Contents/Icon: UISprite; Contents/Plate: UISprite; PrimaryIconsAtlas: UIAtlas",
        "Prefabs/UI/Fitting/FittingEquipmentFeature: UIEquipmentFeature*",
        "Prefabs/UI/Fitting/Consumable: UIConsumableCell+4x6, BoxCollider; Icon: UISprite; Contents; Contents/Background: UISprite; Contents/Overlay: UISprite; Contents/Icon: UISprite; Contents/Plate: UISprite",
        "Prefabs/UI/Fitting/Characteristic: UICharacteristic*, BoxCollider",
        "Prefabs/UI/Fitting/StoreTag: UIStoreTag*",
        "Prefabs/UI/Fitting/CellTooltip: CellTooltip+4x6, BoxCollider; EquipmentPanel: UIEquipmentPanel*; EquipmentPanel/ActionButton: UIEquipmentActionButton+5x8, CustomBoxCollider; PrimaryIconsAtlas: UIAtlas",
        "Prefabs/UI/Fitting/EquipmentPanelSlot: UIEquipmentButton+4x6, CustomBoxCollider; Contents; Contents/Background: UISprite; Contents/Overlay: UISprite; Contents/Icon: UISprite; Contents/Plate: UISprite; PrimaryIconsAtlas: UIAtlas",
        "Prefabs/UI/Common/ItemConfirmationWindow: ItemConfirmationWindow*, UIPanel, UIAnchor; Equipment: UIEquipmentButton+4x6, BoxCollider; Equipment/Contents; Equipment/Contents/Background: UISprite; Equipment/Contents/Overlay: UISprite; Equipment/Contents/Icon: UISprite; Equipment/Contents/Plate: UISprite; Equipment/PrimaryIconsAtlas: UIAtlas; ActionButton: UIComplexImageButton+, BoxCollider; CancelButton: UIComplexImageButton+, BoxCollider; CloseButton: UIComplexImageButton+, BoxCollider; globalCollision: UIInteractiveCollision, BoxCollider",
        "Prefabs/UI/Trading/TradingWindowUI: TradingWindow*, UIPanel, UIAnchor; BackgroundImage: UITexture*; OverlayCamera: Camera, UICamera, UIPanel; DialogCamera: Camera, UICamera, UIPanel; PersonaPanel: UIVisiblePanel; PersonaPanel/Image: UITexture; UndockButton: UIComplexImageButton+, BoxCollider; globalCollision: UIInteractiveCollision, BoxCollider; WeightProgressBar: UISlicedProgressBar*; FirstNPCButton: UINPCButton+, BoxCollider; FirstNPCButton/Overlay: UISprite; FirstNPCButton/ActionButton: UIComplexImageButton+, BoxCollider; SecondNPCButton: UINPCButton+, BoxCollider; SecondNPCButton/Overlay: UISprite; SecondNPCButton/ActionButton: UIComplexImageButton+, BoxCollider; ThirdNPCButton: UINPCButton+, BoxCollider; ThirdNPCButton/Overlay: UISprite; ThirdNPCButton/ActionButton: UIComplexImageButton+, BoxCollider; LeftPersonaDialog: UIQuestDialogue*; LeftPersonaDialog/Background: UISlicedSprite; LeftPersonaDialog/TextLabel: UILabel; LeftPersonaDialog/NextPhaseButton: UIComplexImageButton+, BoxCollider; LeftPersonaDialog/SkipDialogButton: UIComplexImageButton+, BoxCollider; LeftPersonaDialog/LeftActionButton: UIComplexImageButton+, BoxCollider; LeftPersonaDialog/RightActionButton: UIComplexImageButton+, BoxCollider; RightPersonaDialog: UIQuestDialogue*; RightPersonaDialog/Background: UISlicedSprite; RightPersonaDialog/TextLabel: UILabel; RightPersonaDialog/NextPhaseButton: UIComplexImageButton+, BoxCollider; RightPersonaDialog/SkipDialogButton: UIComplexImageButton+, BoxCollider; RightPersonaDialog/LeftActionButton: UIComplexImageButton+, BoxCollider; RightPersonaDialog/RightActionButton: UIComplexImageButton+, BoxCollider; StockMarketList: UIVirtualList, UIPanel, clipRange=0 0 800 800, BoxCollider; StockMarketList/ScrollBar: UIScrollBar*; StockMarketList/ScrollIndicators: UIPanel; StockMarketList/ScrollIndicators/Up: UIComplexImageButton+; StockMarketList/ScrollIndicators/Down: UIComplexImageButton+; WarehouseList: UIVirtualList, UIPanel, BoxCollider; WarehouseList/ScrollBar: UIScrollBar*; WarehouseList/ScrollIndicators: UIPanel; WarehouseList/ScrollIndicators/Up: UIComplexImageButton+; WarehouseList/ScrollIndicators/Down: UIComplexImageButton+; FiltersList: UIVirtualList, UIPanel, BoxCollider; FiltersList/ScrollBar: UIScrollBar*; FiltersList/ScrollIndicators: UIPanel; FiltersList/ScrollIndicators/Up: UIComplexImageButton+; FiltersList/ScrollIndicators/Down: UIComplexImageButton+",
        "Prefabs/UI/Trading/StockMarketlItem: UIStockMarketButton*+, CustomBoxCollider, size=200 200 0; ActionButton: UIComplexImageButton+1x2, CustomBoxCollider, size=100 100 0; InfoButton: UIComplexImageButton+, CustomBoxCollider; DemandInfoButton: UIComplexImageButton+, CustomBoxCollider",
        "Prefabs/UI/Trading/TradeDealWindow: TradeDealWindow*, UIPanel; Anchor: UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+, BoxCollider; MinusButton: UIComplexImageButton+, BoxCollider; PlusButton: UIComplexImageButton+, BoxCollider; SliderButton: UIComplexImageButton+1x2, BoxCollider",
        "Prefabs/UI/Trading/WarehouseItem: UIWarehouseButton*+, CustomBoxCollider; TakeButton: UIComplexImageButton+, CustomBoxCollider; StoreButton: UIComplexImageButton+, CustomBoxCollider; InfoButton: UIComplexImageButton+, CustomBoxCollider",
        "Prefabs/UI/Trading/WarehouseFilterButton: UICheckedImageButton+, CustomBoxCollider",
        "Prefabs/UI/Currency/CurrencyWindow: CurrencyController*, UIPanel; CloseButton: UIComplexImageButton+, BoxCollider; Anchor: UIAnchor",
        "Prefabs/UI/Currency/BankEntryButton: UIComplexImageButton+4, BoxCollider",
        "Prefabs/UI/Actions/ActionWindow: ActionWindow*, UIPanel, UIAnchor; BackgroundImage: UITexture*; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+1x2, BoxCollider",
        "Prefabs/UI/Actions/PackActionWindow: PackActionWindow*+, UIPanel, UIAnchor; BackgroundImage: UITexture*; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+1x2, BoxCollider",
        "Prefabs/UI/Actions/PackActionItem: PackActionItem*",
        "Prefabs/UI/LevelUp/LevelUpWindowUI: LevelUpWindow*, UIAnchor; OverlayCamera: Camera, UICamera, UIPanel; OKButton: UIComplexImageButton+, BoxCollider; CloseButton: UIComplexImageButton+, BoxCollider; TwitterButton: UICheckedImageButton+, BoxCollider; ShareButton: UIComplexImageButton+, BoxCollider",
        "Prefabs/UI/Reputation/AuryReputationWindow: ReputationLevelWindow*, UIAnchor; OverlayCamera: Camera, UICamera, UIPanel; OKButton: UIComplexImageButton+, BoxCollider; CloseButton: UIComplexImageButton+, BoxCollider; TwitterButton: UICheckedImageButton+, BoxCollider; ShareButton: UIComplexImageButton+, BoxCollider",
        "Prefabs/UI/Galaxy/FuelWindow: FuelWindow*, UIPanel, UIAnchor; BackgroundImage: UITexture*; OverlayCamera: Camera, UICamera, UIPanel; CloseButton: UIComplexImageButton+, BoxCollider; OkButton: UIComplexImageButton+1x2, BoxCollider; ItemsList: UIVirtualList, UIPanel, clipRange=0 0 800 800, BoxCollider; ItemsList/ScrollBar: UIScrollBar*; ItemsList/ScrollIndicators: UIPanel; ItemsList/ScrollIndicators/Up: UIComplexImageButton+; ItemsList/ScrollIndicators/Down: UIComplexImageButton+",
        "Prefabs/UI/LevelUp/EquipmentRewardButton: UIEquipmentButton+4x6, BoxCollider; Contents; Contents/Background: UISprite; Contents/Overlay: UISprite; Contents/Icon: UISprite; Contents/Plate: UISprite; PrimaryIconsAtlas: UIAtlas",
        "Prefabs/UI/LevelUp/SimpleRewardButton: UIRewardButton*+, BoxCollider",
        "Prefabs/UI/Reputation/AuryEquipmentRewardButton: UIEquipmentButton+4x6, BoxCollider; Contents; Contents/Background: UISprite; Contents/Overlay: UISprite; Contents/Icon: UISprite; Contents/Plate: UISprite; PrimaryIconsAtlas: UIAtlas",
        "Prefabs/UI/Reputation/AurySimpleRewardButton: UIRewardButton*+, BoxCollider",
    };

    // script type: its execution order (the windows' controllers wake after their parts; the plug-ins start first)
    static readonly string[] EconomyExecutionOrder =
    {
        "TwitterPlugin: -100",
        "FittingModeControler: 100",
        "TradingWindow: 100",
    };
}
