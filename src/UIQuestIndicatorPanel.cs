/*
 * An indicator panel whose sliced background grows to fit its text. Setting Text or ProgressText
 * measures the labels and places the progress label right after the main one. It then widens the
 * background beyond the width it had at Awake.
 */
using UnityEngine;

public class UIQuestIndicatorPanel : UIBasePanel {
    
    public UISlicedSprite SlicedBackground;
    public UILabel Label;
    public UILabel ProgressLabel;

    [HideInInspector] public bool QuestPanel = false;
    [HideInInspector] public bool Reactivation = false;
    [HideInInspector] public float ReactivationDurationInSeconds = 0;
    [HideInInspector] public FreeSpaceModeController.IndicatorTypes ReactivationIndicatorType;
    [HideInInspector] public string ReactivationProgressText = string.Empty;
	[HideInInspector] public UIVirtualListItemData Data;
	[HideInInspector] public Async DeactivationAsync;
	[HideInInspector] public UIEffectAnimationController EffectController;
	[HideInInspector] public float DeactivationTime;
	[HideInInspector] public float LastXOffset;

    private float defaultBackgroundWidth;

    public string Text
    {
        get { return Label.text; }
        set
        {
            Label.text = value;
            adjustBackground();
        }
    }

    public string ProgressText
    {
        get { return ProgressLabel != null ? ProgressLabel.text : string.Empty; }
        set
        {
            if (ProgressLabel != null)
            {
                // A leading space separates the progress text from the main label; without a
                // ProgressLabel nothing changes.
                ProgressLabel.text = " " + value;
                adjustBackground();
            }
        }
    }

    private void adjustBackground()
    {
        Label.Initialize();
        float labelWidth = UITools.getLabelWidth(Label);

        if (ProgressLabel != null)
        {
            UITools.RepositionX(ProgressLabel.transform, Label.transform.localPosition.x + labelWidth, true);
            ProgressLabel.Initialize();
            labelWidth += UITools.getLabelWidth(ProgressLabel);
        }

        // Example: a background of 40 at Awake, with a label 100 wide and progress text 30 wide,
        // gives a scale of 170.
        UITools.SetScaleX(SlicedBackground.transform, defaultBackgroundWidth + labelWidth);
    }

    protected override void Awake()
    {
        // The width read here is the empty-text base that every later adjustment adds to.
        defaultBackgroundWidth = SlicedBackground.transform.localScale.x;
        base.Awake();
    }
    
    protected override void processAnimationEnd()
    {
        base.processAnimationEnd();
	}
}
