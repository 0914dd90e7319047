/// <summary>
/// Defines item enums: the outcome of trying to add a consumable, item groups, quality tiers and
/// concrete item types.
/// </summary>
public enum CantAddConsumableType
{
    CanAdd,
    Installed,
    CantInstallNoLauncher,
    CantInstallNoSpace
}

public enum ItemGroup
{
    Ships,
    Special,
    PrimaryWeapon,
    SecondaryWeapon,
    Launcher,
    Shield,
    Armor,
    Engine,
    HyperDrive,
    FuelTank,
    Subsystems,
    Artefacts,
    Ammunition,
    Equipment,
    Modules,
    HyperFuel,
    Miscellaneous,
    Goods,
    QuestItems,
    /// <summary>
    /// All is the last ItemGroup member and is numbered 19, so any group inserted before it shifts
    /// its value.
    /// </summary>
    All
}

public enum ItemQuality
{
    Common,
    Advanced,
    Rare
}

public enum ItemType
{
    /// <summary>
    /// The first four members share names with GunClass but sit in another order (Laser is 1 here
    /// and 0 there), so converting between the two must go by name, not by cast.
    /// </summary>
    Projector,
    Laser,
    Graser,
    ProjectorTutorial,
    Launcher,
    LaserDrill,
    Engine,
    Armor,
    HyperDrive,
    Shield,
    AntiMissileShield,
    EnergoShield,
    Artefact,
    FuelTank,
    Turret,
    WarpDrive,
    ForcedFuel,
    Drone,
    Droid,
    Missile,
    Torpedo,
    Nanite,
    PowerCell,
    Module,
    Bomb,
    PlasmaDrill,
    CargoExtender,
    Absorber,
    Transformers,
    Buffers,
    Energone,
    Canister,
    QuestItem,
    Mineral,
    EKey,
    StarMap,
    PowerCrystal,
    Subsystem,
    Product,
    ChestBox,
    Ship
}
