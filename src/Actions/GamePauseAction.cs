/*
 * After the delay read from the JSON, sets the player's paused flag to the value fixed at
 * construction.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
	class GamePauseAction : Action
	{
		private float delay;
		private bool isPaused;

		public GamePauseAction(bool isPaused, JToken t)
		{
			this.isPaused = isPaused;
			delay = t["input.number.1"].ValueDefaultIfNull<float>();
		}

		public override void Execute(GameEvent source)
		{
			new Async().Wait(delay).Do(() =>
			{
				PlayerContext.S.IsPaused = isPaused;
			}).RunImmediate();
		}
	}
}
