using UnityEngine;

namespace Navigators
{
    /// <summary>
    /// Pulls a caught object (loot, a mining fragment) straight to the catching ship while it
    /// keeps tumbling. It is off until the owner sets IsActive, and then outranks the object's
    /// own drift navigator.
    /// </summary>
    internal class CatchedNavigator : INavigator
    {
        /// <summary>
        /// Pull speed gained per second on top of the catcher's own speed, so the object always
        /// closes in, even on a ship flying away from it.
        /// </summary>
        private const float PullAcceleration = 200f;

        private NavigationBase obj;
        private NavigationBase catcher;
        private float rotationSpeed;
        private Vector3 rotationAxis;
        private float pullSpeed;

        public CatchedNavigator(NavigationBase obj, NavigationBase catcher,
            float rotationSpeed, Vector3 rotationAxis)
        {
            this.obj = obj;
            this.catcher = catcher;
            this.rotationSpeed = rotationSpeed;
            this.rotationAxis = rotationAxis;
        }

        public bool IsActive { get; set; }

        public int Priority { get { return 1; } }

        public float Roll { get { return 0; } }

        public void Move(float dt)
        {
            obj.LastStepPosition = obj.Position;

            pullSpeed += PullAcceleration * dt;
            Vector2 toCatcher = catcher.Position - obj.Position;
            float dist = toCatcher.magnitude;
            if (dist > 0)
            {
                obj.Course = toCatcher / dist;
            }
            obj.SpeedMagnitude = catcher.SpeedMagnitude + pullSpeed;

            // Never steps past the catcher; the owner gathers the object on the segment just flown.
            float step = Mathf.Min(obj.SpeedMagnitude * dt, dist);
            obj.Position += obj.Course * step;
            obj.Transform.Rotate(rotationAxis, rotationSpeed * dt);
        }
    }
}
