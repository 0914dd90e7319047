/*
 * Passes on the mining screen when the asteroid being mined has the configured template id; only
 * the screen and the asteroid template are checked.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	public class IsInMiningModeAndActivePhaseCondition : Condition
	{
		private int asteroidTemplateId;

		public IsInMiningModeAndActivePhaseCondition(JToken t)
		{
			asteroidTemplateId = t["window.asteroids.number.1"]["id"].Value<int>();
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.CurrentScreen == GameScreen.Mining && PlayerContext.S.CurrentMiningAsteroid.TemplateID == asteroidTemplateId;
		}
	}
}
