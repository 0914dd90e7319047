/*
 * Wraps the numeric condition parsed from cond.1 and passes when its value is at most its amount.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class LessOrEqualCondition : Condition
	{
		NumberConditionInt n;

		public LessOrEqualCondition(JToken t)
		{
			n = (NumberConditionInt)Parse(t["cond.1"]);
		}

		public override bool Evaluate(object context)
		{
			return n.IsLessOrEqual(context);
		}
	}
}
