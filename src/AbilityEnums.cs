/*
 * Defines the ability groups and the concrete ability kinds. The volley, salvo and aimed-shot
 * families each come in red, green, blue and tutorial variants, listed side by side.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public enum AbilityGroups
{
    Attack,
    Destruction,
    Telekinesis,
    Energy,
    Combos
}

/// <summary>
/// Json.NET reads and writes AbilityTypes by member name, so renaming a member breaks stored JSON
/// and reordering members does not.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum AbilityTypes
{
    VolleyRed,
    VolleyGreen,
    VolleyBlue,
    VolleyTutorial,
    SalvoRed,
    SalvoGreen,
    SalvoBlue,
    SalvoTutorial,
    AimedShootRed,
    AimedShootGreen,
    AimedShootBlue,
    AimedShootTutorial,
    FirePulse,
    HeatBlast,
    Retaliation,
    TelekineticThrow,
    Ravage,
    ShockWave,
    Discharge,
    ChainLightning,
    LightningStorm,
    Rupture,
    DoubleVolley,
    Barrage,
    Mining,
    AutoTurret
}
