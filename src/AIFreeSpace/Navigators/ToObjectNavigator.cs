/*
 * Steers toward the current position of the object set in the Object property, which must be
 * assigned before Move runs. Any speed or acceleration override given to the constructor replaces
 * the navigation object's own value.
 */
using System;
using Navigators;
using UnityEngine;

namespace AIFreeSpace.Navigators
{
    /// <summary>Задает курс туда, где находится объект.</summary>
    class ToObjectNavigator : CourseNavigator
    {
        private float? overrideSpeed, overrideAngularAcc, overrideLinearAcc;
        
        public ToObjectNavigator(NavigationBase nav, int priority = 0,
            float? speed = null, float? angularAcc = null, float? linearAcc = null)
            : base(nav, priority)
        {
            IsActive = true;
            overrideSpeed = speed;
            overrideAngularAcc = angularAcc;
            overrideLinearAcc = linearAcc;
        }

        public ISelectable Object { get; set; }

        public override void Move(float dt)
        {
            var dir = Object.GamePosition - nav.Position;
            // When the object sits exactly at the navigator's position the offset is zero, so a
            // fixed heading along +x keeps the course a unit vector.
            if (dir.x == 0 && dir.y == 0) dir = new Vector2(1, 0);
            neededCourse = dir.normalized;
            
            neededSpeed = overrideSpeed ?? nav.SustainedSpeed;
            linearAcc = overrideLinearAcc ?? nav.LinearAcceleration;
            angularAcc = overrideAngularAcc ?? nav.AngularAcceleration;

            base.Move(dt);
        }
    }
}
