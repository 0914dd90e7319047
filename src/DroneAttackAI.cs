/*
 * Drone AI that copies its master's target and, 1.5 seconds after the master makes its phase move,
 * uses one weighted-random NPC ability and marks its own move.
 */
using System;
using System.Linq;

class DroneAttackAI : ShipAI
{
    public DroneAttackAI(BattleShip bs) : base(bs)
    {
    }

    private float? masterMadePhaseMoveTime;

    public override void Update()
    {
        Ship.Target = Ship.DroneMaster.Target;
        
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
            if (Ship.Context.Ship.NPCAbilities.Count > 0) 
            {
                var abCh = Useful.WeightedRandom(Ship.Context.Ship.NPCAbilities, a => a.Chance);
                // Single requires exactly one ability of the chosen type.
                var ab = Ship.Context.Abilities.Single(a => a.I.Type == abCh.Ability);
                if (ab.CanUse())
                {
                    ab.Use();
                }
            }
            Ship.MadePhaseMove = true;
            masterMadePhaseMoveTime = float.MaxValue;
        }

        base.Update();
    }
}
