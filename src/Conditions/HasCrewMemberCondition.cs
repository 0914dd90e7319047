/*
 * Reads a crew member id from the configured NPC reference and passes when the player's crew list
 * contains that id.
 */
using System;

namespace Conditions
{
	using System;
	using Newtonsoft.Json.Linq;

	class HasCrewMemberCondition : Condition
	{
		int memberID;

		public HasCrewMemberCondition(JToken t)
		{
			memberID = t["window.npcs.number.1"]["id"].Value<int>();
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.CrewMembers.Contains(memberID);
		}
	}
}
