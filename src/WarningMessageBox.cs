/*
 * Modal warning dialog configured entirely through static properties. The caller sets the texts,
 * icon, button flags and callbacks, then calls AddToScene, and Start reads them to lay out the
 * buttons and grow the background for long text. Each button either plays the close transition and
 * runs its callback when that ends, or, with DisableAnimations, removes the window at once and
 * then calls back. Callbacks are cleared before they are invoked, so each fires at most once.
 * RemoveFromScene resets the animation, collision and action-button flags.
 */
using UnityEngine;
using System;

public class WarningMessageBox : MonoBehaviour
{
	#region Types
	public delegate void ClickDelegate();
	
	/// <summary>
	/// Cast to the icon sprite's Phase in Start.
	/// </summary>
	public enum IconTypes
	{
		DEFAULT = 0,
		NO_MONEY = 1,
		NO_FUEL = 2,
		NO_CARGO = 3,
		REPAIRS_NEEDED = 4,
	}
	
	/// <summary>
	/// Used as the action button's Phase; CENTERED_TEXT moves the text to slot 2 and leaves the
	/// price slot empty.
	/// </summary>
	public enum ActionButtonPhases
	{
		CREDITS,
		CRYSTALS,
		CENTERED_TEXT,
	}
	
	public enum CancelButtonPhases
	{
		DEFAULT,
		FREE_GOLD,
	}
		
	#endregion Types
	
	#region UI
	public UIComplexImageButton	CloseButton;
	public UIComplexImageButton	OKButton;		
	public UIComplexImageButton	CancelButton;	
	public UIComplexImageButton	ActionButton;
	public UISlicedSprite 		Background;		
	public UISprite				Icon;					
	public UILabel				DescriptionLabel;		
	public UILabel				TitleLabel;	
	public UIInteractiveCollision globalCollision; 
	public UITexture			Shade;
	#endregion UI
	
	#region Properties
	public static string TitleText			{ get; set; }
	public static string DescriptionText	{ get; set; }
	public static string OkButtonText		{ get; set; }
	public static string CancelButtonText	{ get; set; }
	public static string ActionButtonText	{ get; set; }
	public static int    ActionButtonPrice	{ get; set; }
	/// <summary>
	/// Unlike AllowActionButton, RemoveFromScene does not reset it, so it stays as set for the next
	/// box.
	/// </summary>
	public static bool   AllowCancelButton = false;
	public static bool   AllowActionButton;

	public static ActionButtonPhases ActionButtonPhase { get; set; }
	public static CancelButtonPhases CancelButtonPhase { get; set; }
		
	public static ClickDelegate   OkButtonClick			{ get; set; }
	public static ClickDelegate   CancelButtonClick		{ get; set; }
	public static ClickDelegate   ActionButtonClick		{ get; set; }
	public static System.Action   OnClosed				{ get; set; }
	public static bool			  DisableAnimations;
	public static bool            DisableGlobalCollision;
	public static IconTypes       IconType;
	
	public static UITexture WindowShade
	{
		// Requires a live Instance, which is not checked for null.
		get { return Instance.Shade; }
	}
	public static WarningMessageBox Instance { get; set; }
	#endregion Properties
	
	#region Methods
	public static void AddToScene()
	{
		// A second call while a box exists is ignored rather than stacking a second box.
		if(Instance != null)
			return;
		
		
		Instance = WindowManager.PushWindow<WarningMessageBox>("Prefabs/UI/Common/WarningMessageBox", WindowManager.ShowFlags.Modal);
	}
	
	public static void RemoveFromScene()
	{		
		if(!WindowManager.IsOnTop<WarningMessageBox>())
			return;
		
		WindowManager.PopWindow<WarningMessageBox>(true);
		
		// Only these three flags are reset; the texts, AllowCancelButton and the phases keep their
		// values.
		AllowActionButton = false;
		DisableAnimations = false;
		DisableGlobalCollision = false;
	}
	
	public static void ProcessBackButton()
	{
		// Takes the same path as tapping outside, so DisableGlobalCollision also blocks the back
		// button and the close button.
		Instance.onGlobalCollisionClick();
	}
	#endregion Methods
	
	#region Unity Event Handlers
	private void Start()
	{
		CloseButton.onClick			= (UIComplexImageButton b) => onGlobalCollisionClick();
		OKButton.onClick			= onOkButtonClick;
		CancelButton.onClick		= onCancelButtonClick;
		ActionButton.onClick		= onActionButtonClick;
		globalCollision.onClick 	= onGlobalCollisionClick;
		
		OKButton.SetText(OkButtonText);
		Icon.Phase = (int)IconType;
		TitleLabel.text = TitleText;
		DescriptionLabel.text = DescriptionText;
		// Exactly one of OK and Action is shown, and Cancel appears only alongside OK.
		OKButton.Visible = !AllowActionButton;
		
		// buttons
		ActionButton.Visible = AllowActionButton;
		if(ActionButton.Visible)
			ActionButton.Phase = (int)ActionButtonPhase;
		CancelButton.Visible = AllowCancelButton && !AllowActionButton;
		CancelButton.SetText(AllowCancelButton? CancelButtonText : string.Empty);
		if(CancelButton.Visible)
			CancelButton.Phase = (int)CancelButtonPhase;
		
		// When OK is alone it is moved to local x 0.
		if(!AllowCancelButton && !AllowActionButton)
			UITools.RepositionX(OKButton.cachedTransform, 0, true);
		
		// text size
		if(DescriptionLabel.relativeSize.y > 4)
		{
			// getting correct numbers
			float deltaHeight = Mathf.Round((DescriptionLabel.relativeSize.y - 4) * DescriptionLabel.cachedTransform.localScale.y);
			// Rounded up to an even number so the half shift below is whole. Example:
			// relativeSize.y 5.5 and scale.y 22 give 33, which is raised to 34. The background
			// then grows by 34, the top elements move up 17 and the buttons move down 17.
			if(deltaHeight % 2 != 0)
				deltaHeight++;
			
			UITools.SetScaleY(Background.cachedTransform, Background.cachedTransform.localScale.y + deltaHeight);
			
			float halfBoostY = deltaHeight * 0.5f;
			
			// update button positions
			UITools.RepositionY(CloseButton.cachedTransform, CloseButton.cachedTransform.localPosition.y + halfBoostY, true);
			UITools.RepositionY(Icon.cachedTransform, Icon.cachedTransform.localPosition.y + halfBoostY, true);
			UITools.RepositionY(TitleLabel.cachedTransform, TitleLabel.cachedTransform.localPosition.y + halfBoostY, true);
			UITools.RepositionY(DescriptionLabel.cachedTransform, DescriptionLabel.cachedTransform.localPosition.y + halfBoostY, true);
			UITools.RepositionY(OKButton.cachedTransform, OKButton.cachedTransform.localPosition.y - halfBoostY, true);
			UITools.RepositionY(CancelButton.cachedTransform, CancelButton.cachedTransform.localPosition.y - halfBoostY, true);
			UITools.RepositionY(ActionButton.cachedTransform, ActionButton.cachedTransform.localPosition.y - halfBoostY, true);
		}
		
		// Slot 0 takes the label and slot 1 the price unless the phase is CENTERED_TEXT, which
		// uses slot 2 only. With no action button, all three slots are empty.
		ActionButton.SetText((AllowActionButton && ActionButtonPhase != WarningMessageBox.ActionButtonPhases.CENTERED_TEXT)? ActionButtonText : string.Empty);
		ActionButton.SetText(1, (AllowActionButton && ActionButtonPhase != WarningMessageBox.ActionButtonPhases.CENTERED_TEXT)? ActionButtonPrice.ToString() : string.Empty);
		ActionButton.SetText(2, (AllowActionButton && ActionButtonPhase == WarningMessageBox.ActionButtonPhases.CENTERED_TEXT)? ActionButtonText.ToString() : string.Empty);
		
		// first align animated anchors
		UIAnchor anchor = GetComponentInChildren<UIAnchor>();
		// Anchors are aligned once and then switched off before the shade is scaled.
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);
	}
	
	private void OnDestroy()
	{
		Instance = null;
	}
	#endregion Unity Event Handlers
	
	#region UI Event Handlers
	private void onOkButtonClick(UIComplexImageButton button)
	{
		// With animations, the callback is deferred to the end of the close transition. Without
		// them, the window is removed first, so the callback runs after it is gone.
		if(!DisableAnimations)
		{
			UITransitionManager.Instance.AnimationEndAction = ()=>
			{
				callOKButtonActions();
			};
			
			UITransitionManager.Instance.StartTransition<WarningMessageBox>(false);
		}
		else
		{
			RemoveFromScene();
			
			callOKButtonActions();
		}
	}
	
	private void onCancelButtonClick(UIComplexImageButton button)
	{
		if(!DisableAnimations)
		{
			UITransitionManager.Instance.AnimationEndAction = ()=>
			{
				callCancelButtonActions();				
			};
			UITransitionManager.Instance.StartTransition<WarningMessageBox>(false);
		}
		else
		{
			RemoveFromScene();	
			
			callCancelButtonActions();
		}
	}
	
	private void onActionButtonClick(UIComplexImageButton button)
	{
		if(!DisableAnimations)
		{
			UITransitionManager.Instance.AnimationEndAction = ()=>
			{
				callActionButtonActions();				
			};
			UITransitionManager.Instance.StartTransition<WarningMessageBox>(false);
		}
		else
		{
			RemoveFromScene();	
			
			callActionButtonActions();
		}
	}
	
	private void onGlobalCollisionClick()
	{
		// Returns before any removal, so the box stays open.
		if(DisableGlobalCollision)
			return;
		
		
		if(!DisableAnimations)
		{
			// AnimationEndAction is set only when there is a closure callback; otherwise the
			// transition just runs.
			if(OnClosed != null)
			{
				UITransitionManager.Instance.AnimationEndAction = ()=>
				{
					callClosureAction();
				};
			}
			UITransitionManager.Instance.StartTransition<WarningMessageBox>(false);
		}
		else
		{
			RemoveFromScene();
			if(OnClosed != null)
				callClosureAction();
		}
	}
	#endregion UI Event Handlers
	
	#region Struff
	private void callOKButtonActions()
	{
		// Callbacks are read into locals and cleared before they are invoked, so a callback can
		// set new handlers, for example for another box, without them being wiped. The button
		// callback runs before OnClosed.
		System.Action closed = OnClosed;
		OnClosed = null;
		if(OkButtonClick != null)
		{
			ClickDelegate del = OkButtonClick;
			OkButtonClick = null;
			del();
		}
		if(closed != null)
			closed();
	}
	
	private void callCancelButtonActions()
	{
		// Same order as callOKButtonActions.
		System.Action closed = OnClosed;
		OnClosed = null;
		if(CancelButtonClick != null)
		{
			ClickDelegate del = CancelButtonClick;
			CancelButtonClick = null;
			del();
		}
		if(closed != null)
			closed();
	}
	
	private void callActionButtonActions()
	{
		System.Action closed = OnClosed;
		OnClosed = null;
		if(ActionButtonClick != null)
		{
			ClickDelegate del = ActionButtonClick;
			ActionButtonClick = null;
			del();
		}
		if(closed != null)
			closed();
	}
	
	private void callClosureAction()
	{		
		System.Action act = OnClosed;
		OnClosed = null;
		// No null check here; both callers test OnClosed first.
		act();
	}
	#endregion Struff
}
