// The economy's windows (fitting and hangar, trading, shop, bank, fuel, sale offers, level and reputation rewards) and
// the scene objects they read, as the start program's tables (see Program.Build for the form of a line).
public static partial class Program
{
    // scene name, then its objects
    static readonly string[][] EconomyScenes =
    {
        new[] { "init", "UISoundPreset: UISoundPreset, DontDestroyThisOnLoad", "TwitterPlugin: TwitterPlugin, DontDestroyThisOnLoad" },
    };

    // prefab path: its root's components; its children
    static readonly string[] EconomyPrefabs =
    {
        "Prefabs/UI/Fitting/FittingUI: FittingModeControler*, UIAnchor",
    };
}
