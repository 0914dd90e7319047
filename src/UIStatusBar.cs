/*
 * Drives the top status bar: experience and PvP honour bars, a fuel readout with a regeneration
 * timer, and buttons for pause, options, screenshot, fuel and currency. AddToScene loads the
 * prefab under the main UI camera and fills the money labels. Start wires the button handlers and
 * pause events, widens the experience bar under flexible UI scaling, and then freezes the anchors
 * so that layout stays in place. Update redraws the fuel while the bar is visible;
 * RefreshExperience and RefreshHonor run only when called. The fuel and currency handlers close a
 * window that is on top before opening theirs, chaining the open in the transition's end action.
 */
using UnityEngine;
using System;
using System.Collections;

public class UIStatusBar : MonoBehaviour
{
	public UISlicedProgressBar ExperienceBar;
	public UISlicedProgressBar HonorBar;
	public UICustomProgressBar FuelTimer;
	
	public UICheckedImageButton AddFuelButton;
	public UICheckedImageButton AddCurrencyButton;
	
	public UICheckedImageButton CheatPanelButton;
	
	public UICheckedImageButton ShowPvpRanksButton;
	public UICheckedImageButton TakeSceenshotButton;
	
	public UICheckedImageButton PauseButton;
	public UICheckedImageButton OptionsButton;
	
	public UILabel PlayerLevelLabel;
	public UILabel FuelLabel;
	public UILabel FuelTimerLabel;
	public UILabel MoneyLabel;
	public UILabel CrystalsLabel;
	
	public UIPanel Panel;
	
	/// <summary>
	/// Set by AddToScene, or by Start when still empty, and cleared in OnDestroy.
	/// </summary>
	public static UIStatusBar Instance { get; set; }
	/// <summary>
	/// BlockInput value from before a screenshot, restored once the screenshot window's transition
	/// has started.
	/// </summary>
	bool saveInput;
	private bool bVisible = true;
	public bool Visible
	{
		get
		{
			return bVisible;
		}
		
		set
		{
			// Each direct child is toggled and clickability is reset. The pause button is also
			// blocked while any window is open, and the cheat button is always left unclickable.
			bVisible = value;
			for (int i = 0; i < transform.childCount; i++)
			{
				Transform childTransform = transform.GetChild(i);
				UITools.SetGameObjectActiveState(childTransform.gameObject, value);
			}
			// Refresh the buttons state
			AddFuelButton.Clickable = bVisible;
			AddCurrencyButton.Clickable = bVisible;
			OptionsButton.Clickable = bVisible;
			PauseButton.Clickable = bVisible && !WindowManager.HasWindows;
			TakeSceenshotButton.Clickable = bVisible;
			ShowPvpRanksButton.Clickable = bVisible;
			
			CheatPanelButton.Clickable = false;
		}
	}
	
	void Start()
	{
		if(Instance == null)
			Instance = this;
		
		PauseButton.onClick = onPauseButtonClick;
		TakeSceenshotButton.onClick = takeSceenshotButton_Click;
		AddFuelButton.onCheck = onAddFuelButtonCheck;
		AddCurrencyButton.onCheck = onCurrencyButtonCheck;
		ShowPvpRanksButton.onClick = onPvpRanksButtonClick;
		
		if (PlayerContext.S != null)
		{
			// Both events use the same handler because it only reads IsPaused.
			PlayerContext.S.Paused += onPauseStateChange;
			PlayerContext.S.Unpaused += onPauseStateChange;
		}
		
		OptionsButton.onClick = onOptionsButtonClick;
		
		onPauseStateChange();
		
		if (UIRoot.Root.scalingStyle == UIRoot.Scaling.Flexible)
		{
			// Widens the collider on Panel's first child to the full active UI width.
			BoxCollider wbox = Panel.transform.GetChild(0).GetComponent<BoxCollider>();
			Vector3 size = wbox.size;
			size.x = UIRoot.Root.activeWidth;
			wbox.size = size;
			
			// Recalculate experience bar width.
			float widthIncrease = (UIRoot.Root.activeWidth - 2048f * UIQuality.ScaleMutator) / UIQuality.ScaleMutator;
			int halfWidthIncrease = Mathf.RoundToInt(widthIncrease * 0.5f); // otherwise we will end up with fractional numbers.
			if (halfWidthIncrease % 2 != 0)
				halfWidthIncrease--; // make it an even number.
			
			// We know that UIBarSlicedSprite leaves space for labels, but we want to get rid of that space, because we are using UIMultiLabels.
			UITools.SetScaleX(ExperienceBar.Background.cachedTransform,ExperienceBar.Background.cachedTransform.localScale.x + widthIncrease );
			UITools.SetScaleX(ExperienceBar.Bar.cachedTransform, ExperienceBar.Bar.cachedTransform.localScale.x + widthIncrease);
			// The bar's maximum fill width follows its widened scale, and the labels move by half
			// the increase so they stay centred.
			ExperienceBar.ChangeMaxProgressBarWidth(ExperienceBar.Bar.cachedTransform.localScale.x);
			UITools.RepositionX(ExperienceBar.MinLabel.cachedTransform, ExperienceBar.MinLabel.cachedTransform.localPosition.x + halfWidthIncrease);
			UITools.RepositionX(ExperienceBar.Separator.cachedTransform, ExperienceBar.Separator.cachedTransform.localPosition.x + halfWidthIncrease);
			UITools.RepositionX(ExperienceBar.MaxLabel.cachedTransform, ExperienceBar.MaxLabel.cachedTransform.localPosition.x + halfWidthIncrease);
		}
		
		// Refreshed after the layout change so the bars fill to the new width.
		RefreshExperience();
		RefreshHonor();
		
		// Now that we've set all of our stuff, we should disable the Anchor script (otherwise it will rearrange everything when it will first try to update).
		UIAnchor[] anchorList = GetComponentsInChildren<UIAnchor>();
		foreach (UIAnchor anchor in anchorList)
			anchor.UpdateAndDeactivate();
	}
	
	void OnDestroy()
	{
		Instance = null;
		
		if (PlayerContext.S != null)
		{
			// Mirrors the subscriptions made in Start.
			PlayerContext.S.Paused -= onPauseStateChange;
			PlayerContext.S.Unpaused -= onPauseStateChange;
		}
	}
	
	void Update()
	{
		// Nothing updates during UI transitions or while hidden, so the fuel labels keep their
		// last values until then.
		if (PlayerContext.S == null || UITransitionManager.IsAnimationInProgress || !Visible)
			return;
		
		PauseButton.Clickable = !WindowManager.HasWindows;
		
		Ship disShip = PlayerContext.S.Ship;
		

		// Without a ship the timer is emptied and the fuel shows dashes.
		if(disShip == null)
		{
			FuelTimer.MaxValue = 1;
			FuelTimer.Value = 0;
			FuelTimer.MinValue = 0;
			FuelLabel.text =  "---";
			FuelTimerLabel.text = string.Empty;
			AddFuelButton.Visible = true;
		}
		else if (PlayerContext.S.FuelLevel >= disShip.FuelCapacity)
		{
			FuelTimer.MaxValue = 1;
			FuelTimer.Value = 0;
			FuelTimer.MinValue = 0;
			// A capacity of 0 shows the level alone, without a " / capacity" part.
			if (disShip.FuelCapacity == 0)
			{
				FuelLabel.text = ((int)PlayerContext.S.FuelLevel).ToString();
			}
			else
			{
				FuelLabel.text = (int)PlayerContext.S.FuelLevel + " / " + (int)disShip.FuelCapacity;
			}
			FuelTimerLabel.text = string.Empty;
			AddFuelButton.Visible = true;
		}
		else
		{
			FuelTimer.MaxValue = 100;
			FuelTimer.MinValue = 0;
			if (PlayerContext.S.FuelRegenDisabled)
			{
				FuelTimer.Value = 0;
				FuelTimerLabel.text = string.Empty;
			}
			else
			{
				// Regeneration progress as a percentage: with FuelRegenTime 600 s and 150 s left,
				// (1 − 0.25) × 100 = 75.
				FuelTimer.Value = Mathf.Round((1 - (float)(PlayerContext.S.FuelLeftTillNext.TotalSeconds / disShip.FuelRegenTime)) * 100);
				if (PlayerContext.S.FuelLevel < disShip.FuelCapacity)
				{
					// Minutes and seconds until the next unit, e.g. 150 s gives "02:30".
					FuelTimerLabel.text = PlayerContext.S.FuelLeftTillNext.Minutes.ToString("00") + ":" + PlayerContext.S.FuelLeftTillNext.Seconds.ToString("00");
				}
				else
				{
					FuelTimerLabel.text = string.Empty;
				}
			}
			FuelLabel.text = (int)PlayerContext.S.FuelLevel + " / " + (int)disShip.FuelCapacity;
			AddFuelButton.Visible = true;
		}
	}
	
	private void onPvpRanksButtonClick(UIComplexImageButton button)
	{
	}
	
	private void onPauseStateChange()
	{
		if(PlayerContext.S != null)
			PauseButton.Checked = PlayerContext.S.IsPaused;
	}
	
	private void onPauseButtonClick(UIComplexImageButton button)
	{
		if (PlayerContext.S == null) return;
		
		// Pausing is not toggled while any window is open.
		if (WindowManager.HasWindows)
			return;
		
		PlayerContext.S.IsPaused = !PlayerContext.S.IsPaused;
	}

	private void onOptionsButtonClick(UIComplexImageButton button)
	{
		// Shade updates stay on during the transition, and the previous setting is put back by the
		// end action.
		bool bWasShadeUpdateDisabled = WindowManager.DisableShadeUpdate;
		WindowManager.DisableShadeUpdate = false;
		
		UITransitionManager.Instance.AnimationEndAction = delegate()
		{
			WindowManager.DisableShadeUpdate = bWasShadeUpdateDisabled;
		};
		
		UITransitionManager.Instance.StartTransition<SettingsWindow>(true, null, null);
	}

	private void takeSceenshotButton_Click(UIComplexImageButton button)
	{
		// Input stays blocked until the screenshot window's transition has started; unused assets
		// are freed before capturing.
		saveInput = UIGlobal.BlockInput;
		UIGlobal.BlockInput = true;
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		//take screenshot, screenshot window show off fast with flash.
		StartCoroutine("TakeScreenshot");
	}

	private IEnumerator TakeScreenshot()
	{
		// Waiting for the end of the frame makes the capture happen after the frame has been
		// rendered.
		yield return new WaitForEndOfFrame();
		NativePlugin.TakeScreenshot();
		
		//show screenshot window
		bool bWasShadeUpdateDisabled = WindowManager.DisableShadeUpdate;
		WindowManager.DisableShadeUpdate = false;
		
		UITransitionManager.Instance.AnimationEndAction = delegate()
		{
			WindowManager.DisableShadeUpdate = bWasShadeUpdateDisabled;
		};
		
		UITransitionManager.Instance.StartTransition<ScreenShotWindow>(true, null, null);
		UIGlobal.BlockInput = saveInput;	
	}
	
	private void onAddFuelButtonCheck(UICheckedImageButton button, bool bUserInput)
	{
		// Only checks made by the user act; programmatic checks are ignored.
		if (button.Checked == true && bUserInput)
		{
			ItemTypeInfo itemData = Data.EditorParsedData.S.ItemTypes[ItemType.Canister];
			Conditions.Condition canUseFuel = itemData.ItemGainCondition;
			// A missing condition counts as allowed; otherwise the condition's bool value decides.
			if (canUseFuel == null || (bool)canUseFuel)
			{
				if (WindowManager.IsOnTop<GalaxyWindow>())
				{
					// From the galaxy view the window is told how much fuel the pending jump
					// needs.
					FuelWindow.FuelNeededToJump = GalaxyView.S.FuelCost;
					FuelWindow.Mode = FuelWindow.Modes.GALAXY_REFUELING;
				}
				else
					FuelWindow.Mode = FuelWindow.Modes.REFUELING;
				
				if (WindowManager.IsOnTop<CurrencyController>() || WindowManager.IsOnTop<PlayerSelectionWindow>())
				{
					// The menu is held still while the window on top closes; the end action then
					// opens FuelWindow and releases the menu.
					UIGlobalMenu.Instance.BlockMenuUpdate = true;
					
					UITransitionManager.Instance.AnimationEndAction = delegate()
					{
						UITransitionManager.Instance.DisableWindowClosureEmulation = true; // otherwise Galaxy window will return to its previous position.
						UITransitionManager.Instance.StartTransition<FuelWindow>(true, null, null);
						UIGlobalMenu.Instance.BlockMenuUpdate = false;
					};
					
					if (WindowManager.IsOnTop<CurrencyController>())
						UITransitionManager.Instance.StartTransition<CurrencyController>(false, null, null);
					else
						UITransitionManager.Instance.StartTransition<PlayerSelectionWindow>(false, null, null);
				}
				else
					UITransitionManager.Instance.StartTransition<FuelWindow>(true, null, null);
			}
			else
			{
				// When not allowed the button is unchecked without animation and the reason is
				// shown.
				button.Checked = false;
				button.skipAnimation();
				UIGlobal.ShowUnavailableYetWindowMessageBox(canUseFuel);
			}
		}
	}
	
	private void onCurrencyButtonCheck(UICheckedImageButton button, bool bUserInput)
	{
		if (button.Checked && bUserInput)
		{
			// maybe tried to close some window to show that
			if (WindowManager.IsOnTop<TradingWindow>())
				TradingWindow.RemoveFromScene();
			else if (WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.Station != null)
				FittingModeControler.RemoveFromScene();
			
			// Transition from FuelWindow to CurrencyController
			if (WindowManager.IsOnTop<FuelWindow>() || WindowManager.IsOnTop<PlayerSelectionWindow>())
			{
				// Same chaining as the fuel button: close the window on top, then open
				// CurrencyController in the end action.
				UIGlobalMenu.Instance.BlockMenuUpdate = true;
				UITransitionManager.Instance.AnimationEndAction = delegate()
				{
					UITransitionManager.Instance.DisableWindowClosureEmulation = true; // otherwise Galaxy window will return to its previous position.
					UITransitionManager.Instance.StartTransition<CurrencyController>(true, null, null);
					UIGlobalMenu.Instance.BlockMenuUpdate = false;
				};
				
				if (WindowManager.IsOnTop<FuelWindow>())
					UITransitionManager.Instance.StartTransition<FuelWindow>(false, null, null);
				else
					UITransitionManager.Instance.StartTransition<PlayerSelectionWindow>(false, null, null);
			}
			else
				UITransitionManager.Instance.StartTransition<CurrencyController>(true, null, null);
		}
	}
	
	public static void AddToScene()
	{
		GameObject statusBarGO = Resources.Load("Prefabs/UI/Common/UIStatusBar", typeof(GameObject)) as GameObject;
		// On a missing prefab Instance is left null and nothing is added.
		if (statusBarGO == null)
		{
			Log.Print("Failed to load status bar prefab!!!");
			Instance = null;
			return;
		}

		UICamera worldCamera = WindowManager.MainUICamera;
		GameObject statusBarClone = NGUITools.AddChild(worldCamera.gameObject, statusBarGO);
		Instance = statusBarClone.GetComponent<UIStatusBar>();

		// Set values
		if (PlayerContext.S != null)
		{
			Instance.MoneyLabel.text = PlayerContext.S.GameMoney.ToString();
			Instance.CrystalsLabel.text = PlayerContext.S.RealMoney.ToString();
		}
	}
	
	public void RefreshExperience()
	{
		if (PlayerContext.S == null)
			return;
		
		ExperienceBar.MaxValue = PlayerContext.S.ExperienceToNextLevel;
		ExperienceBar.Value = PlayerContext.S.ExperienceOnLevel;
		
		// A maximum of 0 or Int32.MaxValue is treated as the level cap: the numbers are hidden and
		// the separator shows the localized max-level text.
		if (ExperienceBar.MaxValue == 0 || ExperienceBar.MaxValue == Int32.MaxValue)
		{
			ExperienceBar.MinLabel.text = string.Empty;
			ExperienceBar.MaxLabel.text = string.Empty;
			ExperienceBar.Separator.text = Localization.Instance.Get("StatusBar.MaxLevelReached");
		}
		
		PlayerLevelLabel.text = PlayerContext.S.Level.ToString();
	}
	
	public void RefreshHonor()
	{
		if (PlayerContext.S == null)
			return;
	
		// Current clipped PvP points, or 0 when there is no reputation or no PvP entry.
		float pvPtoNextNickname = PlayerContext.S.Reputation != null && PlayerContext.S.Reputation.Reputations[Races.pvp] != null ? 
			PlayerContext.S.Reputation.Reputations[Races.pvp].ReputationPointsClipped : 
				0;
				
		// initially nead set bar out of range
		float max = pvPtoNextNickname;
		// Without a PvP entry max stays equal to the points (0), so the label branch below runs.
		if (PlayerContext.S.Reputation != null && PlayerContext.S.Reputation.Reputations[Races.pvp] != null)
		{
			max = PlayerContext.S.Reputation.Reputations[Races.pvp].ReputationNeededPointsClipped;
		}
		HonorBar.MaxValue = max;
		HonorBar.Value = pvPtoNextNickname; 

		bool bIsStorNow = false;
		// PvP store or hangar mode on the fitting screen counts as the store view, which shows
		// only the rank name.
		if(FittingModeControler.Instance != null && WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.PVPMode)
		{
			if(PVPWindow.RequestedMode == PVPWindow.Modes.STORE || PVPWindow.RequestedMode == PVPWindow.Modes.HANGAR)
			{
				bIsStorNow = true;				
			}
		}
		if (!bIsStorNow)
		{ 
			// Writing -1 first means the second assignment always differs from the value already
			// stored.
			HonorBar.Value = -1f;
			HonorBar.Value = pvPtoNextNickname; 
		}		
		// Reputation and the PvP entry are not null whenever the NextInfo test runs.
		if (HonorBar.MaxValue == 0 || PlayerContext.S.Reputation.Reputations[Races.pvp].NextInfo == null || bIsStorNow)
		{
			// Numbers are hidden and the separator shows the current PvP rank name, or empty text
			// without a PvP entry.
			HonorBar.MinLabel.text = string.Empty;
			HonorBar.MaxLabel.text = string.Empty;
			HonorBar.Separator.text = PlayerContext.S.Reputation != null && PlayerContext.S.Reputation.Reputations[Races.pvp] != null ?
				PlayerContext.S.Reputation.Reputations[Races.pvp].Info.Name : string.Empty;
		}
	}
}
