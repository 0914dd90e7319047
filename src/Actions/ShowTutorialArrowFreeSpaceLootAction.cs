/*
 * Places a tutorial arrow on loot in free space and lets the player gather it. The constructor
 * reads nothing beyond the base fields.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
	using Data;

	internal class ShowTutorialArrowFreeSpaceLootAction : ShowTutorialArrowAction
	{
		public ShowTutorialArrowFreeSpaceLootAction(JToken t)
			: base(t)
		{

		}

		public override void Execute(GameEvent source)
		{
			new Async()
				.Wait(() => TutorialController.IsInitialized)
				.Wait(this.Delay)
				.Do(() =>
				{
					// Takes whichever loot is first in the list, with no ID filter. An empty list
					// leaves everything unchanged.
					var loot = FreeSpaceLevel.S.Loot.FirstOrDefault();

					if (loot != null)
					{
						TutorialController.Instance.RegisterObject(loot.gameObject, this.Direction, this.ShadeMode, this.Text);
						PlayerContext.S.TutorialInterfaceState = new TutorialInterfaceState(TutorialInterfaceState.States.CanGatherLoot);
					}

				}).Run();
		}
	}
}
