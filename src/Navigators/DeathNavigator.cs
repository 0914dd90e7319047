using UnityEngine;

namespace Navigators
{
    /// <summary>
    /// Flies a dead ship on along its last course, rolling about that course at rollSpeed degrees
    /// per second. Its speed holds for delay seconds, after which the ship coasts to a stop. It
    /// outranks every other navigator of the ship.
    /// </summary>
    internal class DeathNavigator : INavigator
    {
        private NavigationBase ship;
        private float delay;
        private float rollSpeed;
        private float time;
        private float rollAngle;

        public DeathNavigator(NavigationBase ship, float delay, float rollSpeed)
        {
            this.ship = ship;
            this.delay = delay;
            this.rollSpeed = rollSpeed;
        }

        public bool IsActive { get { return true; } }

        public int Priority { get { return int.MaxValue; } }

        public float Roll { get { return ship.Roll; } }

        public void Move(float dt)
        {
            ship.LastStepPosition = ship.Position;
            time += dt;
            if (time > delay)
            {
                ship.SpeedMagnitude = Mathf.MoveTowards(ship.SpeedMagnitude, 0, ship.LinearAcceleration * dt);
            }
            ship.Position += ship.Course * (ship.SpeedMagnitude * dt);

            rollAngle = Mathf.Repeat(rollAngle + rollSpeed * dt, 360f);
            if (ship.Course.sqrMagnitude > 0)
            {
                ship.RotationWithoutRoll = Quaternion.LookRotation(new Vector3(ship.Course.x, 0, ship.Course.y));
            }
            ship.Transform.rotation = ship.RotationWithoutRoll * Quaternion.AngleAxis(rollAngle, Vector3.forward);
        }
    }
}
