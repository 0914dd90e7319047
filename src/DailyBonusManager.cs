/*
 * Tracks the daily login streak and the collected artifact parts, both saved through Json.NET. On
 * a login that falls on a new local calendar day, Login advances them, then claims the reward and
 * shows the bonus window.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class DailyBonusManager
{
	public DailyBonusManager() { S = this; }
	public static DailyBonusManager S { get; private set; }

	[JsonProperty]
	public int CompletedArtifactParts { get; private set; }

	[JsonProperty]
	public int CompletedDays { get; private set; }

	public void Login()
	{
		if (!DailyBonusInfo.S.ActivationCondition) return;
		if (WindowManager.IsOnTop<BonusWindow>())
			BonusWindow.RemoveFromScene();

		var localCurrentTime = System.DateTime.UtcNow.Date;
		var currentTime = localCurrentTime.ToLocalTime();
		var lastLoginTime = PlayerContext.S.LastAltTabIntoGameDate.ToLocalTime();
		var daysPassed = (currentTime.Date - lastLoginTime.Date).Days;

		if (daysPassed == 0) return;

		if (CompletedArtifactParts == 4) CompletedArtifactParts = 0;

		// On a consecutive day, 4 goes to 5 and earns an artifact part, and the day after 5
		// restarts at 1. A gap of two or more days, or a negative gap, resets the streak to 0 and
		// gives no reward.
		if (daysPassed == 1)
		{
			if (CompletedDays == 5) CompletedDays = 1;
			else
			{
				CompletedDays++;
				if (CompletedDays == 5) CompletedArtifactParts++;
			}
		}
		else
			CompletedDays = 0;

		if (CompletedDays > 0) GiveRewardAndShowWindow();
	}


	private void GiveRewardAndShowWindow()
	{
		BonusWindow.ClaimRewardAsyncOp = new SavedAsyncOps.ClaimDailyBonusReward(CompletedDays, CompletedArtifactParts);
		SavedAsyncOpsManager.S.LaunchOp(BonusWindow.ClaimRewardAsyncOp);

		new Async().Wait(() => EventsManager.S.CanAwardsWindowBeShown() && !WindowManager.HasWindows)
			.Do(() => UITransitionManager.Instance.StartTransition<BonusWindow>(true))
			.Run();
	}
}
