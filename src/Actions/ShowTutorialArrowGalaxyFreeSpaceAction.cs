/*
 * Selects one free space in the galaxy view for the tutorial and places an arrow on its object,
 * after the controller is initialized and Delay has passed.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
	using Data;

	internal class ShowTutorialArrowGalaxyFreeSpaceAction : ShowTutorialArrowAction
	{
		public int FreeSpaceID { get; private set; }

		public ShowTutorialArrowGalaxyFreeSpaceAction(JToken t)
			: base(t)
		{
			this.FreeSpaceID = (int)t["window.areas.number.1"]["id"];
		}

		public override void Execute(GameEvent source)
		{
			new Async()
				.Wait(() => TutorialController.IsInitialized)
				.Wait(this.Delay)
				.Do(() =>
				{
					// Selection runs before the lookup, and the FindObject result is dereferenced
					// without a check.
					GalaxyView.S.SelectFreeSpaceForTutorial(this.FreeSpaceID);
					TutorialController.Instance.RegisterObject(GalaxyView.S.FindObject(this.FreeSpaceID).gameObject, this.Direction, this.ShadeMode, this.Text);
				})
				.Run();
		}
	}
}
