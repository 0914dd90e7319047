/*
 * Passes once more than the configured time has elapsed, by the real-time clock since startup,
 * since the last sale action window was closed.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class LastActionWindowCloseTimePassedCondition : Condition
	{
		private float time;

		public LastActionWindowCloseTimePassedCondition(JToken t)
		{
			time = t["input.number.1"].Value<float>();
		}

		public override bool Evaluate(object context)
		{
			return SpaceTime.realtimeSinceStartup - SaleActionsManager.S.LastActionWindowClosedTime > time;
		}
	}
}
