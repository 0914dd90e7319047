/*
 * Drives an NGUI image button whose child sprites and labels change look between normal, pushed
 * and disabled states, with a separate set of sprite names and labels for each "phase". Input
 * arrives from UICamera through onEventCallback, which drops events for buttons not in the static
 * tutorial list while a tutorial or interface lock is active, then dispatches to the press, click,
 * double-click, drag and drop handlers. Each press or disable change runs prepareStateChange
 * first, which copies the current sprites into OldStates and records label start colors, and then
 * changeState, which swaps sprite names by position, plays the optional state clip and starts
 * label color animations that Update advances. All sprite-name and label accessors read
 * phasesList[curPhase], and the pressed button is shared through
 * CustomInputController.PressedButton.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Universal image button. Click / hover / disable callbacks, primary and alternate states, mouse hover hints.
/// </summary>

[AddComponentMenu("NGUI/Custom/Complex Image Button")]
[ExecuteInEditMode]
public class UIComplexImageButton : MonoBehaviour, IDragAndDropController
{
	public delegate void ClickDelegate(UIComplexImageButton button);

	/// <summary>
	/// The index is the sprite's position among the sprite-bearing children found by ForEachSprite,
	/// and it is used directly as the index into every sprite-name list.
	/// </summary>
	public delegate void ProcessSprite(UISprite sprite, int index);
			
	/// <summary>
	/// This is the index of the sprites list of contents of background
	/// </summary>

	public const int BackgroundSpriteIndex = 0;
	/// <summary>
	/// Layer read and written by IconSprite.
	/// </summary>
	public const int OverlaySpriteIndex = 1;

	public const int TextIndex = 0;
	public const int OverlayTextIndex = 1;
	
	/// <summary>
	/// State indices select entries of LabelData.Colors, EffectColors and Aliases; this class's
	/// GetCurStateIndex yields only Normal, Pushed or Disabled.
	/// </summary>
	public const int NormalIndex = 0;
	public const int PushedIndex = 1;
	public const int DisabledIndex = 2;
	public const int CustomStateIndex = 3;
	public const int AdditionalCustomStateIndex = 4;

	public const int LabelIndex = 0;
	public const int OverlayLabelIndex = 1;

	public const string DummySpriteName = "dummy";
		
	/// <summary>
	/// Parent whose children hold the live sprites that ForEachSprite walks and updateSprites
	/// re-skins.
	/// </summary>
	public GameObject Contents;
	/// <summary>
	/// Parent of sprites that receive a copy of the outgoing look at alpha 0 before each state
	/// change, matched to Contents sprites by position.
	/// </summary>
	public GameObject OldStates;
	/// <summary>
	/// When set, drag and drop events go to this host instead of the button itself.
	/// </summary>
	[HideInInspector]public IDragAndDropController DragAndDropHost;
	/// <summary>
	/// When set, a permitted click toggles this panel's visibility instead of raising onClick and
	/// onTutorialClick.
	/// </summary>
	public UIPopUpButtonsPanel PopUpPanel;

	/// <summary>
	/// With no clip here, changeState swaps sprites instantly and no state animation or label color
	/// animation runs.
	/// </summary>
	public AnimationClip StateChangeAnimation;
	/// <summary>
	/// Used in place of StateChangeAnimation only when entering the pushed state.
	/// </summary>
	public AnimationClip PressedStateAnimation;
	/// <summary>
	/// Set by PlayAnimation and cleared in onAnimationEnd; while it is set and not skippable,
	/// changeState does nothing.
	/// </summary>
	public UIAnimationData curAnimationData;
	/// <summary>
	/// The state clip and label animations are still started but are skipped to their final frame
	/// at once.
	/// </summary>
	public bool NoAnimations;

	public ClickDelegate onClick;
	public ClickDelegate onDisabledClick;
	public ClickDelegate onTutorialClick;
	public ClickDelegate onDoubleClick;
	public ClickDelegate onTouchDown;
	public ClickDelegate onTouchUp;

	/// <summary>
	/// Each entry holds its own sprite-name lists and labels; Awake guarantees at least one entry.
	/// </summary>
	public List<ButtonPhaseData> phasesList;
	private int curPhase = 0;	
	
	/// <summary>
	/// Together with _savedSpriteIndex, keeps the alpha of the layer changed by SetLayerSprite
	/// across its forced refresh.
	/// </summary>
	private float _savedSpriteAlpha = 0f;
	private int _savedSpriteIndex = -1;
	/// <summary>
	/// Reused for every state-change animation rather than allocated per change.
	/// </summary>
	private UIAnimationData stateChangeSettings = new UIAnimationData();
	/// <summary>
	/// Filled by gatherSprites in Contents order, so entry i is copied onto the i-th OldStates
	/// sprite.
	/// </summary>
	private BetterList<UISprite> changeStateSpritesList = new BetterList<UISprite>(2);
	/// <summary>
	/// One animator per label of the phase that was current in Awake; later loops skip labels
	/// beyond these counts.
	/// </summary>
	private BetterList<ColorAnimation> labelsColorAnimators = new BetterList<ColorAnimation>(1);
	private BetterList<ColorAnimation> labelsEffectColorAnimators = new BetterList<ColorAnimation>(1);
	
	/// <summary>
	/// tutorial related lists operations
	/// </summary>
	private static BetterList<UIComplexImageButton> TutorialButtonsList = new BetterList<UIComplexImageButton>(1);
	
	/// <summary>
	/// Registered buttons are the only ones that still receive events while the tutorial gate is
	/// active; a button already in the list is not added twice.
	/// </summary>
	public static void RegisterTutorialButton(UIComplexImageButton button)
	{
		if(TutorialButtonsList.Contains(button) == false)
		{
			Log.Info(Log.Subsystems.Tutorial, "Tutorial button registered: " + button.name);
			TutorialButtonsList.Add(button);
		}		
	}
	
	/// <summary>
	/// Also removes each button's onTutorialClick so no tutorial handler outlives the registration.
	/// </summary>
	public static void ClearTutorialButtons()
	{
		for(int i = 0; i < TutorialButtonsList.size; i++)
		{
			TutorialButtonsList[i].onTutorialClick = null;
		}
		
		TutorialButtonsList.Clear();
	}
	
	public static BetterList<UIComplexImageButton> GetTutorialButtonsList()
	{
		// Returns the static list itself, so changes made through it alter the tutorial gate.
		return TutorialButtonsList;
	}

    public UIVirtualList VirtualListOwner { get; set; }
	
	// Current animation info accessors
	
	public AnimationType CurAnimationType
	{
		get
		{
			return (curAnimationData != null) ? curAnimationData.type : AnimationType.NONE;
		}
	}
	
	public ActiveAnimation CurAnimation
	{
		get
		{
			return (curAnimationData != null) ? curAnimationData.animation : null;
		}
	}
	
	public bool IsAnimating
	{
		get
		{
			// True from the moment PlayAnimation records settings until onAnimationEnd clears
			// them.
			return curAnimationData != null;
		}
	}
	
	private bool bDisabled = false;
	private bool bLabelsAnimation = false;
	/// <summary>
	/// Set by the Phase setter so that Awake does not reset a phase chosen before it ran.
	/// </summary>
	private bool bManualPhaseSet = false;

	private bool bClickable = true;
	protected bool bPressed = false;
	/// <summary>
	/// Makes the first Update force a non-animated refresh into the unpressed state.
	/// </summary>
	private bool bInitialUpdate = true;
	/// <summary>
	/// While true, updateSprites puts back each sprite's alpha after swapping its name.
	/// </summary>
	protected bool bPhaseChange = false;	
	/// <summary>
	/// False marks a programmatic refresh: OnPressCallback then ignores Clickable and the
	/// pressed-button check and raises no touch callbacks.
	/// </summary>
	protected bool bAnimate = true;
	private bool bVisible = true;
	
	public bool IsPressed
	{
		get
		{
			return bPressed;
		}
	}
	
	protected BoxCollider boxCollision = null;
	protected SphereCollider sphereCollision = null;
	private UIButtonAnimation animationController = null;
	/// <summary>
	/// Created on the first hide and passed to UIVisibility, which records hidden widgets there;
	/// cleared after showing.
	/// </summary>
	private Dictionary<Transform, UIVisibility.HiddenWidgetData> hiddenWidgetsMap = null;
	
	private Transform _transform = null;
    public Transform cachedTransform
    {
        get
        {
            if (_transform == null)
                _transform = transform;
            return _transform;
        }
    }

	/// <summary>
	/// This and the sprite-name properties below all go through phasesList[curPhase], so changing
	/// Phase changes which lists they return.
	/// </summary>
	public List<LabelData> Labels
	{
		get
		{
			return phasesList[curPhase].labels;
		}
		
		set
		{
			phasesList[curPhase].labels = value;
		}
	}
	
	public List<string> NormalSpriteNames
	{
		get
		{
			return phasesList[curPhase].normalSpriteNames;
		}
		
		set
		{
			phasesList[curPhase].normalSpriteNames = value;
		}
	}
	
	public List<string> PushedSpriteNames
	{
		get
		{
			return phasesList[curPhase].pushedSpriteNames;
		}
		
		set
		{
			phasesList[curPhase].pushedSpriteNames = value;
		}
	}
	
	public List<string> DisabledSpriteNames
	{
		get
		{
			return phasesList[curPhase].disabledSpriteNames;
		}
		
		set
		{
			phasesList[curPhase].disabledSpriteNames = value;
		}
	}
	
	public List<string> CustomSpriteNames
	{
		get
		{
			return phasesList[curPhase].customSpriteNames;
		}
		
		set
		{
			phasesList[curPhase].customSpriteNames = value;
		}
	}
		
	public List<string> AdditionalCustomSpriteNames
	{
		get
		{
			return phasesList[curPhase].additionalCustomSpriteNames;
		}
		
		set
		{
			phasesList[curPhase].additionalCustomSpriteNames = value;
		}
	}

	public object UserData { get; set; }
	
	public int Phase
	{
		get
		{
			return curPhase;
		}
		
		set
		{
			// Marked manual even when the value is unchanged, which still stops Awake from
			// resetting the phase.
			bManualPhaseSet = true;
			if(curPhase != value)
			{
				// Finishes running animations before switching lists, so no animation continues
				// against the old phase's data.
				skipAnimation();
				curPhase = value;
				onPhaseChange();
			}			
		}
	}
	
	// Clickable controls whether this button allows any user interaction
	public bool Clickable
	{
		get
		{
			return bClickable;
		}
		
		set
		{
			// Only stores the flag; it is read by press, click and double-click handling, and
			// PlayAnimation and onAnimationEnd toggle it for input-blocking clips.
			if(bClickable != value)
			{
				bClickable = value;
			}
		}
	}
	
	public bool Disabled
	{
		get
		{
			return bDisabled;
		}
		
		set
		{
			// onDisable cancels a held press and refreshes sprites and label colors before storing
			// the new flag.
			if(bDisabled != value)
			{
				onDisable(value);
			}
		}
	}
	
	public virtual bool Visible
	{
		get
		{
			return bVisible;
		}

		set
		{
			if(bVisible != value)
			{
				bVisible = value;

				skipAnimation();
				// A button being hidden while held gives up the shared pressed state so no other
				// code still sees it as pressed.
				if(CustomInputController.PressedButton == this)
				{
					CancelPressedState();
				}

				if(bVisible == false && hiddenWidgetsMap == null)
					hiddenWidgetsMap = new Dictionary<Transform, UIVisibility.HiddenWidgetData>(4);

                UIVisibility.ShowUI(cachedTransform, bVisible, ref hiddenWidgetsMap);
				// The map is emptied after showing so the next hide records fresh widget state.
				if(bVisible)
					hiddenWidgetsMap.Clear();
			}
		}
	}

    public virtual string IconSprite
    {
        // Returns an empty string when the normal list has no overlay layer.
        get { return (NormalSpriteNames.Count > OverlaySpriteIndex) ? NormalSpriteNames[OverlaySpriteIndex] : string.Empty; }
        set 
        {
            // The same name goes to normal, pushed and disabled, while the existing custom names
            // are kept.
            if (SetLayerSprite(OverlaySpriteIndex, value, value, value))
            {
                // SetLayerSprite refreshes through OnPressCallback, which returns at once while
                // disabled, so this pass reapplies sprite names in every state.
                ForEachSprite(Contents, this.updateSprites);
            }
        }
    }
	
	public BoxCollider BoxCollision
	{
		get
		{
			// Looked up on first use if Awake has not already cached it.
			if(boxCollision == null)
			{
				boxCollision = GetComponent<BoxCollider>();
			}
			
			return boxCollision;
		}
	}
	
	public SphereCollider SphereCollision
	{
		get
		{
			if(sphereCollision == null)
			{
				sphereCollision = GetComponent<SphereCollider>();
			}
			
			return sphereCollision;
		}
	}
	
	/// <summary>
	/// Get text
	/// </summary>
	public string GetText(int LabelIndex)
	{
		// Returns an empty string when the label slot has no UILabel; an index beyond Labels
		// throws.
		return (Labels[LabelIndex].label != null) ? Labels[LabelIndex].label.text : string.Empty;
	}
	
	/// <summary>
	/// Get text
	/// </summary>
	public string GetText()
	{
		return GetText(TextIndex);
	}
	
	/// <summary>
	/// Set new text
	/// </summary>
	public void SetText(int LabelIndex, string text)
	{
		// Does nothing when the slot has no UILabel, and null text is stored as an empty string.
		if(Labels[LabelIndex].label != null)
		{
			Labels[LabelIndex].label.text = (text != null) ? text : string.Empty;
		}
	}
	
	public void SetText(string text)
	{
		SetText(TextIndex, text);
	}
	
	/// <summary>
	/// Returns the number of labels in this button
	/// </summary>
	public virtual int GetLabelsCount()
	{
		// Awake pads every phase's label list up to this count; longer lists are not trimmed.
		return 2;
	}

	public virtual string GetPhaseDescription(int phase)
	{
		// Returns null in this class.
		return null;
	}

	private void onEventCallback(UICamera.EventType eventType, object data)
	{
		// Prevent clicks on buttons that are not registered for the tutorial
		if(TutorialController.TutorialMode || (PlayerContext.S != null && PlayerContext.S.TutorialInterfaceState != null && PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)) 
		{
			if(TutorialButtonsList.Contains(this) == false)
			{
				Log.Info(Log.Subsystems.Tutorial, "Prevented button click, list contains: " + TutorialButtonsList.Contains(this));
				return;
			}
		}
		
		switch(eventType)
		{
			case UICamera.EventType.ON_CLICK:
				OnClickCallback();
			break;
			
			case UICamera.EventType.ON_DOUBLE_CLICK:
				OnDoubleClickCallback();
			break;
			
			case UICamera.EventType.ON_PRESS:
				// For ON_PRESS the event data is the pressed flag.
				OnPressCallback((bool)data);
				break;

			case UICamera.EventType.ON_DRAG:
				{
					var dragHandler = (DragAndDropHost != null) ? DragAndDropHost : (IDragAndDropController)this;
					// A drag that started on this button is reported as a drag of the host's
					// object; otherwise the pressed object is passed as is.
					var draggedObject = (DragAndDropHost != null && UICamera.currentTouch.pressed == gameObject) ? DragAndDropHost.gameObject : UICamera.currentTouch.pressed;
					dragHandler.OnDragCallback(draggedObject, (Vector2)data);
				}
			break;
						
			case UICamera.EventType.ON_DROP:
				{
					var dropHandler = (DragAndDropHost != null) ? DragAndDropHost : (IDragAndDropController)this;
					dropHandler.OnDropCallback(UICamera.currentTouch.pressed);
				}
			break;
		}		
	}
	
	// Init
	public virtual void Awake()
	{
		// Paired with the removal in OnDestroy.
		UICamera.AddEventsListener(gameObject, onEventCallback);

		if(bManualPhaseSet == false)
		{
			curPhase = 0;
		}
		
		if(phasesList == null)
		{
			phasesList = new List<ButtonPhaseData>(1);
		}
		
		if(phasesList.Count == 0)
		{
			// Ensures phasesList[0] exists, because every accessor indexes the current phase.
			ButtonPhaseData buttonData = new ButtonPhaseData();
			phasesList.Add(buttonData);
		}
		
		for(int i = 0; i < phasesList.Count; i++)
		{
			ButtonPhaseData buttonData = phasesList[i];
			// Example: with GetLabelsCount() returning 2, a phase holding 0 labels gets 2 empty
			// LabelData entries, and a phase with 3 gets none.
			int labelsCountDelta = GetLabelsCount() - buttonData.labels.Count;

			for(int j = 0; j < labelsCountDelta; j++)
			{
				buttonData.labels.Add(new LabelData());
			}
		}
	
		boxCollision = GetComponent<BoxCollider>();
		sphereCollision = GetComponent<SphereCollider>();
		animationController = GetComponent<UIButtonAnimation>();
		
		if(animationController != null)
		{
			// Kept inactive until PlayAnimation starts a clip.
			animationController.Active = false;
		}
		
		// Runs before the initial colors are applied so Colors[0] and EffectColors[0] already hold
		// the normal-state alias colors.
		ProcessAliases();

		// Add lables color animators
		for(int i = 0; i < Labels.Count; i++)
		{
			// Animators are created only for the labels of the current phase.
			labelsColorAnimators.Add(new ColorAnimation(gameObject));
			labelsEffectColorAnimators.Add(new ColorAnimation(gameObject));

			LabelData labelData = Labels[i];
			if(labelData.label != null)
			{
				// Labels start with the normal-state colors.
				labelData.label.glowFontColor = labelData.Colors[0];
				labelData.label.effectColor = labelData.EffectColors[0];
			}
		}
	}
	
	public virtual void OnDestroy()
	{
		UICamera.RemoveEventsListener(gameObject);
	}

	/// <summary>
	/// Change contents of all sprites of all state to specified name
	/// </summary>
	public bool SetAllLayersSprite(int layer, string spriteName)
	{
		// Unlike the four-argument overload, this also overwrites the custom and additional custom
		// names.
		return SetLayerSprite(layer, spriteName, spriteName, spriteName, spriteName, spriteName);
	}

	/// <summary>
	/// Change contents of all sprites of all state to specified name (excluding custom and additional custom sprites)
	/// </summary>
	/// <returns>Whether sprites where really changed</returns>
	public bool SetLayerSprite(int layer, string normalSpriteName, string pushedSpriteName, string disabledSpriteName)
	{		
		// Passing the existing custom names through means the full overload leaves them unchanged.
		string customSpriteName = (layer < CustomSpriteNames.Count) ? CustomSpriteNames[layer] : null;
		string additionalCustomSpriteName = (layer < AdditionalCustomSpriteNames.Count) ? AdditionalCustomSpriteNames[layer] : null;

		return SetLayerSprite(layer, normalSpriteName, pushedSpriteName, disabledSpriteName, customSpriteName, additionalCustomSpriteName);
	}

	/// <summary>
	/// Change contents of all sprites of all state to specified name
	/// </summary>
	/// <returns>Whether sprites where really changed</returns>
	public bool SetLayerSprite(int layer, 
							   string normalSpriteName, 
							   string pushedSpriteName, 
							   string disabledSpriteName, 
							   string customSpriteName, 
							   string additionalCustomSpriteName)
	{
		bool spriteChanged = false;

		// A layer beyond a list's length is ignored for that list, and the list is not grown; null
		// names are stored as "-= Placeholder =-".
		if(layer < NormalSpriteNames.Count)
		{
			string newNormalSpriteName = (normalSpriteName != null) ? normalSpriteName : "-= Placeholder =-";
			if(NormalSpriteNames[layer] != newNormalSpriteName)
			{
				NormalSpriteNames[layer] = newNormalSpriteName;
				spriteChanged = true;
			}
		}

		if(layer < PushedSpriteNames.Count)
		{
			string newPushedSpriteName = (pushedSpriteName != null) ? pushedSpriteName : "-= Placeholder =-";
			if(PushedSpriteNames[layer] != newPushedSpriteName)
			{
				PushedSpriteNames[layer] = newPushedSpriteName;
				spriteChanged = true;
			}
		}

		if(layer < DisabledSpriteNames.Count)
		{
			string newDisabledSpriteName = (disabledSpriteName != null) ? disabledSpriteName : "-= Placeholder =-";
			if(DisabledSpriteNames[layer] != newDisabledSpriteName)
			{
				DisabledSpriteNames[layer] = newDisabledSpriteName;
				spriteChanged = true;
			}
		}

		if(layer < CustomSpriteNames.Count)
		{
			string newCustomSpriteName = (customSpriteName != null) ? customSpriteName : "-= Placeholder =-";
			if(CustomSpriteNames[layer] != newCustomSpriteName)
			{
				CustomSpriteNames[layer] = newCustomSpriteName;
				spriteChanged = true;
			}
		}

		if(layer < AdditionalCustomSpriteNames.Count)
		{
			string newAdditionalCustomSpriteName = (additionalCustomSpriteName != null) ? additionalCustomSpriteName : "-= Placeholder =-";
			if(AdditionalCustomSpriteNames[layer] != newAdditionalCustomSpriteName)
			{
				AdditionalCustomSpriteNames[layer] = newAdditionalCustomSpriteName;
				spriteChanged = true;
			}
		}
		
		if(spriteChanged == true)
		{
			// Only the changed layer's alpha is saved, because the refresh below may alter it.
			_savedSpriteIndex = layer;
			ForEachSprite(saveSpriteAlpha);
			
			// Re-runs the current pressed state without animation or touch callbacks, then
			// finishes any animation it started. Example: layer 1 at alpha 0.5 ends at 0.5 after
			// the new name is applied.
			bAnimate = false;
			OnPressCallback(bPressed);
			skipAnimation();
			bAnimate = true;
			
			ForEachSprite(restoreSpriteAlpha);
		}
		
		return spriteChanged;
	}
	
	public void UpdateCollider()
	{
		if(Contents != null)
		{
			// Resizes or adds the collider on Contents to fit its widgets.
			NGUITools.AddWidgetCollider(Contents.gameObject);
		}
	}
	
	// Play change state animation
	public bool PlayAnimation(UIAnimationData settings)
	{
		// Returns false when there is no clip, no Animation component or ActiveAnimation could not
		// start the clip.
		if(settings == null || settings.clip == null)
		{
			return false;
		}
		
		var animation = GetComponent<Animation>();
		if(animation == null)
		{
			return false;
		}
		
		// Stored before the start check, so a failed start still leaves these settings recorded.
		curAnimationData = settings;
		settings.animation = ActiveAnimation.Play(animation, settings.clip.name, settings.direction, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
		if(curAnimationData.animation == null || curAnimationData.animation.Anima == null)
		{
			return false;
		}
		
		// Disable clicks on this button until animation is finished
		if(curAnimationData.bBlockInput)
		{
			// Input stays blocked until onAnimationEnd restores Clickable.
			Clickable = false;
		}
		
		if(animationController != null)
		{
			animationController.Active = true;
		}

		curAnimationData.animation.onAnimationEndCallback = onAnimationEnd;
		
		if(curAnimationData.bSkipToLastFrame)
		{
			curAnimationData.animation.SkipToFinalFrame();
		}
		else
		{
			// Sampling applies the clip's first frame immediately instead of waiting for the next
			// animation tick.
			curAnimationData.animation.Anima.Sample();
		}
		
		return true;
	}
	
	public void ForEachSprite(ProcessSprite functor)
	{
		ForEachSprite(Contents, functor);
	}
	
	/// <summary>
	/// This function finds all Sprites in parent and invoke functor with it. </b>
	/// </summary>
	public void ForEachSprite(GameObject parent, ProcessSprite functor)
	{
		if(parent != null)
		{
			Transform buttonTransform = parent.transform;
			int spriteIndex = 0;
			
			for(int i = 0; i < buttonTransform.childCount; i++)
			{
				Transform child = buttonTransform.GetChild(i);
				UISprite sprite = child.GetComponent<UISprite>();
				
				// Seek down through panels
				if(sprite == null)
				{
					UIPanel panel = child.GetComponent<UIPanel>();
					
					if(panel != null)
					{
						sprite = panel.GetComponentInChildren<UISprite>();
					}
				}
				
				// Analyze child
				if(sprite == null && child.childCount > 0)
				{
					Transform childOfChild = child.GetChild(0);
					sprite = childOfChild.GetComponent<UISprite>();
				}
				
				// If we made it this far, we've found a valid sprite object
				if(sprite != null)
				{
					functor(sprite, spriteIndex);
					spriteIndex++;
				}
			}
		}
	}
	
	protected virtual void updateSpriteNames(UISprite sprite, int index)
	{
		// Appends only when the index equals the list length, so the lists grow in sprite order
		// from the sprites' current names.
		if(index == NormalSpriteNames.Count)
		{
			NormalSpriteNames.Add(sprite.spriteName);
		}
		
		if(index == PushedSpriteNames.Count)
		{
			PushedSpriteNames.Add(sprite.spriteName);
		}
		
		if(index == DisabledSpriteNames.Count)
		{
			DisabledSpriteNames.Add(sprite.spriteName);
		}
	}
	
	protected virtual void updateSprites(UISprite sprite, int index)
	{
		// Read before the swap, for bPhaseChange.
		float curSpriteAlpha = sprite.alpha; 
		
		// Swap sprites
		if(bDisabled == true && index < DisabledSpriteNames.Count)
		{
			sprite.spriteName = DisabledSpriteNames[index];
		}
		else if(bPressed == true && index < PushedSpriteNames.Count)
		{
			sprite.spriteName = PushedSpriteNames[index];
		}
		else if(bPressed == false && index < NormalSpriteNames.Count)
		{
			sprite.spriteName = NormalSpriteNames[index];
		}
		
		// Resizes the sprite to the new sprite's native size.
		sprite.MakePixelPerfect();
		
		if(bPhaseChange == true)
		{
			UITools.SetWidgetAlpha(sprite, curSpriteAlpha);
		}
	}
	
	/// <summary>
	/// Used by SetLayerSprite through ForEachSprite.
	/// </summary>
	private void saveSpriteAlpha(UISprite sprite, int index)
	{
		if(index == _savedSpriteIndex)
		{
			_savedSpriteAlpha = sprite.alpha;
		}
	}
	
	private void restoreSpriteAlpha(UISprite sprite, int index)
	{
		if(index == _savedSpriteIndex)
		{
			sprite.alpha = _savedSpriteAlpha;
		}
	}
	
	protected virtual void onPhaseChange()
	{
		// Sprites keep their current alpha while taking the new phase's names.
		bPhaseChange = true;
		ForEachSprite(Contents, this.updateSprites);
		bPhaseChange = false;

		// Labels always take the normal-state font and colors here, whatever the pressed or
		// disabled state.
		int curStateIndex = NormalIndex;
		for(int i = 0; i < Labels.Count; i++)
		{
			LabelData labelData = Labels[i];
			if(labelData.label != null)
			{
				// The effect alpha read before the change is passed to SetColorAlpha afterwards.
				float alpha = labelData.label.effectColor.a;
				bool hasAliase = curStateIndex < labelData.Aliases.Length && labelData.Aliases[curStateIndex] != null;
				FontAlias alias = hasAliase ? labelData.Aliases[curStateIndex] : null;
				
				if(hasAliase)
				{
					labelData.label.font = alias.font;
					labelData.label.effectStyle = alias.effectStyle;
				}
				
				if(hasAliase || labelData.Colors.Length > 0)
				{
					// An alias for the state takes precedence over the Colors and EffectColors
					// arrays.
					labelData.label.glowFontColor = (hasAliase) ? alias.fontColor : labelData.Colors[curStateIndex];
				}
				
				if(hasAliase || labelData.EffectColors.Length > 0)
				{
					labelData.label.effectColor = (hasAliase) ? alias.effectColor : labelData.EffectColors[curStateIndex];
				}

				labelData.label.SetColorAlpha(alpha);
			}
		}
	}
	
	// Called when we need to store "Background level" sprites
	private void gatherSprites(UISprite sprite, int index)
	{
		// Called for Contents sprites after prepareStateChange clears the list.
		changeStateSpritesList.Add(sprite);
	}
	
	private void updateOldStates(UISprite oldSprite, int index)
	{
		// OldStates sprites beyond the number of Contents sprites are left untouched.
		if(index >= changeStateSpritesList.size)
		{
			// No new sprite
			return;
		}
		
		// Сopy the settings of new sprite to appropriate old one
		UISprite newSprite = changeStateSpritesList[index];
		
		oldSprite.atlas = newSprite.atlas;
		oldSprite.spriteName = newSprite.spriteName;
		// Takes the new sprite's look but at alpha 0, keeping its own z position.
		UITools.SetWidgetColor(oldSprite, newSprite.color.r, newSprite.color.g, newSprite.color.b, 0f);
		UITools.Reposition(oldSprite.cachedTransform, newSprite.cachedTransform.localPosition.x, newSprite.cachedTransform.localPosition.y, oldSprite.cachedTransform.localPosition.z);
		UITools.SetScale(oldSprite.cachedTransform, newSprite.cachedTransform.localScale.x, newSprite.cachedTransform.localScale.y, newSprite.cachedTransform.localScale.z);
	}
	
	// Per-frame update: initial state, label color animations and state templates
	public virtual void Update()
	{
		// First update do special
		if(bInitialUpdate == true)
		{
			// Without bAnimate, OnPressCallback skips the click checks and touch callbacks and
			// only sets the starting sprites and colors.
			bAnimate = false;
			OnPressCallback(false);
			skipAnimation();
			bAnimate = true;		
			bInitialUpdate = false;
		}
		
		if(bLabelsAnimation == true)
		{
			for(int i = 0; i < Labels.Count; i++)
			{
				// Labels added after Awake have no animators and are skipped.
				if(i >= labelsColorAnimators.size || i >= labelsEffectColorAnimators.size)
					continue;
					
				LabelData labelData = Labels[i];
				if(labelData.label != null)
				{
					ColorAnimation colorAnimation = labelsColorAnimators.buffer[i];
					ColorAnimation effectColorAnimation = labelsEffectColorAnimators.buffer[i];
					
					if(colorAnimation.IsAnimating == true)
					{
						labelData.label.glowFontColor = colorAnimation.GetValue();
					}
					if(effectColorAnimation.IsAnimating == true)
					{
						labelData.label.effectColor = effectColorAnimation.GetValue();
					}
				}
			}
		}

		// Update states only if state templates are empty
		if(NormalSpriteNames.Count > 0 || PushedSpriteNames.Count > 0 || DisabledSpriteNames.Count > 0)
		{
			return;
		}

		// Are empty, update them
		ForEachSprite(updateSpriteNames);
	}

	/// <summary>
	/// Works even if the button is not clickable, clears PressedButton only if it is this button
	/// and raises no onTouchUp.
	/// </summary>
	public void CancelPressedState()
	{
		bAnimate = false;
		OnPressCallback(false);
		bAnimate = true;
	}
	
	public virtual void OnPressCallback(bool bPressed)
	{
		// Check click permission
		if(Disabled == true || (bAnimate == true && Clickable == false) || (bAnimate == true && bPressed == false && CustomInputController.PressedButton == null))
		{
			return;
		}
		
		skipAnimation();
		// Must run before the flag changes, because it captures the outgoing sprites and the
		// outgoing state's label colors.
		prepareStateChange();
		
		this.bPressed = bPressed;
		changeState();
		
		// An animated press sets PressedButton to this button and an animated release clears it; a
		// programmatic refresh only clears it, and only when it is this button.
		if(CustomInputController.PressedButton == this || bAnimate == true)
		{
			CustomInputController.PressedButton = (bPressed && bAnimate == true) ? this : null;
		}
		
		if(bAnimate == true)
		{
			if(bPressed == true && onTouchDown != null)
			{
				onTouchDown(this);
			}
			else if(bPressed == false && onTouchUp != null)
			{
				onTouchUp(this);
			}
		}
	}
	
	public virtual void OnDragCallback(GameObject draggedObject, Vector2 delta)
	{

	}
	
	public virtual void OnDropCallback(GameObject draggedObject)
	{
		// A drop on a plain button cancels the drag-and-drop operation globally.
		UICamera.BroadcastGlobalEvent(UICamera.EventType.DND_CANCEL);
	}

	/// <summary>
	/// Explicit implementation so IDragAndDropController can hand back the component's GameObject.
	/// </summary>
	GameObject IDragAndDropController.gameObject
	{
		get
		{
			return gameObject;
		}
	}

	/// <summary>
	/// Switch the disabled state of the button
	/// </summary>
	private void onDisable(bool bDisable)
	{	
		// The press is released before the flag changes so the refresh below uses the unpressed
		// state.
		if(CustomInputController.PressedButton != null && CustomInputController.PressedButton == this)
		{
			CustomInputController.PressedButton.CancelPressedState();
		}
		
		skipAnimation();
		prepareStateChange();
		
		bDisabled = bDisable;
		changeState();
	}
	
	public virtual void OnClickCallback()
	{
		// Reads transform.parent.name, so the button is expected to have a parent.
		Log.Info(Log.Subsystems.Interface, transform.parent.name + "/" + name + " OnClickCallback, Clickable: " + Clickable + ", Disabled: " + Disabled + ", onClick: " + (onClick != null) + ", onTutorialClick: " + (onTutorialClick != null));

		// Check click permission
		if(Clickable == true && Disabled == false)
		{
			if(PopUpPanel != null)
			{
				PopUpPanel.Visible = !PopUpPanel.Visible;
			}
			else
			{
				if(onClick != null)
				{
					onClick(this);
				}
				
				if(onTutorialClick != null)
				{
					onTutorialClick(this);
				}
			}
		}
		else if(Clickable == true && Disabled == true && onDisabledClick != null)
		{
			onDisabledClick(this);
		}
	}
	
	public virtual void OnDoubleClickCallback()
	{
		// Check double click permission
		if(Clickable == true && Disabled == false)
		{
			if(onDoubleClick != null)
			{
				onDoubleClick(this);
			}
		}
	}
	
	/// <summary>
	/// Process alias changes for labels
	/// </summary>
	public void ProcessAliases()
	{
		for(int i = 0; i < Labels.Count; i++)
		{
			LabelData labelData = Labels[i];

			for(int j = 0; j < labelData.Aliases.Length; j++)
			{
				FontAlias alias = labelData.Aliases[j];
				if(alias == null)
				{
					continue;
				}

				if(j < labelData.Colors.Length)
				{
					labelData.Colors[j] = alias.fontColor;
				}

				if(j < labelData.EffectColors.Length)
				{
					labelData.EffectColors[j] = alias.effectColor;
				}
			}
		}
	}
	
	protected virtual int GetCurStateIndex()
	{
		// Disabled takes precedence over pushed.
		int curStateIndex = NormalIndex;
		if(bDisabled == true)
		{
			curStateIndex = DisabledIndex;
		}
		else if(bPressed == true)
		{
			curStateIndex = PushedIndex;
		}

		return curStateIndex;
	}

	protected virtual AnimationClip getStateAnimation(int state)
	{
		return state == PushedIndex && PressedStateAnimation != null ? PressedStateAnimation : StateChangeAnimation;
	}

	protected void prepareStateChange()
	{
		// The list is rebuilt on every change so indices match the current Contents sprites.
		changeStateSpritesList.Clear();
		ForEachSprite(Contents, this.gatherSprites);
		ForEachSprite(OldStates, this.updateOldStates);
		
		// Register color animation parameters
		int state = GetCurStateIndex();
		for(int i = 0; i < Labels.Count; i++)
		{
			if(i >= labelsColorAnimators.size || i >= labelsEffectColorAnimators.size)
				continue;

			LabelData labelData = Labels[i];
			if(labelData.label != null)
			{
				ColorAnimation colorAnimation = labelsColorAnimators.buffer[i];
				ColorAnimation effectColorAnimation = labelsEffectColorAnimators.buffer[i];

				// The outgoing state's alias is applied before its colors become the animation
				// start values.
				if(state < labelData.Aliases.Length && labelData.Aliases[state] != null)
				{
					labelData.Aliases[state].ConfigureLabel(labelData.label);
				}

				colorAnimation.StopAnimation();
				effectColorAnimation.StopAnimation();
				colorAnimation.StartValue = labelData.Colors[state];
				effectColorAnimation.StartValue = labelData.EffectColors[state];
			}
		}
	}

	protected void changeState()
	{
		// A running animation that cannot be skipped blocks the sprite swap as well as the new
		// animation.
		if(curAnimationData != null && curAnimationData.bSkippable == false)
		{
			return;
		}

		ForEachSprite(Contents, this.updateSprites);

		// Without StateChangeAnimation the sprites are swapped at once and nothing is animated.
		if(StateChangeAnimation == null)
		{
			return;
		}

		// Register animation parameters
		int newState = GetCurStateIndex();
		var newAnimation = getStateAnimation(newState);
		
		stateChangeSettings.Set(newAnimation, AnimationType.STATE_CHANGE);
		// State-change animations can always be interrupted by the next change.
		stateChangeSettings.bSkippable = true;
		
		// Play animation
		if(PlayAnimation(stateChangeSettings) == false)
		{
			Debug.Log("Failed to play button change state animation!");
		}
		// Register color animation parameters
		else
		{
			for(int i = 0; i < Labels.Count; i++)
			{
				if(i >= labelsColorAnimators.size || i >= labelsEffectColorAnimators.size)
					continue;

				LabelData labelData = Labels[i];
				if(labelData.label != null)
				{
					ColorAnimation colorAnimation = labelsColorAnimators.buffer[i];
					ColorAnimation effectColorAnimation = labelsEffectColorAnimators.buffer[i];

					Color newColor = labelData.Colors[newState];
					Color newEffectColor = labelData.EffectColors[newState];
					// Labels animate only when their start or target colors differ; both
					// animations last as long as the clip, and only the main color animation
					// reports its end.
					if(colorAnimation.StartValue != newColor || effectColorAnimation.StartValue != newEffectColor)
					{
						bLabelsAnimation = true;
						
						colorAnimation.AnimationDuration = stateChangeSettings.clip.length;
						colorAnimation.TargetValue = newColor;
						colorAnimation.Callback = OnLabelAnimationEnd;
						colorAnimation.CallbackUserData = labelData;
						colorAnimation.StartAnimation();
					
						effectColorAnimation.AnimationDuration = stateChangeSettings.clip.length;
						effectColorAnimation.TargetValue = newEffectColor;
						effectColorAnimation.StartAnimation();
					}
				}
			}
		}
		
		if(NoAnimations == true)
		{
			// Jumps the clip and label colors to their end state at once.
			skipAnimation();
		}
	}

	/// <summary>
	/// Applies the alias of the state current at the end and clears the shared flag that stops
	/// Update from advancing label animations.
	/// </summary>
	void OnLabelAnimationEnd(object userData)
	{
		LabelData labelData = (LabelData)userData;
		int state = GetCurStateIndex();
		if(state < labelData.Aliases.Length && labelData.Aliases[state] != null)
		{
			labelData.Aliases[state].ConfigureLabel(labelData.label);
		}

		bLabelsAnimation = false;
	}
	
	public virtual void skipAnimation()
	{
		if(curAnimationData != null && curAnimationData.animation != null)
		{
			curAnimationData.animation.SkipToFinalFrame();
		}
		
		// Labels animation
		for(int i = 0; i < Labels.Count; i++)
		{
			if(i >= labelsColorAnimators.size || i >= labelsEffectColorAnimators.size)
				continue;

			LabelData labelData = Labels[i];
			if(labelData.label != null)
			{			
				ColorAnimation colorAnimation = labelsColorAnimators.buffer[i];
				ColorAnimation effectColorAnimation = labelsEffectColorAnimators.buffer[i];
				
				// Each running label animation is snapped to its target color.
				if(colorAnimation.IsAnimating == true)
				{
					colorAnimation.SkipToFinalFrame();
					labelData.label.glowFontColor = colorAnimation.GetValue();
				}
				if(effectColorAnimation.IsAnimating == true)
				{
					effectColorAnimation.SkipToFinalFrame();
					labelData.label.effectColor = effectColorAnimation.GetValue();
				}
				
				// Runs for every label that has a UILabel, whether or not it was animating, so
				// each label ends with the current state's alias settings.
				OnLabelAnimationEnd(labelData);
			}
		}
	}
	
	private void onAnimationEnd(object anima)
	{
		// Indicates that the button should refresh it's content size itself
		UIButtonAnimation buttonAnimation = GetComponent<UIButtonAnimation>();
		// Lets UIButtonAnimation update once more and reset.
		if(buttonAnimation != null)
		{
			buttonAnimation.LateUpdate();
			buttonAnimation.Reset();
		}

		if(curAnimationData == null)
		{
			Debug.Log("Animation logic failure!");
			return;
		}
		
		// Enable clicks on button
		if(curAnimationData.bBlockInput)
		{
			Clickable = true;
		}
		
		if(curAnimationData.animationEndCallback != null)
		{
			curAnimationData.animationEndCallback(anima);
		}
		
		// Cleared after the user callback so the callback can still read the finishing animation's
		// data.
		curAnimationData = null;	

		if(animationController != null)
		{
			animationController.Active = false;
		}
	}

}
