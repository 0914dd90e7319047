// The battle and mining screens' assets (both run inside fsp_base): the battle screen with its widgets, the buttons
// that it adds for the belt, the abilities and the ships, the low-health effect, the battle console window, the
// tractor beam that pulls a mined fragment in, and the star field and the mining distance on the main camera.
public static partial class Program
{
    static readonly string[][] BattleScenes =
    {
        // The menu that a battle's transition hides and shows again ends its transitions with its clips (made when the
        // start chain's line fills the menu).
        new[] { "fsp_base", "Main Camera: Starfield, ActionScreenCamera, miningDistance=500", "UIGlobalMenu: Animation" },
    };

    static readonly string[] BattlePrefabs =
    {
        "Prefabs/UI/Battle/BattleUI: BattleUIView*, UIVisiblePanel*, BattleModeAnimator, Animation; EnergyBar: UICustomProgressBar*; ComboBar: UICustomProgressBar*; PlayerHealthProgressBar: UICustomProgressBar*; MiningButton: UIComplexImageButton, BoxCollider; StoreButton: UIComplexImageButton, BoxCollider; MiningIndicator: UIMiningIndicator*, UIMiningIndicatorAnimator, UIPanel, Animation; MiningIndicator/MineralIconDestination; MiningIndicator/PhasesTable: UITable; MiningIndicator/PhasesTable/Phase: UIMiningIndicatorPhase*; ModuleSelectButton: UICheckedImageButton+, BoxCollider",
        "Prefabs/UI/Battle/Consumable: UICooldownImageButton, BoxCollider",
        "Prefabs/UI/Battle/ConsumableBackground: UISprite",
        "Prefabs/UI/Battle/AttackAbility: UIBattleCooldownButton, BoxCollider",
        "Prefabs/UI/Battle/ConsumableAbility: UIBattleCooldownButton, BoxCollider",
        "Prefabs/UI/Battle/ShipButton: UIIndicatorButton, BoxCollider; Health: UICellularProgressBar",
        "Prefabs/FX/Interface/Display/FX_MinHeath: ; Effect: MeshRenderer",
        // the tractor beam that pulls a tapped fragment to the mining ship
        "Prefabs/FX/Weapon/All_TractorBeam/FX_All_TractorBeam_Trail: MeshRenderer",
        "Prefabs/UI/Battle/BattleConsole: BattleConsoleWindow*, UIAnchor; ItemsList: UIVirtualList*, UIPanel, BoxCollider; ItemsList/ScrollIndicators; ItemsList/ScrollIndicators/Up: UIComplexImageButton+; ItemsList/ScrollIndicators/Down: UIComplexImageButton+; BeltQuantity: UIPopUp*; BeltQuantity/Background: UISprite, BoxCollider; CloseButton: UIComplexImageButton+, BoxCollider; OkButton: UIComplexImageButton+, BoxCollider",
        "Prefabs/UI/Common/ArrowController: ArrowController*, Camera, UICamera, UIAnchor",
        // the ships that fight: their models with the gun's shoot hook
        "ship_1: ShipParams; model: MeshRenderer; H_Shoot_00",
        "Prefabs/Ships/Raider: ShipParams; model: MeshRenderer; H_Shoot_00",
        // the laser's shot, trail and hit (fireEffects)
        "Prefabs/FX/Weapon/Laser/FX_Laser_Shoot: EffectParams",
        "Prefabs/FX/Weapon/Laser/FX_Laser_Trail: EffectParams",
        "Prefabs/FX/Weapon/Laser/FX_Laser_Hit: EffectParams",
    };
}
