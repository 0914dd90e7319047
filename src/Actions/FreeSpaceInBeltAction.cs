/*
 * Frees the number of slots read from the JSON in the player's defence belt.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
	class FreeSpaceInBeltAction : Action
	{
		private int amount;
		public FreeSpaceInBeltAction(JToken t)
		{
			amount = (int)t["input.number.1"];
		}

		public override void Execute(GameEvent source)
		{
            PlayerContext.S.DefenceBelt.FreeSomeSpace(amount);
		}
	}
}
