/*
 * When enabled, registers this action as a permanent action tied to the source event's template.
 * When disabled, removes every permanent action of this type.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
	class DisableExpGainAction : Action
	{
		private bool enable;

		public DisableExpGainAction(JToken t, bool enable)
		{
			this.enable = enable;
			// Only the enabling form reads a threshold; the disabling form leaves it at 0.
			if (enable) Threshold = (int)t["input.number.1"];
		}
        
        public int Threshold { get; private set; }

		public override void Execute(GameEvent source)
		{
			if (enable)
			{
				EventsManager.S.PermanentActions.Add(new EventsManager.PermanentAction
				{
					EventID = source.TemplateID,
					ActionUUID = UUID,
				});
			}
			else
			{
				EventsManager.S.PermanentActions.RemoveAll(a => a.Action is DisableExpGainAction);
			}
		}
	}
}
