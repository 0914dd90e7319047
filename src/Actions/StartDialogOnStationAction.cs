/*
 * Deserializes a dialogue from the action's JSON once, at construction, using the custom dialogue
 * converter, and starts it as a custom dialog in the trading window each time the action executes.
 */
using System;
using Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class StartDialogOnStationAction : Action
    {
        private Dialogue dialogue;
        public StartDialogOnStationAction(JToken t)
        {
            JsonSerializer s = new JsonSerializer();
            s.Converters.Add(new NewDialogueJsonConverter());
            dialogue = s.Deserialize<Dialogue>(t["arr.special.1"].CreateReader());
        }
        
        public override void Execute(GameEvent source)
        {
            TradingWindow.Instance.StartCustomDialog(dialogue, true, null);
        }
    }
}
