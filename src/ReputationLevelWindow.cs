/*
 * Shows the modal reputation or PVP rank level-up window for the race held in the static
 * ReputationInfo, which callers set before calling AddToScene. AddToScene picks a race-specific
 * prefab. With Preload it builds a reusable instance; otherwise it pushes a fresh window onto the
 * stack. RemoveFromScene pops it and raises Closed. Awake bakes the header and congratulation text
 * from ReputationInfo once, so builtRace and builtName let a preloaded instance be rebuilt when
 * that info changes. updateData adds the rank icon and a background particle effect, and
 * onWindowClose starts the closing transition.
 */
using UnityEngine;
using System;
using Rewards;

public class ReputationLevelWindow : BaseEventWindow
{
	public static event Action Closed;

	public UISprite ShadeOverlay;
	
	public UILabel ReputationLabel;
	
	public UITexture RankImage;
	
	// Race and name that the prefab and labels of this instance were built from.
	private Races builtRace;
	private string builtName;
	
	public static ReputationInfo ReputationInfo
	{
		get; 
		set;
	} 
	
	public static ReputationLevelWindow Instance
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
		get { return !UITransitionManager.IsAnimationInProgress && WindowManager.IsOnTop<ReputationLevelWindow>() && Instance != null; }
	}

	public static void EnableEffects(bool bEnable)
	{
		if (WindowManager.IsInStack<ReputationLevelWindow>() && Instance != null)
		{
			Instance.BackgroundEffectPlaceholder.SetActiveRecursively(bEnable);
		}
	}
	
	public static void AddToScene()
	{
		// Each supported race maps to its own prefab name; any other race logs an error and
		// returns before any window state changes.
		string prefabPath = string.Empty;
		if(ReputationInfo.Race == Races.Aury)
		{
			prefabPath = "AuryReputationWindow";
		}
		else if(ReputationInfo.Race == Races.Geredo)
		{
			prefabPath = "GeredoReputationWindow";
		}
		else if(ReputationInfo.Race == Races.pvp)
		{
			prefabPath = "PVPRankWindow";
		}
		else
		{
			Log.Error("Fatal error - unsupported race type: " + ReputationInfo.Race);
			return;
		}

		if (Preload)
		{
			// With preloading, the first call only instantiates the prefab under the main UI
			// camera and neither pushes nor shows it; a later call takes the branch below to
			// display it.
			if (Instance == null)
			{
				GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Reputation/" + prefabPath, typeof(GameObject));
				Instance = UITools.AddUIObject<ReputationLevelWindow>(WindowManager.MainUICamera.gameObject, prefab);
			}
			else
			{
				// Awake baked the labels from the race and name at build time, so a different race
				// or level name needs a new object, e.g. Aury to pvp, or the same race with a new
				// level name. DestroyImmediate runs OnDestroy, which clears Instance and unloads
				// the rank texture, before Instance is reassigned.
				if (Instance.builtRace != ReputationInfo.Race || Instance.builtName != ReputationInfo.Name)
				{
					DestroyImmediate(Instance.gameObject);
					GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Reputation/" + prefabPath, typeof(GameObject));
					Instance = UITools.AddUIObject<ReputationLevelWindow>(WindowManager.MainUICamera.gameObject, prefab);
				}
				// The existing instance is pushed as modal, made visible and refreshed; then the
				// global menu is hidden and the level-up sound plays.
				WindowManager.PushWindow<ReputationLevelWindow>("Prefabs/UI/Reputation/" + prefabPath, WindowManager.ShowFlags.Modal, Instance);
				Instance.switchVisibility();
				Instance.updateData();
				UIGlobalMenu.Instance.Hidden = true;

				SoundManager.instance.PlayAudioUI(UISoundPreset.S.LevelUp);
			}
		}
		else
		{
			// Without preloading, a second call while the window exists does nothing, so the push
			// and sound happen once per opening.
			if (Instance != null)
			{
				return;
			}
			
			Instance = WindowManager.PushWindow<ReputationLevelWindow>("Prefabs/UI/Reputation/" + prefabPath, WindowManager.ShowFlags.Modal);

			Instance.updateData();
			UIGlobalMenu.Instance.Hidden = true;

			SoundManager.instance.PlayAudioUI(UISoundPreset.S.LevelUp);
		}
	}
	
	public static void RemoveFromScene()
	{
		// Acts only when this window is on top, so a call while another window covers it is
		// ignored.
		if (!WindowManager.IsOnTop<ReputationLevelWindow>())
		{
			return;
		}
		
		if(Preload)
		{
			// A preloaded instance is hidden rather than discarded, and PopWindow receives
			// !Preload, so AddToScene can reuse the same object later.
			Instance.switchVisibility();
		}
		
		WindowManager.PopWindow<ReputationLevelWindow>(!Preload);

		UIGlobalMenu.Instance.Hidden = false;
		if (WindowManager.IsOnTop<FittingModeControler>())
		{
			// Assigning RequestedMode its own value runs the property's setter again with the
			// current mode once the fitting screen is back on top.
			FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
		}

		if (Closed != null)
		{
			Closed();
		}
	}

	public static void ProcessBackButton()
	{
		// Routes the back button through the same close path as the window's own close control;
		// Instance must exist when this is called.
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
	
	/// <summary>
	/// Example: Geredo gives "Prefabs/UI/Reputation/GeredoEquipmentRewardButton"; any other race
	/// returns an empty prefix, giving "Prefabs/UI/Reputation/EquipmentRewardButton".
	/// </summary>
	private string getPrefabPrefix()
	{
		if(ReputationInfo.Race == Races.Aury)
		{
			return "Aury";
		}
		else if(ReputationInfo.Race == Races.Geredo)
		{
			return "Geredo";
		}
		else if(ReputationInfo.Race == Races.pvp)
		{
			return "Rank";
		}
		return string.Empty;
	}
	
	protected override void Awake()
	{
		base.Awake();

		// Recorded so AddToScene can tell whether this instance still matches ReputationInfo.
		builtRace = ReputationInfo.Race;
		builtName = ReputationInfo.Name;

		HeaderLabel.text = Localization.Instance.Get(ReputationInfo.Race == Races.pvp ? "PVPRankWindow.Header" : "ReputationLevel.NewLevel");
		ReputationLabel.text = Localization.Instance.Get("ReputationLevel.Congratulations");
		string reputation = string.Empty;
		string race = string.Empty;
		if(ReputationInfo.Race == Races.Aury)
		{
			reputation = ReputationInfo.Name;
			race = Localization.Instance.Get("Global.Aury");
		}
		else if(ReputationInfo.Race == Races.Geredo)
		{
			reputation = ReputationInfo.Name;
			race = Localization.Instance.Get("Global.Geredo");
		}
		else if(ReputationInfo.Race == Races.pvp)
		{
			// For PVP the template slots are filled the other way round: {rep} gets the localized
			// "your rank" text and {race} gets the rank name.
			reputation = Localization.Instance.Get("PVPWindow.YourRank");
			race = ReputationInfo.Name;
		}

		string text = Localization.Instance.Get("ReputationLevel.Reputation")
			.Replace("{rep}", reputation)
			.Replace("{race}", race);
		
		// For PVP the composed text replaces the congratulations text set on ReputationLabel
		// above; other races keep that text and put the composed line in CongratulationsLabel.
		if(ReputationInfo.Race == Races.pvp)
		{
			ReputationLabel.text = text;
		}
		else
		{
			CongratulationsLabel.text = text;
		}
		
		// While the tutorial has the interface locked, the social controls and the shade overlay
		// are hidden.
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
		base.updateData();

		//Additional data
		if(ReputationInfo.Race == Races.pvp)
		{
			// The rank icon comes from the player's current PVP reputation entry, not from the
			// static ReputationInfo, and uses its big sprite.
			ReputationInfo info = PlayerContext.S.Reputation.Reputations[Races.pvp].Info;
			UITexturesManager.LoadTexture(RankImage, "Textures/" + UIQuality.GetPath() + "/Icons/Rank/", info.SpriteNameBig);
		}


		string prefabPath = string.Empty;
		if(ReputationInfo.Race == Races.Aury)
		{
			prefabPath = "FX_FonBokeh_Aury";
		}
		else if(ReputationInfo.Race == Races.Geredo)
		{
			prefabPath = "FX_FonBokeh_Geredo";
		}
		else if(ReputationInfo.Race == Races.pvp)
		{
			prefabPath = "FX_FonBokeh_Rank";
		}

		// The effect is spawned under BackgroundEffectPlaceholder, the same object EnableEffects
		// switches on and off.
		UITools.SpawnUIEffect("Prefabs/FX/Interface/Awards/" + prefabPath, BackgroundEffectPlaceholder);
		Transform uiRootTransform = UIRoot.list[0].transform;
		// Each particle transform is scaled by the reciprocal of the first UIRoot's scale,
		// cancelling it out; e.g. a root scale of 0.5 gives 2. UIRoot.list must hold at least one
		// root.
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

		// The Twitter toggle's state is stored in SocialStats when the window closes.
		SocialStats.S.UseTwitter = TwitterButton.Checked;
		
		// The window closes through an animated transition rather than by popping directly.
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<ReputationLevelWindow>(false);
	}
}
