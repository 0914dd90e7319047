/*
 * Carries a fragment in a straight line at its current Speed vector and spins it about a given
 * axis. It is always active at priority 0.
 */
using UnityEngine;

namespace Navigators
{
    internal class MiningFragmentNavigator : INavigator
    {
        private float rotationSpeed;
        private Vector3 rotationAxis;
        private MiningFragment fragment;
        public MiningFragmentNavigator(MiningFragment fragment,
            float rotationSpeed, Vector3 rotationAxis)
        {
            this.fragment = fragment;
            this.rotationAxis = rotationAxis;
            this.rotationSpeed = rotationSpeed;
        }

        public bool IsActive { get { return true; } }

        public int Priority { get { return 0; } }

        public float Roll { get { return 0; } }

        public void Move(float dt)
        {
            // Saved before stepping, so LastStepPosition holds the position from before this
            // frame's move.
            fragment.LastStepPosition = fragment.Position;
            // Speed has no vertical part, so the fragment's height is unchanged.
            fragment.Transform.position += fragment.Speed * dt;
            fragment.Transform.Rotate(rotationAxis, rotationSpeed * dt);
        }
    }
}
