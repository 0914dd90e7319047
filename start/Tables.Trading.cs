// The trading windows that an exchange row and the fitting's offer to buy an item at another station open: the demand
// window (the other stations' demand or bids for a commodity, one row a station) and the advisor's box that offers the
// flight to that station (see Program.Build for the form of a line).
public static partial class Program
{
    // prefab path: its root's components; its children
    static readonly string[] TradingPrefabs =
    {
        "Prefabs/UI/Trading/DemandWindow: DemandWindow*, UIPanel, UIAnchor; OverlayCamera: Camera, UICamera, UIPanel; CloseButton: UIComplexImageButton+, BoxCollider; OkButton: UIComplexImageButton+, BoxCollider; StationsTable: UITable",
        "Prefabs/UI/Trading/StationDemand: UIStationDemand*",
        "Prefabs/UI/Common/AdvisorBox: AdvisorBox*; Anchor: UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+2, BoxCollider; globalCollision: UIInteractiveCollision, BoxCollider",
    };
}
