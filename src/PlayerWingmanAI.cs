/*
 * Wingman AI: retargets the first enemy when its target is missing or dead, then runs base
 * behavior on every call, without turn checks.
 */
using System.Linq;

public class PlayerWingmanAI : ShipAI {

    public enum AIModes
    {
        CoverMe,
        AttackMyTarget,
        Engage
    }
    
    public PlayerWingmanAI(BattleShip ship) : base(ship)
    {
    }

    public AIModes Mode { get; set; }

    public override void Update()
    {
        if (Ship.Target.IsNullOrDead())
        {
            Ship.Target = BattleInstance.S.EnemyShips.FirstOrDefault();
        }

        base.Update();
    }
}
