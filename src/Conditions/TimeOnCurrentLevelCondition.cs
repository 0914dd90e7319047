/*
 * Passes in free space once more than the configured time has passed since the player's location
 * last changed.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class TimeOnCurrentLevelCondition : Condition
	{
		int neededTime;

		public TimeOnCurrentLevelCondition(JToken t)
		{
			neededTime = t["input.number.1"].Value<int>();
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && SpaceTime.time - PlayerContext.S.LastTimeLocationChanged > neededTime;
		}
	}
}
