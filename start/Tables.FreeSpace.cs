// The host's tables for free space and the galaxy map: the prefabs that the level, its objects, the hyper jump and the
// galaxy map load (see Program.Build). A target frame has its three looks (select, deselect, default), each an
// animated child. The galaxy view holds the areas' planets around their star, each with a collider for the taps, and
// its camera looking down on them.
using System.Linq;

public static partial class Program
{
    static readonly string[] FreeSpacePrefabs = new[]
    {
        "Prefabs/Asteroids/Asteroid: AsteroidParam*; Model: MeshRenderer, BoxCollider",
        "Prefabs/Containers/Container: MeshRenderer, BoxCollider",
        "Prefabs/Stations/Station: MeshRenderer, BoxCollider",
        "Prefabs/Ships/PatrolShip: ShipParams; model: MeshRenderer",
        "Prefabs/FX/SpaceShip/Space/FX_HyperDrive_MainShip_In: ; ShipAttach",
        "Prefabs/FX/SpaceShip/Space/FX_HyperDrive_MainShip_Out: ; AnimObject",
        "Prefabs/UI/Common/DialogWindow: DialogWindow, UIAnchor",
        "Prefabs/UI/FreeSpace/DialogPanel: UIDialogPanel*; InteractiveCollision: UIInteractiveCollision, BoxCollider; DefaultButton: UIComplexImageButton+, BoxCollider; AdditionalButton: UIComplexImageButton+, BoxCollider",
        "Prefabs/UI/Galaxy/GalaxyWindowUI: GalaxyWindow*, UIPanel, UIAnchor; FlyButton: UIComplexImageButton+3x3, BoxCollider; OverlayCamera: Camera, cullingMask=262144, UICamera; OverlayCamera/Panel: UIPanel",
        "Prefabs/UI/Galaxy/GalaxyView: GalaxyView, BackgroundMaterial=GalaxyBackground; Stars; Stars/Star1: GalaxyStarView, LocationID=1; " +
            "Stars/Star1/Planet1: Transform, localPosition=-300 0 0, GalaxyPlanetView, LocationID=1, BoxCollider, size=100 100 100; " +
            "Stars/Star1/Planet2: Transform, localPosition=300 0 0, GalaxyPlanetView, LocationID=2, BoxCollider, size=100 100 100; " +
            "NearArea: BoxCollider, enabled=false; FarArea: BoxCollider, enabled=false; " +
            "Camera: Transform, localEulerAngles=90 0 0, Camera, GalaxyCamera, galaxyView=., NearArea=NearArea, FarArea=FarArea",
        "Prefabs/UI/Galaxy/GalaxyStarLabel: UIGalaxyLabel*",
        "Prefabs/Galaxy/GalaxyLink: MeshRenderer",
        "Prefabs/Galaxy/GalaxyLink_Green: MeshRenderer",
        "Prefabs/Galaxy/GalaxyLink_Red: MeshRenderer",
        "Prefabs/UI/FreeSpace/FrameIndicator: UIFrameIndicator*; Health: UICustomProgressBar*, foreground=Health/Foreground; Health/Foreground; TempActionButton: UIActionButton+1x8, BoxCollider",
    }.Concat(new[] { "Frendly", "FrendlyTalk", "Dock", "Farm", "Hostile", "HostileSelect", "Case", "CaseSelect" }.Select(a => "Frame_" + a)
        .Concat(new[] { "Friendly", "FriendlySelect", "Hostile", "HostileSelect" }.Select(a => "FrameGalaxy_" + a))
        .Concat(new[] { "Case", "CaseSelect", "Dock", "Farm", "Frendly", "FrendlyTalk", "Hostile", "HostileSelect" }.Select(a => "FrameMiniMap_" + a))
        .Select(a => "Prefabs/FX/Interface/Frame/FX_" + a + ": ; Look_select; Look_select/On: Animation, clip=0.3; Look_deselect; Look_deselect/Off: Animation, clip=0.3; " +
            "Look_default; Look_default/Default: Animation, clip=1; Look_default/Default/Particles")).ToArray();
}
