/*
 * Points the player to the PvP button in the global menu, counting engagements through CountTask,
 * with a fixed quest icon.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

using UnityEngine;

namespace Events.TaskStaticInfos
{
    public class EngageInPvp : CountTask
    {
        public override void Show(TaskProgress progress)
        {
            UIComplexImageButton play = UIGlobalMenu.Instance.PVPButton;
            ArrowController.ShowArrow(play.gameObject, TutorialArrowDirections.Top, 0);
            // The arrow is hidden once the click wait ends, whether or not the button was clicked.
            play.WaitClickOnButton(
                isClicked =>
                {
                    ArrowController.HideArrow();
                });
        }

        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get { return QuestWindowTask.IconBackgroundState.QUEST; }
        }

        public override string IconName
        {
            get { return "PvP_Quest_Icon_01"; }
        }
    }
}
