using Newtonsoft.Json;

/// <summary>
/// Outcome of one attack on a ship, as Ship.Attack rolls it: what kind of hit it was, the damage
/// it deals after criticals and shields, its damage type and the alpha energy the attacker gains.
/// Stored in the PvP log, hence the short JSON names.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class AttackResult
{
    public enum DamageKinds
    {
        Normal,
        Critical,
        Dodge,
        ShieldAbsorb,
        Heal,
        RestoreEnergy
    }

    [JsonProperty("k")]
    public DamageKinds DamageKind;

    [JsonProperty("d")]
    public float Damage;

    [JsonProperty("t")]
    public DamageType DamageType;

    [JsonProperty("e")]
    public float AlphaEnergyAdd;
}
