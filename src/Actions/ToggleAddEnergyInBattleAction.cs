/*
 * Turns the adding of energy in battle on or off through the event manager's permanent action
 * list. When enabled, the constructor reads an amount and the fleet template ids, and Execute
 * registers this action under the triggering event's template id and this action's UUID. When
 * disabled, nothing is read and Execute removes every permanent entry whose action is of this
 * type.
 */
using System;
using System.Linq;
using Data;
using Newtonsoft.Json.Linq;

namespace Actions
{
    class ToggleAddEnergyInBattleAction : Action
    {
        public int[] FleetTemplateIDs { get; private set; }
        public int Amount { get; private set; }

        private bool enable;

        public ToggleAddEnergyInBattleAction(JToken t, bool enable)
        {
            this.enable = enable;
            if (enable)
            {
                this.Amount = t["input.number.1"].Value<int>();
                // A single fleet field takes precedence; only when it is absent is the array form
                // read, and each element supplies one id.
                if (t["window.npcFleet.number.1"]!=null)
                    this.FleetTemplateIDs = new int[]{(int)t["window.npcFleet.number.1"]["id"]};
                else
                    this.FleetTemplateIDs =
                        ((JArray)t["arr.window.npcFleet.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
            }
        }

        public override void Execute(GameEvent source)
        {
            if (enable)
            {
                EventsManager.S.PermanentActions.Add(new EventsManager.PermanentAction()
                {
                    EventID = source.TemplateID,
                    ActionUUID = UUID
                });
            }
            else
            {
                EventsManager.S.PermanentActions.RemoveAll(a =>
                    a.Action is ToggleAddEnergyInBattleAction);
            }
        }
    }
}
