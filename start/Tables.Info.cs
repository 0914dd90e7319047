// The host's tables for the small modal windows that tell of something: the message box (a warning closed by OK), an
// item's and a ship's info with the ship's characteristic rows, and a complex event's task info (see Tables.cs and
// Program.Build for the form of a line).
public static partial class Program
{
    // prefab path: its root's components; its children
    static readonly string[] InfoPrefabs =
    {
        "Prefabs/UI/Common/MessageBox: MessageBox*, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; OKButton: UIComplexImageButton+, BoxCollider; CancelButton: UIComplexImageButton+, BoxCollider; globalCollision: UIInteractiveCollision, BoxCollider; Shade: UITexture*",
        "Prefabs/UI/Common/ItemInfoWindow: ItemInfoWindow*, UIAnchor; Equipment: UIEquipmentButton+4x6, BoxCollider; Equipment/Contents; Equipment/Contents/Background: UISprite; Equipment/Contents/Overlay: UISprite; Equipment/Contents/Icon: UISprite; Equipment/Contents/Plate: UISprite; Equipment/PrimaryIconsAtlas: UIAtlas; CloseButton: UIComplexImageButton+, BoxCollider; OKButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+, BoxCollider; globalCollision: UIInteractiveCollision, BoxCollider; Image: UITexture*; Shade: UITexture*",
        "Prefabs/UI/Common/ShipInfoWindow: ShipInfoWindow*, UIAnchor; Equipment: UIEquipmentButton+4x6, BoxCollider; Equipment/Contents; Equipment/Contents/Background: UISprite; Equipment/Contents/Overlay: UISprite; Equipment/Contents/Icon: UISprite; Equipment/Contents/Plate: UISprite; Equipment/PrimaryIconsAtlas: UIAtlas; CloseButton: UIComplexImageButton+, BoxCollider; OKButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+, BoxCollider; ShipInfoTable: UITable; globalCollision: UIInteractiveCollision, BoxCollider; Image: UITexture*; Shade: UITexture*",
        "Prefabs/UI/Fitting/HangarCharacteristic: UIEquipmentFeature*",
        "Prefabs/UI/Events/EventInfoWindow: EventInfoWindow*, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; ShowButton: UIComplexImageButton+, BoxCollider; GlobalCollision: UIInteractiveCollision, BoxCollider; Shade: UITexture*",
    };
}
