// The host's tables: the scenes that the code loads and the prefabs that it loads on a job's path, as Unity's
// assets would hold them: the GameObjects with the project's own components and the references that the code
// reads, blank otherwise. One line a scene object or a prefab (see Program.Build for the form of a line).
public static partial class Program
{
    // scene name, then its objects
    static readonly string[][] Scenes =
    {
        new[] { "start", "StartGame: StartGame" },
        new[] { "VizIntro", "UI Root: UIRoot, AudioSource; SoundObjectForUI: AudioSource", "UI Camera: Camera, UICamera", "Intro: IntroModeController" },
        new[] { "init", "UI Root: UIRoot, AudioSource, DontDestroyThisOnLoad; SoundObjectForUI: AudioSource; UI Camera: Camera, UICamera", "PlayerContext: PlayerContext, DontDestroyThisOnLoad", "Server: WSrvClient, WServerThread, DontDestroyThisOnLoad" },
        new[] { "loading", "Loader: FreeSpaceLoader" },
        new[] { "fsp_base", "FreeSpaceLevel: FreeSpaceLevel; freeSpaceObjects", "Main Camera: Camera, FreeSpaceCamera, enabled=false, ActionScreenCamera*; Listener: AudioListener", "Environment: EnvironmentParams", "Sound: SoundManager, AudioSource" },
        new[] { "battle", "Battle: BattleInstance, BattleModeController", "Main Camera: Camera" },
        new[] { "arena", "Battle: BattleInstance, BattleModeController", "Main Camera: Camera" },
        new[] { "mining", "Mining: MiningInstance", "Main Camera: Camera" },
    };

    // prefab path: its root's components; its children
    static readonly string[] Prefabs =
    {
    };
}
