/*
 * Describes a counted PvP-win task with an optional no-losses flag; Show points an arrow at the
 * global menu's PvP button and hides the arrow once that button is clicked.
 */
using Newtonsoft.Json;

namespace Events.TaskStaticInfos
{
	public class WinInPvp : CountTask
	{
		[JsonProperty("input.bool.1")]
		public bool WithoutLosses
		{
			get;
			private set;
		}

		public override void Show(TaskProgress progress)
		{
			UIComplexImageButton button = UIGlobalMenu.Instance.PVPButton;
			ArrowController.ShowArrow(button.gameObject, TutorialArrowDirections.Top, 0, false);
			Useful.WaitClickOnButton(button, isClicked => {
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
				return "PvP_Quest_Icon_02";
			}
		}
	}
}
