/*
 * A counted PvP kill task limited to certain ship races. The race IDs in the JSON are turned into
 * Races enum values through the editor's race table. Show points a tutorial arrow at the PvP
 * button, and the icon and background are fixed.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    public class KillShipRacesInPvp : CountTask
    {
        public Races[] ShipRaces;

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            // Each ID must match exactly one race entry, because Single throws on no match or on
            // several. That entry's "code" string is then parsed into the Races enum.
            ShipRaces = obj["arr.window.kinds.number.1"].Select(a => Useful.EnumParse<Races>(Data.EditorParsedData.S.Races.PropertyValues().Single(aa => aa["id"].Value<int>() == a["id"].Value<int>())["code"].Value<string>())).ToArray();
        }

        public override void Show(TaskProgress progress)
        {
            var button = UIGlobalMenu.Instance.PVPButton;
            ArrowController.ShowArrow(button.gameObject, TutorialArrowDirections.Top);
            // Hides the arrow once the PvP button is clicked.
            button.WaitClickOnButton(_ =>
            {
                ArrowController.HideArrow();
            });
        }

        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get
            {
                return QuestWindowTask.IconBackgroundState.QUEST;
            }
        }

        public override string IconName
        {
            get
            {
                return "PvP_Quest_Icon_06";
            }
        }
    }
}
