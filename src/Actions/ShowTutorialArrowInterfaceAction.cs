/*
 * Points a tutorial arrow at an interface element named by a code from the editor tables. A few
 * battle codes resolve to scene objects instead of buttons, and those also set the tutorial
 * interface state.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
	using Data;

	internal class ShowTutorialArrowInterfaceAction : ShowTutorialArrowAction
	{
		public string ElementCode { get; private set; }

		public ShowTutorialArrowInterfaceAction(JToken t)
			: base(t)
		{
			this.ElementCode = Data.EditorParsedData.S.InterfaceElements[(int)t["window.components.number.1"]["id"]].Code;
		}

		public override void Execute(GameEvent source)
		{
			new Async()
				.Repeat(() => new Async().Wait(() => TutorialController.IsInitialized && TutorialController.Instance != null).Wait(this.Delay), () => !TutorialController.IsInitialized || TutorialController.Instance == null)
				.Do(() =>
				{
					switch (this.ElementCode)
					{
						// These three codes pick an enemy ship and let the player select only that
						// ship.
						case "battle.MainTarget":
						case "battle.Wingman1":
						case "battle.Wingman2":
							var t = this.ElementCode;
							BattleShip enemyShip = null;

							switch (t)
							{
								case "battle.MainTarget":
									enemyShip = BattleInstance.S.MainEnemyShip;
									break;
								case "battle.Wingman1":
									// Wingmen are counted in EnemyShips order with the main enemy
									// skipped. With ships [A, Main, B], Wingman1 is A and Wingman2
									// is B. First throws if too few ships remain.
									enemyShip = BattleInstance.S.EnemyShips.AsEnumerable().Where(a => a != BattleInstance.S.MainEnemyShip).First();
									break;
								case "battle.Wingman2":
									enemyShip = BattleInstance.S.EnemyShips.AsEnumerable().Where(a => a != BattleInstance.S.MainEnemyShip).Skip(1).First();
									break;
								default:
									throw new Exception("WTF");
							}

							TutorialController.Instance.RegisterObject(enemyShip.gameObject, this.Direction, this.ShadeMode, this.Text);

							PlayerContext.S.TutorialInterfaceState = new TutorialInterfaceStates.CanSelectBattleShipState(enemyShip);

							break;

						case "battle.EnergySphere":
							// Always takes the first energy sphere, so the list must not be empty.
							TutorialController.Instance.RegisterObject(BattleInstance.S.EnergySpheres[0].gameObject, this.Direction, this.ShadeMode, this.Text);
							PlayerContext.S.TutorialInterfaceState = new TutorialInterfaceState(TutorialInterfaceState.States.CanClickOnEnergySphere);
							break;

						default:
							// Any other code is passed to RegisterButton as a string and is the
							// only branch that uses Offset.
							TutorialController.Instance.RegisterButton(this.ElementCode, this.Direction, this.ShadeMode, this.Text, this.Offset);
							break;
					}

				}).Run();
		}
	}
}
