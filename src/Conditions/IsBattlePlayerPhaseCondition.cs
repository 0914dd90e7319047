/*
 * Passes only on the battle screen while the battle instance is in its player phase.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	public class IsBattlePlayerPhaseCondition : Condition
	{
		public IsBattlePlayerPhaseCondition(JToken t)
		{
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.CurrentScreen == GameScreen.Battle && BattleInstance.S.CurrentPhase == BattleInstance.Phase.Player;
		}
	}
}
