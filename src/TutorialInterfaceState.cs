using Newtonsoft.Json;

/// <summary>
/// What the player may do during the current tutorial step; PlayerContext keeps it and saves it.
/// Steps that need more data derive from it (TutorialInterfaceStates.CanSelectFleetState,
/// CanSelectBattleShipState).
/// Only JsonProperty members are saved, in subclasses too.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class TutorialInterfaceState
{
    /// <summary>
    /// None, NoConstraints, NoTutorial and ReadyToGo are one value, the default: no tutorial
    /// limits. The unlockInterface action sets NoTutorial, while movement checks ReadyToGo, battle
    /// clicks None and free space clicks NoConstraints, so all four must mean the same.
    /// </summary>
    public enum States
    {
        None = 0,
        NoConstraints = None,
        NoTutorial = None,
        ReadyToGo = None,
        CantDoAnything = 1,
        CanDoAnythingExceptInterface = 2,
        CanSelectFleet = 3,
        CanSelectBattleShip = 4,
        CanGatherContainers = 5,
        CanGatherLoot = 6,
        CanGatherMinerals = 7,
        CanClickOnEnergySphere = 8
    }

    /// <summary>
    /// For deserialization; State then comes from its JsonProperty.
    /// </summary>
    public TutorialInterfaceState()
    {
    }

    public TutorialInterfaceState(States state)
    {
        State = state;
    }

    [JsonProperty]
    public States State { get; private set; }

    /// <summary>
    /// Any tutorial limit locks the interface: only the buttons registered for the tutorial work.
    /// </summary>
    public bool IsInterfaceLocked
    {
        get { return State != States.None; }
    }
}
