/*
 * Built with a social network type rather than JSON, it passes while a post for that network is in
 * progress or its reward has been taken; any other type value throws InvalidOperationException.
 */
namespace Conditions
{
	using System;

	class SocialConnectedOrInProgressCondition : Condition
	{
		public enum Types
		{
			Facebook,
			Twitter
		}

		public SocialConnectedOrInProgressCondition(Types type)
		{
			Type = type;
		}

		public Types Type
		{
			get;
			private set;
		}

		public override bool Evaluate(object context)
		{
			switch (Type)
			{
				case Types.Facebook:
					return SocialStats.S.IsFbPostInProgress || SocialStats.S.IsFacebookRewardTaken;
				case Types.Twitter:
					return SocialStats.S.IsTwPostInProgress || SocialStats.S.IsTwitterRewardTaken;
			}
			throw new InvalidOperationException("WTF");
		}
	}
}
