/*
 * Passes when the player context reports that a character has been chosen.
 */
namespace Conditions
{
	class IsCharacterChosenCondition : Condition
	{
		public IsCharacterChosenCondition()
		{
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.IsPlayerChosen;
		}
	}
}
