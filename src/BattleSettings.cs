/*
 * Holds battle tuning values deserialized from JSON and publishes the last constructed instance
 * through the static S. Private numbered arrays are exposed as random ranges built from their
 * first entry. A few values are fixed constants in code rather than read from the data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonObject(MemberSerialization.OptIn)]
public class BattleSettings
{
    public BattleSettings()
    {
        // Each construction, deserialization included, replaces the global instance.
        S = this;
    }
    
    public static BattleSettings S
    {
        get; private set;
    }
    
    [JsonProperty("readyTimeOut")]
    public float BattleStartAndEndDelay { get; private set; }
    [JsonProperty("decBossSpeed")]
    public float BattleMainEnemySpeedLowerThanOursPercent { get; private set; }
    [JsonProperty("directMovinTime")]
    public float BattleMainEnemyNavigationModeRandomCourseDuration { get; private set; }
    [JsonProperty("followTime")]
    public float BattleMainEnemyNavigationModeAttackDuration { get; private set; }
    [JsonProperty("addAlfaEnergyWithHit")]
    [JsonConverter(typeof(NumberedArrayJsonConverter<float[]>))]
    private float[][] battleAlphaEnergyIncreaseOnHit;
    /// <summary>
    /// Built from the first two values of the first numbered array entry, with a new range on every
    /// read.
    /// </summary>
    public RandomRange BattleAlphaEnergyIncreaseOnHit { get { return new RandomRange(this.battleAlphaEnergyIncreaseOnHit[0][0], this.battleAlphaEnergyIncreaseOnHit[0][1]); } }
    [JsonProperty("addAlfaEnergyWithCrit")]
    [JsonConverter(typeof(NumberedArrayJsonConverter<float[]>))]
    private float[][] battleAlphaEnergyInSphere;
    /// <summary>
    /// Read from the addAlfaEnergyWithCrit key and built the same way as the hit range.
    /// </summary>
    public RandomRange BattleAlphaEnergyInSphere { get { return new RandomRange(this.battleAlphaEnergyInSphere[0][0], this.battleAlphaEnergyInSphere[0][1]); } }
    [JsonProperty("music")]
    public JArray listMusic { get; private set; }
    [JsonProperty("numBallLightning")]
    [JsonConverter(typeof(RandomRangeJsonConverter))]
    public RandomRange EnergySpheresSpawnCount { get; private set; }
    [JsonProperty("lifetimeBallLightning")]
    [JsonConverter(typeof(RandomRangeJsonConverter))]
    public RandomRange EnergySpheresLifetime { get; private set; }
    [JsonProperty("speedBallLightning")]
    [JsonConverter(typeof(RandomRangeJsonConverter))]
    public RandomRange EnergySpheresSpeed { get; private set; }
    [JsonProperty("activationConditionForComb")]
    [JsonConverter(typeof(ConditionJsonConverter))]
    public Conditions.Condition ComboDisplayCondition { get; private set; }
    [JsonProperty("activationConditionForModule")]
    [JsonConverter(typeof(ConditionJsonConverter))]
    public Conditions.Condition ModulesDisplayCondition { get; private set; }
    [JsonProperty("activationConditionForBall")]
    [JsonConverter(typeof(ConditionJsonConverter))]
    public Conditions.Condition EnergySpheresAppearCondition { get; private set; }
    [JsonProperty("reduceSpeed")]
    public float BattleSpeedDecreasePercent { get; private set; }
    [JsonProperty("roketSpeed")]
    public float RocketSpeedGreaterPercent { get; private set; }
    [JsonProperty("torpedoSpeed")]
    public float TorpedoSpeedGreaterPercent { get; private set; }
    [JsonProperty("playerTurnDuration")]
    public float BattlePlayerPhaseDuration { get; private set; }
    /// <summary>
    /// Nullable, so a missing key leaves no default attack.
    /// </summary>
    [JsonProperty("defaultAttack")]
    public AbilityTypes? DefaultAttack { get; private set; }
    [JsonProperty("powerCapacity")]
    public float MaxEnergy { get; private set; }
    [JsonProperty("addRegenTimePercentAfterDeath")]
    public float RegenTimeAfterDeathAddPercent { get; private set; }
    [JsonProperty("fleetForBallLightning")]
    public int FleetIDForTutorialEnergySphere { get; private set; }
    [JsonProperty("defaultIconForComb")]
    public string UnknownComboIcon { get; private set; }
    

    
    
    /// <summary>
    /// This value and the two below are constants that are not read from JSON, so changing them
    /// takes a code change.
    /// </summary>
    public float AgilityPointsPerPercent { get { return 10; } }
    
    public float CritPointsPerPercent { get { return 10; } }
    
    /// <summary>
    /// Fixed multiplier of 2 for critical damage.
    /// </summary>
    public float CriticalDamageMultiplier { get { return 2f; } }
}
