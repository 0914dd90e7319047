/// <summary>
/// Holds folder path constants for UI assets. Each lies under Prefabs/UI/ and ends in a slash, so a
/// file name can be appended directly: Atlases plus Main gives Prefabs/UI/Atlases/Main. Because
/// they are const, the strings are copied into each caller at compile time, and changing one
/// requires rebuilding the code that uses it.
/// </summary>
public static class UIPaths
{
    public const string Atlases = "Prefabs/UI/Atlases/";
    public const string Fonts = "Prefabs/UI/Fonts/";
    /// <summary>
    /// From here on, each constant names the folder for one window or feature. Constant names and
    /// folder names do not always match: ReputationLevelWindowPrefabs points at Reputation/ and
    /// QuestPrefabs at Quests/.
    /// </summary>
    public const string AbilitiesPrefabs = "Prefabs/UI/Abilities/";
    public const string ActionWindowPrefabs = "Prefabs/UI/Actions/";
    public const string ArtifactsWindowPrefabs = "Prefabs/UI/Artifacts/";
    public const string AwardsWindowPrefabs = "Prefabs/UI/Awards/";
    public const string BattlePrefabs = "Prefabs/UI/Battle/";
    public const string BeltPrefabs = "Prefabs/UI/Belt/";
    public const string BonusWindowPrefabs = "Prefabs/UI/Bonus/";
    public const string CheatPrefabs = "Prefabs/UI/Cheats/";
    public const string ChronicleCompletionPrefabs = "Prefabs/UI/ChronicleCompletion/";
    public const string CommonPrefabs = "Prefabs/UI/Common/";
    public const string CompartmentPrefabs = "Prefabs/UI/Compartment/";
    public const string ContractsPrefabs = "Prefabs/UI/Contracts/";
    public const string CurrencyPrefabs = "Prefabs/UI/Currency/";
    public const string DockPrefabs = "Prefabs/UI/Dock/";
    public const string EventsPrefabs = "Prefabs/UI/Events/";
    public const string FittingPrefabs = "Prefabs/UI/Fitting/";
    public const string FreeSpacePrefabs = "Prefabs/UI/FreeSpace/";
    public const string GalaxyPrefabs = "Prefabs/UI/Galaxy/";
    public const string InventoryPrefabs = "Prefabs/UI/Inventory/";
    public const string LevelUpWindowPrefabs = "Prefabs/UI/LevelUp/";
    public const string PersonaWindowPrefabs = "Prefabs/UI/Persona/";
    public const string PlayerSelectionWindowPrefabs = "Prefabs/UI/PlayerSelection/";
    public const string PVPWindowPrefabs = "Prefabs/UI/PVP/";
    public const string QuestPrefabs = "Prefabs/UI/Quests/";
    public const string RatingWindowPrefabs = "Prefabs/UI/Rating/";
    public const string RefuelingPrefabs = "Prefabs/UI/Refueling/";
    public const string ReputationLevelWindowPrefabs = "Prefabs/UI/Reputation/";
    public const string SettingsWindowPrefabs = "Prefabs/UI/Settings/";
    public const string TasksWindowPrefabs = "Prefabs/UI/Tasks/";
    public const string TradingWindowPrefabs = "Prefabs/UI/Trading/";
    public const string NewsStandWindowPrefabs = "Prefabs/UI/NewsStand/";
    /// <summary>
    /// PVP/ and PvpRanks/ differ in letter case, which matters on case-sensitive file systems.
    /// </summary>
    public const string PvpRanksWindowPrefabs = "Prefabs/UI/PvpRanks/";
}
