/*
 * Adds single selection to list rows. Owner.SelectedListItem is the selected row, and row buttons
 * must be UICheckedImageButton, since the casts throw otherwise. A click that checks a row selects
 * it and raises onSelectionChange. When the row is bound to a button again, onSetData syncs the
 * check state without animation.
 */
using System.Linq;
using UnityEngine;

public abstract class UIVirtualListSelectedItemData : UIVirtualListItemData
{
    public bool UpdateSelection { get; set; }

    protected virtual void onSelectionChange(UICheckedImageButton checkedButton, bool bUserInput) { }

    public override void onSetData(UIComplexImageButton button)
    {
        UICheckedImageButton checkButton = (UICheckedImageButton)button;
        bool bSelected = this == Owner.SelectedListItem;

        // Rows that are neither selected nor held down lose any pressed look carried over from the
        // recycled button.
        if (this != Owner.SelectedListItem && this != PushedListItem)
        {
            checkButton.CancelPressedState();
            checkButton.skipAnimation();
        }
        else if (this == PushedListItem && !checkButton.Checked && !bSelected)
        {
            // The held row gets its pressed look back without animation.
            checkButton.OnPressCallback(true);
            checkButton.skipAnimation();
        }

        if (checkButton.Checked != bSelected)
        {
            checkButton.Checked = bSelected;
            checkButton.skipAnimation();

            // processClick sets this flag, so a selection made by a click is reported once more
            // here, with bUserInput false.
            if (UpdateSelection)
            {
                UpdateSelection = false;
                onSelectionChange(checkButton, false);
            }
        }
    }



    public override void onPress(string objectName, bool bPressed)
    {
        if (canPressButton(objectName))
        {
            cachedButton.OnPressCallback(bPressed);
        }

        // Tracks the held row through the input controller's pressed button; a release with no
        // button pressed clears it.
        if (CustomInputController.PressedButton == cachedButton)
        {
            PushedListItem = bPressed ? this : null;
        } else if (!bPressed)
        {
            if (CustomInputController.PressedButton == null)
                PushedListItem = null;
        }
    }

    public override GameObject onClick(string objectName)
    {
        GameObject overridenObj = null;

        if (canPressButton(objectName))
        {
            cachedButton.OnClickCallback();
            overridenObj = cachedButton.gameObject;
        }

        // Selection runs even when canPressButton blocks the press callback.
        if (objectName != null && cachedButton != null)
        {
            UICheckedImageButton checkedButton = (UICheckedImageButton)cachedButton;
            GameObject obj = processClick(checkedButton);
            if (obj != null)
                return obj;
        }

        return overridenObj;
    }

    protected virtual GameObject processClick(UICheckedImageButton checkedButton)
    {
        if (checkedButton.Checked && Owner.SelectedListItem != this)
        {
            UpdateSelection = true;
            Owner.SelectedListItem = this;
            onSelectionChange(checkedButton, true);

            return checkedButton.gameObject;
        }

        return null;
    }

    protected bool canPressButton(string objectName)
    {
        if (objectName == null || cachedButton == null)
            return false;

        // Allowed outside the tutorial when the interface is not locked, or during the tutorial
        // only for buttons on its list.
        return !TutorialController.TutorialMode && (PlayerContext.S.TutorialInterfaceState == null || !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked) ||
            TutorialController.TutorialMode && UIComplexImageButton.GetTutorialButtonsList().Contains(cachedButton);
    }
}
