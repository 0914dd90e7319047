/*
 * Places a tutorial arrow on a free-space container chosen by template ID, then sets the player's
 * tutorial interface state so containers can be gathered.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
	using Data;

	internal class ShowTutorialArrowContainerAction : ShowTutorialArrowAction
	{
		private int containerID;

		public ShowTutorialArrowContainerAction(JToken t)
			: base(t)
		{
			this.containerID = t["window.containers.number.1"]["id"].Value<int>();
		}

		public override void Execute(GameEvent source)
		{
			new Async()
				.Wait(() => TutorialController.IsInitialized)
				.Wait(this.Delay)
				.Do(() =>
				{
					// If no container has this template ID, nothing is registered and the
					// interface state is left unchanged.
					var container = FreeSpaceLevel.S.Containers.FirstOrDefault(a => a.TemplateID == this.containerID);

					if (container != null)
					{
						// Objects are registered without Offset, unlike buttons.
						TutorialController.Instance.RegisterObject(container.gameObject, this.Direction, this.ShadeMode, this.Text);
						PlayerContext.S.TutorialInterfaceState = new TutorialInterfaceState(TutorialInterfaceState.States.CanGatherContainers);
					}

				}).Run();
		}
	}
}
