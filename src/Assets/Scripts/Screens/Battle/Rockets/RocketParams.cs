/*
 * Holds one set of rocket flight tuning values as public fields with defaults: launch scatter,
 * maneuver distance and scatter, and the guidance start delay.
 */
namespace Assets.Scripts.Screens.Battle.Rockets
{
	class RocketParams
	{
		//{ Params

		public float UncontrolledAngleScatter = 40;
		public float ZUncontrolledAngleScatter = 20;
		public float UncontrolledSpeedScatter = 0.5f;
		public float SideSpeedWithoutLauncher = 10;
		
		public float AngularAccelerationScatter = 0.5f;
		
		public float ManeuverDistance = 10;
		public float ManeuverMinChange = 10;
		public float ManeuverScatter = 70;
		public float ZManeuverScatter = 40;

		public float ControlStartTime = 1f;

		//} Params
	}
}
