/*
 * Quest list button: the icon's phase shows the quest mode, and the button's own phase switches a
 * shrinked layout that shifts and narrows the background, label and icon. Awake records the
 * default positions and widths that every layout change is computed from, so it must run before
 * ShrinkedMode is set.
 */
using UnityEngine;

public class UITaskButton : UICheckedImageButton
{
    public UISprite Background;
    public UISprite OldBackground;
    public UISprite Icon;
    public float CheckedStateBackgroundDelta;
    public float xShrinkedModeOffset;
    private float defaultBackgroundWidth;
    private int defaultLabelLineWidth;
    private float xDefaultBackgroundPos;
    private float xDefaultLabelPos;
    private float xDefaultIconPos;


    public enum Modes
    {
        COMPLETED_QUEST,
        NEW_QUEST,
        ACTIVE_QUEST,
        UNAVAILABLE_QUEST
    }


    private enum States
    {
        DEFAULT,
        SHRINKED
    }


    /// <summary>
    /// Stored as the icon's phase, so the enum order maps directly onto the icon's phases.
    /// </summary>
    public Modes Mode
    {
        get
        { return (Modes)Icon.Phase; }
        set
        { Icon.Phase = (int)value; }
    }


    public bool ShrinkedMode
    {
        get
        { return Phase == (int)States.SHRINKED; }
        set
        {
            // Every element moves right by xShrinkedModeOffset, and the backgrounds and the label
            // line lose that much width. Example: width 300, offset 20, delta 10 and checked gives
            // a background of 290 and an old background of 280.
            Phase = value ? (int)States.SHRINKED : (int)States.DEFAULT;

            float xOffset = value ? xShrinkedModeOffset : 0f;
            UITools.RepositionX(Background.cachedTransform, xDefaultBackgroundPos + xOffset, true);
            UITools.SetScaleX(Background.cachedTransform, defaultBackgroundWidth - xOffset + (Checked || bPressed ? CheckedStateBackgroundDelta : 0f));
            UITools.RepositionX(OldBackground.cachedTransform, xDefaultBackgroundPos + xOffset, true);
            UITools.SetScaleX(OldBackground.cachedTransform, defaultBackgroundWidth - xOffset);
            UITools.RepositionX(Labels[0].label.cachedTransform, xDefaultLabelPos + xOffset, true);
            Labels[0].label.lineWidth = defaultLabelLineWidth - (int)xOffset;
            UITools.RepositionX(Icon.cachedTransform, xDefaultIconPos + xOffset, true);
        }
    }


    public string Title
    {
        get
        { return GetText(); }
        set
        { SetText(value); }
    }


    public override void Awake()
    {
        base.Awake();
        defaultBackgroundWidth = Background.cachedTransform.localScale.x;
        defaultLabelLineWidth = Labels[0].label.lineWidth;
        xDefaultBackgroundPos = Background.cachedTransform.localPosition.x;
        xDefaultLabelPos = Labels[0].label.cachedTransform.localPosition.x;
        xDefaultIconPos = Icon.cachedTransform.localPosition.x;
    }


    /// <summary>
    /// Reapplies the background width on each sprite refresh, so checking or pressing widens it by
    /// CheckedStateBackgroundDelta on top of the shrinked or default width.
    /// </summary>
    protected override void updateSprites(UISprite sprite, int index)
    {
        if (sprite == Background)
        {
            float targetScaleX = ShrinkedMode ? defaultBackgroundWidth - xShrinkedModeOffset : defaultBackgroundWidth;
            UITools.SetScaleX(Background.cachedTransform, Checked || bPressed ? targetScaleX + CheckedStateBackgroundDelta : targetScaleX);
        }
        base.updateSprites(sprite, index);
    }
}
