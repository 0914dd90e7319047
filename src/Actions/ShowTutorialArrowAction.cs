/*
 * Base for tutorial arrow actions. The constructor turns token ids into the arrow direction, shade
 * mode and localized text through the editor-parsed tables, and reads Delay and Offset. The
 * subclasses here pass these on when they register their own target.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
	using Data;

	public class ShowTutorialArrowAction : Action
	{
		public TutorialArrowDirections Direction { get; private set; }

		public TutorialCircleShades ShadeMode { get; private set; }

		public float Delay { get; private set; }

		public string Text { get; private set; }

		public ShowTutorialArrowAction(JToken t)
		{
			this.Direction = Data.EditorParsedData.S.TutorialArrowDirections[(int)t["window.arrowPosition.number.1"]["id"]].Direction;
			this.ShadeMode = Data.EditorParsedData.S.TutorialCircleShades[(int)t["window.lighting.number.1"]["id"]].Shade;
			this.Delay = (float)t["input.number.1"];
			this.Text = Data.EditorParsedData.S.TutorialArrowTexts[(int)t["window.localisationTutorial.number.1"]["id"]].Text;
			// A missing or zero offset both become 25, so the arrow is never placed at zero
			// distance.
			this.Offset = t["input.number.offset.1"].ValueDefaultIfNull(25);
			if (this.Offset == 0)
			{
				this.Offset = 25;
			}
		}

		/// <summary>
		/// Does nothing here, and every subclass in this set overrides it.
		/// </summary>
		public override void Execute(GameEvent source)
		{

		}

		public int Offset { get; private set; }
	}

}
