/*
 * Base for numeric conditions: subclasses set Amount and supply the current value, and each
 * comparison recomputes that value on every call. Evaluate alone means equality, so with Amount 5
 * it passes only at exactly 5.
 */
namespace Conditions
{
	abstract class NumberConditionInt : Condition
	{
		protected int Amount;

		protected abstract int GetValue(object context);

		public bool IsLessOrEqual(object context)
		{
			return GetValue(context) <= Amount;
		}

		public bool IsGreaterOrEqual(object context)
		{
			return GetValue(context) >= Amount;
		}

		public bool IsLess(object context)
		{
			return GetValue(context) < Amount;
		}

		public bool IsGreater(object context)
		{
			return GetValue(context) > Amount;
		}

		public bool Equal(object context)
		{
			return GetValue(context) == Amount;
		}

		public override bool Evaluate(object context)
		{
			return Equal(context);
		}
	}
}
