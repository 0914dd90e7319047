/*
 * An animated panel that exempts its list's scroll indicators from the base visibility handling.
 * It hides the list's scroll buttons itself while the panel is fully transparent.
 */
using UnityEngine;

/// <summary>
/// New visible panel component.
/// </summary>
public class UIVisiblePanel : UIBasePanel
{
    private UIComplexList ItemsList;

    protected override void Awake()
    {
        bAnimate = true;
        ItemsList = GetComponentInChildren<UIComplexList>();
        if (ItemsList != null && ItemsList.ScrollIndicators != null)
            SetException(ItemsList.ScrollIndicators.transform);
    }

    public void LateUpdate()
    {
        if (ItemsList == null)
            return;
        UIComplexImageButton upArrow = ItemsList.GetScrollButton(true);
        UIComplexImageButton downArrow = ItemsList.GetScrollButton(false);
        // This only hides the buttons; nothing here shows them again.
        if (Alpha == 0 && upArrow.Visible)
            upArrow.Visible = false;
        if (Alpha == 0 && downArrow.Visible)
            downArrow.Visible = false;
    }
}
