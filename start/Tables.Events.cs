// The host's tables for quests, events, contracts, the tutorial, cinematics, the persona, settings and legal
// windows, the screenshot window and the free-space editor (see Tables.cs and Program.Build for the form of a line).
public static partial class Program
{
    // prefab path: its root's components; its children
    static readonly string[] EventsPrefabs =
    {
        "Prefabs/FSP_Camera: Camera, Starfield, FreeSpaceCamera, ActionScreenCamera",
        "Prefabs/Plane: MeshRenderer",
        "Prefabs/FSEditorCell: MeshRenderer",
        "Prefabs/FSEditorCellText: TextMesh",
    };
}
