/*
 * Always passes, whatever the context.
 */
namespace Conditions
{
	internal class TrueCondition : Condition
	{
		public TrueCondition()
		{
		}

		public override bool Evaluate(object context)
		{
			return true;
		}
	}
}
