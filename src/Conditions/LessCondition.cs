/*
 * Wraps the numeric condition parsed from cond.1 and passes when its value is below its amount.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class LessCondition : Condition
	{
		NumberConditionInt n;

		public LessCondition(JToken t)
		{
			n = (NumberConditionInt)Parse(t["cond.1"]);
		}

		public override bool Evaluate(object context)
		{
			return n.IsLess(context);
		}
	}
}
