/*
 * Points a tutorial arrow at the contracts list button whose listed contract belongs to the
 * configured event.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
	using Data;

	internal class ShowTutorialArrowContractAction : ShowTutorialArrowAction
	{
		public int EventID { get; private set; }

		public ShowTutorialArrowContractAction(JToken t)
			: base(t)
		{
			this.EventID = (int)t["window.events.number.1"]["id"];
		}

		public override void Execute(GameEvent source)
		{
			new Async()
				.Wait(() => TutorialController.IsInitialized)
				.Wait(this.Delay)
				.Do(() =>
				{
					// Single throws if no listed contract matches EventID, or if several do, so
					// exactly one must be on the list when the delay ends.
					TutorialController.Instance.RegisterButton(
						ContractsController.Instance.GetContractsListButton(
							ContractsController.Instance.ContractsList.ItemsList.AsEnumerable().Select(a => a.ID).Cast<ListedContract>().Single(a => a.I.ID == this.EventID)
						),
						this.Direction,
						this.ShadeMode,
						this.Text,
						this.Offset
					);
				})
				.Run();
		}
	}
}
