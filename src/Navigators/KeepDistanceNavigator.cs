/*
 * Makes a ship keep a distance band around a BattleShip target. It flees when closer than runDist
 * and, unless isExternalOpen is set, closes in when farther than chaseDist. It reports inactive
 * between the two distances. Changes of activity are held back by switchCooldown, measured on
 * SpaceTime.time. Move fills the CourseNavigator's needed course, speed and accelerations, then
 * lets base.Move steer.
 */
using UnityEngine;

namespace Navigators
{
    internal class KeepDistanceNavigator : CourseNavigator
    {
        public KeepDistanceNavigator(
            NavigationBase nav,
            int priority,
            float switchCooldown,
            NavigationBase target,
            bool isExternalOpen = false,
            float? runDist = null,
            float? chaseDist = null)
            : base(nav, priority)
        {
            this.isExternalOpen = isExternalOpen;
            this.switchCooldown = switchCooldown;
            this.target = target;
            this.runDist = runDist;
            this.chaseDist = chaseDist;
            // When a distance is omitted, the target's own attacker distances are read, so the
            // target must be a BattleShip in that case.
            if (!this.runDist.HasValue)
            {
                this.runDist = (target as BattleShip).AttackerRunDist;
            }
            if (!this.chaseDist.HasValue)
            {
                this.chaseDist = (target as BattleShip).AttackerChaseDist;
            }
        }

        private bool oldActive;
        private bool isExternalOpen;
        private float switchCooldown;
        /// <summary>
        /// Starting far in the past lets the first change of state pass the cooldown test at once.
        /// </summary>
        private float lastActiveChanged = -float.MaxValue;
        private NavigationBase target;
        private float? runDist;
        private float? chaseDist;

        public override bool IsActive
        {
            get
            {
                var parsedTarget = target as BattleShip;
                if (parsedTarget.IsNullOrDead())
                {
                    return false;
                }
                // Squared distances avoid a square root; a runDist of 50 compares against 2500.
                var curDist = (nav.Position - parsedTarget.Position).sqrMagnitude;
                var newActive = false;
                // The chase test comes first. If both limits match, the result is the same, since
                // either sets newActive.
                if (this.isExternalOpen == false && this.chaseDist != null &&
                    curDist > this.chaseDist * this.chaseDist)
                {
                    newActive = true;
                }
                else if (this.runDist != null && curDist < this.runDist * this.runDist)
                {
                    newActive = true;
                }
                // With cooldown 2 and a change at time 10, a new state seen at 11 is ignored and
                // the old one is returned; at 12.5 it is accepted.
                if (newActive != oldActive && SpaceTime.time - lastActiveChanged > switchCooldown)
                {
                    oldActive = newActive;
                    lastActiveChanged = SpaceTime.time;
                }
                return oldActive;
            }
        }

        public override void Move(float dt)
        {
            var parsedTarget = target as BattleShip;
            // Points away from the target by default and is reversed only when beyond chaseDist,
            // so the ship runs when close and chases when far.
            neededCourse = (nav.Position - parsedTarget.Position).normalized;
            if (this.isExternalOpen == false && this.chaseDist != null &&
                (nav.Position - parsedTarget.Position).sqrMagnitude > this.chaseDist * this.chaseDist)
            {
                neededCourse = -neededCourse;
            }
            neededSpeed = nav.SustainedSpeed;
            angularAcc = nav.AngularAcceleration;
            // Above sustained speed it brakes with ten times the normal linear acceleration.
            if (nav.SpeedMagnitude > neededSpeed)
            {
                linearAcc = nav.LinearAcceleration * 10;
            }
            else
            {
                linearAcc = nav.LinearAcceleration;
            }

            base.Move(dt);
        }
    }
}
