/*
 * Defines fleet behaviour states, fleet and drop kinds, activation modes, object kinds, races,
 * ship classes and ship groups. Only ShipClass, ShipGroups and FleetShipInfoTypes carry a
 * converter attribute. The rest are plain enums numbered by declaration order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// The ForCinema members come after the ordinary behaviours and are numbered 15 through 20, so
/// adding an ordinary behaviour before them shifts their values.
/// </summary>
public enum BehaviorTypes
{
    LocatedOutOfArea,
    LocatedAtStation,
    DepartureFromArea,
    LandingOnStation,
    EntryOfArea,
    TakingOffStation,
    PatrollingArea,
    FlightToObject,
    FleetAttack,
    PickUpСontainer,
    DiggingAsteroid,
    LocatedInArea,
    FlightToPlayer,
    PlayerAttack,
    FleetCounterAttack,
    LocatedOutOfAreaForCinema,
    EntryOfAreaForCinema,
    EntryOfAreaOnCameraForCinema,
    FlightToObjectForCinema,
    AttackThePlayerForCinema,
    PatrollingAreaForCinema
}

[JsonConverter(typeof(EnumMemberPrefixJsonConverter))]
[EnumMemberPrefix("special.")]
public enum FleetShipInfoTypes
{
    NpcShip,
    NpcShipRelative
}

public enum FleetTypes
{
    Enemy,
    Friendly
}

public enum DropObjectTypes
{
    Fleet,
    Asteroid,
    Container
}

public enum DropTypes
{
    Random,
    Fixed,
    Quest
}

public enum ObjectActivation
{
    SingleActivation,
    ConstantActivation,
    ForbidActivation
}

public enum ObjectTypes
{
    Station,
    Planet,
    SpaceObject,
    Asteroid,
    Container,
    Fleet,
    NPC,
    Area,
    /// <summary>
    /// Null and Unknown are ordinary members numbered 8 and 9, so default(ObjectTypes) is Station,
    /// not Null.
    /// </summary>
    Null,
    Unknown
}

public enum Races
{
    Human,
    Geredo,
    Aury,
    Droids,
    Ksills,
    pvp
}

[JsonConverter(typeof(StringEnumConverter))]
public enum ShipClass
{
    Shuttle,
    Fighter,
    AttackBomber,
    Corvette,
    Frigate,
    Destroyer,
    HeavyCruiser,
    Defender,
    StrikeFighter,
    Scimitar,
    HeavyBomber,
    HeavyFighter,
    Interceptor,
    Scout
}

[JsonConverter(typeof(StringEnumConverter))]
public enum ShipGroups
{
    Scouts,
    Fighters,
    Bombers,
    Frigates
}
