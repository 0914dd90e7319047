/*
 * Sets up a condition task that completes when the player's level reaches the target read from
 * input.number.1; it has a level icon and no show button or progress text.
 */
using Newtonsoft.Json;

namespace Events.TaskStaticInfos
{
	public class GainLevel : TaskStaticInfo
	{
		[JsonProperty("input.number.1")]
		public int TargetLevel { get; private set; }

		public override string IconName
		{
			get
			{
				// The level is padded to two digits: 5 gives Level_05, 12 gives Level_12, and 123
				// stays Level_123.
				return "Level_" + this.TargetLevel.ToString("00");
			}
		}

		public override bool IconIsLevel
		{
			get
			{
				return true;
			}
		}

		public override bool IsConditionTask
		{
			get
			{
				return true;
			}
		}

		public GainLevel()
		{
		}

		public override bool IsConditionTaskCompleted(TaskProgress progress)
		{
			// Reaching or passing the level both count, so a player who is already above it
			// completes at once.
			return PlayerContext.S.Level >= this.TargetLevel;
		}

		public override bool ShouldLeaveStationOnShow(TaskProgress progress)
		{
			return false;
		}

		public override bool HasShowButton(TaskProgress progress)
		{
			return false;
		}

		public override string TaskProgress
		{
			get
			{
				return string.Empty;
			}
		}
	}
}
