using System.IO;
using Newtonsoft.Json;

/// <summary>
/// The player's settings. A new instance becomes S; it starts from the defaults of the options
/// data (GameSettingsData.S, filled before it is made) and then from the player's saved settings
/// file, if there is one. Save writes the file.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class GameSettings
{
    private const string FileName = "settings.txt";

    public static GameSettings S { get; private set; }

    [JsonProperty("musicVolume")]
    public float MusicVolume { get; set; }
    [JsonProperty("effectsVolume")]
    public float EffectsVolume { get; set; }
    [JsonProperty("uiVolume")]
    public float UIVolume { get; set; }
    [JsonProperty("autoSpeedUp")]
    public bool isAutoSpeedUp { get; set; }
    [JsonProperty("autoContractsTracking")]
    public bool isAutoContractsTracking { get; set; }
    [JsonProperty("alwaysPlayIntro")]
    public bool isAlwaysPlayIntro { get; set; }

    public GameSettings()
    {
        S = this;
        var defaults = GameSettingsData.S;
        if (defaults != null)
        {
            MusicVolume = defaults.MusicVolume;
            EffectsVolume = defaults.SoundVolume;
            UIVolume = defaults.UIVolume;
        }
        string path = FilePath;
        if (File.Exists(path))
            JsonConvert.PopulateObject(File.ReadAllText(path), this);
    }

    private static string FilePath { get { return Useful.GetSavePath() + FileName; } }

    public void Save()
    {
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(this));
    }
}
