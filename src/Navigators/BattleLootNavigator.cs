using UnityEngine;

namespace Navigators
{
    /// <summary>
    /// Throws dropped loot out along its course at a random speed; it then slows down at a fixed
    /// deceleration until it floats still, tumbling all the while.
    /// </summary>
    internal class BattleLootNavigator : INavigator
    {
        private NavigationBase loot;
        private float rotationSpeed;
        private Vector3 rotationAxis;
        private float deceleration;

        public BattleLootNavigator(NavigationBase loot, RandomRange startSpeed,
            float rotationSpeed, Vector3 rotationAxis, float deceleration)
        {
            this.loot = loot;
            this.rotationSpeed = rotationSpeed;
            this.rotationAxis = rotationAxis;
            this.deceleration = deceleration;
            loot.SpeedMagnitude = startSpeed.Value;
        }

        public bool IsActive { get { return true; } }

        public int Priority { get { return 0; } }

        public float Roll { get { return 0; } }

        public void Move(float dt)
        {
            loot.LastStepPosition = loot.Position;
            loot.SpeedMagnitude = Mathf.MoveTowards(loot.SpeedMagnitude, 0, deceleration * dt);
            loot.Position += loot.Course * (loot.SpeedMagnitude * dt);
            loot.Transform.Rotate(rotationAxis, rotationSpeed * dt);
        }
    }
}
