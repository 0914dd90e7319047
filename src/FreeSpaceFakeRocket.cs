/*
 * Homing rocket aimed at a fleet. Each frame it does nothing once dead, and it falls back to base
 * flight after losing its target or when the target dies. It detonates when the target lies within
 * DetonateDistance of the segment travelled since the last step.
 */
using UnityEngine;

public class FreeSpaceFakeRocket : BattleRocket
{
    public NewFreeSpaceFleet Target { get; set; }

    override internal Vector3 TargetPosition { get { return Target.transform.position; } }
    override internal Vector3 TargetSpeed { get { return Target == null ? Vector3.zero : Target.Speed; } }

    public override void Update()
    {
        if (isDead)
        {
            return;
        }

        if (isLostTarget)
        {
            base.Update();
            return;
        }

        if (!this.Target.IsAlive)
        {
            this.LoseTarget();
            base.Update();

            return;
        }

        if (Useful.IsPointNearSegment(transform.position, lastStepPosition, TargetPosition, this.DetonateDistance))
        {
            Detonate(true, Vector3.zero);
        }
        else
        {
            base.Update();
        }
    }
}
