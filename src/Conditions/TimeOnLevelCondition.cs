/*
 * Passes in the configured free-space area once more than the needed time has passed since the
 * last location change; with 30 needed, 31 elapsed passes but 30 does not.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class TimeOnLevelCondition : Condition
	{
		int levelId;
		int neededTime;

		public TimeOnLevelCondition(JToken t)
		{
			levelId = t["window.areas.number.1"]["id"].Value<int>();
			neededTime = t["input.number.1"].Value<int>();
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && PlayerContext.S.CurrentFreeSpaceID == levelId && SpaceTime.time - PlayerContext.S.LastTimeLocationChanged > neededTime;
		}
	}
}
