/*
 * Passes while the player's PvP state reports an active tournament.
 */
namespace Conditions
{
	class IsPvpTournamentActiveCondition : Condition
	{
		public IsPvpTournamentActiveCondition() { }

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.Pvp.IsTournamentActive;
		}
	}
}
