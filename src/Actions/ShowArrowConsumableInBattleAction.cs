/*
 * Same toggle as the ability arrow, but the in-battle arrow targets a consumable item template.
 * Enabling registers this action as a permanent action of the triggering event, and disabling
 * clears all of this type.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
	internal class ShowArrowConsumableInBattleAction : Action
	{
		public int ItemTemplateID { get; private set; }
		public int[] FleetTemplateIDs { get; private set; }
		public TutorialArrowDirections Direction { get; private set; }
		public float Delay { get; private set; }

		/// <summary>
		/// A disabling instance parses no fields, so ItemTemplateID stays 0 and FleetTemplateIDs
		/// stays null.
		/// </summary>
		private bool enable;
		public ShowArrowConsumableInBattleAction(JToken t, bool enable)
		{
			this.enable = enable;
			if (enable)
			{
				this.Direction = Data.EditorParsedData.S.TutorialArrowDirections[(int)t["window.arrowPosition.number.1"]["id"]].Direction;
				this.Delay = (float)t["input.number.1"];
				this.Offset = t["input.number.offset.1"].ValueDefaultIfNull(25);
				// A stored zero counts as missing, so both give 25, while a stored 40 stays 40.
				if (this.Offset == 0)
				{
					this.Offset = 25;
				}
				this.ItemTemplateID = ((int)t["window.items.number.1"]["id"]);
				this.FleetTemplateIDs = ((JArray)t["arr.window.npcFleet.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
			}
		}

		public override void Execute(GameEvent source)
		{
			// Removal matches by type, so it clears entries added by any event.
			if (this.enable)
				EventsManager.S.PermanentActions.Add(new EventsManager.PermanentAction() { EventID = source.TemplateID, ActionUUID = this.UUID });
			else
				EventsManager.S.PermanentActions.RemoveAll(a => a.Action is ShowArrowConsumableInBattleAction);
		}

		public int Offset { get; private set; }
	}
}
