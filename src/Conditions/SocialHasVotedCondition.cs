/*
 * Passes once the app review reward has been taken.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class SocialHasVotedCondition : Condition
	{
		public SocialHasVotedCondition()
		{
		}

		public override bool Evaluate(object context)
		{
			return SocialStats.S.IsAppReviewRewardTaken;
		}
	}
}
