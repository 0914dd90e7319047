/*
 * A panel with a label and two buttons. Hiding it first calls skipAnimation on both buttons and
 * then lets UIBasePanel hide it; showing passes straight through.
 */
using UnityEngine;

public class UISimplePanel : UIBasePanel
{
    public UILabel Label;
    public UIComplexImageButton Button;
    public UIComplexImageButton CloseButton;

    public override bool Visible
    {
        get
        {
            return base.Visible;
        }
        set
        {
            if (!value)
            {
                // move to "skip animation"
                Button.skipAnimation();
                CloseButton.skipAnimation();
            }
            base.Visible = value;
        }
    }
}
