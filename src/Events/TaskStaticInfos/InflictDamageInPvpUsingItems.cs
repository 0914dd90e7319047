/*
 * Sets up a counted PvP task that stores the items listed in the JSON and uses a quest icon.
 * Showing the task points a tutorial arrow at the PvP button.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Events.TaskStaticInfos
{
	public class InflictDamageInPvpUsingItems : CountTask
	{
		public int[] ItemTemplateIDs;

		public InflictDamageInPvpUsingItems() { }

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			// Every ID in arr.window.items.number.1 is stored, zeros included.
			this.ItemTemplateIDs = ((JArray)obj["arr.window.items.number.1"]).Select((JToken jae) => jae["id"].Value<int>()).ToArray<int>();
		}

		public override void Show(TaskProgress progress)
		{
			UIComplexImageButton applyPoints = UIGlobalMenu.Instance.PVPButton;
			ArrowController.ShowArrow(applyPoints.gameObject, TutorialArrowDirections.Top);
			// The arrow is hidden whenever the wait reports back, whatever the value of isClicked.
			Useful.WaitClickOnButton(applyPoints, delegate (bool isClicked)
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
				return "PvP_Quest_Icon_03";
			}
		}
	}
}
