using UnityEngine;

namespace Navigators
{
    /// <summary>
    /// The player's ship in free space. It drifts on along a course at full speed, flies to a
    /// point or an object and stops there, or approaches a point until within a given distance.
    /// </summary>
    public class PlayerFreeSpaceNavigator : CourseNavigator
    {
        /// <summary>
        /// Closer than this to its point or object the ship counts as arrived and stops.
        /// </summary>
        private const float ArrivePrecision = 1f;

        public enum Modes
        {
            /// <summary>Arrived; the ship brakes to a halt and stays.</summary>
            Standing,
            /// <summary>Flies on along TargetCourse at full speed.</summary>
            Drifting,
            /// <summary>Flies to TargetPoint and stops on it.</summary>
            ToPoint,
            /// <summary>Flies to TargetObject, following it as it moves, and stops on it.</summary>
            MovingToPoint,
            /// <summary>Flies toward a point and stops once within the approach distance of it.</summary>
            ApproachPoint
        }

        private float speed;
        private Vector2 targetCourse;
        private Vector2 targetPoint;
        private ISelectable targetObject;
        private float approachDist;

        public PlayerFreeSpaceNavigator(NavigationBase nav, int priority, float speed)
            : base(nav, priority)
        {
            this.speed = speed;
            IsActive = true;
            Mode = Modes.Standing;
        }

        public Modes Mode { get; private set; }

        public bool IsAtMaxSpeed { get { return nav.SpeedMagnitude >= speed; } }

        public Vector2 TargetCourse
        {
            get { return targetCourse; }
            set
            {
                targetCourse = value;
                targetObject = null;
                Mode = Modes.Drifting;
            }
        }

        public Vector2 TargetPoint
        {
            get { return targetPoint; }
            set
            {
                targetPoint = value;
                targetObject = null;
                Mode = Modes.ToPoint;
            }
        }

        /// <summary>
        /// Setting null drops the object and leaves the ship drifting on its course.
        /// </summary>
        public ISelectable TargetObject
        {
            get { return targetObject; }
            set
            {
                if (value == null)
                {
                    SetToDrift();
                    return;
                }
                targetObject = value;
                Mode = Modes.MovingToPoint;
            }
        }

        public void ApproachPoint(Vector2 point, float dist)
        {
            targetPoint = point;
            approachDist = dist;
            targetObject = null;
            Mode = Modes.ApproachPoint;
        }

        /// <summary>
        /// Keeps the course the ship has now and flies on at full speed.
        /// </summary>
        public void SetToDrift()
        {
            targetCourse = nav.Course;
            targetObject = null;
            Mode = Modes.Drifting;
        }

        public void ChangeSpeed(float speed)
        {
            this.speed = speed;
        }

        public override void Move(float dt)
        {
            linearAcc = nav.LinearAcceleration;
            angularAcc = nav.AngularAcceleration;

            switch (Mode)
            {
                case Modes.Drifting:
                    neededCourse = targetCourse;
                    neededSpeed = speed;
                    break;
                case Modes.Standing:
                    neededCourse = nav.Course;
                    neededSpeed = 0;
                    break;
                case Modes.ToPoint:
                    FlyToPoint(targetPoint, ArrivePrecision);
                    break;
                case Modes.MovingToPoint:
                    FlyToPoint(targetObject.GamePosition, ArrivePrecision);
                    break;
                case Modes.ApproachPoint:
                    FlyToPoint(targetPoint, Mathf.Max(approachDist, ArrivePrecision));
                    break;
            }

            base.Move(dt);
        }

        /// <summary>
        /// Heads for the point and brakes so as to stop stopDist short of it: the speed is capped
        /// at sqrt(2·a·d) for the distance d left. Near the point, while it lies off the bow, the
        /// ship slows down further so that it turns onto it instead of circling it.
        /// </summary>
        private void FlyToPoint(Vector2 point, float stopDist)
        {
            Vector2 toPoint = point - nav.Position;
            float dist = toPoint.magnitude;
            // The segment flown in the last step counts too, so a fast ship cannot overshoot.
            if (Useful.IsPointNearSegment(nav.Position, nav.LastStepPosition, point, stopDist))
            {
                targetCourse = nav.Course;
                Mode = Modes.Standing;
                neededCourse = nav.Course;
                neededSpeed = 0;
                return;
            }

            Vector2 dir = toPoint / dist;
            neededCourse = dir;
            neededSpeed = Mathf.Min(speed, Mathf.Sqrt(2 * nav.LinearAcceleration * (dist - stopDist)));
            if (dist < 2 * nav.CurrentTurnRadius && nav.Course.sqrMagnitude > 0)
            {
                neededSpeed *= Mathf.Clamp01(Vector2.Dot(nav.Course.normalized, dir));
            }
        }
    }
}
