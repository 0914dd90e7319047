/*
 * Marks one free-space NPC fleet, chosen by template ID, with a tutorial arrow. It uses the
 * fleet's minimap button in minimap mode, or the fleet object itself otherwise.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
	using Data;

	internal class ShowTutorialArrowFreeSpaceFleetAction : ShowTutorialArrowAction
	{
		public int FleetTemplateID { get; private set; }

		public ShowTutorialArrowFreeSpaceFleetAction(JToken t)
			: base(t)
		{
			this.FleetTemplateID = (int)t["window.npcFleet.number.1"]["id"];
		}

		public override void Execute(GameEvent source)
		{
			// The fleet is looked up at once, before any wait. If it is missing at that moment,
			// nothing is scheduled at all.
			var fleet = FreeSpaceLevel.S.Fleets.FirstOrDefault(a => a.TemplateID == this.FleetTemplateID);

			if (fleet != null)
			{
				new Async()
					.Wait(() => TutorialController.IsInitialized)
					.Wait(this.Delay)
					.Wait(() => fleet.IsAlive)
					.Do(() =>
					{
						// The mode is checked only when the chain reaches this point, after the
						// controller, the delay and the fleet being alive. Only the object branch
						// changes the interface state, and it allows selecting this fleet.
						if (FreeSpaceLevel.S.IsInMinimapMode)
						{
							TutorialController.Instance.RegisterButton(
								UIMinimapObjects.Instance.GetMinimapButton(fleet),
								this.Direction, this.ShadeMode, this.Text, this.Offset
							);
						}
						else
						{
							TutorialController.Instance.RegisterObject(fleet.gameObject, this.Direction, this.ShadeMode, this.Text);
							PlayerContext.S.TutorialInterfaceState = new TutorialInterfaceStates.CanSelectFleetState(fleet.TemplateID);
						}
					})
					.Run();
			}
		}
	}
}
