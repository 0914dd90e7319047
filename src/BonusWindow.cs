/*
 * Drives the modal daily bonus window, which shows five reward days, the artifact parts collected
 * so far and an artifact and persona image. AddToScene and RemoveFromScene open and close it
 * through WindowManager, and Preload selects one of two modes. In preload mode the first
 * AddToScene builds the window hidden offscreen, and later calls push it and move it back into
 * view. Otherwise each call pushes a fresh window and fills it at once. Awake builds the day items
 * and artifact parts once. updateData refills them from DailyBonusManager and DailyBonusInfo
 * whenever the window is shown, and Update loads the images on the frame after bUpdateImages is
 * set.
 */
using System;

using UnityEngine;

public class BonusWindow : MonoBehaviour
{
	public static BonusWindow Instance
	{
		get;
		set;
	}

	private const int daysCount = 5;
	/// <summary>
	/// Horizontal distance added to or subtracted from every child's x position to move the window
	/// out of view instead of deactivating it.
	/// </summary>
	private const float hiddenOffset = 31000.0f;

	public static bool Preload
	{
		get;
		set;
	}
	public static UITexture WindowShade
	{
		get
		{
			return Instance != null ? Instance.Shade : null;
		}
	}
	public static Rewards.Reward Reward
	{
		get;
		set;
	}
	/// <summary>
	/// When set, closing the window runs this operation instead of claiming Reward directly.
	/// </summary>
	public static SavedAsyncOps.ClaimDailyBonusReward ClaimRewardAsyncOp
	{
		get;
		set;
	}

	public UIComplexImageButton CloseButton;
	public UIComplexImageButton FreeGoldButton;

	public UILabel TitleLabel;
	public UILabel InfoLabel;
	public UILabel AmuletProposalLabel;
	public UILabel AmuletProposalDaysLabel;
	public UILabel TopArtifactProposalLabel;
	public UILabel BottomArtifactProposalLabel;

	public UISprite BottomInnerFrame;

	public UITexture ArtifactImage;
	public UITexture PersonaImage;

	public UITable BonusItemsTable;
	public UITable ArtifactPartsTable;

	public GameObject BonusArtifactPartPlaceholder;
	/// <summary>
	/// Assigned in the inspector but not read anywhere in this class.
	/// </summary>
	public float LastDayLabelXPos;

	public UITexture Shade;
	public UITexture TutorialShade;
	public UICamera OverlayCamera;

	/// <summary>
	/// One artifact part widget is created per material, so the length of this array sets how many
	/// parts are shown.
	/// </summary>
	[HideInInspector] public Material[] ArtifactPartsMaterials;

	private UIPanel BonusPanel;

	private bool bInitialized;
	private bool bUpdateImages;
	/// <summary>
	/// Starts true so that the first switchVisibility call, made from Awake in preload mode, hides
	/// the freshly built window.
	/// </summary>
	private bool bVisible = true;

	private BetterList<BonusWindowItem> bonusItemsList = new BetterList<BonusWindowItem>(daysCount);
	private BetterList<BonusWindowArtifactPart> artifactPartsList = new BetterList<BonusWindowArtifactPart>(4);

	public static void AddToScene()
	{
		// In preload mode the first call only instantiates the window; Awake then moves it
		// offscreen without pushing it onto the window stack. Each later call pushes the existing
		// instance and makes it visible, and the visibility toggle also refreshes its data.
		if (Preload)
		{
			if (Instance == null)
			{
				GameObject res = (GameObject)Resources.Load("Prefabs/UI/Bonus/BonusWindow", typeof(GameObject));
				Instance = UITools.AddUIObject<BonusWindow>(WindowManager.MainUICamera.gameObject, res);
			}
			else
			{
				WindowManager.PushWindow<BonusWindow>("Prefabs/UI/Bonus/BonusWindow", WindowManager.ShowFlags.Modal, Instance);
				Instance.switchVisibility();
				UIGlobalMenu.Instance.Hidden = true;
				Instance.TutorialShade.alpha = 0.0f;
				Instance.bUpdateImages = true;
			}
		}
		else
		{
			if (Instance == null)
			{
				// A freshly pushed window has not gone through switchVisibility, so its data is
				// filled here. Update is called directly so the images load now rather than on the
				// next frame.
				Instance = WindowManager.PushWindow<BonusWindow>("Prefabs/UI/Bonus/BonusWindow", WindowManager.ShowFlags.Modal, null);
				Instance.updateData();
				Instance.bUpdateImages = true;
				Instance.Update();
				UIGlobalMenu.Instance.Hidden = true;
			}
		}
	}
	public static void RemoveFromScene()
	{
		// Does nothing unless this window is the top window, so a repeated close does not pop some
		// other window.
		if (!WindowManager.IsOnTop<BonusWindow>())
			return;

		if (Preload)
		{
			// In preload mode the window is moved back offscreen and its images released, ready
			// for the next AddToScene to show it again.
			Instance.switchVisibility();
			UITexturesManager.UnloadTexture(Instance.ArtifactImage);
			UITexturesManager.UnloadTexture(Instance.PersonaImage);
		}
		// The pending async operation takes precedence; Reward is claimed only when no operation
		// is stored.
		if (ClaimRewardAsyncOp != null)
			ClaimRewardAsyncOp.ExecuteNormally();
		else if (Reward != null)
			Reward.Claim(null, true, false, true, false);

		WindowManager.PopWindow<BonusWindow>(!Preload);

		UIGlobalMenu.Instance.Hidden = false;

		// Assigning RequestedMode to itself matters only through its setter, which runs again once
		// the fitting mode is back on top.
		if (WindowManager.IsOnTop<FittingModeControler>())
			FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;


		SaleActionsManager.S.LastActionWindowClosedTime = SpaceTime.realtimeSinceStartup;
	}

	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	private void Awake()
	{
		TopArtifactProposalLabel.Initialize();
		BottomArtifactProposalLabel.Initialize();

		GameObject bonusItemPrefab = (GameObject)Resources.Load("Prefabs/UI/Bonus/BonusItem", typeof(GameObject));
		GameObject artifactPartPrefab = (GameObject)Resources.Load("Prefabs/UI/Bonus/ArtifactPart", typeof(GameObject));
		if (bonusItemPrefab == null || artifactPartPrefab == null)
			Log.Print("Failed to load one of bonus window prefabs!");

		// Builds one item per day, labelled "Day 1" to "Day 5", each with an arrow to the next day
		// except the last one.
		for (int i = 0; i < daysCount; ++i)
		{
			BonusWindowItem item = UITools.AddUIObject<BonusWindowItem>(BonusItemsTable.gameObject, bonusItemPrefab);
			item.Day = Localization.Instance.Get("Global.Day") + " " + (i + 1);
			item.ShowArrow = (i < daysCount - 1);

			bonusItemsList.Add(item);
		}
		BonusWindowItem lastBonusItem = bonusItemsList.buffer[bonusItemsList.size - 1];
		// The final day is marked special, which gives it the special frame in updatePhases.
		lastBonusItem.Special = true;
		BonusItemsTable.Reposition();

		for (int i = 0; i < ArtifactPartsMaterials.Length; ++i)
		{
			BonusWindowArtifactPart artifactPart = UITools.AddUIObject<BonusWindowArtifactPart>(ArtifactPartsTable.gameObject, artifactPartPrefab);
			Useful.SetLayerRecursively(artifactPart.gameObject, ArtifactPartsTable.gameObject.layer);

			artifactPart.Image.material = ArtifactPartsMaterials[i];
			// Parts at odd indices (1, 3, ...) get an inverted arrow; updateData rotates their
			// connection effect by 180 degrees to match.
			artifactPart.InvertArrow = ((i % 2) != 0);

			artifactPartsList.Add(artifactPart);
		}
		ArtifactPartsTable.Reposition();

		TitleLabel.text = Localization.Instance.Get("BonusWindow.Title");
		AmuletProposalLabel.text = Localization.Instance.Get("BonusWindow.AmuletProposal.1");
		AmuletProposalDaysLabel.text = daysCount + " " + Localization.Instance.Get("BonusWindow.AmuletProposal.2");

		if (PlayerContext.S.ShowFreeGoldButtonsCondition)
		{
			FreeGoldButton.SetText(Localization.Instance.Get("FreeGold.ButtonLabel"));
			FreeGoldButton.onClick = onFreeGoldButtonClick;
			FreeGoldButton.Visible = true;
		}
		else
		{
			FreeGoldButton.SetText(string.Empty);
			FreeGoldButton.Visible = false;
		}

		// The gap between the two labels is measured from the prefab layout before the texts are
		// replaced, so it must be read before those assignments.
		float spaceHeight = TopArtifactProposalLabel.cachedTransform.localPosition.y - BottomArtifactProposalLabel.cachedTransform.localPosition.y - UITools.getLabelHeight(TopArtifactProposalLabel);
		TopArtifactProposalLabel.text = Localization.Instance.Get("BonusWindow.ArtifactProposal.1");
		BottomArtifactProposalLabel.text = Localization.Instance.Get("BonusWindow.ArtifactProposal.2");
		float totalHeight = UITools.getLabelHeight(TopArtifactProposalLabel) + UITools.getLabelHeight(BottomArtifactProposalLabel) + spaceHeight;

		// This simplifies to half of totalHeight. For example, a frame height of 100 and a
		// totalHeight of 60 give 50 - 20 = 30, so the top label sits 30 above the frame's centre
		// and the two labels are centred as one block.
		float offsetY = BottomInnerFrame.cachedTransform.localScale.y * 0.5f - (BottomInnerFrame.cachedTransform.localScale.y - totalHeight) * 0.5f;
		UITools.RepositionY(TopArtifactProposalLabel.cachedTransform, BottomInnerFrame.cachedTransform.localPosition.y + offsetY);
		UITools.RepositionY(BottomArtifactProposalLabel.cachedTransform, TopArtifactProposalLabel.cachedTransform.localPosition.y - UITools.getLabelHeight(TopArtifactProposalLabel) - spaceHeight);

		BonusPanel = GetComponent<UIPanel>();

		CloseButton.onClick = onCloseButtonClick;
		CloseButton.SetText(Localization.Instance.Get("BonusWindow.Thanks"));
		// Without the free gold button the close button is moved to x = 0 so it sits centred on
		// its own.
		if (!PlayerContext.S.ShowFreeGoldButtonsCondition)
			UITools.RepositionX(CloseButton.cachedTransform, 0.0f);

		TutorialShade.alpha = 0.0f;

		UIAnchor anchor = GetComponent<UIAnchor>();
		anchor.UpdateAndDeactivate();

		UITools.ScaleShade(Shade);
		UITools.ScaleTutorialShade(TutorialShade);

		// BonusPanel must already be assigned at this point, because switchVisibility writes to
		// it. The toggle skips the widget refresh and updateData here because bInitialized is
		// still false.
		if (Preload)
		{
			ArtifactImage.Visible = false;
			PersonaImage.Visible = false;
			switchVisibility();
		}

		bInitialized = true;
	}
	private void Update()
	{
		if (bUpdateImages)
		{
			bUpdateImages = false;
			// The artifact image shows the completion stage that matches how many artifact parts
			// have been collected.
			UpdateImages(DailyBonusInfo.S.ArtifactCompletionStages[DailyBonusManager.S.CompletedArtifactParts], "Quest_Johonson_Window");
		}
	}

	private void updateData()
	{
		// When all five days are done, the last-day text is used. The {1} and {2} placeholders are
		// then filled with the reward for the day just claimed and the reward for the next day.
		InfoLabel.text = Localization.Instance.Get(DailyBonusManager.S.CompletedDays == daysCount ? "BonusWindow.LastDayInformation" : "BonusWindow.Information");

		for (int i = 0; i < daysCount; ++i)
		{
			BonusWindowItem item = bonusItemsList.buffer[i];

			if (i == daysCount - 1)
			{
				// The last day's icon normally shows the next part to be earned. Once all days are
				// complete, the count is reduced by one so that the part just earned is shown
				// instead. For example, 3 parts with 5 days done shows part index 2.
				int completedArtifactParts = DailyBonusManager.S.CompletedArtifactParts;
				if (DailyBonusManager.S.CompletedDays == daysCount)
					--completedArtifactParts;

				string part = DailyBonusInfo.S.ArtifactParts[completedArtifactParts];
				item.Quality = ItemQuality.Common;
				item.Type = BonusWindowItem.ItemTypes.EQUIPMENT;
				item.ArtifactPartIcon = part;

				string name = Localization.Instance.Get("BonusWindow.ArtifactPart");
				// For example, with CompletedDays = 2, day index 1 fills {1} and day index 2 fills
				// {2}.
				if (i == DailyBonusManager.S.CompletedDays - 1)
					InfoLabel.text = InfoLabel.text.Replace("{1}", name);
				else if (i == DailyBonusManager.S.CompletedDays)
					InfoLabel.text = InfoLabel.text.Replace("{2}", name);
			}
			else
			{
				Rewards.Reward reward = DailyBonusInfo.S.DailyRewards[i];
				if (reward is Rewards.ItemReward)
				{
					Rewards.ItemReward itemReward = (Rewards.ItemReward)reward;
					Item rewardItem = ItemUtility.ItemReferences[itemReward.ItemTemplateID];

					item.CurrentItem = rewardItem;
					// Equipment is shown without a quantity; other items show the reward amount on
					// the plate.
					item.Type = rewardItem.IsEquipmentIcon ? BonusWindowItem.ItemTypes.EQUIPMENT : BonusWindowItem.ItemTypes.MULTIPLE_CONSUMABLES;

					if (item.Type == BonusWindowItem.ItemTypes.MULTIPLE_CONSUMABLES)
						item.Quantity = itemReward.Amount.ToString();

					item.Quality = item.CurrentItem.Quality;
				}
				else
				{
					// CurrentItem is cleared first because its setter resets the icon;
					// CurrentReward then sets the icon for the reward type.
					item.CurrentItem = null;
					item.CurrentReward = reward;
					item.Quality = ItemQuality.Common;
					item.Type = BonusWindowItem.ItemTypes.MULTIPLE_CONSUMABLES;
					item.Quantity = reward.GetNumericValue().ToString();
				}

				string rewardString = string.Empty;
				if (item.CurrentItem != null)
				{
					rewardString = item.CurrentItem.TypeString;
				}
				else
				{
					// Reward types not listed here leave rewardString empty, so the placeholder is
					// replaced with nothing.
					if (reward is Rewards.GameMoneyReward)
						rewardString = Localization.Instance.Get("BonusWindow.MonetaryReward");
					else if (reward is Rewards.RealMoneyReward)
						rewardString = Localization.Instance.Get("BonusWindow.RealMoneyReward");
					else if (reward is Rewards.ExperienceReward)
						rewardString = Localization.Instance.Get("BonusWindow.ExperienceReward");
					else if (reward is Rewards.ReputationReward)
						rewardString = Localization.Instance.Get("BonusWindow.ReputationReward");
				}

				if (i == DailyBonusManager.S.CompletedDays - 1)
					InfoLabel.text = InfoLabel.text.Replace("{1}", rewardString);
				else if (i == DailyBonusManager.S.CompletedDays)
					InfoLabel.text = InfoLabel.text.Replace("{2}", rewardString);
			}

			// The day just claimed is highlighted, and earlier days are marked inactive so they
			// show a check icon.
			item.Selected = (i == DailyBonusManager.S.CompletedDays - 1);
			item.InactiveBonus = (i < DailyBonusManager.S.CompletedDays - 1);
			item.updatePhases();
		}

		for (int i = 0; i < artifactPartsList.size; ++i)
		{
			BonusWindowArtifactPart artifactPart = artifactPartsList.buffer[i];

			// The first CompletedArtifactParts parts use their active icons, and the rest use the
			// disabled variants.
			bool active = i < DailyBonusManager.S.CompletedArtifactParts;
			artifactPart.Icon = (active) ? DailyBonusInfo.S.ArtifactParts[i] : DailyBonusInfo.S.ArtifactDisabledParts[i];
			artifactPart.Active = active;

			if (active)
			{
				GameObject connectEffect = UITools.SpawnUIEffect("Prefabs/FX/Interface/FX_ConnectLine", artifactPart.gameObject);
				UITools.Reposition(connectEffect.transform, artifactPart.Arrow.cachedTransform.localPosition.x, artifactPart.Arrow.cachedTransform.localPosition.y, 4);
				if ((i % 2) != 0)
					UITools.SetRotationZ(connectEffect.transform, 180.0f);
			}
		}
	}

	private void UpdateImages(string artifactName, string personaName)
	{
		UITexturesManager.LoadTexture(ArtifactImage, "Textures/" + UIQuality.GetPath(true) + "/Artifacts/", artifactName, null, true);
		// If the named persona texture is missing, "Quest_unknown" is passed as the fallback name.
		UITexturesManager.LoadTexture(PersonaImage, "Textures/" + UIQuality.GetPath(true) + "/QuestNPC/", personaName, "Quest_unknown", true);
        UITexturesManager.SetPlatformScale(PersonaImage);
        PersonaImage.UpdateOnce = true;
	}
	private void OnDestroy()
	{
		Instance = null;

		UITexturesManager.UnloadTexture(ArtifactImage);
		UITexturesManager.UnloadTexture(PersonaImage);
	}

	private void switchVisibility()
	{
		bVisible = !bVisible;

		// Showing adds the offset and hiding subtracts it, so two toggles return every child to
		// its original x position.
		float movePos = bVisible ? +hiddenOffset : -hiddenOffset;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			UITools.RepositionX(child, child.localPosition.x + movePos);
		}

		if (bInitialized)
			UITools.ForceAllWidgetsUpdate(transform);

		// While hidden, the panel stops updating. After initialisation, each toggle also refills
		// the window's data.
		BonusPanel.DisableUpdates = !bVisible;

		if (bInitialized)
			updateData();
	}

	private void onFreeGoldButtonClick(UIComplexImageButton button)
	{
		// The gold placement is stored before the offers are shown.
		TapjoyImplPlugin.CachedGoldPlace = FreeGoldPlace.DailyBonus;
		TapjoyImplPlugin.Instance.ShowOffers();
	}
	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	private void closeWindow()
	{
		// Closing goes through the transition manager rather than popping the window directly; the
		// back button and the close button share this path.
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<BonusWindow>(false);
	}
}
