/*
 * Plays an animated transition each time a UI window opens or closes. A screenshot of the screen
 * is rendered into a texture shown on the Foreground, and the target window's shade is shown on
 * the Background. An AnimationClip chosen by window type then plays while most other UI drawing is
 * switched off. Public requests enter through StartTransition, which queues them behind any
 * running transition and the OuterLockTypes lock. StartTransitionInner then adds the window or
 * schedules its removal by reflection, prepareAnimation and startAnimation take the screenshots,
 * and onAnimationEnd restores cameras and layers and releases the lock. Opening a non-utility
 * window over another first plays an emulated closing of the top window, and a real closing can be
 * followed by an emulated reopening of the window left underneath; emulated passes never add or
 * remove windows.
 */
using UnityEngine;
using System.Linq;
using System.Reflection;
using System;
using AnimationOrTween;

/// <summary>
/// Represents window transition system.
/// </summary>
public class UITransitionManager : MonoBehaviour
{
	/// <summary>
	/// Layer that objects are moved onto for the length of a transition: UIGlobalMenu, UIStatusBar
	/// and the LevelUpWindow or ReputationLevelWindow effect placeholders go here and are put back
	/// on their saved layers in onAnimationEnd.
	/// </summary>
	private const int GUITransitionLayer = 25;

	/// <summary>
	/// Shows the target window's static WindowShade texture during the animation; it is hidden and
	/// made transparent when the window has no shade.
	/// </summary>
	public UITexture Background;
	/// <summary>
	/// Shows rtWindow, the window screenshot, and carries the UITransitionTextureAnimator that
	/// reset() and startAnimation reset before each clip.
	/// </summary>
	public UITexture Foreground;

	/// <summary>
	/// Each window has an Activation clip, played on opening, and a Vanishing clip, played on
	/// closing, and GetAnimationClip picks the pair by window type. A null field makes that
	/// transition end without animation once its screenshot is taken.
	/// </summary>
	public AnimationClip AbilitiesWindowActivation;
	public AnimationClip AbilitiesWindowVanishing;

	public AnimationClip AbilityInfoWindowActivation;
	public AnimationClip AbilityInfoWindowVanishing;

	public AnimationClip ActionWindowActivation;
	public AnimationClip ActionWindowVanishing;

	public AnimationClip AdvisorBoxActivation;
	public AnimationClip AdvisorBoxVanishing;

	public AnimationClip AdventureActionWindowActivation;
	public AnimationClip AdventureActionWindowVanishing;

	public AnimationClip ArtifactsWindowActivation;
	public AnimationClip ArtifactsWindowVanishing;

	public AnimationClip BankWindowActivation;
	public AnimationClip BankWindowVanishing;

	public AnimationClip RankInfoWindowActivation;
	public AnimationClip RankInfoWindowVanishing;

	public AnimationClip BattleConsoleWindowActivation;
	public AnimationClip BattleConsoleWindowVanishing;

	public AnimationClip BetterEquipmentWindowActivation;
	public AnimationClip BetterEquipmentWindowVanishing;

	public AnimationClip BonusWindowActivation;
	public AnimationClip BonusWindowVanishing;

	public AnimationClip ChronicleCompletionWindowActivation;
	public AnimationClip ChronicleCompletionWindowVanishing;

	public AnimationClip ContainerInfoWindowActivation;
	public AnimationClip ContainerInfoWindowVanishing;

	/// <summary>
	/// ContractsController uses the RightAlign pair when its RequestedMode is MESSAGES at
	/// transition start, and the Default pair otherwise.
	/// </summary>
	public AnimationClip ContractsWindowDefaultActivation;
	public AnimationClip ContractsWindowDefaultVanishing;
	public AnimationClip ContractsWindowRightAlignActivation;
	public AnimationClip ContractsWindowRightAlignVanishing;

	public AnimationClip DealWindowActivation;
	public AnimationClip DealWindowVanishing;

	public AnimationClip DemandWindowActivation;
	public AnimationClip DemandWindowVanishing;

	public AnimationClip DevourerEventWindowActivation;
	public AnimationClip DevourerEventWindowVanishing;

	public AnimationClip EventInfoWindowActivation;
	public AnimationClip EventInfoWindowVanishing;

	public AnimationClip EventsWindowActivation;
	public AnimationClip EventsWindowVanishing;

	/// <summary>
	/// FittingModeControler uses the LeftAlign pair when its Station is set at transition start,
	/// and the Default pair otherwise.
	/// </summary>
	public AnimationClip FittingWindowDefaultActivation;
	public AnimationClip FittingWindowDefaultVanishing;
	public AnimationClip FittingWindowLeftAlignActivation;
	public AnimationClip FittingWindowLeftAlignVanishing;

	public AnimationClip NewsStandWindowActivation;
	public AnimationClip NewsStandWindowVanishing;

	public AnimationClip FuelWindowActivation;
	public AnimationClip FuelWindowVanishing;

	public AnimationClip GalaxyWindowActivation;
	public AnimationClip GalaxyWindowVanishing;

	public AnimationClip HalloweenActionWindowActivation;
	public AnimationClip HalloweenActionWindowVanishing;

	public AnimationClip InAppWindowActivation;
	public AnimationClip InAppWindowVanishing;

	public AnimationClip InfoWindowActivation;
	public AnimationClip InfoWindowVanishing;

	public AnimationClip ItemConfirmationWindowActivation;
	public AnimationClip ItemConfirmationWindowVanishing;

	public AnimationClip ItemInformationWindowActivation;
	public AnimationClip ItemInformationWindowVanishing;

	public AnimationClip ShipInformationWindowActivation;
	public AnimationClip ShipInformationWindowVanishing;

	public AnimationClip LegalWindowActivation;
	public AnimationClip LegalWindowVanishing;

	public AnimationClip LevelEventWindowActivation;
	public AnimationClip LevelEventWindowVanishing;

	public AnimationClip LevelUpWindowActivation;
	public AnimationClip LevelUpWindowVanishing;
	
	public AnimationClip MessageBoxActivation;
	public AnimationClip MessageBoxVanishing;

	public AnimationClip ModulesWindowActivation;
	public AnimationClip ModulesWindowVanishing;

	public AnimationClip PackActionWindowActivation;
	public AnimationClip PackActionWindowVanishing;

	public AnimationClip PersonaWindowActivation;
	public AnimationClip PersonaWindowVanishing;

	public AnimationClip PersonaAvatarChangeWindowActivation;
	public AnimationClip PersonaAvatarChangeWindowVanishing;

	public AnimationClip PersonaNameChangeWindowActivation;
	public AnimationClip PersonaNameChangeWindowVanishing;

	public AnimationClip PlayerSelectionWindowActivation;
	public AnimationClip PlayerSelectionWindowVanishing;

	public AnimationClip PVPActionWindowActivation;
	public AnimationClip PVPActionWindowVanishing;

	public AnimationClip PVPMatchMakingWindowActivation;
	public AnimationClip PVPMatchMakingWindowVanishing;

	public AnimationClip PVPResultsWindowActivation;
	public AnimationClip PVPResultsWindowVanishing;

	public AnimationClip PVPWindowActivation;
	public AnimationClip PVPWindowVanishing;

	public AnimationClip QuestWindowActivation;
	public AnimationClip QuestWindowVanishing;

	public AnimationClip RatingWindowActivation;
	public AnimationClip RatingWindowVanishing;

	public AnimationClip ReputationLevelWindowActivation;
	public AnimationClip ReputationLevelWindowVanishing;

	public AnimationClip ReputationLevelSpecialWindowActivation;
	public AnimationClip ReputationLevelSpecialWindowVanishing;

	public AnimationClip ScreenshotWindowActivation;
	public AnimationClip ScreenshotWindowVanishing;

	public AnimationClip SettingsWindowActivation;
	public AnimationClip SettingsWindowVanishing;

	public AnimationClip SuperActionWindowActivation;
	public AnimationClip SuperActionWindowVanishing;

	public AnimationClip TaskInfoWindowActivation;
	public AnimationClip TaskInfoWindowVanishing;

	public AnimationClip TasksWindowActivation;
	public AnimationClip TasksWindowVanishing;

	public AnimationClip TradeDealWindowActivation;
	public AnimationClip TradeDealWindowVanishing;

	public AnimationClip TradingWindowActivation;
	public AnimationClip TradingWindowVanishing;

	public AnimationClip WaitWindowActivation;
	public AnimationClip WaitWindowVanishing;

	public AnimationClip WarningMessageBoxActivation;
	public AnimationClip WarningMessageBoxVanishing;

	/// <summary>
	/// Runs once when the next non-emulated transition ends, or at once from
	/// StartTopMostWindowTransition when no window is open. In onAnimationEnd it is cleared before
	/// being invoked, so an action that sets a new one keeps it for the following transition.
	/// </summary>
	public Action AnimationEndAction { get; set; }										// controls transition flow
	/// <summary>
	/// One-shot: it is read when a real closing ends and cleared at the end of every transition, so
	/// it has to be set before that closing finishes.
	/// </summary>
	public bool AllowWindowOpeningEmulation { get; set; }								// opening window emamulation after current window animation completed
	/// <summary>
	/// One-shot: the next onBeforeTransition call consumes it and then skips closing the top window
	/// before an opening.
	/// </summary>
	public bool DisableWindowClosureEmulation { get; set; }								// closure emulation disabling
	/// <summary>
	/// Adds one frame before the final cleanup of a real closing, and is cleared when that closing
	/// ends.
	/// </summary>
	public bool DelayClosureAnimation { get; set; }										// animation playing delay for bottom window
	/// <summary>
	/// This class only clears it, at the end of every transition.
	/// </summary>
	public bool FreespaceTransition { get; set; }										// 'FreeSpace -> Actual Window closure' flag

	private static UITransitionManager instance = null;
	/// <summary>
	/// Created on first access from the UITransitionManager prefab under Resources and attached to
	/// the main UI camera's object. OnDestroy clears the cached reference, so the next access
	/// builds a new manager.
	/// </summary>
	public static UITransitionManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject animatorTemplate = (GameObject)Resources.Load("Prefabs/UI/Common/UITransitionManager", typeof(GameObject));
				instance = UITools.AddUIObject<UITransitionManager>(WindowManager.MainUICamera.gameObject, animatorTemplate);
			}
			return instance;
		}
	}
	
	private UICamera transitionCamera = null;
	private UIPanel transitionPanel = null;

	private RenderTexture rtWindow = null;
	/// <summary>
	/// The child Animation that plays every transition clip by name.
	/// </summary>
	private Animation animationObject = null;
	private UITransitionTextureAnimator animator = null;
	
	/// <summary>
	/// Set in StartTransitionInner's delayed step and cleared at the end of onAnimationEnd or when
	/// a close request is rejected; every new pass waits on it.
	/// </summary>
	private bool bTransitionInProgress = false;
	/// <summary>
	/// Reads the cached instance without creating one, so it returns false before the manager
	/// exists.
	/// </summary>
	public static bool IsAnimationInProgress
	{
		get
		{
			return instance != null && instance.bTransitionInProgress;
		}
	}

	private bool bEmulatedTransition = false;											// system mode: true - 'DialogWindow transition'
	private bool bEmulatedWindowOpening = false;										// system mode: true - 'DialogWindow opening with actual window closure'

	private bool bWasMainUICameraActive;												// MainUICamera activity before transition start
	private UICamera deactivatedOverlayCamera = null;									// 'Overlay UI Camera' transition helper
	
	/// <summary>
	/// Only real closings set it, so onAnimationEnd also uses it to tell a closing from an opening.
	/// </summary>
	private MethodInfo callbackMethod = null;											// window closure method caller: null - 'no calls'
	/// <summary>
	/// Set once a pass is validated and cleared at its end; the later animation steps read it
	/// instead of taking the type as a parameter.
	/// </summary>
	public static Type CurrentWindowType { get; private set; }							// currently executing window transition: null - 'no execution'
	private Type prevWindowType = null;													// last executed window transition
	/// <summary>
	/// Unlike IsAnimationInProgress, this goes through Instance, so reading it creates the manager
	/// when there is none.
	/// </summary>
	public static Type PreviousWindowType { get { return Instance != null ? Instance.prevWindowType : null; } }
	
	/// <summary>
	/// Saved only on passes that are not emulated and do not follow an emulated closing. After such
	/// a closing the menu and status bar are still on GUITransitionLayer, so reading them then
	/// would store 25.
	/// </summary>
	private int oldLayer;																// UIGlobalMenu & UIStatusBar layers
	/// <summary>
	/// LevelUpWindow and ReputationLevelWindow share this field and oldLevelUpEffectPlaceholderZ.
	/// Both are saved only on non-emulated passes and written back when a full transition ends.
	/// </summary>
	private int oldLevelUpEffectLayer;													// LevelUpWindow background effect layer
	/// <summary>
	/// The ModulesController overlay camera mask, zeroed for the transition so that camera draws
	/// nothing and restored in onAnimationEnd.
	/// </summary>
	private int oldModulesWindowCameraCullingMask = 0;									// ModulesWindow 'Overlay UI Camera' staff
	private float oldLevelUpEffectPlaceholderZ = 0.0f;									// LevelUpWindow & ReputationLevelWindow background effect staff

	/// <summary>
	/// Holds the type of the request that StartTransition let through, and new public requests wait
	/// until it is empty, so they run one at a time. Internal emulated passes bypass it. The entry
	/// is removed when a transition of the same type ends or when its close request is rejected.
	/// </summary>
	private BetterList<Type> OuterLockTypes = new BetterList<Type>(1);					// for transition start from Demand window in LevelUpWindow opening mode

	/// <summary>
	/// Raised for every public request before the request waits in the queue, with the window type
	/// and whether the window opens.
	/// </summary>
	public static event Action<Type, bool> StartedTransition;

	private void Awake()
	{
		// Sized to the screen once at startup with a 16-bit depth buffer; every screenshot is
		// rendered into this one texture.
		rtWindow = new RenderTexture(Screen.width, Screen.height, 16);
		rtWindow.Create();

		transitionCamera = GetComponent<UICamera>();
		transitionPanel = GetComponentInChildren<UIPanel>();

		animationObject = GetComponentInChildren<Animation>();
		// Foreground has to carry a UITransitionTextureAnimator, since reset() below calls it.
		animator = Foreground.GetComponent<UITransitionTextureAnimator>();

		UITools.ScaleShade(Background);
		UITools.ScaleShade(Foreground);

		// Subscribed here and removed in OnDestroy, so prevWindowType is cleared whenever the
		// player enters FreeSpace.
		PlayerContext.S.CurrentScreenChanged += onCurrentScreenChange;

		// Starts with the textures hidden and the transition camera off until the first
		// transition.
		reset();
	}

	private void OnDestroy()
	{
		PlayerContext.S.CurrentScreenChanged -= onCurrentScreenChange;
		// Lets the next Instance access build a fresh manager.
		instance = null;
	}

	private void onCurrentScreenChange(GameScreen screen)
	{
		if (screen == GameScreen.FreeSpace)
		{
			prevWindowType = null;
		}
	}

	/// <summary>
	/// Static route to the same clearing as onCurrentScreenChange; because it goes through
	/// Instance, it creates the manager if needed.
	/// </summary>
	public static void OnEnteredFreeSpace()
	{
		if (Instance != null)
		{
			Instance.prevWindowType = null;
		}
	}

	// hide transition textures and switch off transition camera
	private void reset()
	{
		// Called at startup and at the end of every full transition; after an emulated closing it
		// is skipped, so the textures stay on screen until the following pass replaces them.
		Background.Visible = false;
		Foreground.Visible = false;
		animator.Reset();
		UITools.SetCameraState(transitionCamera, false);
		// Stops the transition panel from updating while nothing animates; prepareAnimation turns
		// updates back on.
		transitionPanel.DisableUpdates = true;
	}

	// Start window transition animation
	public void StartTransition<T>(bool bOpenWindow = true, object wParam = null, object lParam = null) where T : Component
	{
		// Type-only wrapper; T has to be a window type that the non-generic overload and
		// GetAnimationClip handle.
		StartTransition(typeof(T), bOpenWindow, wParam, lParam);
	}
	//*************************************************
	// TRANSITION BEHAVIOUR SPECIALITIES FOR SOME WINDOWS
	// -------------------------------------------------
	// TradingWindow	: sequential station transfers are cancelled
	// ModulesWindow	: hide background UI Camera
	// LevelUpWindow	: Level Rewards moving
	//*************************************************
	public void StartTransition(Type windowType, bool bOpenWindow, object wParam = null, object lParam = null)
	{
		Log.Info(Log.Subsystems.Interface, "StartTransition " + bOpenWindow + ": " + windowType, false, false);

		// Listeners hear about the request before it is queued, so they see it even while another
		// transition is still running.
		if (StartedTransition != null)
		{
			StartedTransition(windowType, bOpenWindow);
		}
		// Waits until no transition runs and the lock is empty. The lock entry is added before the
		// inner call, so a request arriving during this one queues behind it.
		new Async().Wait(() => !bTransitionInProgress && OuterLockTypes.size == 0).Do(()=>
		{
			OuterLockTypes.Add(windowType);
			StartTransitionInner(windowType, bOpenWindow, wParam, lParam);
		}).RunImmediate();
	}

	private void StartTransitionInner(Type windowType, bool bOpenWindow, object wParam = null, object lParam = null, bool bEmulation = false)
	{
		// May start an emulated closing of the current top window and return true; this request
		// then waits below until that closing has finished.
		bool bWasEmulatedTransition = onBeforeTransition(bOpenWindow, windowType, bEmulation);
		// An emulated opening that did not itself trigger a closing is the reopening of the window
		// left on top after a real closing; such passes get the full cleanup in onAnimationEnd.
		if (!bWasEmulatedTransition && bOpenWindow && bEmulation)
		{
			bEmulatedWindowOpening = true;
		}

		// Waits for any running transition, including the one onBeforeTransition may have just
		// started. The flag is set first inside the step, so later waiters stay blocked.
		new Async().Wait(() => !bTransitionInProgress).Do(()=> {

			bTransitionInProgress = true;

			// start request validation
			if (!bOpenWindow && !bEmulation && WindowManager.TopWindowType != windowType)
			{
				// A real close request for a window that is not on top is dropped. The lock is
				// released and the flag cleared without animation, and AnimationEndAction is left
				// for a later transition.
				if (OuterLockTypes.Contains(windowType))
				{
					OuterLockTypes.Remove(windowType);
				}
				bTransitionInProgress = false;
				return;
			}

			// From here the pass is committed, and CurrentWindowType drives every later step
			// through onAnimationEnd.
			CurrentWindowType = windowType;
			bEmulatedTransition = bEmulation;

			// Passing true after an emulated closing keeps oldLayer from being overwritten while
			// the menu is still on GUITransitionLayer.
			prepareAnimation(bOpenWindow, bWasEmulatedTransition || bEmulation);

			// Only FittingModeControler with a station and ContractsController in MESSAGES mode
			// get a non-default align; GetAnimationClip rejects any other combination.
			AnimationAlign align = AnimationAlign.DEFAULT;
			if (CurrentWindowType == typeof(FittingModeControler) && FittingModeControler.Instance.Station != null)
			{
				align = AnimationAlign.LEFT;
			}
			else if (CurrentWindowType == typeof(ContractsController) && ContractsController.RequestedMode == ContractsController.Modes.MESSAGES)
			{
				align = AnimationAlign.RIGHT;
			}

			// Emulated passes only animate a window that is already in the scene; they neither add
			// it nor schedule its removal.
			if (!bEmulatedTransition)
			{
				if (bOpenWindow)
				{
					// Here wParam has to hold a boxed FittingModes value, and TradingWindow and
					// PVPWindow below need their own enums; a null or other type throws when
					// unboxed. The ship view stays paused until a transition ends with
					// FittingModeControler on top.
					if (CurrentWindowType == typeof(FittingModeControler))
					{
						FittingModeControler.Instance.RequestedMode = (FittingModeControler.FittingModes)wParam;
						FittingModeControler.Instance.ShipView.Pause();
					}
					else if (CurrentWindowType == typeof(TradingWindow))
					{
						TradingWindow.Instance.RequestedMode = (TradingWindow.StationModes)wParam;
					}
					else if (CurrentWindowType == typeof(PVPWindow))
					{
						PVPWindow.RequestedMode = (PVPWindow.Modes)wParam;
					}
					else
					{
						// Every other window type needs a public static parameterless AddToScene;
						// without one, GetMethod returns null and this call throws.
						CurrentWindowType.GetMethod("AddToScene").Invoke(null, null);
					}
				}
				else
				{
					// The removal method is only looked up now and invoked in onAnimationEnd, so
					// the window is removed after its closing animation has played.
					callbackMethod = CurrentWindowType.GetMethod("RemoveFromScene");
				}
			}

			// The background effect is moved onto GUITransitionLayer at z -0.5 and the reward
			// effect is paused. The original layer and z are saved only on non-emulated passes and
			// reused by emulated ones. After an emulated closing the effect stays moved until a
			// full transition ends.
			if (CurrentWindowType == typeof(LevelUpWindow))
			{
				if (!bEmulatedTransition)
				{
					oldLevelUpEffectLayer = LevelUpWindow.Instance.BackgroundEffectPlaceholder.layer;
					oldLevelUpEffectPlaceholderZ = LevelUpWindow.Instance.BackgroundEffectPlaceholder.transform.localPosition.z;
				}
				LevelUpWindow.EnableRewardEffect(false);
				Useful.SetLayerRecursively(LevelUpWindow.Instance.BackgroundEffectPlaceholder, GUITransitionLayer);
				UITools.RepositionZ(LevelUpWindow.Instance.BackgroundEffectPlaceholder.transform, -0.5f);
			}
			else if (CurrentWindowType == typeof(ReputationLevelWindow))
			{
				// Same as LevelUpWindow above, without the reward effect.
				if (!bEmulatedTransition)
				{
					oldLevelUpEffectLayer = ReputationLevelWindow.Instance.BackgroundEffectPlaceholder.layer;
					oldLevelUpEffectPlaceholderZ = ReputationLevelWindow.Instance.BackgroundEffectPlaceholder.transform.localPosition.z;
				}
				Useful.SetLayerRecursively(ReputationLevelWindow.Instance.BackgroundEffectPlaceholder, GUITransitionLayer);
				UITools.RepositionZ(ReputationLevelWindow.Instance.BackgroundEffectPlaceholder.transform, -0.5f);
			}
			// The shade is looked up by reflection and is null when the window has no WindowShade
			// property.
			startAnimation(bOpenWindow, GetWindowShade(), align);

		}).RunImmediate();
	}

	// start 'Top Window' transition
	public void StartTopMostWindowTransition(bool bOpenWindow)
	{
		// With GalaxyWindow on top, PlayerContext is told of the return from the galaxy before the
		// transition is requested, whether it opens or closes. With no window open, a pending
		// AnimationEndAction runs at once instead of waiting for a transition.
		if (WindowManager.TopWindowType != null)
		{
			if (WindowManager.TopWindowType == typeof(GalaxyWindow))
			{
				PlayerContext.S.OnReturnFromGalaxy();
			}
			StartTransition(WindowManager.TopWindowType, bOpenWindow);
		}
		else if (AnimationEndAction != null) // To pump AnimationEndAction in case there's no windows
		{
			AnimationEndAction();
			AnimationEndAction = null;
		}
	}

	public void InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded()
	{
		// Only on the Station screen: replaces any pending AnimationEndAction with one that, after
		// the next non-emulated transition, turns off reopening emulation, cancels TradingWindow's
		// restoration animation and has TradingWindow check the station screen.
		if (PlayerContext.S.CurrentScreen == GameScreen.Station)
		{
			Instance.AnimationEndAction = () =>
			{
				Instance.AllowWindowOpeningEmulation = false;
				TradingWindow.CancelRestorationAnimation = true;
				TradingWindow.Instance.CheckStationScreen();
			};
		}
	}

	// before transition triggering preporations
	private bool onBeforeTransition(bool bOpenWindow, Type windowType, bool bEmulation = false)
	{
		// One-shot bypass: consuming the flag skips closing the top window for this request.
		if (DisableWindowClosureEmulation)
		{
			DisableWindowClosureEmulation = false;
			return false;
		}

		// Only a real opening of a non-utility window over a different top window triggers this.
		// For example, opening QuestWindow while TradingWindow is on top first plays
		// TradingWindow's vanishing clip without removing it, and then plays QuestWindow's
		// opening.
		if (!bEmulation && bOpenWindow && WindowManager.HasWindows && WindowManager.TopWindowType != null && WindowManager.TopWindowType != CurrentWindowType && !IsUtilityWindow(windowType))
		{
			// In this nested call bEmulation is true, so its own onBeforeTransition returns false
			// and the recursion stops after one level.
			StartTransitionInner(WindowManager.TopWindowType, false, null, null, true);
			return true;
		}
		return false;
	}

	// check utility window status: it couldn't be a target for transition
	private bool IsUtilityWindow(Type windowType)
	{
		// Utility windows keep the menu and status bar on their layers and are shot with the
		// utility flag when closing. They neither close the window below when opening nor trigger
		// its reopening after closing.
		return windowType == typeof(AbilityInfoWindow) ||
				windowType == typeof(AdvisorBox) ||
				windowType == typeof(ContainerInfoWindow) ||
				windowType == typeof(DealWindow) ||
				windowType == typeof(DialogWindow) ||
				windowType == typeof(EventInfoWindow) ||
				windowType == typeof(InfoWindow) ||
				windowType == typeof(ItemConfirmationWindow) ||
				windowType == typeof(ItemInfoWindow) ||
				windowType == typeof(ShipInfoWindow) ||
				windowType == typeof(LegalWindow) ||
				windowType == typeof(MessageBox) ||
				windowType == typeof(ModulesController) ||
				windowType == typeof(PersonaAvatarChangeWindow) ||
				windowType == typeof(PersonaNameChangeWindow) ||
				windowType == typeof(PVPMatchMakingWindow) ||
				windowType == typeof(ScreenShotWindow) ||
				windowType == typeof(SettingsWindow) ||
				windowType == typeof(TaskInfoWindow) ||
				windowType == typeof(TradeDealWindow) ||
				windowType == typeof(WaitWindow) ||
				windowType == typeof(WarningMessageBox);
	}

	// We need this hack because all non-utility windows and dialogs have static "WindowShade" property 
	private UITexture GetWindowShade()
	{
		object shade = null;
		// Reads a public static UITexture property named WindowShade from the current window type;
		// types without it give null, and startAnimation then shows no background.
		PropertyInfo propertyInfo = CurrentWindowType.GetProperty("WindowShade", typeof(UITexture));
		if (propertyInfo != null)
		{
			shade = propertyInfo.GetValue(null, null);
		}
		return (UITexture)shade;
	}

	// window screeshot and screenshot texture initialization - always first
	private void prepareAnimation(bool bOpenWindow, bool bEmulation)
	{
		bool bUtility = IsUtilityWindow(CurrentWindowType);

		// background shade for utility windows: disabling etc
		if (!bEmulation)
		{
			oldLayer = UIGlobalMenu.Instance.gameObject.layer;
		}
		// Non-utility windows move the global menu and status bar onto GUITransitionLayer for the
		// whole transition; they go back one frame after a full transition ends.
		if (!bUtility)
		{
			Useful.SetLayerRecursively(UIGlobalMenu.Instance.gameObject, GUITransitionLayer);
			Useful.SetLayerRecursively(UIStatusBar.Instance.gameObject, GUITransitionLayer);
		}

		// First, immediate screenshot, taken with the flag true only when a utility window closes;
		// startAnimation shoots again into the same texture a few frames later.
		UITools.MakeWindowScreenshot(rtWindow, bUtility && !bOpenWindow);

		Foreground.material.mainTexture = rtWindow;
		// The shot is shown at full opacity and the transition camera switched on straight away,
		// so the screen shows it while the later steps wait for frames.
		Foreground.Visible = true;
		Foreground.alpha = 1.0f;

		UITools.SetCameraState(transitionCamera, true);
		transitionPanel.DisableUpdates = false;
	}

	// start window animation after filling screenshot texture
	private void startAnimation(bool bOpenWindow, UITexture shade, AnimationAlign align)
	{
		// save UITexture.material.mainTexture for GalaxyWindow restoration animation only for now
		Background.material.mainTexture = shade != null ? shade.mainTexture : null;
		// Without a shade the Background is hidden and transparent.
		Background.Visible = shade != null;
		Background.alpha = shade != null ? 1.0f : 0.0f;

		// Saved so onAnimationEnd can put the main UI camera back in the state it was found in.
		bWasMainUICameraActive = UITools.IsGameObjectActive(WindowManager.MainUICamera.gameObject);
		// Only an active camera for layer 18 is remembered, so onAnimationEnd re-enables just a
		// camera that this pass turned off.
		deactivatedOverlayCamera = UICamera.FindActiveCameraForLayer(18);
		if (deactivatedOverlayCamera != null && !UITools.IsCameraActive(deactivatedOverlayCamera))
		{
			deactivatedOverlayCamera = null;
		}

		// When GalaxyWindow is reopened after a closing, the galaxy camera is switched on so it
		// appears in the screenshot; it goes off again right after the shot.
		if (bEmulatedWindowOpening && CurrentWindowType == typeof(GalaxyWindow))
		{
			UITools.SetGameObjectActiveState(GalaxyCamera.S.gameObject, true);
		}

		// additional window shade off for texture shooting
		if (shade != null)
		{
			shade.Visible = false;
		}

		bool bModulesWindow = CurrentWindowType == typeof(ModulesController);
		// The tutorial case applies only to DealWindow or TradeDealWindow while a
		// TutorialController exists.
		bool bTutorialDealWindow = !bModulesWindow && TutorialController.Instance != null && (CurrentWindowType == typeof(DealWindow) || CurrentWindowType == typeof(TradeDealWindow));
		bool bActiveLeftPersonaImage = false;
		bool bActiveRightPersonaImage = false;

		if (bModulesWindow)
		{
			// we have to prevent ModulesController radar object GPU-blinking by UICamera metamorphoses because of its 3DObject was created for everywhere UICamera subflushings :(
			oldModulesWindowCameraCullingMask = ModulesController.Instance.OverlayCamera.camera.cullingMask;
			// Zeroing the mask stops the overlay camera from drawing until the delayed shot below.
			ModulesController.Instance.OverlayCamera.camera.cullingMask = 0;
		}
		else if (bTutorialDealWindow)
		{
			// false Persona utility window on tutorial events: unexpected beahviour
			bActiveLeftPersonaImage = UITools.IsGameObjectActive(TutorialController.Instance.LeftPersonaImage.gameObject);
			// The current states are saved so the images return exactly as they were after the
			// shot.
			bActiveRightPersonaImage = UITools.IsGameObjectActive(TutorialController.Instance.RightPersonaImage.gameObject);

			UITools.SetGameObjectActiveState(TutorialController.Instance.LeftPersonaImage.gameObject, false);
			UITools.SetGameObjectActiveState(TutorialController.Instance.RightPersonaImage.gameObject, false);
		}

		// ModulesController waits 4 frames and shoots here with its mask briefly restored, while
		// every other window waits 2 frames in the inner step and shoots there, so each window
		// gets exactly one delayed screenshot.
		new Async().WaitFrames(bModulesWindow ? 4 : 0).Do(() => {
			// screenshot of ModulesWindow window with cached "background area" for better UI presentation and cutting GPU-blinking 
			if (bModulesWindow)
			{
				ModulesController.Instance.OverlayCamera.camera.cullingMask = oldModulesWindowCameraCullingMask;
				UITools.MakeWindowScreenshot(rtWindow, IsUtilityWindow(CurrentWindowType));
				// The mask goes back to 0 right after the shot and stays there until
				// onAnimationEnd.
				ModulesController.Instance.OverlayCamera.camera.cullingMask = 0;
			}

			new Async().WaitFrames(bModulesWindow ? 0 : 2).Do(() => {
				// window screenshot shooting
				if (!bModulesWindow)
				{
					UITools.MakeWindowScreenshot(rtWindow, IsUtilityWindow(CurrentWindowType));
				}
				// The shade hidden before the shots is shown again, so only the screenshot
				// excludes it.
				if (shade != null)
				{
					shade.Visible = true;
				}

				// The galaxy camera stays off during the animation of any GalaxyWindow transition
				// and comes back on when a full transition ends.
				if (CurrentWindowType == typeof(GalaxyWindow))
				{
					UITools.SetGameObjectActiveState(GalaxyCamera.S.gameObject, false);
				}
				else if (bTutorialDealWindow && TutorialController.Instance != null) // restore persona images after screenshoting: may be false on tutorial events
				{
					// Puts the persona images back in their saved states; the null check covers a
					// TutorialController that no longer exists after the frames waited.
					UITools.SetGameObjectActiveState(TutorialController.Instance.LeftPersonaImage.gameObject, bActiveLeftPersonaImage);
					UITools.SetGameObjectActiveState(TutorialController.Instance.RightPersonaImage.gameObject, bActiveRightPersonaImage);
				}

				// ModulesController keeps the main UI camera running and relies on its zeroed mask
				// instead; onAnimationEnd undoes the same split.
				if (!bModulesWindow)
				{
					// turn away other cameras from being drawn in this frame; only transition panel is allowed at the moment
					UIPanel.SingleAllowedPanel = transitionPanel;
					UITools.SetCameraState(WindowManager.MainUICamera, false);
					if (deactivatedOverlayCamera != null)
					{
						UITools.SetCameraState(deactivatedOverlayCamera, false);
					}
				}

				Foreground.material.mainTexture = rtWindow;
				Foreground.alpha = 1.0f;

				Foreground.Visible = true;

				// Reset again just before playing, after the frames waited above.
				animator.Reset();

				// A missing clip or a failed start ends the transition at once through
				// onAnimationEnd, which still performs all restoration.
				AnimationClip clip = GetAnimationClip(CurrentWindowType, bOpenWindow, align);
				if (!PlayAnimation(clip, true))
				{
					onAnimationEnd(null);
				}
			}).Run();

		}).RunImmediate();
	}

	// obtainging method for window animation triggering
	private AnimationClip GetAnimationClip(Type windowType, bool bOpenWindow, AnimationAlign align)
	{
		AnimationClip clip = null;

		// Only FittingModeControler and ContractsController accept a non-default align; any other
		// type with one gets null and an error, and its transition then ends without animation.
		if (align != AnimationAlign.DEFAULT && windowType != typeof(FittingModeControler) && windowType != typeof(ContractsController))
		{
			Log.PrintError("Failure! Window " + windowType + " doesn't support non-default animation align!");
			return clip;
		}

		// Lookup by exact type; a type that is not listed leaves clip null.
		if (windowType == typeof(AbilitiesController))
		{
			clip = bOpenWindow ? AbilitiesWindowActivation : AbilitiesWindowVanishing;
		}
		else if (windowType == typeof(AbilityInfoWindow))
		{
			clip = bOpenWindow ? AbilityInfoWindowActivation : AbilityInfoWindowVanishing;
		}
		else if (windowType == typeof(ActionWindow))
		{
			clip = bOpenWindow ? ActionWindowActivation : ActionWindowVanishing;
		}
		else if (windowType == typeof(AdvisorBox))
		{
			clip = bOpenWindow ? AdvisorBoxActivation : AdvisorBoxVanishing;
		}
		else if (windowType == typeof(AdventureActionWindow))
		{
			clip = bOpenWindow ? AdventureActionWindowActivation : AdventureActionWindowVanishing;
		}
		else if (windowType == typeof(ArtifactsWindow))
		{
			clip = bOpenWindow ? ArtifactsWindowActivation : ArtifactsWindowVanishing;
		}
		else if (windowType == typeof(BattleConsoleWindow))
		{
			clip = bOpenWindow ? BattleConsoleWindowActivation : BattleConsoleWindowVanishing;
		}
		else if (windowType == typeof(BetterEquipmentWindow))
		{
			clip = bOpenWindow ? BetterEquipmentWindowActivation : BetterEquipmentWindowVanishing;
		}
		else if (windowType == typeof(BonusWindow))
		{
			clip = bOpenWindow ? BonusWindowActivation : BonusWindowVanishing;
		}
		else if (windowType == typeof(ChronicleCompletionWindow))
		{
			clip = bOpenWindow ? ChronicleCompletionWindowActivation : ChronicleCompletionWindowVanishing;
		}
		else if (windowType == typeof(ContainerInfoWindow))
		{
			clip = bOpenWindow ? ContainerInfoWindowActivation : ContainerInfoWindowVanishing;
		}
		else if (windowType == typeof(ContractsController))
		{
			// RIGHT is the only non-default align handled for contracts; TOP, BOTTOM or LEFT leave
			// clip null.
			if (align == AnimationAlign.DEFAULT)
			{
				clip = bOpenWindow ? ContractsWindowDefaultActivation : ContractsWindowDefaultVanishing;
			}
			else if (align == AnimationAlign.RIGHT)
			{
				clip = bOpenWindow ? ContractsWindowRightAlignActivation : ContractsWindowRightAlignVanishing;
			}
		}
		else if (windowType == typeof(CurrencyController))
		{
			// The Bank clips serve CurrencyController.
			clip = bOpenWindow ? BankWindowActivation : BankWindowVanishing;
		}
		else if (windowType == typeof(DealWindow))
		{
			clip = bOpenWindow ? DealWindowActivation : DealWindowVanishing;
		}
		else if (windowType == typeof(DemandWindow))
		{
			clip = bOpenWindow ? DemandWindowActivation : DemandWindowVanishing;
		}
		else if (windowType == typeof(DevourerEventWindow))
		{
			clip = bOpenWindow ? DevourerEventWindowActivation : DevourerEventWindowVanishing;
		}
		else if (windowType == typeof(EventInfoWindow))
		{
			clip = bOpenWindow ? EventInfoWindowActivation : EventInfoWindowVanishing;
		}
		else if (windowType == typeof(EventsWindow))
		{
			clip = bOpenWindow ? EventsWindowActivation : EventsWindowVanishing;
		}
		else if (windowType == typeof(FittingModeControler))
		{
			// LEFT is the only non-default align handled for fitting.
			if (align == AnimationAlign.DEFAULT)
			{
				clip = bOpenWindow ? FittingWindowDefaultActivation : FittingWindowDefaultVanishing;
			}
			else if (align == AnimationAlign.LEFT)
			{
				clip = bOpenWindow ? FittingWindowLeftAlignActivation : FittingWindowLeftAlignVanishing;
			}
		}
		else if (windowType == typeof(FuelWindow))
		{
			clip = bOpenWindow ? FuelWindowActivation : FuelWindowVanishing;
		}
		else if (windowType == typeof(GalaxyWindow))
		{
			clip = bOpenWindow ? GalaxyWindowActivation : GalaxyWindowVanishing;
		}
		else if (windowType == typeof(HalloweenActionWindow))
		{
			clip = bOpenWindow ? HalloweenActionWindowActivation : HalloweenActionWindowVanishing;
		}
		else if (windowType == typeof(InAppWindow))
		{
			clip = bOpenWindow ? InAppWindowActivation : InAppWindowVanishing;
		}
		else if (windowType == typeof(InfoWindow))
		{
			clip = bOpenWindow ? InfoWindowActivation : InfoWindowVanishing;
		}
		else if (windowType == typeof(ItemConfirmationWindow))
		{
			clip = bOpenWindow ? ItemConfirmationWindowActivation : ItemConfirmationWindowVanishing;
		}
		else if (windowType == typeof(ItemInfoWindow))
		{
			clip = bOpenWindow ? ItemInformationWindowActivation : ItemInformationWindowVanishing;
		}
		else if (windowType == typeof(ShipInfoWindow))
		{
			clip = bOpenWindow ? ShipInformationWindowActivation : ShipInformationWindowVanishing;
		}
		else if (windowType == typeof(LegalWindow))
		{
			clip = bOpenWindow ? LegalWindowActivation : LegalWindowVanishing;
		}
		else if (windowType == typeof(LevelEventWindow))
		{
			clip = bOpenWindow ? LevelEventWindowActivation : LevelEventWindowVanishing;
		}
		else if (windowType == typeof(LevelUpWindow))
		{
			clip = bOpenWindow ? LevelUpWindowActivation : LevelUpWindowVanishing;
		}
		else if (windowType == typeof(MessageBox))
		{
			clip = bOpenWindow ? MessageBoxActivation : MessageBoxVanishing;
		}
		else if (windowType == typeof(ModulesController))
		{
			clip = bOpenWindow ? ModulesWindowActivation : ModulesWindowVanishing;
		}
		else if (windowType == typeof(PackActionWindow))
		{
			clip = bOpenWindow ? PackActionWindowActivation : PackActionWindowVanishing;
		}
		else if (windowType == typeof(PersonaWindow))
		{
			clip = bOpenWindow ? PersonaWindowActivation : PersonaWindowVanishing;
		}
		else if (windowType == typeof(PersonaAvatarChangeWindow))
		{
			clip = bOpenWindow ? PersonaAvatarChangeWindowActivation : PersonaAvatarChangeWindowVanishing;
		}
		else if (windowType == typeof(PersonaNameChangeWindow))
		{
			clip = bOpenWindow ? PersonaNameChangeWindowActivation : PersonaNameChangeWindowVanishing;
		}
		else if (windowType == typeof(PlayerSelectionWindow))
		{
			clip = bOpenWindow ? PlayerSelectionWindowActivation : PlayerSelectionWindowVanishing;
		}
		else if (windowType == typeof(PVPActionWindow))
		{
			clip = bOpenWindow ? PVPActionWindowActivation : PVPActionWindowVanishing;
		}
		else if (windowType == typeof(PVPMatchMakingWindow))
		{
			clip = bOpenWindow ? PVPMatchMakingWindowActivation : PVPMatchMakingWindowVanishing;
		}
		else if (windowType == typeof(PVPResultsWindow))
		{
			clip = bOpenWindow ? PVPResultsWindowActivation : PVPResultsWindowVanishing;
		}
		else if (windowType == typeof(PVPWindow))
		{
			clip = bOpenWindow ? PVPWindowActivation : PVPWindowVanishing;
		}
		else if (windowType == typeof(QuestWindow))
		{
			clip = bOpenWindow ? QuestWindowActivation : QuestWindowVanishing;
		}
		else if (windowType == typeof(RatingWindow))
		{
			clip = bOpenWindow ? RatingWindowActivation : RatingWindowVanishing;
		}
		else if (windowType == typeof(ReputationLevelWindow))
		{
			clip = bOpenWindow ? ReputationLevelWindowActivation : ReputationLevelWindowVanishing;
		}
		else if (windowType == typeof(ReputationSpecialWindow))
		{
			clip = bOpenWindow ? ReputationLevelSpecialWindowActivation : ReputationLevelSpecialWindowVanishing;
		}
		else if (windowType == typeof(ScreenShotWindow))
		{
			clip = bOpenWindow ? ScreenshotWindowActivation : ScreenshotWindowVanishing;
		}
		else if (windowType == typeof(SettingsWindow))
		{
			clip = bOpenWindow ? SettingsWindowActivation : SettingsWindowVanishing;
		}
		else if (windowType == typeof(SuperActionWindow))
		{
			clip = bOpenWindow ? SuperActionWindowActivation : SuperActionWindowVanishing;
		}
		else if (windowType == typeof(TaskInfoWindow))
		{
			clip = bOpenWindow ? TaskInfoWindowActivation : TaskInfoWindowVanishing;
		}
		else if (windowType == typeof(TasksWindow))
		{
			clip = bOpenWindow ? TasksWindowActivation : TasksWindowVanishing;
		}
		else if (windowType == typeof(TradeDealWindow))
		{
			clip = bOpenWindow ? TradeDealWindowActivation : TradeDealWindowVanishing;
		}
		else if (windowType == typeof(TradingWindow))
		{
			clip = bOpenWindow ? TradingWindowActivation : TradingWindowVanishing;
		}
		else if (windowType == typeof(WaitWindow))
		{
			clip = bOpenWindow ? WaitWindowActivation : WaitWindowVanishing;
		}
		else if (windowType == typeof(WarningMessageBox))
		{
			clip = bOpenWindow ? WarningMessageBoxActivation : WarningMessageBoxVanishing;
		}
		else if (windowType == typeof(NewsStandWindow))
		{
			clip = bOpenWindow ? NewsStandWindowActivation : NewsStandWindowVanishing;
		}
		else if (windowType == typeof(PvpRanksWindow))
		{
			// The RankInfo clips serve PvpRanksWindow.
			clip = bOpenWindow ? RankInfoWindowActivation : RankInfoWindowVanishing;
		}

		// DialogWindow has no entry here and is not reported; its transitions always run without
		// animation.
		if (clip == null && windowType != typeof(DialogWindow))
		{
			Log.PrintError("Failed to find " + (bOpenWindow ? "opening" : "closing") + " window animation for window " + windowType + " with " + align + " align.");
		}

		return clip;
	}

	/// <summary>
	/// StartTransitionInner never produces TOP or BOTTOM, and GetAnimationClip has no clips for
	/// them.
	/// </summary>
	public enum AnimationAlign
	{
		DEFAULT,
		TOP,
		BOTTOM,
		LEFT,
		RIGHT
	}

	// playing selected animation
	private bool PlayAnimation(AnimationClip clip, bool bForward)
	{
		if (clip == null)
		{
			if (CurrentWindowType != typeof(DialogWindow)) // dialog windows are opening after dialogs, no transition behind them required
			{
				Log.Print("Invalid transition animation!");
			}
			return false;
		}

		// Plays the clip by its name on the Animation found in Awake, so the clip has to be one of
		// that component's states.
		ActiveAnimation playingAnimation = ActiveAnimation.Play(animationObject, clip.name, bForward ? Direction.Forward : Direction.Reverse);
		// in some weird corner case the animation might not play in case when no anything is playing yet, just skip animation
		if (playingAnimation != null)
		{
			// The transition completes only when this callback runs onAnimationEnd after the clip
			// finishes.
			playingAnimation.onAnimationEndCallback = onAnimationEnd;
			// NOTE: 'ActiveAnimation.Play' doesn't change UI object position instantly to the first frame, that's looks like a bug
			// so you can see a misplaced flash shot before the animation begins; Sample() solves this problem
			playingAnimation.Anima.Sample();
		}
		else
		{
			// A null result makes the caller end the transition at once.
			return false;
		}

		return true;
	}

	// finish animation
	private void onAnimationEnd(object anima)
	{
		Log.Info(Log.Subsystems.Interface, "UITransitionManager onAnimationEnd " + CurrentWindowType, false, false);

		// Undoes startAnimation's camera changes. ModulesController gets its overlay mask back,
		// while every other window has the single-panel restriction lifted, the main UI camera set
		// to its saved state and the overlay camera re-enabled.
		if (CurrentWindowType == typeof(ModulesController))
		{
			if (ModulesController.Instance.OverlayCamera != null)
			{
				ModulesController.Instance.OverlayCamera.camera.cullingMask = oldModulesWindowCameraCullingMask;
			}
		}
		else
		{
			UIPanel.SingleAllowedPanel = null;
			UITools.SetCameraState(WindowManager.MainUICamera, bWasMainUICameraActive);
			if (deactivatedOverlayCamera != null)
			{
				UITools.SetCameraState(deactivatedOverlayCamera, true);
				deactivatedOverlayCamera = null;
			}
		}

		// Captured here because callbackMethod is cleared later; it is true only for a real
		// closing.
		bool bWindowClose = callbackMethod != null;

		// full transitions windows layers other then dialog-emulation transitions
		if (!bEmulatedTransition || bEmulatedWindowOpening)
		{
			// Full transitions are non-emulated ones and emulated reopenings; after an emulated
			// closing these objects stay as they are because the next pass continues the
			// transition.
			if (CurrentWindowType == typeof(GalaxyWindow)) // for beauty on FreeSpace->GalaxyWindow transition
			{
				UITools.SetGameObjectActiveState(GalaxyCamera.S.gameObject, true);
			}
			else if (CurrentWindowType == typeof(LevelUpWindow))
			{
				LevelUpWindow.EnableRewardEffect(true);
				Useful.SetLayerRecursively(LevelUpWindow.Instance.BackgroundEffectPlaceholder, oldLevelUpEffectLayer);
				UITools.RepositionZ(LevelUpWindow.Instance.BackgroundEffectPlaceholder.transform, oldLevelUpEffectPlaceholderZ);
			}
			else if (CurrentWindowType == typeof(ReputationLevelWindow))
			{
				Useful.SetLayerRecursively(ReputationLevelWindow.Instance.BackgroundEffectPlaceholder, oldLevelUpEffectLayer);
				UITools.RepositionZ(ReputationLevelWindow.Instance.BackgroundEffectPlaceholder.transform, oldLevelUpEffectPlaceholderZ);
			}
		}

		// call window closure on positive closure method info - which is always for real windows
		if (!bEmulatedTransition && callbackMethod != null)
		{
			// The window is actually removed here, after its closing animation.
			callbackMethod.Invoke(null, null);
		}

		// A real transition restores the menu and status bar layers one frame later, and an
		// emulated reopening restores them with no wait; an emulated closing skips the restore.
		Async layerRestoration = new Async().WaitFrames(bEmulatedTransition ? 0 : 1).Do(() => {

			if (!bEmulatedTransition || bEmulatedWindowOpening)
			{
				Useful.SetLayerRecursively(UIGlobalMenu.Instance.gameObject, oldLayer);
				Useful.SetLayerRecursively(UIStatusBar.Instance.gameObject, oldLayer);
			}
		});

		// This step is chained on the same Async, so it runs after the layer step. A real closing
		// with DelayClosureAnimation waits one more frame: 1 frame plus 1 frame before cleanup.
		layerRestoration.WaitFrames(bWindowClose && DelayClosureAnimation ? 1 : 0).Do(() => {

			if (bWindowClose)
			{
				DelayClosureAnimation = false;
			}

			if (!bEmulatedTransition || bEmulatedWindowOpening)
			{
				// Clears the background texture and hides the textures and camera; this is skipped
				// after an emulated closing, so the screenshot stays up for the following opening.
				Background.mainTexture = null;
				reset();
			}

			// revert Station->TradingWindow->FreeSpace Get/Hire objects animation to Flickable launch case
			if (WindowManager.IsOnTop<FittingModeControler>())
			{
				// Resumes the ship view that was paused when FittingModeControler opened, whenever
				// that window is on top after a transition.
				FittingModeControler.Instance.ShipView.Resume();
			}

			if (!bWindowClose && CurrentWindowType == typeof(TradingWindow) && TradingWindow.Instance.RequestedMode != TradingWindow.StationModes.STATION)
			{
				// After TradingWindow opens in any mode other than STATION, its tracked task lists
				// are hidden.
				TradingWindow.Instance.SetTrackedTasksListsVisibility(false);
			}

			// Releases the lock taken by StartTransition. An emulated closing of a different type
			// removes nothing, so the queued request keeps the lock while its own pass runs.
			if (OuterLockTypes.Contains(CurrentWindowType))
			{
				OuterLockTypes.Remove(CurrentWindowType);
			}

			// prevWindowType records emulated passes too; curWindowType keeps the type for the
			// reopening check below after CurrentWindowType is cleared.
			prevWindowType = CurrentWindowType;
			Type curWindowType = CurrentWindowType;

			callbackMethod = null;
			CurrentWindowType = null;

			bEmulatedWindowOpening = false;
			// Cleared before AnimationEndAction and the reopening below, so both can start new
			// transitions right away.
			bTransitionInProgress = false;
			FreespaceTransition = false;

			if (!bEmulatedTransition) 
			{
				// Copied and cleared before the call, so an action that sets a new
				// AnimationEndAction keeps it for the next transition.
				Action action = AnimationEndAction;
				AnimationEndAction = null;
				if (action != null)
				{
					action();
				}
			}

			// When AllowWindowOpeningEmulation is set, a real closing of a non-utility window that
			// leaves a different window on top replays that window's opening clip as an emulated
			// opening, without adding it again. For example, closing QuestWindow over
			// TradingWindow plays TradingWindow's activation.
			if (AllowWindowOpeningEmulation && !bEmulatedTransition && bWindowClose && WindowManager.HasWindows && WindowManager.TopWindowType != null && WindowManager.TopWindowType != curWindowType && !IsUtilityWindow(curWindowType))
			{
				StartTransitionInner(WindowManager.TopWindowType, true, null, null, true);
			}
			// Cleared after every pass, emulated ones included, so the flag covers at most one
			// transition.
			AllowWindowOpeningEmulation = false;

		}).Run();
	}
}
