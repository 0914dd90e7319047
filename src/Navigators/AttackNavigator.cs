using UnityEngine;

namespace Navigators
{
    /// <summary>
    /// Makes attack runs on the ship's target (nav.BaseTarget): flies at it until closer than
    /// minDist, then flies on past it and away until farther than maxDist, then turns back for
    /// the next run. Inactive while there is no live target.
    /// </summary>
    internal class AttackNavigator : CourseNavigator
    {
        private bool isBattle;
        private float minDist;
        private float maxDist;
        private float? speed;
        private bool isRetreating;

        /// <summary>
        /// In battle (isBattle) a zero distance is taken from a BattleShip target, as its
        /// AttackerRunDist and AttackerChaseDist. A missing speed means the ship's sustained speed.
        /// </summary>
        public AttackNavigator(NavigationBase nav, int priority, bool isBattle,
            float minDist, float maxDist, float? speed)
            : base(nav, priority)
        {
            this.isBattle = isBattle;
            this.minDist = minDist;
            this.maxDist = maxDist;
            this.speed = speed;
        }

        public override bool IsActive
        {
            get
            {
                NavigationBase target = nav.BaseTarget;
                if (target == null)
                {
                    return false;
                }
                BattleShip battleTarget = target as BattleShip;
                return battleTarget == null || !battleTarget.IsDead;
            }
        }

        public override void Move(float dt)
        {
            NavigationBase target = nav.BaseTarget;
            float runDist = minDist;
            float chaseDist = maxDist;
            BattleShip battleTarget = target as BattleShip;
            if (isBattle && battleTarget != null)
            {
                if (runDist == 0)
                {
                    runDist = battleTarget.AttackerRunDist;
                }
                if (chaseDist == 0)
                {
                    chaseDist = battleTarget.AttackerChaseDist;
                }
            }

            Vector2 toTarget = target.Position - nav.Position;
            float sqrDist = toTarget.sqrMagnitude;
            if (isRetreating && sqrDist > chaseDist * chaseDist)
            {
                isRetreating = false;
            }
            else if (!isRetreating && sqrDist < runDist * runDist)
            {
                isRetreating = true;
            }

            if (isRetreating)
            {
                // Flies away from the target until it is far enough to turn for the next run.
                neededCourse = sqrDist > 0 ? -toTarget.normalized : nav.Course;
            }
            else
            {
                neededCourse = sqrDist > 0 ? toTarget.normalized : nav.Course;
            }

            neededSpeed = speed ?? nav.SustainedSpeed;
            angularAcc = nav.AngularAcceleration;
            // Above the wanted speed the ship brakes ten times harder, as the other navigators do.
            linearAcc = nav.SpeedMagnitude > neededSpeed ? nav.LinearAcceleration * 10 : nav.LinearAcceleration;

            base.Move(dt);
        }
    }
}
