/*
 * Base data for entries in fitting lists: it binds each entry to the equipment panel of its button
 * and routes press, click, double-click, drag and drop from that panel. onPress marks the entry as
 * the pushed one and records whether the press started on the action button. onClick acts only on
 * that same pushed entry and either fires the action button or warns that the item can't be used,
 * the warning covering clicks on the entry itself and on an action button that isn't clickable. A
 * static HighlightedItem shows the quest background on one entry at a time, and
 * canPressActionButton gates every action-button path by visibility and tutorial state.
 */
using System;
using UnityEngine;

public class UIFittingListItemData : UIVirtualListItemData
{
  public Item item;
  protected UIEquipmentPanel equipmentPanel;
  protected bool bPressedActionButton;
  /// <summary>
  /// At most one entry is highlighted at a time, and its panel shows QuestBackground.
  /// </summary>
  private static UIFittingListItemData highlightedItem = (UIFittingListItemData) null;

  public static UIFittingListItemData HighlightedItem
  {
    get
    {
      return UIFittingListItemData.highlightedItem;
    }
    set
    {
      // The entry that was highlighted before is redrawn first, then the new one.
      if (UIFittingListItemData.highlightedItem == value)
        return;
      UIFittingListItemData fittingListItemData = UIFittingListItemData.highlightedItem;
      UIFittingListItemData.highlightedItem = value;
      if (fittingListItemData != null)
        fittingListItemData.updateBackground();
      if (value == null)
        return;
      value.updateBackground();
    }
  }

  public UIComplexImageButton GetActionButton()
  {
    return !((UnityEngine.Object) this.equipmentPanel != (UnityEngine.Object) null) ? (UIComplexImageButton) null : this.equipmentPanel.ActionButton;
  }

  public Transform GetItemIcon()
  {
    return !((UnityEngine.Object) this.equipmentPanel != (UnityEngine.Object) null) ? (Transform) null : this.equipmentPanel.EquipmentButton.ItemIcon.cachedTransform;
  }

  public override void onSetData(UIComplexImageButton button)
  {
    UIEquipmentButton uiEquipmentButton = (UIEquipmentButton) button;
    this.equipmentPanel = uiEquipmentButton.EquipmentPanel;
    // ID is cast to FittingModeControler.IAggregatedItem, so the cast throws for any other type.
    FittingModeControler.Instance.ConfigureEquipmentPanel(this.equipmentPanel, (FittingModeControler.IAggregatedItem) this.ID);
    this.updateBackground();
  }

  public override void onRefresh(bool bFull)
  {
    // A full refresh also redraws quantity and info labels; the action button state and the
    // background are redrawn every time.
    if (bFull)
    {
      this.equipmentPanel.updateQuantity();
      this.equipmentPanel.updateInfoLabels();
    }
    this.equipmentPanel.RefreshActionButtonState();
    this.updateBackground();
  }

  private void updateBackground()
  {
    if (!((UnityEngine.Object) this.equipmentPanel != (UnityEngine.Object) null) || !((UnityEngine.Object) this.equipmentPanel.QuestBackground != (UnityEngine.Object) null))
      return;
    this.equipmentPanel.QuestBackground.Visible = this == UIFittingListItemData.HighlightedItem;
  }

  public override void onPress(string objectName, bool bPressed)
  {
    // Only presses set PushedListItem, so onClick can tell whether a release belongs to the entry
    // that was pressed.
    if (bPressed)
      UIVirtualListItemData.PushedListItem = (UIVirtualListItemData) this;
    if ((UnityEngine.Object) this.equipmentPanel != (UnityEngine.Object) null && this.equipmentPanel.ActionButton.name == objectName)
    {
      // Releases and forbidden presses on the action button leave the flag as it was.
      if (!this.canPressActionButton(objectName) || !bPressed)
        return;
      this.bPressedActionButton = true;
      ((UIComplexImageButton) this.equipmentPanel.ActionButton).OnPressCallback(bPressed);
    }
    else
    {
      // A press anywhere else clears the action-button flag; releases don't.
      if (!bPressed)
        return;
      this.bPressedActionButton = false;
    }
  }

  public override GameObject onClick(string objectName)
  {
    if (this == UIVirtualListItemData.PushedListItem)
    {
      bool actionButtonClicked = this.bPressedActionButton && (UnityEngine.Object) this.equipmentPanel != (UnityEngine.Object) null && this.equipmentPanel.ActionButton.name == objectName && this.canPressActionButton(objectName);
      // The warning path covers a click on the entry or its action button when the press didn't
      // start on the action button, and an allowed action-button click whose button isn't
      // clickable.
      if (!this.bPressedActionButton && this.item != null && (objectName == this.cachedButton.name || objectName == this.equipmentPanel.ActionButton.name) || actionButtonClicked && !this.equipmentPanel.ActionButton.Clickable)
      {
        if (!TutorialController.TutorialMode && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
        {
          OperationStatus operationStatus = ItemUtility.CanUseItemStatus(this.item, FittingModeControler.FittingModes.NONE);
          // Goods and quest items never show the unusable-item warning.
          if (!(bool) operationStatus && this.item.Group != ItemGroup.Goods && this.item.Group != ItemGroup.QuestItems)
          {
            MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
            MessageBox.DescriptionText = operationStatus.DetailedMessage;
            MessageBox.AllowCancelButton = false;
            MessageBox.OkButtonText = Localization.Instance.Get("Global.OK");
            UITransitionManager.Instance.StartTransition<MessageBox>(true, (object) null, (object) null);
          }
        }
      }
      else if (actionButtonClicked)
      {
        ((UIComplexImageButton) this.equipmentPanel.ActionButton).OnClickCallback();
        // The action button object is returned only when its click callback ran.
        return ((Component) this.equipmentPanel.ActionButton).gameObject;
      }
    }
    return (GameObject) null;
  }

  public override void onDoubleClick(string objectName)
  {
    if (!((UnityEngine.Object) this.equipmentPanel != (UnityEngine.Object) null) || !(this.equipmentPanel.ActionButton.name == objectName) || !this.canPressActionButton(objectName))
      return;
    ((UIComplexImageButton) this.equipmentPanel.ActionButton).OnDoubleClickCallback();
  }

  public override void onDrag(string objectName, Vector2 delta)
  {
    if (objectName == null || this.item == null)
      return;
    ((UIComplexImageButton) this.cachedButton).OnDragCallback(((Component) this.cachedButton).gameObject, delta);
  }

  public override void onDrop(string objectName, GameObject draggedObject)
  {
    if (objectName == null || this.item == null)
      return;
    ((UIComplexImageButton) this.cachedButton).OnDropCallback(((Component) this.cachedButton).gameObject);
  }

  protected bool canPressActionButton(string objectName)
  {
    // No object name, no panel or a hidden action button never allows the press.
    if (objectName == null || (UnityEngine.Object) this.equipmentPanel == (UnityEngine.Object) null || !((UIComplexImageButton) this.equipmentPanel.ActionButton).Visible)
      return false;
    if (!TutorialController.TutorialMode && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
      return true;
    // In tutorial mode only buttons on the tutorial list may be pressed; when the interface is
    // locked outside tutorial mode, none may.
    return TutorialController.TutorialMode && UIComplexImageButton.GetTutorialButtonsList().Contains((UIComplexImageButton) this.equipmentPanel.ActionButton);
  }
}
