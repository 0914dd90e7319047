/*
 * True once the player's completed-dialog statistics contain the dialog template ID read from the
 * node; the context is ignored.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class DialogCompletedCondition : Condition
    {
        int _templateId;
        public DialogCompletedCondition(JToken t)
        {
            _templateId = t["window.dialogs.number.1"]["id"].Value<int>();
        }

        public override bool Evaluate(object context)
        {
            return PlayerContext.S.Stats.CompletedDialogs.Contains(_templateId);
        }
    }
}
