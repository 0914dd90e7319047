/*
 * Defines battle enums for buff groups and kinds, damage sources, drones, weapon effects, gun and
 * rocket classes, and a three-way modification marker.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// BuffGroups and BuffTypes carry Json.NET's string converter, so JSON refers to them by member
/// name. The other enums here have no converter attribute.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum BuffGroups
{
    Dot,
    Buff,
    Damage,
    Debuff
}

public enum BuffType
{
    BUFF,
    DEBUFF
}

[JsonConverter(typeof(StringEnumConverter))]
public enum BuffTypes
{
    Fire,
    Disruption,
    Radiation,
    Cavitation,
    Overheat,
    Destabilization,
    BaffFirepower,
    BaffAbility
}

public enum DamageType
{
    Gun,
    Rocket,
    Smartbomb,
    JediForce,
    Dot
}

public enum DroneType
{
    Attack,
    Logistics,
    Repair
}

public enum EffectWeaponType
{
    Trail,
    Trace,
    TrailImpulse
}

public enum GunClass
{
    Laser,
    Graser,
    Projector,
    ProjectorTutorial
}

public enum RocketClass
{
    Missile,
    Torpedo
}

public enum ModificationTypeEnum
{
    DEFAULT,
    INCREASED,
    DECREASED
}
