/*
 * Points a tutorial arrow at the buy button of one ship in fitting mode. The button is looked up
 * only after the controller is initialized and Delay has passed.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
	using Data;

	internal class ShowTutorialArrowBuyShipAction : ShowTutorialArrowAction
	{
		public int ShipID { get; private set; }

		public ShowTutorialArrowBuyShipAction(JToken t)
			: base(t)
		{
			this.ShipID = (int)t["window.ships.number.1"]["id"];
		}

		public override void Execute(GameEvent source)
		{
			new Async()
				.Wait(() => TutorialController.IsInitialized)
				.Wait(this.Delay)
				.Do(() => { TutorialController.Instance.RegisterButton(FittingModeControler.Instance.GetBuyShipButton(this.ShipID), this.Direction, this.ShadeMode, this.Text, this.Offset); })
				.Run();
		}
	}
}
