/*
 * Shows one item stat as a name, value and icon, and opens a message box with the stat's tooltip
 * name and description when clicked. Awake registers the click listener and stores the collider
 * size only when a BoxCollider exists. Setting Hidden shrinks that collider to zero so clicks miss
 * it, and clearing Hidden restores the stored size. Clicks are ignored during the tutorial or
 * while the tutorial interface is locked.
 */
using System;
using UnityEngine;

public class UICharacteristic : MonoBehaviour
{
  #region Public Fields
  public UILabel Name;
  public UILabel Value;
  public UISprite Icon;

  [HideInInspector]
  public Items.ItemStat Descriptor;

  private BoxCollider collider;
  private bool bHidden = false;
  #endregion

  #region Properties

  public bool Hidden
  {
    // Depends on the collider found in Awake; collisionSize keeps its original size for restoring.
    set { this.collider.size = value ? Vector3.zero : collisionSize; bHidden = value; }
    get { return bHidden; }
  }
  #endregion

  #region Callbacks
  #endregion

  #region Methods

  private void onEventCallback(UICamera.EventType eventType, System.Object data)
  {
    if (TutorialController.TutorialMode ||
       (PlayerContext.S != null && PlayerContext.S.TutorialInterfaceState != null && PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked))
    {
      return;
    }

    if (!this.Hidden && eventType == UICamera.EventType.ON_CLICK)
    {
      // Shade updates are re-enabled for the message box, and the earlier setting is restored when
      // the transition animation ends.
      bool bWasShadeUpdateDisabled = WindowManager.DisableShadeUpdate;
      WindowManager.DisableShadeUpdate = false;

      // A null tooltip name or description becomes an empty string.
      MessageBox.TitleText = Descriptor.TooltipName != null ? Descriptor.TooltipName : string.Empty;
      MessageBox.DescriptionText = Descriptor.Description != null ? Descriptor.Description : string.Empty;
      MessageBox.AllowCancelButton = false;
      MessageBox.OkButtonText = Localization.Instance.Get("Global.Close");
      MessageBox.OkButtonClick = null;

      UITransitionManager.Instance.AnimationEndAction = () => { WindowManager.DisableShadeUpdate = bWasShadeUpdateDisabled; };
      UITransitionManager.Instance.StartTransition<MessageBox>(true);
    }
  }
  #endregion

  #region Private Methods

  #endregion

  #region Unity Lifecycle
  private Vector3 collisionSize = Vector3.zero;

  private void Awake()
  {
    this.collider = this.GetComponent<BoxCollider>();
    if (this.collider != null)
    {
      this.collisionSize = this.collider.size;

      UICamera.AddEventsListener(this.gameObject, this.onEventCallback);
    }
  }

  private void OnDestroy()
  {
    if (this.collider != null)
    {
      // Unregisters only when Awake registered, which happens only if a collider was found.
      UICamera.RemoveEventsListener(this.gameObject);
    }
  }
  #endregion
}
