/*
 * Shows a modal popup built from two static inputs, FinishedEvent and Reward. Callers set both
 * before AddToScene, because Awake reads them when the prefab is pushed and fills the labels and
 * the rewards table in one pass. Instance comes from the push and is cleared in OnDestroy, so it
 * also stops a second copy from opening; during Awake itself Instance is still null. Both buttons
 * and the back key run the same closing transition, and RemoveFromScene pops the window only when
 * it is topmost.
 */
using netshared;
using UnityEngine;

/// <summary>
/// Result of a PvP duel: victory or defeat, the honor, rating and experience gained and the items
/// awarded. The reward is already claimed when the window opens, so closing only closes it.
/// </summary>
public class PVPResultsWindow : GameEventWindow
{
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton OkButton;
	public UILabel HeaderLabel;
	public UILabel ResultLabel;
	public UILabel RewardsLabel;
	public UITexture Shade;

	private float xDefaultRewardsTablePos;

	public static PVPResultsWindow Instance { get; private set; }

	public static UITexture WindowShade
	{
		get { return Instance != null ? Instance.Shade : null; }
	}

	public static PvpArenaBattleFinishedEvent FinishedEvent { get; set; }
	public static Rewards.MultipleRewards Reward { get; set; }

	public static void AddToScene()
	{
		if (Instance != null)
		{
			return;
		}

		Instance = WindowManager.PushWindow<PVPResultsWindow>(UIPaths.PVPWindowPrefabs + "PVPResultsWindow", WindowManager.ShowFlags.Modal);
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<PVPResultsWindow>())
		{
			return;
		}

		WindowManager.PopWindow<PVPResultsWindow>();
	}

	public static void ProcessBackButton()
	{
		// Assumes the window is open, since Instance is null before AddToScene returns and after
		// OnDestroy.
		Instance.closeWindow();
	}

	private void Awake()
	{
		// Both reward-button prefabs come from the contracts folder; a missing one is only logged,
		// and Awake carries on.
		rewardButtonPrefab = (GameObject)Resources.Load(UIPaths.ContractsPrefabs + "ContractEquipmentRewardButton", typeof(GameObject));
		largeRewardButtonPrefab = (GameObject)Resources.Load(UIPaths.ContractsPrefabs + "ContractSimpleRewardButton", typeof(GameObject));
		if (rewardButtonPrefab == null || largeRewardButtonPrefab == null)
		{
			Log.Print("One of PvP results window prefabs was not found!");
		}

		CloseButton.onClick = onCloseButtonClick;
		OkButton.onClick = onCloseButtonClick;
		OkButton.SetText(Localization.Instance.Get("Global.Close"));

		// A null event counts as a defeat; ResultLabel's Phase is then 1 for a victory and 0 for a
		// defeat.
		bool bWon = FinishedEvent != null && FinishedEvent.BattleResultStatus == PvpArenaBattleResultStatus.WON;
		HeaderLabel.text = Localization.Instance.Get("PVPResultsWindow.Title");
		ResultLabel.text = Localization.Instance.Get(bWon ? "PVPWindow.Battle.Victory" : "PVPWindow.Battle.Defeat");
		ResultLabel.Phase = bWon ? 1 : 0;
		RewardsLabel.text = Localization.Instance.Get("QuestWindow.Awards");

		// The table's x position is read before any reward is added, so CenterHorizontally centres
		// the filled table around the prefab's own spot.
		xDefaultRewardsTablePos = RewardsTable.cachedTransform.localPosition.x;
		clearRewards();
		if (Reward != null)
		{
			addRewards(RewardsTable, Reward.Rewards, false);
			addItemRewards(RewardsTable, Reward.Rewards, true);
		}
		RewardsTable.Reposition();
		RewardsTable.CenterHorizontally(xDefaultRewardsTablePos, true);

		UIAnchor anchor = GetComponentInChildren<UIAnchor>();
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	private void closeWindow()
	{
		UITransitionManager.Instance.StartTransition<PVPResultsWindow>(false);
	}
}
