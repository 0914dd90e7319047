/*
 * Sets up a counted PvP task that stores the abilities listed in the JSON and uses a quest icon.
 * Showing the task points a tutorial arrow at the PvP button.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Events.TaskStaticInfos
{
	public class InflictDamageInPvpUsingAbilities : CountTask
	{
		public int[] AbilityTemplateIDs;

		public InflictDamageInPvpUsingAbilities() { }

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			// Every ID in arr.window.ability.number.1 is stored, zeros included.
			this.AbilityTemplateIDs = ((JArray)obj["arr.window.ability.number.1"]).Select((JToken jae) => jae["id"].Value<int>()).ToArray<int>();
		}

		public override void Show(TaskProgress progress)
		{
			UIComplexImageButton applyPoints = UIGlobalMenu.Instance.PVPButton;
			ArrowController.ShowArrow(applyPoints.gameObject, TutorialArrowDirections.Top);
			// The arrow is hidden whenever the wait reports back, whether or not isClicked is
			// true.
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
				return "PvP_Quest_Icon_04";
			}
		}
	}
}
