/*
 * Keeps an object between an inner and an outer radius of a target. Inside the inner radius it
 * heads straight away from the target, and beyond the outer radius straight toward it. In between
 * it holds its current course, and the base class then steers by the values set here.
 */
using Navigators;
using UnityEngine;

namespace AIFreeSpace.Navigators
{
    internal class FreeSpaceKeepDistanceNavigator : CourseNavigator
    {
        private float nearRadius;
        private float farRadius;
        private float? overrideSpeed;
        private NavigationBase target;

        public FreeSpaceKeepDistanceNavigator(NavigationBase nav, NavigationBase target,
            int priority, float nearRadius, float farRadius, float? speed = null)
            : base(nav, priority)
        {
            IsActive = true;
            overrideSpeed = speed;
            this.target = target;
            this.nearRadius = nearRadius;
            this.farRadius = farRadius;
        }

        public override void Move(float dt)
        {
            neededSpeed = overrideSpeed ?? nav.SustainedSpeed;
            angularAcc = nav.AngularAcceleration;
            linearAcc = nav.LinearAcceleration;

            var sqrMag = (nav.Position - target.Position).sqrMagnitude;
            var dir = (target.Position - nav.Position).normalized;
            // Squared distances are compared so that no square root is needed; for example,
            // nearRadius 10 gives a threshold of 100.
            if (sqrMag < nearRadius*nearRadius)
                neededCourse = -dir;
            else if (sqrMag > farRadius*farRadius)
                neededCourse = dir;
            else neededCourse = nav.Course;

            base.Move(dt);
        }
    }
}
