/*
 * Mining tuning data read from JSON, with per-mineral tables whose rows start with the mineral
 * item ID. The constructor publishes each new instance through the static S, so the last one built
 * wins. The lookups pick the one matching row and turn its integers into ranges.
 */
using System.Linq;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class MiningSettings
{
    [JsonProperty("shrinkSpeed")]
    public int ShrinkSpeed { get; private set; }
    [JsonProperty("speedDrill")]
    private int[][] ScannerSpeed;
    [JsonProperty("areaSize")]
    private int[][] ZoneWidth;
    [JsonProperty("speedDebris")]
    private int[][] FragmentSpeed;
    [JsonConverter(typeof(RandomRangeJsonConverter))]
    [JsonProperty("rotateDebris")]
    public RandomRange FragmentRotateSpeed { get; private set; }
    [JsonProperty("playerTurnDuration")]
    public float TurnDuration { get; private set; }

    public class Range
    {
        public float Step;
        public float Initial;
    }
    /// <summary>
    /// Assigned in the constructor, so it stays null until a settings object has been created.
    /// </summary>
    public static MiningSettings S { get; private set; }

    public MiningSettings()
    {
        S = this;
    }

    public RandomRange GetFragmentSpeed(int mineralItemId)
    {
        // Single throws when no row, or more than one row, has this mineral ID; row layout is [id,
        // min, max].
        var data = FragmentSpeed.Single(a => a[0] == mineralItemId);
        return new RandomRange(data[1], data[2]);
    }

    

    public Range GetScannerSpeed(int mineralItemId)
    {
        var round = ScannerSpeed.Single(a => a[0] == mineralItemId);
        // Values are stored as hundredths: a row [id, 150, 25] gives Initial 1.5 and Step 0.25.
        return new Range{Initial = round[1]*0.01f, Step = round[2]*0.01f};
    }

    public Range GetZoneWidth(int mineralItemId)
    {
        // Same hundredths scaling and single-match rule as GetScannerSpeed.
        var round = ZoneWidth.Single(a => a[0] == mineralItemId);
        return new Range { Initial = round[1] * 0.01f, Step = round[2] * 0.01f };
    }
}
