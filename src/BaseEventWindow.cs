/*
 * Shows a reward pop-up filled from the static Rewards and LevelUpUnlockedItems. Awake loads the
 * reward-button prefabs from paths the subclass supplies, wires and localizes the buttons and
 * labels, and records where both tables sit by default. If Preload is set, Awake hides the window
 * by moving it far off-screen. updateData fills the tables and recenters them on the recorded
 * positions. Closing claims the rewards, either through the saved async operation or directly.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseEventWindow : SocialEventWindow
{
	public UIComplexImageButton OKButton;
	public UIComplexImageButton CloseButton;
	/// <summary>
	/// Check box "post to Twitter"; its state is remembered in SocialStats when the window closes.
	/// </summary>
	public UICheckedImageButton TwitterButton;
	public UITable MonetaryRewardsTable;
	public UILabel HeaderLabel;
	public UILabel CongratulationsLabel;
	public UILabel RewardsLabel;	
	public UILabel MonetaryRewardsLabel;
	public UITexture TutorialShade;
	public UITexture Shade;
	public GameObject EffectPlaceholder;
	public GameObject BackgroundEffectPlaceholder;

	private UICamera OverlayCamera;
	private UIPanel OverlayPanel;

	public float crystalIconXOffset;
	public float crystalIconYOffset;

	/// <summary>
	/// Starts true, so the first switchVisibility call hides the window.
	/// </summary>
	private bool bVisible = true;

	private float xDefaultRewardsTablePos;
	private float xDefaultMonetaryRewardsTablePos;

	/// <summary>
	/// Stays false during Awake, so a Preload hide there skips the forced widget update.
	/// </summary>
	private bool bInitialized = false;

	public static bool Preload { get; set; }
	public static Rewards.MultipleRewards Rewards { get; set; }
	public static SavedAsyncOps.ClaimObjectReward ClaimRewardAsyncOp { get; set; }
	public static List<int> LevelUpUnlockedItems { get; set; }

	protected override void Awake()
	{
		base.Awake();

		CongratulationsLabel.Initialize();
		RewardsLabel.Initialize();
		MonetaryRewardsLabel.Initialize();

		rewardButtonPrefab = (GameObject)Resources.Load(getRewardButtonPrefabPath(), typeof(GameObject));
		largeRewardButtonPrefab = (GameObject)Resources.Load(getLargeRewardButtonPrefabPath(), typeof(GameObject));
		if(rewardButtonPrefab == null || largeRewardButtonPrefab == null)
		{
			Log.Print("One of levelup / reputation window prefabs was not found!");
		}

		OKButton.onClick = onOKButtonClick;
		if(CloseButton != null)
		{
			CloseButton.onClick = onCloseButtonClick;
		}

		OKButton.SetText(Localization.Instance.Get("LevelUp.Hurray"));
		// The checkbox starts from the value stored in SocialStats.
		TwitterButton.Checked = SocialStats.S.UseTwitter;
		CongratulationsLabel.text = Localization.Instance.Get("LevelUp.Congratulations");
		RewardsLabel.text = Localization.Instance.Get("LevelUp.Rewards");
		MonetaryRewardsLabel.text = Localization.Instance.Get("LevelUp.AvailableItems");
		
		OverlayCamera = GetComponentInChildren<UICamera>();
		OverlayPanel = OverlayCamera.GetComponent<UIPanel>();
		xDefaultRewardsTablePos = RewardsTable.cachedTransform.localPosition.x;
		xDefaultMonetaryRewardsTablePos = MonetaryRewardsTable.cachedTransform.localPosition.x;
		
		UIAnchor anchor = GetComponent<UIAnchor>();
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);
		UITools.ScaleTutorialShade(TutorialShade);
		
		if (Preload)
		{
			switchVisibility();
		}
		
		bInitialized = true;
	}

	private void attachCrystalsIcon(UILabel label, UISprite sprite)
	{
		float x = label.cachedTransform.localPosition.x;
		// With a right pivot, the icon goes left of the label's anchor by its own width plus the
		// offset. Otherwise it goes past the last line's pixel width. For example, width 50,
		// pixelSize 1 and offset 4 give dx 54.
		float dx = (label.pivot == UIWidget.Pivot.Right) ? -sprite.cachedTransform.localScale.x - crystalIconXOffset : label.LastLineWidth * label.font.atlas.pixelSize + crystalIconXOffset;
		float y = label.cachedTransform.localPosition.y + crystalIconYOffset;
		UITools.RepositionXY(sprite.cachedTransform, x + dx, y);
	}

	protected abstract string getRewardButtonPrefabPath();
	
	protected abstract string getLargeRewardButtonPrefabPath();

	protected void switchVisibility()
	{
		// Hiding shifts every direct child of the window and of the overlay camera by -18000 in x,
		// and showing shifts them back. Calls must alternate, or the children drift away from
		// their positions.
		bVisible = !bVisible;

		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			UITools.RepositionX(child, child.localPosition.x + (bVisible ? 18000 : -18000));
		}

		for (int i = 0; i < OverlayCamera.transform.childCount; ++i)
		{
			Transform child = OverlayCamera.transform.GetChild(i);
			UITools.RepositionX(child, child.localPosition.x + (bVisible ? 18000 : -18000));
		}

		if (bInitialized)
		{
			UITools.ForceAllWidgetsUpdate(transform);
			UITools.ForceAllWidgetsUpdate(OverlayCamera.transform);
		}

		// While hidden, the overlay camera is off and the panel stops updating.
		UITools.SetCameraState(OverlayCamera, bVisible);
		OverlayPanel.DisableUpdates = !bVisible;
	}

	protected virtual void updateData()
	{
		clearRewards();
		for (int i = 0; i < LevelUpUnlockedItems.Count; ++i)
		{
			int itemID = LevelUpUnlockedItems[i];
			Item item = null;
			Items.PackagedShip ship = null;
			// The id is looked up in the item table first, then in the packaged ships. An id found
			// in neither is logged and skipped, and a found ship replaces the item.
			if (!ItemUtility.ItemReferences.TryGetValue(itemID, out item) && !ItemUtility.PackagedShipReferences.TryGetValue(itemID, out ship))
			{
				Log.PrintError("Can't find unlocked in LevelUp window item [" + itemID + "]");
				continue;
			}

			if (ship != null)
			{
				item = ship;
			}
			
			addItemReward(RewardsTable, item, string.Empty);       
		}

		// Rewards must be non-null at this point. Its rewards fill the monetary table in two
		// passes.
		addRewards(MonetaryRewardsTable, Rewards.Rewards, false);
		addItemRewards(MonetaryRewardsTable, Rewards.Rewards,true);

		RepositionTables();

		TutorialShade.alpha = 0.0f;
	}

	public void RepositionTables()
	{
		RewardsTable.Reposition();
		RewardsTable.CenterHorizontally(xDefaultRewardsTablePos);
		MonetaryRewardsTable.Reposition();
		MonetaryRewardsTable.CenterHorizontally(xDefaultMonetaryRewardsTablePos);
	}

	protected virtual void OnDestroy()
	{
		// Only the first child of each placeholder is destroyed.
		if (BackgroundEffectPlaceholder != null && BackgroundEffectPlaceholder.gameObject != null && BackgroundEffectPlaceholder.transform.childCount > 0)
		{
			Destroy(BackgroundEffectPlaceholder.transform.GetChild(0).gameObject);
		}
		if (EffectPlaceholder != null && EffectPlaceholder.gameObject != null && EffectPlaceholder.transform.childCount > 0)
		{
			Destroy(EffectPlaceholder.transform.GetChild(0).gameObject);
		}
	}

	private void onOKButtonClick(UIComplexImageButton button) 
	{ 
		onWindowClose();
	}

	private void onCloseButtonClick(UIComplexImageButton button) 
	{ 
		onWindowClose();
	}

	protected virtual void onWindowClose()
	{
		// A saved async operation takes priority. Otherwise the rewards are claimed directly, and
		// when both are null nothing is claimed.
		if (ClaimRewardAsyncOp == null && Rewards != null)
		{
			Rewards.Claim(null, false, false, true);
		}
		else if (ClaimRewardAsyncOp != null)
		{
			ClaimRewardAsyncOp.ExecuteNormally();
		}
	}
}
