/*
 * Keeps a wingman at a slot fixed in the leader's frame: position.y along the leader's course and
 * position.x along its orthogonal. Each Move chooses a needed course and speed, then passes them
 * to base.Move. If far slower than the leader, it speeds up along its own course. Near the slot it
 * matches the leader. Otherwise it either slows behind the slot or heads for it at catch-up speed.
 * Init snaps the wingman into the slot.
 */
using UnityEngine;

namespace Navigators
{
    internal class WingmanFreeSpaceNavigator : CourseNavigator
    {
        private float modeSwitchCooldown;
        private readonly float positionPrecision = 10f;
        private Vector2 position;
        public float SlowdownDist = 100f;
        public float CatchupSpeedMultiplier = 1.5f;
        public float SlowdownSpeedMultiplier = 0.5f;
        private float turnRadius;
        private NavigationBase leader;

        public WingmanFreeSpaceNavigator(
            NavigationBase wingman,
            NavigationBase leader,
            Vector2 position,
            int priority)
            : base(wingman, priority)
        {
            IsActive = true;
            this.position = position;
            this.leader = leader;
            // The leader's turn radius at sustained speed. A speed of 20 with angular acceleration
            // 40 gives 10.
            turnRadius = leader.SustainedSpeed * leader.SustainedSpeed / leader.AngularAcceleration;
            this.linearAcc = nav.LinearAcceleration;
        }

        public override void Move(float dt)
        {
            // Below half the leader's speed, turning is nearly stopped and the wingman only
            // accelerates toward the leader's speed.
            if (nav.SpeedMagnitude < leader.SpeedMagnitude * this.SlowdownSpeedMultiplier)
            {
                angularAcc = 1f;
                neededSpeed = leader.SpeedMagnitude;
                neededCourse = nav.Course;
                base.Move(dt);
                return;
            }
            // Scales turning so the wingman's turn radius matches the leader's; at speed 30
            // against radius 10 this is 90.
            angularAcc = nav.SpeedMagnitude * nav.SpeedMagnitude / turnRadius;
            var target = leader.Position + leader.Course * position.y + leader.Course.GetOrthogonal() * position.x;
            if ((target - nav.Position).sqrMagnitude < this.positionPrecision * this.positionPrecision)
            {
                this.neededSpeed = leader.SpeedMagnitude;
                this.neededCourse = leader.Course;
            }
            else if (this.modeSwitchCooldown <= 0.0f)
            {
                // A negative dot product means the slot lies behind along the leader's course;
                // within SlowdownDist the wingman cruises at half the leader's speed to let it
                // come back.
                if (Vector2.Dot((target - nav.Position).normalized, leader.Course) < 0.0f &&
                    (target - nav.Position).sqrMagnitude < SlowdownDist * SlowdownDist)
                {
                    neededCourse = leader.Course;
                    this.neededSpeed = leader.SpeedMagnitude * this.SlowdownSpeedMultiplier;
                    // Holds the chosen mode for half a second so it does not flip every frame.
                    this.modeSwitchCooldown = 0.5f;
                }
                else
                {
                    neededCourse = (target - nav.Position).normalized;
                    this.neededSpeed = leader.SpeedMagnitude * this.CatchupSpeedMultiplier;
                    this.modeSwitchCooldown = 0.5f;
                }
            }
            else
            {
                // While the cooldown runs, the previous needed course and speed stay in force.
                this.modeSwitchCooldown -= SpaceTime.deltaTime;
            }
            base.Move(dt);
        }

        public void Init()
        {
            nav.Course = leader.Course;
            // Uses the same slot formula as Move, so the wingman starts exactly on target.
            nav.Position = leader.Position + leader.Course * position.y + leader.Course.GetOrthogonal() * position.x;
        }
    }
}
