/*
 * A fleet behaviour that steers toward a target, either the player or a random living object
 * matching the configured template ID and type. It keeps running until the target disappears or
 * dies, the fleet comes within the approach distance, or it is cancelled.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using AIFreeSpace.Navigators;

namespace FleetBehaviors {
	
	internal class ApproachObjectBehavior : FleetBehavior {
	
		public ApproachObjectBehavior()
		{
		}
		
		private bool shouldEnd;
		
		private ISelectable objAsSelectable;
		private FreeSpaceObject objAsFSO;
		
		public override bool ShouldEnd {
			get {
				var dist = ((ApproachObjectBehaviorStaticInfo)I).ApproachDistance;
				// Compares squared distances, so no square root is needed. For example, with an
				// approach distance of 10 the limit is 100; at a distance of 9 the squared
				// distance is 81, so ShouldEnd returns true. Outside the limit it returns the
				// stored flag, which Cancel sets.
				return (objAsSelectable != null && (objAsFSO == null || objAsFSO.IsAlive) && (objAsSelectable.GamePosition - Fleet.Position).sqrMagnitude >= dist*dist) ? shouldEnd : true;
			}
			protected set {
				shouldEnd = value;
			}
		}
		
		public override void Start() {
			var info = (ApproachObjectBehaviorStaticInfo)I;
			// Any other behaviour type leaves the target null, and ShouldEnd then reports true
			// right away.
			switch (I.Type) {
			case BehaviorTypes.FlightToPlayer:
				objAsSelectable = PlayerContext.S.FreeSpacePlayer;
				break;
			case BehaviorTypes.FlightToObject:
				// Excludes the fleet itself and dead objects, so the behaviour never targets
				// itself or a corpse.
				objAsSelectable = PickObject(FreeSpaceLevel.S.AllFreeSpaceObjects.Where(a => a.IsAlive && a != Fleet && a.TemplateID == info.Object.TemplateID && a.Type == info.Object.Type).Cast<ISelectable>());
				break;
			}
			objAsFSO = objAsSelectable as FreeSpaceObject;
			// The target must be set before base.Start, because base.Start calls CreateNavigators,
			// which reads it.
			base.Start();
		}
		
		/// <summary>
		/// Returns an empty list rather than null when there is no target, so nothing is added to
		/// the fleet.
		/// </summary>
		protected override List<Navigators.INavigator> CreateNavigators() {
			var m = new List<Navigators.INavigator>();
			if (objAsSelectable != null) {
				m.Add(new ToObjectNavigator(Fleet) {Object = objAsSelectable});
			}
			return m;
		}
		
		private ISelectable PickObject(IEnumerable<ISelectable> obj) {
			var opts = obj.ToArray();
			return opts.Length == 0 ? null : Useful.Random(opts);
		}
	}
}
