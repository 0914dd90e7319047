/*
 * Points a tutorial arrow at the fitting mode belt install button of one item.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
	using Data;

	internal class ShowTutorialArrowInstallToBeltAction : ShowTutorialArrowAction
	{
		public int ItemID { get; private set; }

		public ShowTutorialArrowInstallToBeltAction(JToken t)
			: base(t)
		{
			this.ItemID = (int)t["window.items.number.1"]["id"];
		}

		public override void Execute(GameEvent source)
		{
			// Uses the same guarded wait as the commodity arrow, so the controller is both
			// initialized and non-null before GetBeltInstallButton runs.
			new Async()
				.Repeat(() => new Async().Wait(() => TutorialController.IsInitialized && TutorialController.Instance != null).Wait(this.Delay), () => !TutorialController.IsInitialized || TutorialController.Instance == null)
				.Do(() => { TutorialController.Instance.RegisterButton(FittingModeControler.Instance.GetBeltInstallButton(this.ItemID), this.Direction, this.ShadeMode, this.Text, this.Offset); })
				.Run();
		}
	}
}
