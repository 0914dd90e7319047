/*
 * Passes when any listed condition passes, evaluating in order and stopping at the first success;
 * the list comes from given conditions or the arr.cond.1 array.
 */
using System.Collections.Generic;
using System.Linq;

namespace Conditions
{
	using Newtonsoft.Json.Linq;

	class OrCondition : Condition
	{
		public List<Condition> Conditions;

		public OrCondition(IEnumerable<Condition> c)
		{
			Conditions = new List<Condition>();
			Conditions.AddRange(c);
		}

		public OrCondition(JToken t)
		{
			Conditions = new List<Condition>(((JArray)t["arr.cond.1"]).Select(a => Parse(a)));
		}

		public override bool Evaluate(object context)
		{
			int c = Conditions.Count;
			// An empty list yields true, not false.
			if (c == 0)
			{
				return true;
			}
			for (int i = 0; i < c; i++)
			{
				if (Conditions[i].Evaluate(context))
				{
					return true;
				}
			}
			return false;
		}
	}
}
