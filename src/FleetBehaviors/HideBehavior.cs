/*
 * Sends an NPC fleet to dock at a station and hide. It flies toward the target with a
 * ToObjectNavigator. Once within a random 100–200 units, Update drops the navigators and hands the
 * final approach to a SplineMover aimed at a random docking position; the mover's finish sets the
 * end flag. End then removes the mover and hides the fleet at that position, while Continue skips
 * the flight and docks at once.
 */
using System.Collections.Generic;
using AIFreeSpace.Navigators;
using System.Linq;
using Navigators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using AnimationOrTween;

namespace FleetBehaviors
{
	[JsonConverter(typeof(AdditionalDeserializeJsonConverter<HideBehaviorStaticInfo>))]
	public class HideBehaviorStaticInfo : FleetBehaviorStaticInfo, IAdditionalDeserializable
	{
		public ObjectTypes NearObjectType { get; private set; }

		/// <summary>
		/// This stays null unless a non-zero station id was read, in which case the station of that
		/// template is the target; otherwise the level's docking object is used.
		/// </summary>
		public int? NearObjectTemplateID { get; private set; }

		[JsonProperty("input.number.1")]
		public int DistanceToObject { get; private set; }

		public override FleetBehavior CreateBehavior()
		{
			return new HideBehavior();
		}

		public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
		{
			var isStation = obj["window.spaceStations.number.1"];
			if (isStation != null)
			{
				int id = isStation["id"].Value<int>();
				if (id != 0)
				{
					NearObjectType = ObjectTypes.Station;
					NearObjectTemplateID = id;
				}
			}
		}
	}

	internal class HideBehavior : FleetBehavior
	{
		private bool shouldEnd;
		private FreeSpaceStaticObject target;
		private bool landing;
		private float DistanceToObject;

		public HideBehavior()
		{
		}

		public override bool ShouldEnd
		{
			get
			{
				return shouldEnd;
			}
			protected set
			{
				shouldEnd = value;
			}
		}

		public override void Start()
		{
			GetTarget();
			// The trigger distance for the docking approach is drawn anew on each Start.
			DistanceToObject = Random.Range(100f, 200f); 
			base.Start();
		}

		public override void Update()
		{
			base.Update();
			// Once landing, the SplineMover drives the fleet, so the distance check must not run
			// again and add a second mover.
			if (landing)
			{
				return;
			}

			var moveInfo = (HideBehaviorStaticInfo) I;

			if ((target.GamePosition - Fleet.Position).sqrMagnitude < DistanceToObject*DistanceToObject)
			{
				Fleet.Navigators.Clear();
				FreeSpaceLevel.S.RaiseMinimapObjectDeactivated(Fleet);
				Fleet.IsFlyingToStation = true;
				var splineMover = Fleet.gameObject.AddComponent(typeof (SplineMover)) as SplineMover;
				splineMover.EndVector = target.DockingWorldDirection;
				splineMover.EndUp = target.DockingWorldUp;
				
				// Stored on the fleet so that End can place it at the same point the spline aimed
				// for.
				Fleet.DockingPos = target.DockingWorldRandomPosition;
				splineMover.EndPos = Fleet.DockingPos;

				splineMover.LinearSpeed = Fleet.SpeedMagnitude;
				splineMover.LinearAccel = 400f;
				splineMover.StoppingDistance = 600f;
				splineMover.MinLinearSpeed = 200f;
				splineMover.MaxLinearSpeed = 1000f;
				landing = true;

                Fleet._UpdateFramesState();

				// Ending is left to the mover's finish, after which End runs its landing branch.
				splineMover.FinishAction = () =>
				{
					shouldEnd = true;
				};
			}
		}

		private void OnMoveFinished(Vector3 endPos)
		{
			Fleet.Hide(true);
			Fleet.IsFlyingToStation = false;
			Fleet.IsAttackedInFreeSpace = false;
			Fleet.BehaviorTarget = null;
			Fleet.transform.position = endPos;
		}

		public override void End()
		{
			var mover = Fleet.GetComponent(typeof (SplineMover)) as SplineMover;
			if (mover)
			{
				Object.Destroy(mover);
			}
			// When not landing, only the navigators are cleared and base.End is not called.
			if (!landing)
			{
				Fleet.Navigators.Clear();
			}
			else
			{
				OnMoveFinished(Fleet.DockingPos);
                Fleet._UpdateFramesState();
				base.End();
			}
			
		}

		/// <summary>
		/// Resuming does not fly again: the fleet is hidden at a fresh random docking position of
		/// the target.
		/// </summary>
		public override void Continue()
		{
			GetTarget();
			OnMoveFinished(target.DockingWorldRandomPosition);
			shouldEnd = true;
			base.Continue();
		}

		protected override List<INavigator> CreateNavigators()
		{
			var navigators = new List<INavigator>();

			navigators.Add( new ToObjectNavigator(Fleet, 0, null, null, null){
				Object = target
			});

			return navigators;
		}

		private void GetTarget()
		{
			var info = (HideBehaviorStaticInfo)I;
			if (info.NearObjectTemplateID == null)
			{
				target = FreeSpaceLevel.S.DockingObject;
			}
			else if (info.NearObjectType == ObjectTypes.Station)
			{
				// Single throws unless exactly one station has this template ID.
				target = FreeSpaceLevel.S.SpaceObjects.Single(
					a => a.ObjectType == FreeSpaceStaticObject.SpaceObjectType.Station && a.TemplateID == info.NearObjectTemplateID);
			}
        }
    }
}
