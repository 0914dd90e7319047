/*
 * Resolves a behavior type from the configured action id and passes when the fleet given as
 * context last had that behavior; the context must be a NewFreeSpaceFleet.
 */
using System;

namespace Conditions
{
	using System;
	using Newtonsoft.Json.Linq;

	public class PrevBehaviorCondition : Condition
	{
		BehaviorTypes type;

		public PrevBehaviorCondition(JToken t)
		{
			type = Data.EditorParsedData.S.BehaviorTypesByID[t["window.prefabsActions.number.1"]["id"].Value<int>()].Type;
		}

		public override bool Evaluate(object context)
		{
			var ptype = ((NewFreeSpaceFleet)context).PreviousBehaviorType;
			return ptype == type && ptype != null;
		}
	}
}
