/*
 * Steers toward the point held in Point. It flies at the given speed if one was set, otherwise at
 * the sustained speed, and always uses the navigation object's accelerations.
 */
using Navigators;
using UnityEngine;

namespace AIFreeSpace.Navigators
{
    /// <summary>Задает курс туда, куда следует лететь.</summary>
    class ToPointNavigator : CourseNavigator
    {
        private float? speed;

        public ToPointNavigator(NavigationBase nav, int priority,
            float? speed = null)
            : base(nav, priority)
        {
            IsActive = true;
            this.speed = speed;
        }

        public Vector2 Point { get; set; }

        public override void Move(float dt)
        {
            var dir = Point - nav.Position;
            // A zero offset falls back to heading along +x so the course stays a unit vector.
            if (dir.x == 0 && dir.y == 0) dir = new Vector2(1, 0);
            neededCourse = dir.normalized;
            
            neededSpeed = speed ?? nav.SustainedSpeed;
            linearAcc = nav.LinearAcceleration;
            angularAcc = nav.AngularAcceleration;

            base.Move(dt);
        }
    }
}
