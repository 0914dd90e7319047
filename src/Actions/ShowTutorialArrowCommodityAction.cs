/*
 * Points a tutorial arrow at the stock market list action button of one commodity in the trading
 * window.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
	using Data;

	internal class ShowTutorialArrowCommodityAction : ShowTutorialArrowAction
	{
		public int CommodityID { get; private set; }

		public ShowTutorialArrowCommodityAction(JToken t)
			: base(t)
		{
			this.CommodityID = (int)t["window.produce.number.1"]["id"];
		}

		public override void Execute(GameEvent source)
		{
			// The inner chain waits for an initialized, non-null controller and then Delay, and
			// the second argument is exactly the negation of that wait condition. The button
			// lookup therefore sits behind both checks.
			new Async()
				.Repeat(() => new Async().Wait(() => TutorialController.IsInitialized && TutorialController.Instance != null).Wait(this.Delay), () => !TutorialController.IsInitialized || TutorialController.Instance == null)
				.Do(() => { TutorialController.Instance.RegisterButton(TradingWindow.Instance.GetStockMarketListActionButton(this.CommodityID), this.Direction, this.ShadeMode, this.Text, this.Offset); })
				.Run();
		}
	}
}
