/*
 * Wraps the numeric condition parsed from cond.1 and passes when its current value exceeds its
 * amount.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class GreaterCondition : Condition
	{
		NumberConditionInt n;

		public GreaterCondition(JToken t)
		{
			n = (NumberConditionInt)Parse(t["cond.1"]);
		}

		public override bool Evaluate(object context)
		{
			return n.IsGreater(context);
		}
	}
}
