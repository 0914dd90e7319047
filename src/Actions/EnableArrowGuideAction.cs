/*
 * Maps the JSON string code to an arrow guide type, then activates the arrow guide for the source
 * event's template.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
    class EnableArrowGuideAction : Action
    {
        private string code;
        public EnableArrowGuideAction(JToken t)
        {
            code = (string)t["input.string.1"];
        }

        public override void Execute(GameEvent source)
        {
            // Any code not matched below leaves the type as None, and None is still passed to
            // Activate.
            var type = ArrowGuide.Types.None;
            switch (code)
            {
                case "ShowArrowOnTheClosingStationAndShowQuest":
                    type = ArrowGuide.Types.LeaveStationAndShow;
                    break;
                case "ShowArrowOnTheClosingStationAndShowDrillButton":
                    type = ArrowGuide.Types.LeaveStationAndMine;
                    break;
            }
            ArrowGuide.S.Activate(source.TemplateID, type);
        }

    }
}
