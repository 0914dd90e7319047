/*
 * Defines event enums: award kinds, complex event kinds, contract kinds, dialog display and side,
 * quest task kinds, event kinds, generated contract difficulty and quest reuse. Some of them carry
 * Json.NET's string enum converter. GameEventTaskType uses a custom prefixed converter instead.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public enum AwardType
{
    Item,
    Credits,
    Reputation
}

public enum ComplexEventTypes
{
    /// <summary>
    /// DestroyFleets also names a GameEventTaskType member, but the two enums are separate types
    /// with different numbers: 0 here and 22 there.
    /// </summary>
    DestroyFleets,
    ExecuteChronicle,
    ReceiveLevelAndDestroyBoss,
    Halloween,
    Tgd
}

public enum ContractType
{
    /// <summary>
    /// All is the first member, so it is the default value of an uninitialized ContractType.
    /// </summary>
    All,
    Trade,
    Destroy,
    Delivery,
    Extraction,
    Knockout
}

public enum DialogType
{
    ShowRoom,
    ShowHolo,
    ShowHead
}

[JsonConverter(typeof(StringEnumConverter))]
public enum DialogueSide
{
    Left,
    Right
}

/// <summary>
/// The prefix attribute and the custom converter are applied as a pair, as they are on
/// FleetShipInfoTypes with a different prefix.
/// </summary>
[EnumMemberPrefix("task.")]
[JsonConverter(typeof(EnumMemberPrefixJsonConverter))]
public enum GameEventTaskType
{
    KillEnemies,
    ObservedArea,
    GoToObject,
    GoToFleet,
    TalkToNPC,
    DeliverItemsToStation,
    DeliverItemsToPlanet,
    DeliverItemsToObject,
    DeliverItemsToFleet,
    ExtractMinerals,
    ExtractMineralsFromSpecificAsteroid,
    BuyItems,
    SellItems,
    ObtainItems,
    InstallItems,
    ActivateShip,
    BuyShip,
    FleetSelected,
    FightStarted,
    LootPicked,
    GetItemsFromContainer,
    GetItemsFromFleet,
    DestroyFleets,
    ExtractAsteroids,
    OpenContainers,
    ExtractMultipleAsteroids,
    OpenMultipleContainers,
    TransportItems,
    TakeItems,
    DiggingMinerals,
    TakeItemsFromContainers,
    AnswerQuestion,
    AnswerQuestion2,
    Trade,
    ExecuteEvent,
    Condition,
    SpendItemsInBattle,
    SpendAbilityInBattle,
    ExecuteContracts,
    TakeItemsFromNPC,
    DeliverItemsToNPC,
    DestroyFleetsWithItem,
    DestroyFleetsWithAbility,
    SetFreeStarSystems,
    ReceiveLevel,
    TakePartInPvP,
    WinInPvP,
    TakeDamageInPvPWithItem,
    TakeDamageInPvPWithAbility,
    DestroyShipsInPvP,
    DestroyRacesShipsInPvP
}

/// <summary>
/// Read and written by member name through Json.NET's string converter.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum GameEventType
{
    Quest,
    DialogContract,
    Dialog,
    Scene,
    Contract,
    Tutorial,
    Message,
    ComplexEvent
}

/// <summary>
/// Members run from Easy at 0 to Impossible at 4 in declaration order, so numeric comparisons
/// follow that order.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum GeneratedContractDifficulty
{
    Easy,
    Normal,
    Hard,
    Nightmare,
    Impossible
}

public enum QuestType
{
    Single,
    Reusable
}
