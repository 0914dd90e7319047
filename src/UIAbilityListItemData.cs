/*
 * Binds one ability entry of a virtual list to a reused UIAbilityButton and routes that button's
 * input. onSetData copies the ability's name, level, cost, requirement text and arrow state onto
 * the button, then has it refresh. Press, click, drag and drop events are forwarded to the action
 * button or the cached button. A click acts only on the item that onPress last stored as
 * PushedListItem, and tutorial mode limits which buttons respond.
 */
using System;
using UnityEngine;

public class UIAbilityListItemData : UIVirtualListItemData
{
  #region Public Fields

  public AbilityStaticInfo Ability;
  public bool IsUltimateAbility;
  public UIAbilityButton.Types Type;
  /// <summary>
  /// Null until onSetData binds a button; the input handlers test it before forwarding events.
  /// </summary>
  private UIAbilityButton abilityButton;
  public UIAbilityButton.States State;
  /// <summary>
  /// Read only for the "needs previous ability" text, which is built when the state is
  /// CAN_NOT_BE_LEARNED_YET and the player level already meets NeededPlayerLevel.
  /// </summary>
  public AbilityStaticInfo PrevAbility;

  #endregion

  #region Properties
  #endregion

  #region Callbacks
  #endregion

  #region Methods

  public override void onSetData(UIComplexImageButton button)
  {
    this.abilityButton = (UIAbilityButton)button;

    this.abilityButton.Ability = this.Ability;
    this.abilityButton.Type = this.Type;
    this.abilityButton.IconName = this.Ability.Icon;
    this.abilityButton.State = this.State;

    this.abilityButton.Name = this.Ability.Name;
    this.abilityButton.Level = this.Ability.SubLevel;
    this.abilityButton.CrystalType = this.Ability.PriceCrystalType;
    // The price shows only while the ability can be learned; every other state leaves the cost
    // empty.
    this.abilityButton.Cost = (this.abilityButton.State == UIAbilityButton.States.CAN_BE_LEARNED ? this.abilityButton.Ability.PriceCrystalAmount.ToString() : string.Empty);
    this.abilityButton.Requirement = string.Empty;
    if (this.abilityButton.State == UIAbilityButton.States.CAN_NOT_BE_LEARNED_YET)
    {
      // The level requirement is reported first; the missing prerequisite is named, as "Name
      // (SubLevel)", only once the player's level is high enough.
      this.abilityButton.RequirementInformation = this.abilityButton.Ability.NeededPlayerLevel > PlayerContext.S.Level
                                                ? string.Format(Localization.Instance.Get("AbilitiesWindow.NeedLevel"), this.Ability.NeededPlayerLevel)
                                                : string.Format(Localization.Instance.Get("AbilitiesWindow.NeedPrevAbility"), this.PrevAbility.Name + " (" + this.PrevAbility.SubLevel + ")");
    }
    else
    {
      this.abilityButton.RequirementInformation = string.Empty;
    }

    // Arrow settings
    UIAbilityButton.ArrowStates arrowState = UIAbilityButton.ArrowStates.NONE;
    // Ultimate abilities and types not listed keep NONE. Destruction shows a red down arrow only
    // when activated; Telekinesis and Energy switch between an up arrow when activated and a down
    // arrow otherwise.
    if (!this.IsUltimateAbility)
    {
      bool activated = this.abilityButton.State == UIAbilityButton.States.ACTIVATED;

      switch (this.Type)
      {
      case UIAbilityButton.Types.Destruction:
        arrowState = activated
                   ? UIAbilityButton.ArrowStates.DOWN_RED
                   : UIAbilityButton.ArrowStates.NONE;
        break;

      case UIAbilityButton.Types.Telekinesis:
        arrowState = activated
                   ? UIAbilityButton.ArrowStates.UP_BLUE
                   : UIAbilityButton.ArrowStates.DOWN_BLUE;
        break;

      case UIAbilityButton.Types.Energy:
        arrowState = activated
                   ? UIAbilityButton.ArrowStates.UP_GREEN
                   : UIAbilityButton.ArrowStates.DOWN_GREEN;
        break;
      }
    }
    // The enum's integer value is used directly as the arrow's phase index.
    this.abilityButton.Arrow.Phase = (int)arrowState;

    // Runs after every field above is assigned, so the button refreshes from the complete data.
    this.abilityButton.updateData();

  }

  public override void onRefresh(bool bFull)
  {
  }

  public override void onPress(string objectName, bool bPressed)
  {
    if (bPressed)
    {
      // Recording the pressed item lets onClick ignore a release on an item other than the one
      // pressed.
      PushedListItem = this;
    }

    if (this.abilityButton != null)
    {
      // Forwards the press only when it targets the action button and canPressChildButton allows
      // it.
      if (this.abilityButton.ActionButton.name == objectName && this.canPressChildButton(this.abilityButton.ActionButton))
      {
        this.abilityButton.ActionButton.OnPressCallback(bPressed);
      }
      
    }
  }

  public override GameObject onClick(string objectName)
  {
    // Clicks on any item other than the last pressed one fall through and return null.
    if(this == PushedListItem)
    {
      // Invoke special method to Perform/Learn an ability
      if (this.abilityButton != null)
      {
        if (this.abilityButton.ActionButton.name == objectName && this.canPressChildButton(this.abilityButton.ActionButton))
        {
          this.abilityButton.ActionButton.OnClickCallback();

          // Returning the action button's object skips the description window below.
          return this.abilityButton.ActionButton.gameObject;
        }
      }

      // Invoke common method for all items to show its description
      if (this.abilityButton != null && this.cachedButton != null)
      {
        // Reached when the action button was not pressable or the click hit the item's own button;
        // it opens the ability info window under the same tutorial rule.
        if ((this.cachedButton.name == objectName) || (this.abilityButton.ActionButton.name == objectName))
        {
          if ((!TutorialController.TutorialMode && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked) ||
              (TutorialController.TutorialMode && UIComplexImageButton.GetTutorialButtonsList().Contains(this.cachedButton)))
          {
            AbilityInfoWindow.TitleText = this.Ability.Name;
            AbilityInfoWindow.DescriptionText = this.Ability.Description;
            // The requirement text is appended after a blank line only when it is not empty.
            if (this.abilityButton.RequirementInformation.Length > 0)
            {
              AbilityInfoWindow.DescriptionText += "\n\n" + this.abilityButton.RequirementInformation;
            }

            AbilityInfoWindow.CurrentAbility = this.Ability;

            UITransitionManager.Instance.StartTransition<AbilityInfoWindow>(true);
          }
        }
      }
    }

    // Null means no action button handled the click.
    return null;
  }

  public override void onDrag(string objectName, Vector2 delta)
  {
    if (objectName != null)
    {
      if (this.abilityButton != null)
      {
        // Invoke IconButton handler
        this.cachedButton.OnDragCallback(this.cachedButton.gameObject, delta);
      }
    }
  }

  public override void onDrop(string objectName, GameObject draggedObject)
  {
    if (objectName != null)
    {
      if (this.abilityButton != null)
      {
        // Invoke IconButton handler
        this.cachedButton.OnDropCallback(this.cachedButton.gameObject);
      }
    }
  }
  #endregion

  #region Private Methods

  /// <summary>
  /// A button is pressable when it exists and is visible, and either no tutorial is running and the
  /// interface is unlocked, or a tutorial is running and the button is on the tutorial list.
  /// </summary>
  protected bool canPressChildButton(UIComplexImageButton button)
  {
    if (button == null || !button.Visible)
    {
      return false;
    }

    return ((!TutorialController.TutorialMode && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked) || 
            (TutorialController.TutorialMode && UIComplexImageButton.GetTutorialButtonsList().Contains(button)));
  }

  #endregion
}
