/*
 * Places a fleet in space once the player is on the free-space screen. Until then Update does
 * nothing beyond the base call. On the first free-space frame it puts the fleet at a random point
 * inside the borderline at height 0, gives it its sustained speed and a random heading, shows it
 * and ends.
 */
using UnityEngine;
using Newtonsoft.Json;
using Data;

namespace FleetBehaviors
{
    internal class SpawnBehavior : FleetBehavior
    {
        public override bool ShouldEnd
        {
            get
            {
                return this.shouldEnd;
            }
            protected set
            {
                this.shouldEnd = value;
            }
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
            if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace)
            {
                this.Fleet.Position = Useful.RandomVector2InsideRectangle(FreeSpaceLevel.S.Borderline);
                this.Fleet.PositionY = 0f;
                this.Fleet.SpeedMagnitude = this.Fleet.SustainedSpeed;
                this.Fleet.Course = Useful.RandomVector2OnUnitCircle();
                this.Fleet.Show();
                this.shouldEnd = true;
            }
        }

        private bool shouldEnd;
    }
}
