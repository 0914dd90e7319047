/*
 * Modal wait screen shown while a PvP connection is sought. AddToScene pushes it through
 * WindowManager and records Instance, and OnDestroy clears it. Both buttons and the back button
 * run the same cancel routine, which animates this window out and then transitions to PVPWindow
 * before exiting PvP.
 */
using UnityEngine;

public class WaitWindow : MonoBehaviour
{
	#region Types
	private enum ActionButtonModes
	{
		GREEN,
		BLUE
	}
	#endregion Types
	
	#region UI
	public UIComplexImageButton	CloseButton;
	public UIComplexImageButton	ActionButton;
	public UISprite				Background;
	public UILabel				HeaderLabel;
	public UITexture			Shade;
	public GameObject			EffectPlaceholder;
	#endregion UI
	
	#region Properties
	public static WaitWindow Instance { get; set; }
	
	public static UITexture WindowShade
	{
		// Null when no wait window exists.
		get { return Instance != null? Instance.Shade : null; }
	}
	#endregion Properties
	
	#region Methods
	public static void AddToScene()
	{
		Instance = WindowManager.PushWindow<WaitWindow>("Prefabs/UI/Common/WaitWindow", WindowManager.ShowFlags.Modal);
	}
	
	public static void RemoveFromScene()
	{
		// Pops only when this window is on top, so it never removes another window.
		if(!WindowManager.IsOnTop<WaitWindow>())
			return;
		
		WindowManager.PopWindow<WaitWindow>(true);
		if(WindowManager.IsOnTop<FittingModeControler>())
			FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
	}
	
	public static void ProcessBackButton()
	{
		// Requires an open window, because Instance is dereferenced without a check.
		Instance.onCloseButtonClick(null);
	}
	#endregion Methods
	
	#region Unity Event Handlers
	private void Awake()
	{
		CloseButton.onClick = onCloseButtonClick;
		ActionButton.onClick = onActionButtonClick;
		// BLUE is 1 and becomes the button's Phase index.
		ActionButton.Phase = (int)ActionButtonModes.BLUE;
	
		HeaderLabel.text = Localization.L("PvpWindow.WaitConnection");
		ActionButton.SetText(Localization.L("SettingsWindow.Cancel"));
		
		UITools.SpawnUIEffect("Prefabs/FX/Interface/FX_PVP_SearchIndicator", EffectPlaceholder);
		
		UIAnchor anchor = GetComponentInChildren<UIAnchor>();
		anchor.UpdateAndDeactivate();
		
		UITools.ScaleShade(Shade);
	}
	
	private void OnDestroy()
	{
		Instance = null;
	}
	#endregion Unity Event Handlers
	
	#region UI Event Handlers
	private void onCloseButtonClick(UIComplexImageButton button)
	{
		GeneralCancelRoutine();
	}
	
	private void onActionButtonClick(UIComplexImageButton button)
	{
		GeneralCancelRoutine();
	}
	#endregion UI Event Handlers
	
	#region Logic
	private void GeneralCancelRoutine()
	{
		// Runs when the WaitWindow close animation ends. The ForcedLocationChange action is set
		// while the PVPWindow transition is started, and GracefulExit is the action left set once
		// StartTransition returns.
		UITransitionManager.Instance.AnimationEndAction = ()=>
		{
			UITransitionManager.Instance.AnimationEndAction = () =>
			{
				PlayerContext.S.Pvp.ForcedLocationChange = true;
			};
			UITransitionManager.Instance.StartTransition<PVPWindow>(false);
			
			UITransitionManager.Instance.AnimationEndAction = () =>
			{
				PlayerContext.S.Pvp.GracefulExit();
			};
		};
		UITransitionManager.Instance.StartTransition<WaitWindow>(false);
	}
	#endregion Logic
}
