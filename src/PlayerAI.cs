/*
 * Player ship AI: keeps a target on the first enemy, even outside the player turn, and runs base
 * behavior only while the player can act.
 */
using System.Linq;

public class PlayerAI : ShipAI 
{
    public PlayerAI(BattleShip ship) : base(ship) 
    {
    }

    public override void Update()
    {
        if (Ship.Target.IsNullOrDead())
        {
            Ship.Target = BattleInstance.S.EnemyShips.FirstOrDefault();
        }
        if (!BattleInstance.S.CanPlayerAct) 
        {
            return;
        }
        base.Update();
    }
}
