// The complex events' windows (the events window with its task items, the adventure action window) as the start
// program's tables (see Program.Build for the form of a line); their reward buttons are the contracts' (Tables.Events.cs).
public static partial class Program
{
    // prefab path: its root's components; its children
    static readonly string[] ComplexEventsPrefabs =
    {
        "Prefabs/UI/Events/EventsWindow: EventsWindow*, EventsWindow+1x2, UIPanel, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+1x2, BoxCollider; TasksTable: UITable; RewardsTable: UITable; Shade: UITexture*",
        "Prefabs/UI/Events/EventTaskItem: EventTaskItem*",
        "Prefabs/UI/Actions/AdventureActionWindow: AdventureActionWindow*, UIPanel, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+, BoxCollider; Shade: UITexture*",
    };
}
