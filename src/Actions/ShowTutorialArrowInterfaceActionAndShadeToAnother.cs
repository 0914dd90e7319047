/*
 * Points the arrow at one interface element while the shade is placed on a second element. Both
 * codes are resolved at construction from the first and second component ids.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Actions
{
	using Data;

	internal class ShowTutorialArrowInterfaceActionAndShadeToAnother : ShowTutorialArrowAction
	{
		public string ElementArrowCode { get; private set; }

		public string ElementShadeCode { get; private set; }

		public ShowTutorialArrowInterfaceActionAndShadeToAnother(JToken t)
			: base(t)
		{
			this.ElementArrowCode = Data.EditorParsedData.S.InterfaceElements[(int)t["window.components.number.1"]["id"]].Code;
			this.ElementShadeCode = Data.EditorParsedData.S.InterfaceElements[(int)t["window.components.number.2"]["id"]].Code;
		}

		public override void Execute(GameEvent source)
		{
			new Async()
				.Wait(() => TutorialController.IsInitialized)
				.Wait(this.Delay)
				.Do(() =>
				{
					// The arrow code comes before the shade code in this overload, so swapping
					// them would point and shade the wrong elements.
					TutorialController.Instance.RegisterButton(
						this.ElementArrowCode,
						this.ElementShadeCode,
						this.Direction, this.ShadeMode, this.Text, this.Offset
					);
				})
				.Run();
		}
	}
}
