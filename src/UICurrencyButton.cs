/*
 * A shop price tile with three labels: price, bonus and real-money price. The Icon phase switches
 * between credits and real money, and the background phase is copied onto TreasureButton. The
 * Action and BestBuy flags each toggle a badge icon together with its label. Setting a positive
 * Bonus shows "+ amount" and moves the price label up. A zero or negative Bonus clears the bonus
 * text and restores the price label's Y position captured in Awake.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UICurrencyButton : UIComplexImageButton
{
    public enum BackgroundTypes
    {
        BLUE,
        GREEN
    }

    private enum IconTypes
    {
        CREDITS,
        REAL_MONEY
    }

    public const int PriceLabelIndex = 0;
    public const int BonusLabelIndex = 1;
    public const int RealMoneyLabelIndex = 2;

    public UISprite Icon;
    public UISprite ActionIcon;
    public UISprite BestBuyIcon;
    public UILabel ActionLabel;
    public UILabel BestBuyLabel;
    public UIComplexImageButton TreasureButton;

    /// <summary>
    /// Holds the number of BackgroundTypes, which is 2. Phases below this value are described by
    /// their background name.
    /// </summary>
    private int maxTypeIndex;
    private float defaultPriceLabelYPos;

    public bool Credits
    {
        get
        {
            return Icon.Phase == (int)IconTypes.CREDITS;
        }
        set
        {
            Icon.Phase = value ? (int)IconTypes.CREDITS : (int)IconTypes.REAL_MONEY;
        }
    }

    public BackgroundTypes BackgroundType
    {
        get
        {
            return (BackgroundTypes)Phase;
        }
        set
        {
            Phase = (int)value;
            // The same phase index is mirrored onto the treasure button, so both share one
            // background style.
            TreasureButton.Phase = Phase;
        }
    }

    public bool Action
    {
        get
        {
            return ActionIcon.Visible;
        }
        set
        {
            ActionIcon.Visible = value;
            ActionLabel.Visible = value;
        }
    }

    public bool BestBuy
    {
        get
        {
            return BestBuyIcon.Visible;
        }
        set
        {
            BestBuyIcon.Visible = value;
            BestBuyLabel.Visible = value;
        }
    }

    public bool Treasure
    {
        get
        {
            return TreasureButton.Visible;
        }
        set
        {
            TreasureButton.Visible = value;
        }
    }

    public int Price
    {
        set
        {
            SetText(PriceLabelIndex, UITools.ConvertPrice(value));
        }
    }

    public int Bonus
    {
        set
        {
            UILabel priceLabel = Labels[PriceLabelIndex].label;
            // The label is initialized before its transform is read and repositioned.
            priceLabel.Initialize();

            SetText(BonusLabelIndex, value > 0 ? "+ " + UITools.ConvertPrice(value) : string.Empty);
            // For example, a bonus label at y -20 places the price label at 20/2 + 0.5 = 10.5.
            UITools.RepositionY(priceLabel.cachedTransform, value > 0 ? -Labels[BonusLabelIndex].label.cachedTransform.localPosition.y / 2.0f + 0.5f : defaultPriceLabelYPos, true);
        }
    }

    public string RealMoneyPrice
    {
        get
        {
            return GetText(RealMoneyLabelIndex);
        }
        set
        {
            SetText(RealMoneyLabelIndex, value);
        }
    }

    public override int GetLabelsCount()
    {
        return 3;
    }

    public override void Awake()
    {
        base.Awake();
        maxTypeIndex = System.Enum.GetValues(typeof(BackgroundTypes)).Length;

        defaultPriceLabelYPos = Labels[PriceLabelIndex].label.cachedTransform.localPosition.y;
    }

    public override string GetPhaseDescription(int phase)
    {
        // Phases 0 and 1 return "BLUE" and "GREEN"; phase 2 and above fall back to the base
        // description.
        if (phase >= maxTypeIndex)
        {
            return base.GetPhaseDescription(phase);
        }

        BackgroundTypes backgroundType = (BackgroundTypes)phase;
        return backgroundType.ToString();
    }
}
