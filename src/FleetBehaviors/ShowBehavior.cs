/*
 * Launches a fleet from a station. Start places the fleet at a random docking spot of the target
 * object and attaches a SplineMover that flies it out to a random point 100 to 200 units around
 * that object. The fleet stays off the minimap until the mover's FinishAction fires. End and
 * Continue both snap the fleet to the stored end state through OnMoveFinished, so a cut-short or
 * resumed launch still leaves it at DockingPos with sustained speed along DockingVector. GetTarget
 * uses the level's docking object unless the static info names a station template.
 */
using System;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Data;
using UnityEngine.Assertions;

namespace FleetBehaviors
{
    internal class ShowBehavior : FleetBehavior
    {
        public override bool ShouldEnd
        {
            get { return this.shouldEnd; }
            // The setter ignores its value; shouldEnd is set only by FinishAction and Continue.
            protected set
            {
            }
        }

        public override void Start()
        {
            this.GetTarget();
            this.Fleet.transform.position = this.obj.DockingWorldRandomPosition;
            this.Fleet.transform.right = -this.obj.DockingWorldDirection;
            this.Fleet.transform.up = this.obj.DockingWorldUp;
            SplineMover component = this.Fleet.gameObject.AddComponent<SplineMover>();
            component.EndUp = ShowBehavior.Up;
            // num is the flyout radius and num2 an angle in radians over the full circle. The end
            // point lies num away from the object along (cos num2, sin num2), at height 0.
            float num = UnityEngine.Random.Range(ShowBehavior.FlyoutTragetRadiusMin, ShowBehavior.FlyoutTragetRadiusMax);
            float num2 = UnityEngine.Random.Range(ShowBehavior.SectorBeginAngle, ShowBehavior.SectorEndAngle);
            component.EndVector = new Vector3((float)Math.Cos((double)num2), 0f, (float)Math.Sin((double)num2));
            int num3 = 0;
            SplineMover splineMover = component;
            float x = this.obj.GamePosition.x + num * (float)Math.Cos((double)num2);
            float y = (float)num3;
            Vector2 gamePosition = this.obj.GamePosition;
            splineMover.EndPos = new Vector3(x, y, gamePosition.y + num * (float)Math.Sin((double)num2));
            component.MaxLinearSpeed = (component.LinearSpeed = 1000f);
            component.MinLinearSpeed = this.Fleet.SustainedSpeed;
            // num4 is the time to slow from LinearSpeed to MinLinearSpeed at Acceleration. With a
            // sustained speed of 200 it is (1000 - 200) / 100 = 8, giving 1000 * 8 - 100 * 64 / 2
            // = 4800 as StoppingDistance.
            float num4 = (component.LinearSpeed - component.MinLinearSpeed) / ShowBehavior.Acceleration;
            component.StoppingDistance = component.LinearSpeed * num4 - ShowBehavior.Acceleration * (num4 * num4) / 2f;
            this.Fleet.Show();
            FreeSpaceLevel.S.RaiseMinimapObjectDeactivated(this.Fleet);
            this.Fleet.IsFlyingFromStation = true;
            // Stored on the fleet so OnMoveFinished can place it there after the mover is gone.
            this.Fleet.DockingPos = component.EndPos;
            this.Fleet.DockingVector = component.EndVector;
            this.Fleet._UpdateFramesState();
            component.FinishAction = delegate ()
            {
                this.shouldEnd = true;
                FreeSpaceLevel.S.RaiseMinimapObjectActivated(this.Fleet);
            };
            base.Start();
        }

        public override void End()
        {
            SplineMover component = this.Fleet.GetComponent<SplineMover>();
            if (component)
            {
                UnityEngine.Object.Destroy(component);
            }
            // Runs whether or not the flight finished, so an interrupted launch still ends at
            // DockingPos.
            this.OnMoveFinished();
            this.Fleet._UpdateFramesState();
            base.End();
        }

        private void OnMoveFinished()
        {
            this.Fleet.SpeedMagnitude = this.Fleet.SustainedSpeed;
            this.Fleet.Course = Useful.ToGamePlane(this.Fleet.DockingVector);
            this.Fleet.transform.position = this.Fleet.DockingPos;
            this.Fleet.IsFlyingFromStation = false;
            foreach (FreeSpaceWingman freeSpaceWingman in this.Fleet.Wingmans)
            {
                freeSpaceWingman.InitNavigation();
            }
        }

        private void GetTarget()
        {
            ShowBehaviorStaticInfo showBehaviorStaticInfo = (ShowBehaviorStaticInfo)this.I;
            if (showBehaviorStaticInfo.NearObjectTemplateID == null)
            {
                this.obj = FreeSpaceLevel.S.DockingObject;
                return;
            }
            if (showBehaviorStaticInfo.NearObjectType == ObjectTypes.Station)
            {
                // Single throws unless exactly one station has this template ID.
                this.obj = FreeSpaceLevel.S.SpaceObjects.Single((FreeSpaceStaticObject a) => a.ObjectType == FreeSpaceStaticObject.SpaceObjectType.Station && a.TemplateID == showBehaviorStaticInfo.NearObjectTemplateID);
            }
        }

        public override void Continue()
        {
            this.GetTarget();
            // Skips the flight: the fleet is put straight into its stored end state and the
            // behavior ends at once.
            this.OnMoveFinished();
            this.shouldEnd = true;
            base.Continue();
        }

        private FreeSpaceStaticObject obj;

        private static float FlyoutTragetRadiusMin = 100f;

        private static float FlyoutTragetRadiusMax = 200f;

        private static float SectorBeginAngle = 0f;

        private static float SectorEndAngle = 6.2831855f;

        private static Vector3 Up = new Vector3(0f, 1f, 0f);

        private static float Acceleration = 100f;

        private bool shouldEnd;
    }
}
