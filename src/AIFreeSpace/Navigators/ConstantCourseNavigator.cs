using Navigators;
using UnityEngine;

namespace AIFreeSpace.Navigators
{
    /// <summary>Держит заданный курс и скорость: the fleet flies straight on, e.g. into or out of a hyper jump.</summary>
    class ConstantCourseNavigator : CourseNavigator
    {
        private float? speed;
        private Vector2? course;

        /// <summary>
        /// A missing speed means the ship's sustained speed; a missing course means the course it
        /// has when each step starts.
        /// </summary>
        public ConstantCourseNavigator(NavigationBase nav, int priority,
            float? speed = null, Vector2? course = null)
            : base(nav, priority)
        {
            IsActive = true;
            this.speed = speed;
            this.course = course;
        }

        public override void Move(float dt)
        {
            neededCourse = course ?? nav.Course;
            neededSpeed = speed ?? nav.SustainedSpeed;
            linearAcc = nav.LinearAcceleration;
            angularAcc = nav.AngularAcceleration;

            base.Move(dt);
        }
    }
}
