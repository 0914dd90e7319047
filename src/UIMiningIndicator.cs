using UnityEngine;

/// <summary>
/// Mining indicator UI logic. This component controls the indicator background, indicator overlay and the indicator phases.
/// The component also controls the mining animations.
/// </summary>
public class UIMiningIndicator : MonoBehaviour
{
	public UISprite Background;
	public UISprite Overlay;
	public UISprite HilightedBackground;
	public UISprite HilightedOverlay;
	public UISprite Indicator;
	public UISprite MineralIcon;
	
	public UITable PhasesTable;
	public Transform MineralIconDestination;
	public float MineralAnimationDuration = 0.5f;
	
	public AnimationClip HitAnimation;
	public AnimationClip MissAnimation;
	
	public float xIndicatorOffset;
	public float xOverlayOffset;
	
	public delegate void MiningIndicatorAnimationEndCallback();
	
	private UIPanel Panel;
	
	//phases
	private UIMiningIndicatorPhase[] phasesList;
	
	//animation
	private ActiveAnimation anima;
	private UIMiningIndicatorAnimator animator;
	private CustomAnimation xInterpolator; //interpolator for mineral icon animation
	private CustomAnimation yInterpolator; //interpolator for mineral icon animation
	private MiningIndicatorAnimationEndCallback animationEndCallback;
	private MiningIndicatorAnimationEndCallback mineralAnimationEndCallback;
	
	//initial indicator sizes
	private float backgroundWidth;
	private float indicatorWidth;
	private float minOverlayWidth;
	
	//overlay and indicator platform positions
	private float overlaySizeFactor;
	private float overlayPositionFactor;
	private float indicatorPositionFactor;
	
	//visibility
	private bool bVisible = true;
	private bool bHidePhases;
	private bool bHideIndicator;
	private bool bHideIndicatorDash;
	
	private float OverlayWidth
	{
		get
		{
			return Overlay.cachedTransform.localScale.x;
		}
	}

	public UIMiningIndicatorPhase[] PhasesList
	{
		get
		{
			return phasesList;
		}
	}

	/// <summary>
	/// Controls the visibility of the indicator.
	/// The indicator has base visibility - "Visible". The indicator visibility dependes on both values.
	/// </summary>
	public bool HideIndicator
	{
		get
		{
			return bHideIndicator;
		}
		set
		{
			if(bHideIndicator != value)
			{
				bHideIndicator = value;
				
				SkipAnimation();
				
				Background.alpha = bHideIndicator ? 0 : 1;
				Overlay.alpha = bHideIndicator ? 0 : 1;
				// The dash stays hidden while HideIndicatorDash is set, even after the indicator
				// is shown again.
				Indicator.alpha = bHideIndicator || HideIndicatorDash ? 0 : 1;
				
				if(bHideIndicator) //make sure everything is hidden
				{
					HilightedBackground.alpha = 0;
					HilightedOverlay.alpha = 0;
					MineralIcon.alpha = 0;
				}
			}
		}
	}
	
	public bool HideIndicatorDash
	{
		get
		{
			return bHideIndicatorDash;
		}
		set
		{
			if(bHideIndicatorDash != value)
			{
				bHideIndicatorDash = value;
				Indicator.alpha = bHideIndicatorDash ? 0 : 1;
			}
		}
	}
	
	public bool HidePhases
	{
		get
		{
			return bHidePhases;
		}
		set
		{
			if(bHidePhases != value)
			{
				bHidePhases = value;
				for(int i = 0; i < phasesList.Length; ++i)
				{
					UIMiningIndicatorPhase phase = phasesList[i];
					phase.Background.Visible = !value;
					phase.PhaseIcon.Visible = !value;
				}
			}
		}
	}
	
	public bool Visible
	{
		get
		{
			return bVisible;
		}
		set
		{
			if(bVisible != value) //different logic value
			{
				bVisible = value;
				// This writes the backing field directly, so the HideIndicator setter's
				// SkipAnimation and alpha logic does not run a second time.
				bHideIndicator = !value;
				
				SkipAnimation();
				
				Background.alpha = bVisible ? 1 : 0;
				Overlay.alpha = bVisible ? 1 : 0;
				Indicator.alpha = bVisible ? 1 : 0;
				
				if(!bVisible) //make sure everything is hidden
				{
					HilightedBackground.alpha = 0;
					HilightedOverlay.alpha = 0;
					MineralIcon.alpha = 0;
				}
				
				// Phases hidden through HidePhases keep their own state and are not shown again
				// here.
				if(!HidePhases)
				{
					for(int i = 0; i < phasesList.Length; ++i)
					{
						phasesList[i].Visible = bVisible;
					}
				}
				
				// A hidden indicator stops its panel from updating.
				Panel.DisableUpdates = !bVisible;
			}
		}
	}
	
	/// <summary>
	/// Returns whether the indicator target has entered the overlay area.
	/// </summary>
	public bool IsIntersection
	{
		get
		{
			float overlayWidth  = OverlayWidth;
			// The hit zone is the overlay narrowed by xOverlayOffset, half on each side. With the
			// overlay at x 100, width 40 and an offset of 10, the zone runs from 85 to 115.
			float intersectionMinX = Overlay.cachedTransform.localPosition.x + xOverlayOffset * 0.5f - overlayWidth * 0.5f;
			float intersectionMaxX = intersectionMinX + overlayWidth - xOverlayOffset;
			
			float minX = Indicator.cachedTransform.localPosition.x;
			float maxX = minX + indicatorWidth;
			
			// The overlap test counts touching edges as a hit. The indicator's left edge is its
			// local x, and its right edge is that plus the width sampled in Awake.
			return maxX >= intersectionMinX && minX <= intersectionMaxX;
		}
	}
	
	/// <summary>
	/// Returns the index of the current mining indicator phase.
	/// </summary>
	public int ActivePhaseIndex
	{
		get
		{			
			for(int i = 0; i < phasesList.Length; ++i)
				if(phasesList[i].Active)
					return i;
			
			return -1;
		}
		// Out-of-range values are clamped, so exactly one phase is always active, unless the list
		// is empty. With an empty list the clamp gives -1, and no phase becomes active.
		set
		{
			//clamp value
			if(value < 0)
				value = 0;
			else if(value >= phasesList.Length)
				value = phasesList.Length - 1;
			
			for(int i = 0; i < phasesList.Length; ++i)
				phasesList[i].Active = i == value;
		}
	}
	
	/// <summary>
	/// Controls the size of the indicator overlay.
	/// This is a value between 0 and 1 (normalized), which represents how much of the indicator background should the
	/// overlay occupy.
	/// A value of 0 means that the overlay should be with the size of the minimum overlay size.
	/// A value of 1 means that the overlay should occupy the whole background width.
	/// </summary>
	public float OverlaySize
	{
		get
		{
			return overlaySizeFactor;
		}
		set
		{
			value = clampFactorValue(value);
			overlaySizeFactor = value;
			
			//convert the normalized size to actual overlay size change
			float width = Mathf.Round(backgroundWidth * overlaySizeFactor);
			if(width < minOverlayWidth)
				width = minOverlayWidth;
			
			//make sure render is forced
			Overlay.UpdateOnce = true;
			HilightedOverlay.UpdateOnce = true;
			
			UITools.SetScaleX(Overlay.cachedTransform, width);
			UITools.SetScaleX(HilightedOverlay.cachedTransform, width);
		}
	}
	
	/// <summary>
	/// Controls the position of the overlay. The value is normalized - between 0 and 1.
	/// A value of 0 means that it should be adjusted to the left most position.
	/// A value of 1 means that it should be adjusted to the right most position.
	/// While doing this, the overlay should always stay in the background without any kind of clamping happening because of
	/// overlay size is too big.
	/// </summary>
	public float OverlayPosition
	{
		get
		{
			return overlayPositionFactor;
		}
		set
		{
			// Set OverlaySize first, because the position is computed from the current overlay
			// width.
			value = clampFactorValue(value);
			overlayPositionFactor = value;
			
			//convert the normalized value to actual overlay position change
			float overlayWidth = OverlayWidth;
			// The overlay centre is placed so that the overlay never leaves the background. With a
			// background of 300, an overlay of 40 and a factor of 0.5, the centre is 20 + 260 ×
			// 0.5 = 150.
			float maxX = backgroundWidth - overlayWidth;
			float positionX = overlayWidth * 0.5f + maxX * overlayPositionFactor;
			
			//ensure that the sprite position is valid (on both sides of that sprite there should be the same number of pixels)
			float floorX = Mathf.Floor(positionX);
			float ceilX = Mathf.Ceil(positionX);
			
			// The centre snaps to an even pixel, so both halves of the sprite cover whole pixels.
			// For example, 151.3 becomes 152.
			if(floorX % 2 == 0)
				positionX = floorX;
			else if(ceilX % 2 == 0)
				positionX = ceilX;
			else
				positionX = Mathf.Round(positionX);
			
			//make sure render is forced
			Overlay.UpdateOnce = true;
			HilightedOverlay.UpdateOnce = true;
			
			UITools.RepositionX(Overlay.cachedTransform, positionX, true);
			UITools.RepositionX(HilightedOverlay.cachedTransform, positionX, true);
		}
	}
	
	/// <summary>
	/// Controls the indicator platform position.
	/// This indicator (the line + the crosshairs) that is placed on the background behind the overlay is called indicator platform.
	/// This property is normalized - it has a value between 0 and 1.
	/// A value of 0 means that the indicator platform should be placed on the left (taking into account the left padding).
	/// A value of 1 means that the indicator platform should be placed on the right (taking into account the right padding).
	/// </summary>
	public float IndicatorPosition
	{
		get
		{
			return indicatorPositionFactor;
		}
		set
		{
			value = clampFactorValue(value);

			// Unchanged values are skipped, so the reposition and forced redraw only happen on a
			// real change.
			if(indicatorPositionFactor != value)
			{
				indicatorPositionFactor = value;
				
				//interpolate the factor to a position
				float maxX = backgroundWidth - indicatorWidth - xIndicatorOffset * 2;
				
				//make sure render is forced
				Indicator.UpdateOnce = true;
				
				UITools.RepositionX(Indicator.cachedTransform, xIndicatorOffset + Mathf.Round(maxX * indicatorPositionFactor), true); //adjust it to be sprite 
			}
		}
	}
	
	/// <summary>
	/// The mineral or bling flying animation.
	/// <param="callback">Callback that indicates when the animation ended.</param>
	/// </summary>
	public void PlayMineralAnimation(MiningIndicatorAnimationEndCallback callback, bool bImmediate = false)
	{
		//check if there is any phases
		UIMiningIndicatorPhase activePhase = null;
		for(int i = 0; i < phasesList.Length; ++i)
		{
			UIMiningIndicatorPhase phase = phasesList[i];
			if(phase.Active)
			{
				activePhase = phase;
				break;
			}
		}
		
		if(activePhase == null)
		{
			Debug.Log("Ivalid logic - no active indicator phase!!!");
			return;
		}
		
		//put the current mineral icon in the last phase position
		MineralIcon.alpha = 1;
		MineralIcon.spriteName = activePhase.Icon;
			
		if(bImmediate)
		{
			UITools.RepositionXY(MineralIcon.cachedTransform, MineralIconDestination.localPosition.x, MineralIconDestination.localPosition.y, true);
			callback();
		}
		else
		{
			//store callback
			mineralAnimationEndCallback = callback;

			//set starting positions first
			xInterpolator.StartValue = activePhase.PhaseIcon.cachedTransform.localPosition.x + activePhase.PhaseIcon.cachedTransform.parent.localPosition.x + activePhase.PhaseIcon.cachedTransform.parent.parent.localPosition.x;
			xInterpolator.TargetValue = MineralIconDestination.localPosition.x;
			xInterpolator.AnimationDuration = MineralAnimationDuration;
			
			yInterpolator.StartValue = activePhase.PhaseIcon.cachedTransform.localPosition.y + activePhase.PhaseIcon.cachedTransform.parent.localPosition.y + activePhase.PhaseIcon.cachedTransform.parent.parent.localPosition.y;
			yInterpolator.TargetValue = MineralIconDestination.localPosition.y;
			yInterpolator.AnimationDuration = MineralAnimationDuration;
			// Only the y interpolator reports the end. Both interpolators share the same duration,
			// so they finish together.
			yInterpolator.Callback = onMineralAnimatioEnd;

			xInterpolator.StartAnimation();
			yInterpolator.StartAnimation();
			
			//set the mineral icon to it's start position
			UITools.RepositionXY(MineralIcon.cachedTransform, xInterpolator.StartValue, yInterpolator.StartValue, true);
		}
	}
	
	/// <summary>
	/// The hit animation played when mining indicator reaches the end.
	/// <param="callback">Callback that indicates when the animation ended.</param>
	/// </summary>
	public void PlayHitAnimation(MiningIndicatorAnimationEndCallback callback)
	{
		playAnimation(HitAnimation, callback);
	}
	
	/// <summary>
	/// The miss animation played when mining indicator is destroyed before reaching the end.
	/// <param="callback">Callback that indicates when the animation ended.</param>
	/// </summary>
	public void PlayMissAnimation(MiningIndicatorAnimationEndCallback callback)
	{
		playAnimation(MissAnimation, callback);
	}
	
	private void playAnimation(AnimationClip clip, MiningIndicatorAnimationEndCallback callback)
	{
		// While the indicator is hidden, no animation plays and the callback is dropped without
		// being called.
		if(!Visible || HideIndicator) //can't play animation if indicator is hidden
			return;
		
		Animation planetAnimation = GetComponent<Animation>();
		if(planetAnimation == null || clip == null)
			return;
		
		// Any running animation is finished first, so its own callback fires before the new
		// callback replaces it.
		SkipAnimation();

		//store animation end callback
		animationEndCallback = callback;
		
		//play animation
		anima = ActiveAnimation.Play(planetAnimation, clip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable, null);
		if(anima == null || anima.Anima == null)
		{
			Debug.Log("Failed to play mining indicator animation!");
			return;
		}
		
		//setup animation and force calculations
		anima.onAnimationEndCallback = onAnimationEnd;
		// Sampling applies the first frame at once, so it does not wait for the next frame.
		anima.Anima.Sample();
	}
	
	/// <summary>
	/// When animation is started, call this method to skip the animation and bring it to it's last frame.
	/// The animation with also call it's end callback.
	/// </summary>
	public void SkipAnimation()
	{
		if(anima != null) //skip only if there is animation
		{
			anima.SkipToFinalFrame();
			anima = null;
		}
		
		//this should be done because of NGUI rendering system is flawed
		//the system is bulit so the renderer is updated from UIWidget's LateUpdate method where it checks the values
		animator.LateUpdate();
		animator.Reset();
	}
	
	private void onAnimationEnd(object anima)
	{
		if(animationEndCallback != null)
		{
			// The field is cleared before the call, so a callback that starts another animation
			// does not fire itself again.
			MiningIndicatorAnimationEndCallback callback = animationEndCallback;
			animationEndCallback = null; //prevent infinite loop
			callback();
		}
	}
	
	private void onMineralAnimatioEnd()
	{
		if(mineralAnimationEndCallback != null)
		{
			// The field is cleared before the call, so a new mineral callback stored inside the
			// callback is kept.
			MiningIndicatorAnimationEndCallback callback = mineralAnimationEndCallback;
			mineralAnimationEndCallback = null;
			callback();
		}
	}
	
	private void Awake()
	{
		Panel = GetComponent<UIPanel>();
		animator = GetComponent<UIMiningIndicatorAnimator>();
		xInterpolator = new CustomAnimation(gameObject);
		yInterpolator = new CustomAnimation(gameObject);
		
		// Phase order follows the child order under PhasesTable. Phases must exist before
		// ActivePhaseIndex is set.
		phasesList = PhasesTable.GetComponentsInChildren<UIMiningIndicatorPhase>();
		ActivePhaseIndex = 0;
		
		// These are the sizes at scene start. Later overlay widths are measured against these
		// values, and the starting overlay width becomes the minimum.
		backgroundWidth = Background.cachedTransform.localScale.x;
		indicatorWidth = Indicator.cachedTransform.localScale.x;
		minOverlayWidth = Overlay.cachedTransform.localScale.x;
		
		//initial overlay and indicator positions
		overlaySizeFactor = minOverlayWidth / backgroundWidth;
		overlayPositionFactor = (Overlay.cachedTransform.localPosition.x + minOverlayWidth * 0.5f) / (backgroundWidth - minOverlayWidth);
	}
	
	private void Update()
	{
		// The mineral icon follows the interpolators every frame until both have finished.
		if(xInterpolator.IsAnimating || yInterpolator.IsAnimating)
		{
			UITools.RepositionXY(MineralIcon.cachedTransform, xInterpolator.GetValue(), yInterpolator.GetValue(), true);
		}
	}
	
	private float clampFactorValue(float val)
	{
		if(val < 0f)
			return 0f;
		
		if(val > 1f)
			return 1f;
		
		return val;
	}
}
