/*
 * Describes, from editor JSON, an in-battle tutorial arrow aimed at an ability for the listed NPC
 * fleets, and switches it on or off by changing the events manager's permanent action list. The
 * arrow fields are read only for an enabling instance.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
	internal class ShowArrowAbilityInBattleAction : Action
	{
		public int AbilityID { get; private set; }
		public int[] FleetTemplateIDs { get; private set; }
		public TutorialArrowDirections Direction { get; private set; }
		public float Delay { get; private set; }

		/// <summary>
		/// When false, the constructor reads nothing from the token, so every property keeps its
		/// default and Execute only removes entries.
		/// </summary>
		private bool enable;
		public ShowArrowAbilityInBattleAction(JToken t, bool enable)
		{
			this.enable = enable;
			if (enable)
			{
				this.Direction = Data.EditorParsedData.S.TutorialArrowDirections[(int)t["window.arrowPosition.number.1"]["id"]].Direction;
				this.Delay = (float)t["input.number.1"];
				this.Offset = t["input.number.offset.1"].ValueDefaultIfNullOrZero(25);
				this.AbilityID = (int)t["window.ability.number.1"]["id"];
				this.FleetTemplateIDs = ((JArray)t["arr.window.npcFleet.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
			}
		}

		public override void Execute(GameEvent source)
		{
			// Enabling adds one entry keyed by the firing event's template ID and this action's
			// UUID. Disabling removes every entry whose action is of this type, not only the one
			// this event added.
			if (this.enable)
				EventsManager.S.PermanentActions.Add(new EventsManager.PermanentAction() { EventID = source.TemplateID, ActionUUID = this.UUID });
			else
				EventsManager.S.PermanentActions.RemoveAll(a => a.Action is ShowArrowAbilityInBattleAction);
		}

		public int Offset { get; private set; }
	}
}
