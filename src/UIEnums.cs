/*
 * Defines UI enums for marker arrows, game screens, sale icons, shop tags, target phases, tutorial
 * arrow and shade styles, music contexts and render layers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public enum ArrowType
{
    PASSIVE_FLEET,
    AGGRESSIVE_FLEET,
    BOSS,
    ALLIED_FLEET,
    ASTEROID,
    CONTAINER,
    ANOMALY,
    PLANET_OR_STATION,
    SPACE_OBJECT,
    QUEST
}

public enum GameScreen
{
    Transition,
    FreeSpace,
    Battle,
    Mining,
    Station
}

public enum SaleActionIconTypes
{
    Action,
    Persona,
    Level
}

public enum ShopItemTags
{
    New,
    Sale,
    Hit,
    Hot,
    BestBuy,
    TopSale,
    FriendsBuy,
    None
}

public enum TargetPhaseType
{
    FLEET_ENEMY,
    FLEET_FRIENDLY,
    SPACE_OBJECT
}

/// <summary>
/// Both tutorial enums use the string converter, so JSON refers to them by member name.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum TutorialArrowDirections
{
    Left,
    Right,
    Top,
    Bottom
}

[JsonConverter(typeof(StringEnumConverter))]
public enum TutorialCircleShades
{
    Middle,
    Small,
    None,
    TopWindow
}

public enum MusicSpace
{
    onBattle,
    onGalacticMap,
    onFreeSpace
}

/// <summary>
/// Layer values are explicit and leave gaps at 13 to 16, 19 and 21, so an int from a gap casts to
/// an unnamed value.
/// </summary>
public enum Layers
{
    FreeSpaceObjects = 8,
    FreeSpaceFields = 9,
    GUI = 10,
    RenderTexture = 11,
    HiddenGUI = 12,
    GUIShip3D = 17,
    GUIOverlay = 18,
    MiningAsteroid = 20,
    GUI2ndOverlay = 22,
    GUI3rdOverlay = 23,
    GUITopShadeOverlay = 24
}
