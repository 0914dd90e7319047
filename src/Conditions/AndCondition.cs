/*
 * Combines child conditions into one that passes only when every child passes. It can be built
 * from a raw JSON array, from a node holding arr.cond.1, or from condition objects.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Conditions
{
    internal class AndCondition : Condition
    {
        public AndCondition(JArray arr)
        {
            Conditions = new List<Condition>(from a in arr select Condition.Parse(a));
        }

        public AndCondition(JToken t)
        {
            Conditions = new List<Condition>(from c in (JArray)t["arr.cond.1"] select Condition.Parse(c));
        }

        public AndCondition(params Condition[] conditions)
        {
            Conditions = conditions.ToList();
        }

        public List<Condition> Conditions;

        public override bool Evaluate(object context)
        {
            // Children are evaluated in list order, and the loop stops at the first false, so
            // later children are not evaluated; an empty list yields true.
            int count = Conditions.Count;
            for (int i = 0; i < count; i++)
            {
                Condition condition = Conditions[i];

                if (!condition.Evaluate(context))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
