/*
 * Maps a float between MinValue and MaxValue to the X position of a draggable button over a
 * background track and to the fill of a bar sprite. The button reports drags to this component as
 * its drag-and-drop host, and clicks on the background's interactive collision are handled as a
 * drag to the cursor. Both turn the cursor X back into a value and assign Value, which calls
 * SetValue to place the button and raise OnValueChanged. Initialization runs in Awake or on the
 * first SetValue, whichever comes first.
 */
using UnityEngine;
using System;

public class UISlicedSlider : MonoBehaviour, IDragAndDropController
{
    public UISprite Background;
    public UISlicedSprite Bar;
    public UIComplexImageButton SliderButton;

    public float MinValue;
    public float MaxValue = 1.0f;

    public Action OnValueChanged;

    private bool bInitialized;

    [HideInInspector]
    [SerializeField]
    private float curValue = 1.0f;

    private bool bVisible = true;

    public float Value
    {
        get
        {
            return curValue;
        }
        set 
        {
            curValue = value;
            SetValue(curValue);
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
            if (bVisible != value)
            {
                bVisible = value;

                Background.alpha = bVisible ? 1.0f : 0.0f;
                Bar.alpha = bVisible ? 1.0f : 0.0f;
                SliderButton.Visible = bVisible;
            }
        }
    }

    private void Awake()
    {
        if (!bInitialized)
        {
            initialize();
        }
    }

    private void initialize()
    {
        SliderButton.DragAndDropHost = this;
        bInitialized = true;
        SetValue(Value);
        UIInteractiveCollision barCollision = Background != null 
            ? Background.GetComponent<UIInteractiveCollision>() 
            : null;
        if (barCollision != null)
        {
            barCollision.onClick = onInteractiveCollisionClick;
        }
    }

    public void SetValue(float progress)
    {
        curValue = progress;
        if (!bInitialized)
        {
            initialize();
        }
        // The clamped fraction of the range, or 0 when the range is empty: the range 0 to 10 with
        // 2.5 gives 0.25.
        float percent = MaxValue - MinValue == 0 ? 0.0f : Mathf.Clamp((progress - MinValue) / (MaxValue - MinValue), 0.0f, 1.0f);
        // The button center runs from half a button width past the track start to half a width
        // before its end. A track at x 0 that is 200 wide, with a 40-wide button, puts 0.25 at 20
        // + 160 * 0.25 = 60.
        float newX = Mathf.Round(Background.cachedTransform.localPosition.x + SliderButton.BoxCollision.size.x * 0.5f + (Background.cachedTransform.localScale.x - SliderButton.BoxCollision.size.x) * percent);
        // Odd positions are moved up to the next even one, so 61 becomes 62.
        if (newX % 2 != 0)
        {
            newX++;
        }
        UITools.RepositionX(SliderButton.cachedTransform, newX, true);

        // Fill is the button X divided by the track width: 60 / 200 = 0.3.
        Bar.fillAmount = newX / Background.cachedTransform.localScale.x;
        if (OnValueChanged != null)
        {
            OnValueChanged();
        }
    }

    private void onInteractiveCollisionClick()
    {
        // A click on the track reuses the drag math, so the button moves to the cursor.
        OnDragCallback(null, Vector2.zero);
    }

    public void OnDragCallback(GameObject draggedObject, Vector2 delta)
    {
        Vector2 cursorPos = UITools.GetCursorPos();
       
        // Converts the cursor to local X by subtracting this object's local X and each parent's,
        // stopping at the first UIAnchor, whose own offset is not subtracted.
        for (Transform trLoop = transform; trLoop != null; trLoop = trLoop.parent)
        {
            if (trLoop.GetComponent<UIAnchor>())
            {
                break;
            }
            cursorPos.x -= trLoop.localPosition.x;
            
        }
        // We should calculate the slider button center
        float counterX = cursorPos.x + SliderButton.BoxCollision.size.x * 0.5f;
        // Correctness for odd values
        if (counterX % 2 != 0)
        {
            counterX++;
        }

        // See the SetValue implementation with the same calculations
        float progress = (counterX - Background.cachedTransform.localPosition.x - SliderButton.BoxCollision.size.x)
                         / (Background.cachedTransform.localScale.x - SliderButton.BoxCollision.size.x);

        // Clamped, so a cursor beyond either end pins the value to MinValue or MaxValue.
        Value = MinValue + Mathf.Clamp(progress, 0.0f, 1.0f) * (MaxValue - MinValue);
    }

    /// <summary>
    /// Drops need no handling because the value is already set during the drag.
    /// </summary>
    public void OnDropCallback(GameObject draggedObject)
    {
    }

    /// <summary>
    /// Explicit interface member that gives the drag-and-drop interface this component's
    /// GameObject.
    /// </summary>
    GameObject IDragAndDropController.gameObject
    {
        get
        {
            return gameObject;
        }
    }
}
