/*
 * Builds on the base scanning action by sending a living free-space fleet at the player. The fleet
 * is the one whose template matches the id read from the JSON. It is placed at a random visible
 * spot on the game plane, pointed at the player, and made aggressive until the battle ends.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
    public class AttackedScanningAction : ScanningAction
    {
        public AttackedScanningAction(JToken t) : base(t)
        {
            FleetID = (int)t["window.npcFleet.number.1"]["id"];
        }

        public int FleetID { get; private set; }

        protected override void ScanningExecute()
        {
            NewFreeSpaceFleet fleet = FreeSpaceLevel.S.Fleets.FirstOrDefault(a => a.TemplateID == FleetID && a.IsAlive);
            // If no living fleet has that template, the action does nothing.
            if (fleet == null) return;

            // A random viewport point in the unit rectangle is cast as a camera ray onto the game
            // plane, so the fleet appears somewhere on screen.
            fleet.Position = Useful.ToGamePlane(Useful.RayPlaneIntersection(FreeSpaceLevel.S.GamePlane, ActionScreenCamera.S.camera.ViewportPointToRay(Useful.RandomVector2OnRectangle(new Rect(0, 0, 1, 1)))));

            fleet.Course = (PlayerContext.S.FreeSpacePlayer.Position - fleet.Position).normalized;
            fleet.Context.VisualShip.ResetTrails();
            foreach (var w in fleet.Wingmans)
                w.InitNavigation();

            fleet.ChangeTypeToAggressiveTillBattleEnds();
            fleet.ForceSetBehavior(new FleetBehaviors.PlayerAttackBehaviorStaticInfo(true, float.PositiveInfinity));
        }
    }
}
