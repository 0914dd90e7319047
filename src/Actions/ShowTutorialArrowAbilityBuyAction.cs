/*
 * Points a tutorial arrow at the buy button of one ability. Execute runs an async chain that waits
 * for the tutorial controller to initialize, then for Delay, then registers that button.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
	using Data;

	internal class ShowTutorialArrowAbilityBuyAction : ShowTutorialArrowAction
	{
		public int AbilityID { get; private set; }

		public ShowTutorialArrowAbilityBuyAction(JToken t)
			: base(t)
		{
			this.AbilityID = (int)t["window.ability.number.1"]["id"];
		}

		public override void Execute(GameEvent source)
		{
			new Async()
				.Wait(() => TutorialController.IsInitialized)
				.Wait(this.Delay)
				.Do(() => { TutorialController.Instance.RegisterButton(AbilitiesController.Instance.GetAbilityBuyButton(this.AbilityID), this.Direction, this.ShadeMode, this.Text, this.Offset); })
				.Run();
		}
	}
}
