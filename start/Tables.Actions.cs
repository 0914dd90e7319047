// The sale actions' own windows (the bonus boxes' offer, the in-app offer with its items, the arena tournament's offer
// with its three places) as the start program's tables (see Program.Build for the form of a line); the bank, the fuel
// and social offers' window and the offer's items are the economy's (Tables.Economy.cs).
public static partial class Program
{
    // prefab path: its root's components; its children
    static readonly string[] ActionsPrefabs =
    {
        "Prefabs/UI/Actions/SuperActionWindow: SuperActionWindow*, UIPanel, UIAnchor; BackgroundImage: UITexture*; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+, BoxCollider",
        "Prefabs/UI/Actions/InAppWindow: InAppWindow*, UIPanel, UIAnchor; BackgroundImage: UITexture*; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+1x2, BoxCollider",
        "Prefabs/UI/Actions/PVPActionWindow: PVPActionWindow*, UIPanel, UIAnchor; BackgroundImage: UITexture*; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+, BoxCollider",
    };
}
