/*
 * Passes only on the battle screen while the battle instance holds at least one energy sphere.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class EnergySpheresOnScreenCondition : Condition
	{
		public EnergySpheresOnScreenCondition()
		{
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.CurrentScreen == GameScreen.Battle && BattleInstance.S.EnergySpheres.size > 0;
		}
	}
}
