// The windows of the persona's abilities, the daily bonus and the battle's modules, as the start program's tables (see
// Program.Build for the form of a line): the abilities window with its three lists' rows, the crystal counters and the
// ability's info window; the daily bonus window with its day cells and artifact parts; the modules window of the battle.
public static partial class Program
{
    // prefab path: its root's components; its children
    static readonly string[] AbilitiesPrefabs =
    {
        "Prefabs/UI/Abilities/AbilitiesUI: AbilitiesController*, UIPanel, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; OkButton: UIComplexImageButton+, BoxCollider; " +
            "LightningAbilitiesList: UIVirtualList*, UIPanel, clipRange=0 0 200 800, BoxCollider; TelekinesisAbilitiesList: UIVirtualList*, UIPanel, clipRange=0 0 200 800, BoxCollider; FlameAbilitiesList: UIVirtualList*, UIPanel, clipRange=0 0 200 800, BoxCollider; Shade: UITexture*; TutorialShade: UITexture*",
        "Prefabs/UI/Abilities/AbilityListItem: UIAbilityButton*+, CustomBoxCollider, size=200 200 0; ActionButton: UIComplexImageButton+2x3, CustomBoxCollider, size=100 100 0",
        "Prefabs/UI/Abilities/CrystalItem: UICrystalItem*",
        "Prefabs/UI/Common/AbilityInfoWindow: AbilityInfoWindow*, UIPanel, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; OKButton: UIComplexImageButton+, BoxCollider; globalCollision: UIInteractiveCollision, BoxCollider; " +
            "Equipment: UIEquipmentButton+4x6, BoxCollider; Equipment/Contents; Equipment/Contents/Background: UISprite; Equipment/Contents/Overlay: UISprite; Equipment/Contents/Icon: UISprite; Equipment/Contents/Plate: UISprite; Equipment/PrimaryIconsAtlas: UIAtlas; Shade: UITexture*",
        "Prefabs/UI/Bonus/BonusWindow: BonusWindow*+1x4, UIPanel, UIAnchor; OverlayCamera: Camera, UICamera; CloseButton: UIComplexImageButton+, BoxCollider; FreeGoldButton: UIComplexImageButton+, BoxCollider",
        "Prefabs/UI/Bonus/BonusItem: BonusWindowItem*, BoxCollider",
        "Prefabs/UI/Bonus/ArtifactPart: BonusWindowArtifactPart*",
        "Prefabs/UI/Battle/ModulesUI: ModulesController*, UIPanel, UIAnchor; OverlayCamera: Camera, UICamera; CloseButton: UIComplexImageButton+, BoxCollider; GlobalCollision: UIInteractiveCollision, BoxCollider; " +
            "ModulesList: UIVirtualList*, UIPanel, clipRange=0 0 800 200, BoxCollider; ModulesList/ScrollIndicators: UIPanel; ModulesList/ScrollIndicators/Up: UIComplexImageButton+; ModulesList/ScrollIndicators/Down: UIComplexImageButton+",
    };
}
