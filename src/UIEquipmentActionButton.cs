/*
 * A complex image button with seven labels and an overlay icon. CenterIconAndLabel centers the
 * icon and label 0 horizontally as one group. It keeps the gap between them that Awake measured
 * from the initial layout. If no gap was measured, the call does nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIEquipmentActionButton : UIComplexImageButton
{
    public enum ActionButtonType
    {
        NORMAL,
        SPECIAL,
        PURCHASE_CREDITS,
        PURCHASE_CRYSTALS,
        USE_FUEL,
        TREASURE_CHEST,
        INACTIVE_PURCHASE_CREDITS,
        INACTIVE_PURCHASE_CRYSTALS
    }

    public const int AdditionalOverlayLabelIndex = 2;
    public const int SpecialOverlayLabelIndex = 3;
    public const int OldPriceLabelIndex = 4;
    public const int NewPriceLabelIndex = 5;
    public const int CenteredLabelIndex = 6;

    public UISprite OverlayIcon;

    /// <summary>
    /// The value -1 marks that no gap was measured, because label 0 or OverlayIcon was missing at
    /// Awake.
    /// </summary>
    private float xOffsetBetweenIconAndText = -1;

    public void CenterIconAndLabel()
    {
        if (xOffsetBetweenIconAndText != -1)
        {
            UILabel centeredLabel = Labels[0].label;
            centeredLabel.Initialize();
            float labelWidth = UITools.getLabelWidth(centeredLabel);
            // Half the group width, rounded. For example, an icon 20 wide, a gap of 4 and a label
            // 60 wide give 42. The label then goes to -22 and the icon to -22 - 20 - 4 = -46.
            float fromCenterToTextLeft = Mathf.Round((OverlayIcon.cachedTransform.localScale.x + xOffsetBetweenIconAndText + labelWidth) * 0.5f);
            float textCenterX = -fromCenterToTextLeft + OverlayIcon.cachedTransform.localScale.x;
            UITools.RepositionX(centeredLabel.cachedTransform, textCenterX, true);
            UITools.RepositionX(OverlayIcon.cachedTransform, textCenterX - OverlayIcon.cachedTransform.localScale.x - xOffsetBetweenIconAndText, true);
        }
    }

    public override int GetLabelsCount()
    {
        return 7;
    }

    public override void Awake()
    {
        base.Awake();
        if (Labels[0].label != null && OverlayIcon != null)
        {
            // The gap is the label x minus the icon's x scale minus the icon x. For example, a
            // label at 30 and an icon 20 wide at 4 give 6.
            xOffsetBetweenIconAndText = Labels[0].label.cachedTransform.localPosition.x - OverlayIcon.cachedTransform.localScale.x - OverlayIcon.cachedTransform.localPosition.x;
        }
    }
}
