// The host's tables for free space and the galaxy map: what fsp_base holds besides the level (the taps' gestures, the
// effects' manager) and the prefabs that the level, its objects and the galaxy map load (see Program.Build).
public static partial class Program
{
    static readonly string[][] FreeSpaceScenes =
    {
        new[] { "fsp_base", "Gestures: Gestures", "EffectManager: EffectManager" },
    };

    static readonly string[] FreeSpacePrefabs =
    {
        "Prefabs/Asteroids/Asteroid: AsteroidParam; Model: MeshRenderer, BoxCollider",
        "Prefabs/Containers/Container: MeshRenderer, BoxCollider",
        "Prefabs/Stations/Station: MeshRenderer, BoxCollider",
        "Prefabs/Ships/PatrolShip: ShipParams; model: MeshRenderer",
    };
}
