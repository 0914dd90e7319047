/*
 * Inverts the result of the single condition parsed from cond.1, evaluated with the same context.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class NotCondition : Condition
	{
		private Condition condition;

		public NotCondition(JToken t)
		{
			condition = Parse(t["cond.1"]);
		}

		public override bool Evaluate(object context)
		{
			return !condition.Evaluate(context);
		}
	}
}
