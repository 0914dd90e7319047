/*
 * Drives an NGUI slider foreground from a value between MinValue and MaxValue, with an optional
 * thumb, a narrower width, animated transitions and value labels. The Value setter, updateSlider
 * and SetProgress all lead into SetProgress. It skips calls that change nothing and either draws
 * at once or starts the CustomAnimation that LateUpdate then plays frame by frame. setProgress
 * turns the value into a 0..1 fraction scaled for the thumb and width, sets the base slider,
 * places the thumb, and updates the labels and onValueChanged. Dragging the thumb turns screen
 * movement back into a fraction and feeds it to updateSlider.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Custom/Custom Progress Bar")]
public class UICustomProgressBar : UISlider
{
    public float MinValue = 0f;
    public float MaxValue = 1f;

    public Transform progressThumb;
    public UISprite background;

    public UILabel MinLabel;
    public UILabel MaxLabel;
    public UILabel Separator;

    public bool SliderMode;
    /// <summary>
    /// Extra background width kept while the bar is narrowed. It is applied only when the width cut
    /// is at least this large.
    /// </summary>
    public float BackgroundWidthOffset = 0;

    public ValueChangeDelegate onValueChanged;
    
    private Transform _transform;
    private UIFilledSprite filledThumb;
    private UIComplexImageButton buttonThumb;
    private UIInteractiveCollision foregroundInteractiveCollision;
    private CustomAnimation anim = null;
    private bool bVisible = true;
    private bool bShowValueInPercents = false;
    /// <summary>
    /// Created on the first hide and passed by reference to UIVisibility.ShowUI.
    /// </summary>
    private Dictionary<Transform, UIVisibility.HiddenWidgetData> hiddenWidgetsMap = null;

    [HideInInspector]
    [SerializeField]
    private float curValue = 1f;

    /// <summary>
    /// float.MaxValue marks that nothing has been drawn yet, so the first SetProgress passes its
    /// change check.
    /// </summary>
    private float _prevMinValue = float.MaxValue;
    private float _prevMaxValue = float.MaxValue;
    private float _prevValue = float.MaxValue;

    private float width;
    private float maxWidth;

    private float initialBackgroundWidth;
    /// <summary>
    /// Fraction of the foreground reserved for a filled thumb; values are scaled into the remaining
    /// part, 1 minus this fraction.
    /// </summary>
    public float InitialThumbFillAmount = 0f;

    public bool ShowValueRange
    {
        get;
        set;
    }

    public Transform cachedTransform
    {
        get
        {
            if (_transform == null)
                _transform = transform;
            return _transform;
        }
    }

    public float Width
    {
        get
        {
            return width;
        }
        set
        {
            // Only the upper limit is enforced; a zero or negative width leaves the bar at full
            // width in setProgress.
            width = value;
            if (width > maxWidth)
                width = maxWidth;
            // Resetting the cached value forces SetProgress to redraw even though the value itself
            // is unchanged.
            _prevValue = float.MaxValue;
            SetProgress(Value);
        }
    }

    public float MaxWidth
    {
        get { return maxWidth; }
    }

    public float Value
    {
        get { return curValue; }
        set
        {
            curValue = value;
            SetProgress(curValue, curValue, 0f);
        }
    }

    public bool Visible
    {
        get { return bVisible; }
        set
        {
            if (bVisible != value)
            {
                bVisible = value;
                if (!bVisible && hiddenWidgetsMap == null)
                    hiddenWidgetsMap = new Dictionary<Transform, UIVisibility.HiddenWidgetData>(3);
                UIVisibility.ShowUI(gameObject.transform, bVisible, ref hiddenWidgetsMap);
                // bVisible starts true, so every show follows a hide that created this map.
                if (bVisible)
                    hiddenWidgetsMap.Clear();
            }
        }
    }

    public System.DateTime ExpirationDate
    {
        get
        {
            UIExpiration expiration = GetComponent<UIExpiration>();
            if (expiration != null)
                return expiration.ExpirationDate;
            // Without a UIExpiration component the getter returns DateTime.MinValue and the setter
            // does nothing.
            return System.DateTime.MinValue;
        }
        set
        {
            UIExpiration expiration = GetComponent<UIExpiration>();
            if (expiration != null)
                expiration.ExpirationDate = value;
        }
    }

    private bool ShowValueInPercents
    {
        get { return bShowValueInPercents; }
        set
        {
            if (bShowValueInPercents != value)
            {
                bShowValueInPercents = value;
                updateLabels();
            }
        }
    }

	protected override void Awake()
    {
        base.Awake();
        anim = new CustomAnimation(gameObject);

        // anim already exists here, and the float.MaxValue sentinels let this first draw through
        // for any ordinary value.
        SetProgress(Value);

        // Clicking the foreground toggles between value labels and a percent in the separator.
        foregroundInteractiveCollision = foreground != null ? foreground.GetComponent<UIInteractiveCollision>() : null;
        if (foregroundInteractiveCollision != null)
            foregroundInteractiveCollision.onClick = onForegroundClick;
    }

	protected override void Init()
	{
        base.Init();
        if (foreground != null)
            fullSize = foreground.localScale;

        if (background != null)
        {
            initialBackgroundWidth = background.transform.localScale.x;
        }

        // add interation with the progress thumb
        if (progressThumb != null)
        {
            filledThumb = progressThumb.GetComponent<UIFilledSprite>();
            buttonThumb = progressThumb.GetComponent<UIComplexImageButton>();

            if (buttonThumb != null)
            {
                UIEventListener listener = UIEventListener.Get(buttonThumb.gameObject);
                listener.onPress += OnPressThumb;
                listener.onDrag += OnDragThumb;
            }
        }

        if (mFGFilled != null)
        {
            maxWidth = mFGFilled.localScaleX;
        }
	}
	
	/// <summary>
	/// Updates the slider.
	/// </summary>
	/// <param name="input">Progress value from 0 to 1</param>
	protected override void updateSlider(float input)
	{
        // make sure input is in expected 0..1 range
        if (input < 0) input = 0;
		if (input > 1) input = 1;
		
		// Example: MinValue 10, MaxValue 50 and input 0.25 give Value 20.
		Value = MinValue + (MaxValue - MinValue) * input;
	}

	/// <summary>
	/// Any call to Set made through UISlider lands here and is ignored. setProgress calls base.Set
	/// directly with the fraction it computes.
	/// </summary>
	protected override void Set(float input, bool force)
    {
	}

    /// <summary>
    /// Update the scale and position of the progress bar's thumb and label.
    /// </summary>

    public void SetProgress(float progress)
    {
        SetProgress(progress, progress, 0f);
    }

    public void SetProgress(float currentProgress, float newProgress, float animationDuration)
    {
        // Only the target and the range are compared, so a call that differs only in
        // currentProgress is skipped.
        if (_prevMinValue == MinValue && _prevMaxValue == MaxValue && _prevValue == newProgress)
            return;

        _prevMinValue = MinValue;
        _prevMaxValue = MaxValue;
        _prevValue = newProgress;

        // A zero or negative duration stops any running animation and draws the target at once.
        if (animationDuration <= 0)
        {
            if (anim != null)
                anim.StopAnimation();
            setProgress(currentProgress, newProgress);
            return;
        }

        // Animation needs the CustomAnimation made in Awake; before that, an animated call draws
        // nothing.
        if (anim == null)
            return;

        // The start state is drawn now, and LateUpdate draws each later frame until the animation
        // ends.
        setProgress(currentProgress, currentProgress);
        anim.AnimationDuration = animationDuration;
        anim.StartValue = currentProgress;
        anim.TargetValue = newProgress;
        anim.StartAnimation();
    }

    private void LateUpdate()
    {
        if (anim != null && anim.IsAnimating)
            setProgress(anim.StartValue, anim.GetValue());
    }

    private bool setProgress(float curValue, float newValue)
    {
        float range = (MaxValue - MinValue);
        // A zero range maps every value to 0 instead of dividing by zero.
        float currentPercent =  range == 0f ? 0f : ((float)curValue - MinValue) / (MaxValue - MinValue);
        float newPercent = range == 0f ? 0f : ((float)newValue - MinValue) / (MaxValue - MinValue);

        // percent value before setting the width
        float initialPercent = 1 - InitialThumbFillAmount;
        // Example: range 0..200, values 50 and 100, and InitialThumbFillAmount 0.1 give 0.225 and
        // 0.45. With Width 150 of MaxWidth 300 they halve to 0.1125 and 0.225.
        currentPercent *= initialPercent;
        newPercent *= initialPercent;

        if (Width > 0)
        {
            float widthPercent = Width / MaxWidth;
            currentPercent *= widthPercent;
            newPercent *= widthPercent;

            if (background != null)
            {
                // Example: background 320, MaxWidth 300, Width 150 and offset 10. The cut of 150
                // is at least 10, so the background scales to 320 + 10 - 300 + 150 = 180.
                float backgroundOffset = MaxWidth - Width >= BackgroundWidthOffset ? BackgroundWidthOffset : 0;
                UITools.SetScaleX(background.transform, initialBackgroundWidth + backgroundOffset - MaxWidth + Width);
            }
        }

        if (currentPercent < 0 || newPercent < 0 || currentPercent > 1 || newPercent > 1)
        {
            Debug.Log("Warning!!! Invalid progress value - it is supposed to be in 0..1 range!");
        }

        currentPercent = Mathf.Clamp01(currentPercent);
        // Fractions under 0.001 snap to zero, so an almost-empty bar shows nothing.
        if (currentPercent < 0.001f)
        {
            currentPercent = 0f;
        }

        newPercent = Mathf.Clamp01(newPercent);
        if (newPercent < 0.001f)
        {
            newPercent = 0f;
        }

        // The base slider shows the current fraction, while the thumb is placed at the new one.
        base.Set(currentPercent, true);
        setProgressThumbPos(newPercent);

        // change progress smoothly
        if (newPercent != currentPercent && mFGFilled != null)
        {
            // When the two fractions differ, the fill is overwritten with the new fraction less
            // the share a filled thumb takes.
            float offset = progressOffset;
            setFillAmount(newPercent - offset);
        }

        updateLabels();

        // calling external callback if any
        if (onValueChanged != null)
            onValueChanged(this);

        return true;
    }

	private void setProgressThumbPos(float progress)
	{
        if (progressThumb == null)
            return;

        bool horizontal = (direction == Direction.Horizontal);
		Vector3 pos = progressThumb.transform.localPosition;
		float size = horizontal ? progressThumb.transform.localScale.x : progressThumb.transform.localScale.y;
	
		// if button thumb is set - get collider size from it instead of the progress thumb scale
		if (buttonThumb != null)
		{
			BoxCollider bs = buttonThumb.GetComponent<BoxCollider>();
			if (bs != null)
				size = (horizontal) ? bs.size.x : bs.size.y;
		}
		// Negated so that adding it subtracts the thumb's extent; a BoxCollider on the button
		// thumb overrides the scale.
		size = -size;

        float offset = 0f;
        if (SliderMode)
        {
            // Example: a 20-unit thumb on a 200-unit bar at progress 0.5 gives offset -10 + 100 =
            // 90. With barOffset 0 the bound is 180.
            offset = size * 0.5f + (horizontal ? fullSize.x * progress : fullSize.y * progress);
            float barSize = horizontal ? foreground.transform.localScale.x : foreground.transform.localScale.y;
            float barOffset = horizontal ? foreground.transform.localPosition.x : foreground.transform.localPosition.y;
            float bound = barOffset + barSize + size;

            float thumbOffset = -size * 0.5f;
            float barFillAmount = mFGFilled.fillAmount * barSize;
            // The fill is kept at least half a thumb from each end. With a 20-unit thumb on 200
            // units, a fill of 0.02 becomes 0.05.
            if (barFillAmount < thumbOffset)
            {
                setFillAmount(thumbOffset / barSize);
            }
            else if (barFillAmount > barSize - thumbOffset)
            {
                setFillAmount(1 - thumbOffset / barSize);
            }

            // The thumb is clamped to the bar and rounded to a whole unit.
            if (offset < barOffset)
                offset = barOffset;
            else if (offset > bound)
                offset = bound;

            float realOffset = Mathf.Round(offset);

            if (horizontal)
                pos.x = realOffset;
            else
                pos.y = realOffset;
        } else if (filledThumb != null)
        {
            // this means the thumb is inside base slider's fg
            if (Value == MinValue)
            {
                // kind of some special handling if value has been reset
                // in this case bar should be at the min position and progress thumb should be hidden
                setFillAmount(0);
                // These checks read the stored Value, which during an animation is already the
                // target rather than the progress being drawn.
                setThumbFillAmount(0);
            } else if (mFGFilled.fillAmount < InitialThumbFillAmount)
                setFillAmount(InitialThumbFillAmount);

            float fullSize = horizontal ? this.fullSize.x : this.fullSize.y;
            offset = mFGFilled.fillAmount * fullSize;
            
            // thumb is shown after the bar has been set to initial position (set in GameData)
            if (Value != MinValue)
                setThumbFillAmount(InitialThumbFillAmount);
            size = Mathf.Round(filledThumb.fillAmount * fullSize);

            float leftOffset = Mathf.Round(offset);
            // bound is how far the thumb would run past the bar's end. Example: length 200,
            // InitialThumbFillAmount 0.1 and fill 0.97 give offset 194 and thumb 20. Then bound is
            // 14, the offset drops to 180 and the thumb fill becomes 0.03.
            float bound = leftOffset + size - fullSize;

            if (bound > 0)
            {
                leftOffset -= bound;
                setThumbFillAmount((InitialThumbFillAmount * fullSize - bound) / fullSize);
            }

            if (horizontal)
                pos.x = leftOffset + size;
            else
                pos.y = leftOffset + size;

            filledThumb.UpdateOnce = true;
        }
        
        progressThumb.transform.localPosition = pos;
	}

    /// <summary>
    /// Length of the foreground along the bar's direction.
    /// </summary>
    private float foregroundSize
    {
        get { return direction == Direction.Horizontal ? fullSize.x : fullSize.y; }
    }

    /// <summary>
    /// Part of the foreground that a thumb drawn inside it takes; the fill stops that much short.
    /// </summary>
    private float progressOffset
    {
        get { return (filledThumb != null && !SliderMode) ? filledThumb.fillAmount : 0f; }
    }

    private void setFillAmount(float fillAmount)
    {
        // Rounded so the fill ends on a whole pixel of the foreground.
        mFGFilled.fillAmount = Mathf.Clamp01(Mathf.Round(fillAmount * foregroundSize) / foregroundSize);
    }

    private bool bThumbPressed = false;
    private float thumbDragInput;

    /// <summary>
    /// A press on the thumb button starts a drag from the current value.
    /// </summary>
    private void OnPressThumb(GameObject go, bool bPressed)
    {
        // Only a press on an enabled, clickable thumb starts a drag. Release clears the flag, so
        // later drags are ignored.
        bThumbPressed = bPressed && !buttonThumb.Disabled && buttonThumb.Clickable;
        if (bThumbPressed)
        {
            float range = MaxValue - MinValue;
            // The drag starts from the current value as a 0..1 fraction; a zero range starts at 0.
            thumbDragInput = range == 0f ? 0f : (Value - MinValue) / range;
        }
    }

    /// <summary>
    /// Dragging the thumb moves the value by the dragged part of the bar's usable length.
    /// </summary>
    private void OnDragThumb(GameObject go, Vector2 delta)
    {
        if (!bThumbPressed)
            return;

        // Example: foreground 200, InitialThumbFillAmount 0.1 and Width 150 of 300 give 90 units,
        // so dragging 9 UI units adds 0.1.
        float length = foregroundSize * (1 - InitialThumbFillAmount) * (Width > 0 ? Width / MaxWidth : 1f);
        if (length <= 0f)
            return;

        float uiDelta = (direction == Direction.Horizontal ? delta.x : delta.y) * UITools.ScreenToUIMultiplier;
        thumbDragInput = Mathf.Clamp01(thumbDragInput + uiDelta / length);
        // updateSlider clamps again and sets Value, which redraws without animation.
        updateSlider(thumbDragInput);
    }

    private void setThumbFillAmount(float fillAmount)
    {
        float realLeft = fillAmount * foregroundSize;
        filledThumb.fillAmount = Mathf.Round(realLeft) / foregroundSize;
    }

    private void updateLabels()
    {
        if (MinLabel != null)
        {
            // With no MaxLabel and ShowValueRange on, MinLabel shows both numbers as value/max.
            if (MaxLabel == null && ShowValueRange && !ShowValueInPercents)
            {
                MinLabel.text = UITools.BuildProgressBarValue(Value) + "/" + UITools.BuildProgressBarValue(MaxValue);
            }
            else
            {
                MinLabel.text = ShowValueInPercents ? string.Empty : UITools.BuildProgressBarValue(Value);
            }
        }
        if (MaxLabel != null)
            MaxLabel.text = ShowValueInPercents ? string.Empty : UITools.BuildProgressBarValue(MaxValue);
        if (Separator != null)
            Separator.text = bShowValueInPercents ? Mathf.RoundToInt(Value / MaxValue * 100).ToString() + " %" : "/";
    }

    private void onForegroundClick()
    {
        ShowValueInPercents = !ShowValueInPercents;
    }

    public delegate void ValueChangeDelegate(UICustomProgressBar progressBar);
}
