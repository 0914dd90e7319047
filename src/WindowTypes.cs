
/// <summary>
/// Lists window identifiers. NoTopMostWindows and NoWindows sit among them as members 20 and 21.
/// Members are numbered by declaration order, so an insertion shifts every later value.
/// </summary>
public enum WindowTypes
{
    ShopWindow,
    QuestWindow,
    QuestFinishWindow,
    ShipEquipmentWindow,
    ShipConsoleWindow,
    ShipHoldWindow,
    GalaxyWindow,
    NewLevelWindow,
    NewReputationLevelWindow,
    HangarWindow,
    StationWindow,
    StationWindowStockMarket,
    ContractsWindow,
    Minimap,
    AbilitiesWindow,
    QuestInfoWindow,
    ChroniclesWindow,
    CharacterWindow,
    MessagesWindow,
    ArtifactsWindow,
    NoTopMostWindows,
    NoWindows,
    InventoryWindow,
    CargoHoldWindow,
    ItemWindow,
    Wiki,
    WindowsList,
    ReputationWindow,
    TradingLimits,
    PlayerStatsWindow,
    TradingStats,
    ModuleTuningItemInfoWindow,
    Workshop,
    Quests,
    Lottery,
    Promo
}
