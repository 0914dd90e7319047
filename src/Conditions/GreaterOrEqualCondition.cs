/*
 * Wraps the numeric condition parsed from cond.1 and passes when its current value is at least its
 * amount.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class GreaterOrEqualCondition : Condition
	{
		NumberConditionInt n;

		public GreaterOrEqualCondition(JToken t)
		{
			n = (NumberConditionInt)Parse(t["cond.1"]);
		}

		public override bool Evaluate(object context)
		{
			return n.IsGreaterOrEqual(context);
		}
	}
}
