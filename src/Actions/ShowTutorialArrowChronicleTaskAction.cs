/*
 * Points a tutorial arrow at the tasks window button for one event. The lookup is deferred until
 * the tutorial controller is initialized and Delay has passed.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
	using Data;

	internal class ShowTutorialArrowChronicleTaskAction : ShowTutorialArrowAction
	{
		public int EventID { get; private set; }

		public ShowTutorialArrowChronicleTaskAction(JToken t)
			: base(t)
		{
			this.EventID = (int)t["window.events.number.1"]["id"];
		}

		public override void Execute(GameEvent source)
		{
			new Async()
				.Wait(() => TutorialController.IsInitialized)
				.Wait(this.Delay)
				.Do(() => { TutorialController.Instance.RegisterButton(TasksWindow.Instance.GetTaskButton(this.EventID), this.Direction, this.ShadeMode, this.Text, this.Offset); })
				.Run();
		}
	}
}
