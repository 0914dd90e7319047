/*
 * Shows the PVP rank special-reward window: it lists the ships and items in the static
 * SpecialRewards, claims them, and shows the rank icon and a background effect. Callers set
 * ReputationInfo and SpecialRewards before AddToScene, which accepts only the pvp race. With
 * Preload, the first call just builds the object and a later call pushes and shows it; otherwise a
 * call pushes a new window unless one already exists. RemoveFromScene pops it and raises Closed,
 * and onWindowClose starts the closing transition.
 */
using UnityEngine;
using System;
using Rewards;

public class ReputationSpecialWindow : BaseEventWindow
{
	public static event Action Closed;
	
	public UISprite ShadeOverlay;
	
	public UILabel ReputationLabel;
	
	public UITexture RankImage;
	
	public static Rewards.MultipleRewards SpecialRewards
	{
		get; 
		set;
	} 

	public static ReputationInfo ReputationInfo
	{
		get; 
		set;
	} 
	
	public static ReputationSpecialWindow Instance
	{
		get; 
		private set;
	} 
	
	public static UITexture WindowShade
	{
		get
		{
			return Instance != null ? Instance.Shade : null;
		}
	}
	
	protected override bool CanUpdateWindow
	{
		get { return !UITransitionManager.IsAnimationInProgress && WindowManager.IsOnTop<ReputationSpecialWindow>() && Instance != null; }
	}
	
	public static void EnableEffects(bool bEnable)
	{
		if (WindowManager.IsInStack<ReputationSpecialWindow>() && Instance != null)
		{
			Instance.BackgroundEffectPlaceholder.SetActiveRecursively(bEnable);
		}
	}
	
	public static void AddToScene()
	{
		string prefabPath = string.Empty;
		// Any race other than pvp logs an error and returns before the window is touched.
		if(ReputationInfo.Race == Races.pvp)
		{
			prefabPath = "PVPRankSpecialWindow";
		}
		else
		{
			Log.Error("Fatal error - unsupported race type: " + ReputationInfo.Race);
			return;
		}
		
		if (Preload)
		{
			// The first preload call only instantiates the prefab under the main UI camera without
			// showing it. No rebuild happens on changed info, so labels baked in Awake keep the
			// values from the first build.
			if (Instance == null)
			{
				GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Reputation/" + prefabPath, typeof(GameObject));
				Instance = UITools.AddUIObject<ReputationSpecialWindow>(WindowManager.MainUICamera.gameObject, prefab);
			}
			else
			{
				// The existing instance is pushed as modal, made visible and refreshed, which also
				// rebuilds and claims the rewards.
				WindowManager.PushWindow<ReputationSpecialWindow>("Prefabs/UI/Reputation/" + prefabPath, WindowManager.ShowFlags.Modal, Instance);
				Instance.switchVisibility();
				Instance.updateData();
				UIGlobalMenu.Instance.Hidden = true;

				SoundManager.instance.PlayAudioUI(UISoundPreset.S.LevelUp);
			}
		}
		else
		{
			// A second call while the window exists is ignored.
			if (Instance != null)
			{
				return;
			}
			
			Instance = WindowManager.PushWindow<ReputationSpecialWindow>("Prefabs/UI/Reputation/" + prefabPath, WindowManager.ShowFlags.Modal);
			
			Instance.updateData();
			UIGlobalMenu.Instance.Hidden = true;

			SoundManager.instance.PlayAudioUI(UISoundPreset.S.LevelUp);
		}
	}
	
	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<ReputationSpecialWindow>())
		{
			return;
		}
		
		if(Preload)
		{
			// A preloaded instance is hidden and popped with !Preload so AddToScene can show it
			// again.
			Instance.switchVisibility();
		}
		
		WindowManager.PopWindow<ReputationSpecialWindow>(!Preload);
		
		UIGlobalMenu.Instance.Hidden = false;
		if (WindowManager.IsOnTop<FittingModeControler>())
		{
			// Assigning RequestedMode its own value reruns the property's setter with the current
			// mode.
			FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
		}
		
		if (Closed != null)
		{
			Closed();
		}
	}
	
	public static void ProcessBackButton()
	{
		Instance.onWindowClose();
	}
	
	protected override string getRewardButtonPrefabPath()
	{
		return "Prefabs/UI/Reputation/" + getPrefabPrefix() + "EquipmentRewardButton";
	}
	
	protected override string getLargeRewardButtonPrefabPath()
	{
		return "Prefabs/UI/Reputation/" + getPrefabPrefix() + "SimpleRewardButton";
	}
	
	private string getPrefabPrefix()
	{
		// Reward buttons therefore load "Prefabs/UI/Reputation/RankEquipmentRewardButton" and
		// "Prefabs/UI/Reputation/RankSimpleRewardButton".
		return "Rank";
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		HeaderLabel.text = Localization.Instance.Get("PVPRankWindow.Header");
		ReputationLabel.text = Localization.Instance.Get("ReputationLevel.Congratulations");
		RewardsLabel.text = Localization.Instance.Get("QuestRewardWindow.ShipReward") + ":";
		MonetaryRewardsLabel.text = Localization.Instance.Get("QuestRewardWindow.ItemRewards") + ":";
		string reputation = Localization.Instance.Get("PVPWindow.YourRank");
		// {rep} gets the localized "your rank" text and {race} gets the rank name.
		string race = ReputationInfo.Name;
		string text = Localization.Instance.Get("ReputationLevel.Reputation")
			.Replace("{rep}", reputation)
				.Replace("{race}", race);
		
		// AddToScene admits only pvp, so the composed text lands on ReputationLabel and replaces
		// the congratulations text set above.
		if(ReputationInfo.Race == Races.pvp)
		{
			ReputationLabel.text = text;
		}
		else
		{
			CongratulationsLabel.text = text;
		}
		
		if (PlayerContext.S != null && PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
		{
			HideSocialElements();
			ShadeOverlay.Visible = false;
		}
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		if (RankImage != null)
		{
			UITexturesManager.UnloadTexture(RankImage);
		}
		
		Instance = null;
	}
	
	protected override void updateData()
	{
		// Does not call base.updateData; the reward tables are cleared and rebuilt from
		// SpecialRewards each time this runs.
		clearRewards();
		
		for (var i = 0; i < SpecialRewards.Rewards.Count; i++)
		{
			Rewards.Reward reward = SpecialRewards.Rewards[i];
			
			// Ship rewards go to MonetaryRewardsTable as packaged ships; item rewards are looked
			// up by template ID in ItemUtility.ItemReferences and go to RewardsTable with their
			// amount as text. Rewards of any other type are not listed.
			if (reward is ShipReward) 
			{
				addItemReward(MonetaryRewardsTable, (reward as ShipReward).GetPackagedShip());
			} 
			else if (reward is ItemReward) 
			{
				addItemReward(RewardsTable, ItemUtility.ItemReferences[(reward as ItemReward).ItemTemplateID], (reward as ItemReward).Amount.ToString(), true);
			}
		}
		
		// Tables are laid out only after every entry is added; the rewards are then claimed with
		// the flags shown, and that claim happens on every run of updateData.
		RepositionTables();
		
		SpecialRewards.Claim(null, false, false, true);
		
		// The tutorial shade is made fully transparent.
		TutorialShade.alpha = 0f;
		
		//Additional data
		if(ReputationInfo.Race == Races.pvp)
		{
			ReputationInfo info = PlayerContext.S.Reputation.Reputations[Races.pvp].Info;
			UITexturesManager.LoadTexture(RankImage, "Textures/" + UIQuality.GetPath() + "/Icons/Rank/", info.SpriteNameBig);
		}
		
		string prefabPath = string.Empty;
		
		// Only the rank bokeh effect is used; its particles are then scaled by the reciprocal of
		// the first UIRoot's scale, e.g. 0.5 gives 2.
		prefabPath = "FX_FonBokeh_Rank";
		
		UITools.SpawnUIEffect("Prefabs/FX/Interface/Awards/" + prefabPath, BackgroundEffectPlaceholder);
		Transform uiRootTransform = UIRoot.list[0].transform;
		float localScaleX = 1f / uiRootTransform.localScale.x;
		float localScaleY = 1f / uiRootTransform.localScale.y;
		float localScaleZ = 1f / uiRootTransform.localScale.z;
		foreach (ParticleSystem ps in BackgroundEffectPlaceholder.GetComponentsInChildren<ParticleSystem>())
		{
			UITools.SetScale(ps.transform, localScaleX, localScaleY, localScaleZ);
		}
	}
	
	protected override void onWindowClose()
	{
		base.onWindowClose();
		
		// The Twitter toggle's state is stored in SocialStats before the closing transition
		// starts.
		SocialStats.S.UseTwitter = TwitterButton.Checked;
		
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<ReputationSpecialWindow>(false);
	}
}
