/*
 * A counted PvP kill task limited to certain ship templates, whose IDs are read from a JSON array.
 * Show points a tutorial arrow at the PvP button until that button is clicked. The icon and
 * background are fixed.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    public class KillShipTypesInPvp : CountTask
    {
        public int[] ShipTemplateIDs;

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            // Each element of the ships array has to carry an integer "id".
            ShipTemplateIDs = obj["arr.window.ships.number.1"].Select(jae => jae["id"].Value<int>()).ToArray();
        }

        public override void Show(TaskProgress progress)
        {
            var button = UIGlobalMenu.Instance.PVPButton;
            ArrowController.ShowArrow(button.gameObject, TutorialArrowDirections.Top);
            // Clicking the button hides the arrow that was shown above.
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
                return "PvP_Quest_Icon_05";
            }
        }
    }
}
