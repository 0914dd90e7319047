// The host's tables: the scenes that the code loads and the prefabs that it loads on a job's path, as Unity's
// assets would hold them: the GameObjects with the project's own components and the references that the code
// reads, blank otherwise. One line a scene object or a prefab (see Program.Build for the form of a line).
public static partial class Program
{
    // scene name, then its objects
    static readonly string[][] Scenes =
    {
        new[] { "start", "StartGame: StartGame" },
        new[] { "VizIntro", "UI Root: UIRoot, AudioSource; SoundObjectForUI: AudioSource; UI Camera: Camera, UICamera", "Intro: IntroModeController*; SkipButton: UIComplexImageButton+, BoxCollider; frame: Animation, clip=1; frame: Animation, clip=1" },
        new[] { "init", "UI Root: UIRoot, AudioSource, DontDestroyThisOnLoad; SoundObjectForUI: AudioSource; Overlay Camera: Camera, cullingMask=262144, UICamera; UI Camera: Camera, UICamera", "PlayerContext: PlayerContext, DontDestroyThisOnLoad", "Server: WSrvClient, WServerThread, DontDestroyThisOnLoad", "Gestures: Gestures, DontDestroyThisOnLoad" },
        new[] { "loading", "Loader: FreeSpaceLoader" },
        new[] { "fsp_base", "FreeSpaceLevel: FreeSpaceLevel; freeSpaceObjects", "EffectManager: EffectManager", "Main Camera: Transform, localEulerAngles=60 0 0, Camera, FreeSpaceCamera, enabled=false, ActionScreenCamera*, initialDistance=1500, freeSpaceMinDistance=500, freeSpaceMaxDistance=3000, SpeedK=10, MaxSpeed=2000; Listener: AudioListener", "Environment: EnvironmentParams", "Sound: SoundManager, AudioSource" },
    };

    // prefab path: its root's components; its children
    static readonly string[] Prefabs =
    {
    };
}
