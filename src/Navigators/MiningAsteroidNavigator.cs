/*
 * Moves an asteroid around the world origin. Each frame it sets the course perpendicular to the
 * asteroid's position and advances it at SustainedSpeed. It also spins the asteroid about an axis
 * picked at random once at construction. It is always active at priority 0.
 */
using UnityEngine;

namespace Navigators
{
    internal class MiningAsteroidNavigator : INavigator
    {
        private float rotationSpeed;
        private float circleRadius;
        private Vector3 rotationAxis;
        private MiningAsteroid asteroid;

        public MiningAsteroidNavigator(MiningAsteroid asteroid, 
            float rotationSpeed, float circleRadius) 
        {
            this.asteroid = asteroid;
            this.rotationAxis = Random.onUnitSphere;
            this.rotationSpeed = rotationSpeed;
            this.circleRadius = circleRadius;

        }

        public bool IsActive { get { return true; } }

        public int Priority { get { return 0; } }

        public float Roll { get { return 0; } }

        public void Init()
        { }

        public void Move(float dt)
        {
            // The course is orthogonal to the vector from the origin, so each step is tangent to a
            // circle centred there.
            asteroid.Course = asteroid.Position.GetOrthogonal().normalized;
            asteroid.Position += asteroid.Course * asteroid.SustainedSpeed * dt;
            asteroid.Transform.Rotate(rotationAxis, rotationSpeed * dt);
        }
    }
}
