/*
 * Support drone AI: 1.5 seconds after its master makes its phase move, it heals the master by the
 * item's HPRestore, plays a shooting effect at it and marks its own move. The timer works as in
 * DroneAttackAI: null means waiting, and MaxValue blocks repeats until the master's flag clears.
 */
using UnityEngine;

class DroneLogisticsAI : ShipAI
{
    private Items.DroneLogistics droneItem;

    public DroneLogisticsAI(BattleShip bs, Items.DroneLogistics droneItem) : base(bs)
    {
        this.droneItem = droneItem;
    }

    private float? masterMadePhaseMoveTime;

    public override void Update()
    {
        if (masterMadePhaseMoveTime == null) 
        {
            if (Ship.DroneMaster.MadePhaseMove)
            {
                masterMadePhaseMoveTime = SpaceTime.time;
            }
        }

        if (!Ship.DroneMaster.MadePhaseMove)
        {
            masterMadePhaseMoveTime = null;
        }
        else if (masterMadePhaseMoveTime + 1.5f is float nextEventTime && SpaceTime.time > nextEventTime)
        {
            Ship.DroneMaster.Ship.RestoreStructure(droneItem.HPRestore);
            Ship.Context.VisualShip.ShootAsteroid(Ship.DroneMaster, 1, 0, new BattleActions.ManualAction("", () => { }), 0.0f, 0.0f);
            // Stops the effect after 1.5 seconds, but only if the drone and its visuals still
            // exist by then.
            new Async().Wait(1.5f).Do(() => { if (Ship != null && Ship.Context != null && Ship.Context.VisualShip != null) Ship.Context.VisualShip.StopShootingAndClearEffects(); }).Run();
            Ship.MadePhaseMove = true;
            masterMadePhaseMoveTime = float.MaxValue;
        }

        base.Update();
    }
}
