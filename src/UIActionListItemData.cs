/*
 * Binds one list entry to either a sale action or a complex event and drives its
 * UIFreespaceActionButton. When SaleActionObject is null, the icon, icon type and remaining time
 * come from ComplexEvent; otherwise they come from the sale action. onSetData chooses the
 * background phase, the sprite or loaded texture and the completion mark, and onRefresh updates
 * the completion mark and countdown. Clicking the pressed item opens the event window or the sale
 * action window.
 */
using System;
using UnityEngine;

public class UIActionListItemData : UIVirtualListItemData
{
  #region Public Fields
  public SaleAction SaleActionObject;
  public ComplexEvent ComplexEvent;

  private UIFreespaceActionButton actionButton;
  #endregion

  #region Properties

  public bool IsCompleted
  {
    get
    {
      // False whenever ComplexEvent is null, so entries built only from a sale action never show
      // as completed.
      return ComplexEvent != null && ComplexEvent.IsCompleted;
    }
  }

  private string icon
  {
    get
    {
      return SaleActionObject == null ? ComplexEvent.I.Icon : SaleActionObject.Icon;
    }
  }

  private SaleActionIconTypes IconType
  {
    get
    {
      return SaleActionObject == null ? ComplexEvent.IconType : SaleActionObject.IconType;
    }
  }

  private TimeSpan timeLeft
  {
    get
    {
      var tillEnd = (SaleActionObject == null ? ComplexEvent.I.TimeLine.TimeLeftTillEnd : SaleActionObject.TimeLeftTillEnd);
      // Negative remaining time is clamped to zero, so the countdown never goes below zero.
      return tillEnd < TimeSpan.Zero ? TimeSpan.Zero : tillEnd;
    }
  }
  #endregion

  #region Callbacks
  #endregion

  #region Methods

  public override void onSetData(UIComplexImageButton button)
  {
    this.actionButton = (UIFreespaceActionButton)button;
    var iconType = IconType;
    this.actionButton.Phase = (SaleActionObject != null && SaleActionObject.ShouldBackgroundBeShown) ? 1 : 0;

    // Action icons are sprites shown in layer 2; other icon types put a placeholder sprite there
    // and load a texture instead.
    string hiddenBackgroundImageName = iconType == SaleActionIconTypes.Action ? icon : "dummy";
    this.actionButton.SetAllLayersSprite(2, hiddenBackgroundImageName);

    if (iconType != SaleActionIconTypes.Action)
    {
      // Persona icons load from the Personas folder with a small unknown-quest fallback; other
      // types load from Levels with the noIcon fallback.
      string folder = iconType == SaleActionIconTypes.Persona ? "Personas" : "Levels";
      string missiingIconTexture = iconType == SaleActionIconTypes.Persona ? "Quest_Unknown_Small" : "noIcon";
      UITexturesManager.LoadTexture(this.actionButton.Image, "Textures/" + UIQuality.GetPath() + "/Icons/" + folder + "/", this.icon, missiingIconTexture);
      this.actionButton.Image.MarkAsChangedLite();
    }
    else
    {
      UITexturesManager.UnloadTexture(this.actionButton.Image);
    }

    // The texture image is visible only for non-Action types that actually received a texture.
    this.actionButton.Image.Visible = iconType != SaleActionIconTypes.Action && this.actionButton.Image.mainTexture != null;
    this.actionButton.CompletionIcon.Visible = IsCompleted;

    this.updateTime();
  }

  public override void onRefresh(bool bFull)
  {
    if (this.actionButton != null)
    {
      this.actionButton.CompletionIcon.Visible = IsCompleted;
    }
    this.updateTime();
  }

  private void updateTime()
  {
    // The text is empty when the entry is completed or more than 365 days remain; 400 days shows
    // nothing, while 2 days shows the formatted time.
    this.cachedButton.SetText(IsCompleted || timeLeft.TotalDays > 365 ? string.Empty : UITools.BuildRemainingActionTime(timeLeft));
  }

  private enum ActionButtonTypes
  {
    DEFAULT = 0,
    IN_APP_ACTION
  }

  public override void onPress(string objectName, bool bPressed)
  {
    if (bPressed)
    {
      PushedListItem = this;
    }
  }

  public override GameObject onClick(string objectName)
  {
    // Only the item recorded by onPress reacts to the click.
    if(this == PushedListItem)
    {
      if (this.cachedButton != null && this.cachedButton.name == objectName && this.canPressButton(this.cachedButton))
      {
        if (SaleActionObject == null)
        {
          ComplexEventManager.S.ShowEventWindow(this.ComplexEvent);
        }
        else
        {
          SaleActionsManager.S.ShowActionWindow(SaleActionObject.ID);
        }
      }
    }

    return null;
  }
  #endregion

  #region Private Methods

  /// <summary>
  /// Same rule as the ability list: the button must be visible and allowed by the current tutorial
  /// state.
  /// </summary>
  protected bool canPressButton(UIComplexImageButton button)
  {
    if(button == null || !button.Visible)
    {
      return false;
    }

    return ((!TutorialController.TutorialMode && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked) || 
            (TutorialController.TutorialMode && UIComplexImageButton.GetTutorialButtonsList().Contains(button)));
  }

  #endregion
}
