/*
 * Passes while the player's free-space ship is invisible after death.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class PlayerIsDeadCondition : Condition
	{
		public PlayerIsDeadCondition()
		{
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.FreeSpacePlayer.IsInvisibleAfterDeath;
		}
	}
}
