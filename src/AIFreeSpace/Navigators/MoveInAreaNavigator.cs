/*
 * Wanders inside the level's border area by flying toward a random point and choosing a new one
 * once it is reached. Each point is set at a random distance between minDist and maxDist from the
 * current position, in a random direction. The constructors choose the first point, and Move
 * chooses the later ones. Move also fills the course, speed and accelerations used by the base
 * class.
 */
using FleetBehaviors;
using Navigators;
using UnityEngine;

namespace AIFreeSpace.Navigators
{
    internal class MoveInAreaNavigator : CourseNavigator
    {
        /// <summary>
        /// Number of random directions tried before falling back to any point inside the area.
        /// </summary>
        private const int NumAttempts = 100;
        private const float Precision = 5;

        private float minDist;
        private float maxDist;
        private float? speed;

        private Vector2 targetPoint;

        public MoveInAreaNavigator(NavigationBase nav, int priority,
            MoveInAreaBehaviorStaticInfo behInfo)
            : base(nav, priority)
        {
            minDist = behInfo.MinDistToNextPoint;
            maxDist = behInfo.MaxDistToNextPoint;

            IsActive = true;
            ChooseAnotherPoint();
        }

        public MoveInAreaNavigator(NavigationBase nav, int priority, float minDist, float maxDist, float? speed = null)
            : base(nav, priority)
        {
            this.minDist = minDist;
            this.maxDist = maxDist;
            this.speed = speed;

            IsActive = true;
            ChooseAnotherPoint();
        }
        
        public override void Move(float dt)
        {
            // The whole segment covered by the last step is tested, so a point passed over within
            // one step still counts as reached.
            if (Useful.IsPointNearSegment(nav.Position, nav.LastStepPosition, targetPoint, Precision))
                ChooseAnotherPoint();

            neededCourse = (targetPoint - nav.Position).normalized;
            // The behaviour-info constructor never sets speed, so it always flies at the sustained
            // speed.
            neededSpeed = speed ?? nav.SustainedSpeed;
            angularAcc = nav.AngularAcceleration;
            linearAcc = nav.LinearAcceleration;

            base.Move(dt);
        }

        private void ChooseAnotherPoint()
        {
            var area = FreeSpaceLevel.S.Borderline;
            var dist = Random.Range(minDist, maxDist);

            var attempt = 0;
            for (; attempt < NumAttempts; attempt++)
            {
                targetPoint = (Vector2)nav.Position + Useful.RandomVector2OnUnitCircle()*dist;
                if (area.Contains(targetPoint))
                    break;
            }
            // Reached only when the loop never broke, meaning all 100 candidates fell outside the
            // area.
            if (attempt == NumAttempts)
            {
                Log.PrintWarning("Couldn't find a point");
                targetPoint = Useful.RandomVector2InsideRectangle(area);
            }
        }
    }
}
