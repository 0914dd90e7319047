/*
 * A quantity picker: a label with increase and decrease buttons, bounded by MinValue and MaxValue.
 * Setting Value clamps it, updates the label, fires onValueUpdate, and then fires
 * onMaxValueReached if the input went over the maximum. ForceValue and SetValueWithoutCallbacks
 * set the quantity without callbacks, and only the second clamps. Visible hides the widgets and
 * shrinks the background collider to zero, restoring the size Awake captured.
 */
using UnityEngine;

public class UIPopUp : MonoBehaviour
{
    public UISprite Background;
    public UILabel Label;
    public UIComplexImageButton IncreaseButton;
    public UIComplexImageButton DecreaseButton;
    public float xOffset;
    public float yOffset;
    public ValueUpdateDelegate onValueUpdate;
    public MaxValueReachedDelegate onMaxValueReached;

    private BoxCollider BackgroundCollision;
    private int quantity;
    private Vector3 defaultBackgroundCollisionSize = Vector3.zero;

    public int MinValue { get; set; }

    public int MaxValue { get; set; }

    public int Value
    {
        get { return quantity; }
        set
        {
            // The comparison uses the raw input, so the clamp still runs and callbacks still fire
            // at the limit. For example, with Max 5 and Value 5, Value++ passes 6, clamps back to
            // 5 and fires both callbacks again on every click.
            if (quantity != value)
            {
                quantity = value;
                bool maxReached = false;
                // The maximum is checked first, so if MaxValue is below MinValue the result is
                // MaxValue.
                if (quantity > MaxValue)
                {
                    quantity = MaxValue;
                    maxReached = true;
                }
                else if (quantity < MinValue)
                {
                    quantity = MinValue;
                }
                Label.text = quantity.ToString();
                if (onValueUpdate != null)
                {
                    onValueUpdate(quantity);
                }
                if (maxReached && onMaxValueReached != null)
                {
                    onMaxValueReached();
                }
            }
        }
    }

    public bool Visible
    {
        get { return Background.Visible; }
        set
        {
            Background.Visible = value;
            Label.Visible = value;
            BackgroundCollision.size = value ? defaultBackgroundCollisionSize : Vector3.zero;
            IncreaseButton.Visible = value;
            DecreaseButton.Visible = value;
        }
    }

    public void ForceValue(int val, bool bUpdateLabel)
    {
        // No clamping. If bUpdateLabel is false, the label can disagree with Value.
        quantity = val;
        if (bUpdateLabel)
        {
            Label.text = quantity.ToString();
        }
    }

    public void SetValueWithoutCallbacks(int val)
    {
        // Clamps only when the value changes, but always rewrites the label.
        if (quantity != val)
        {
            quantity = val;
            if (quantity > MaxValue)
            {
                quantity = MaxValue;
            }
            else if (quantity < MinValue)
            {
                quantity = MinValue;
            }
        }
        Label.text = quantity.ToString();
    }

    private void Awake()
    {
        BackgroundCollision = Background.GetComponent<BoxCollider>();
        // Must be captured before Visible is ever set false, because the zero size would otherwise
        // be stored.
        defaultBackgroundCollisionSize = BackgroundCollision.size;
        IncreaseButton.onClick = onIncreaseButtonClick;
        DecreaseButton.onClick = onDecreaseButtonClick;
    }

    private void onIncreaseButtonClick(UIComplexImageButton button)
    {
        Value++;
    }

    private void onDecreaseButtonClick(UIComplexImageButton button)
    {
        Value--;
    }

    public delegate void MaxValueReachedDelegate();

    public delegate void ValueUpdateDelegate(int newValue);
}
