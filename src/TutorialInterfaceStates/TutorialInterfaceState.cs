/*
 * Tutorial interface states that restrict selection: one permits only a given fleet template, the
 * other holds a specific battle ship.
 */
using Newtonsoft.Json;

namespace TutorialInterfaceStates
{
    /// <summary>
    /// Нельзя выбрать корабль, кроме указанного ID.
    /// </summary>
    public class CanSelectFleetState : TutorialInterfaceState
    {
        /// <summary>
        /// Sets no state and leaves FleetTemplateID at zero unless deserialization fills it.
        /// </summary>
        public CanSelectFleetState() { }

        public CanSelectFleetState(int fleetId) : base(States.CanSelectFleet)
        {
            FleetTemplateID = fleetId;
        }

        [JsonProperty]
        public int FleetTemplateID { get; private set; }
    }

    public class CanSelectBattleShipState : TutorialInterfaceState
    {
        public CanSelectBattleShipState(BattleShip ship) : base(States.CanSelectBattleShip)
        {
            this.Ship = ship;
        }

        public BattleShip Ship { get; private set; }
    }
}
