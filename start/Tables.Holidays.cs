// The holiday events' windows (the Halloween and thanksgiving event window with its reward buttons, and the window
// that asks the event's items before a fleet is attacked or an asteroid mined) as the start program's tables (see
// Program.Build for the form of a line).
public static partial class Program
{
    // prefab path: its root's components; its children
    static readonly string[] HolidaysPrefabs =
    {
        "Prefabs/UI/Actions/HalloweenActionWindow: HalloweenActionWindow*, UIPanel, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+1x2, BoxCollider; BackgroundImage: UITexture*; PersonaImage: UITexture*; Shade: UITexture*",
        "Prefabs/UI/Actions/HalloweenEquipmentRewardButton: UIHalloweenEquipmentButton+4x6, BoxCollider; Contents; Contents/Background: UISprite; Contents/Overlay: UISprite; Contents/Icon: UISprite; Contents/Plate: UISprite; PrimaryIconsAtlas: UIAtlas; CompletionIcon: UISprite",
        "Prefabs/UI/Events/DevourerEventWindow: DevourerEventWindow*, UIPanel, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+, BoxCollider; Shade: UITexture*",
    };
}
