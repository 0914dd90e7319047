/*
 * Passes while the player's free-space ship is flying to or from a station whose docking object
 * has the configured template id; a null level, docking object or player gives false.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class LandingOnStationCondition : Condition
	{
		public int TargetTemplateID { get; private set; }

		public LandingOnStationCondition(JToken t)
		{
			TargetTemplateID = t["window.spaceStations.number.1"]["id"].Value<int>();
		}

		public override bool Evaluate(object context)
		{
			return FreeSpaceLevel.S != null && FreeSpaceLevel.S.DockingObject != null && FreeSpaceLevel.S.DockingObject.TemplateID == TargetTemplateID && PlayerContext.S.FreeSpacePlayer != null && PlayerContext.S.FreeSpacePlayer.IsFlyingToOrFromStation;
		}
	}
}
