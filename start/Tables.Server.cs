// The arena's assets: the PvP windows that the arena's path loads (the PvP window and its list item, the wait window
// over it while the arena's data comes, the opponent search and the battle's result), blank otherwise.
public static partial class Program
{
    static readonly string[] ServerPrefabs =
    {
        "Prefabs/UI/PVP/PVPWindow: PVPWindow*; Anchor: UIAnchor; PlayersList: UIVirtualList*, UIPanel, BoxCollider; ActionButton: UIComplexImageButton+, BoxCollider",
        "Prefabs/UI/PVP/PVPListItem: UIComplexImageButton*, CustomBoxCollider",
        "Prefabs/UI/Common/WaitWindow: WaitWindow*; Anchor: UIAnchor; ActionButton: UIComplexImageButton+1x2, BoxCollider",
        "Prefabs/UI/PVP/PVPMatchMakingWindow: PVPMatchMakingWindow*; Anchor: UIAnchor; FightButton: UIComplexImageButton+, BoxCollider",
        "Prefabs/UI/PVP/PVPResultsWindow: PVPResultsWindow*; Anchor: UIAnchor; OkButton: UIComplexImageButton+, BoxCollider",
    };
}
